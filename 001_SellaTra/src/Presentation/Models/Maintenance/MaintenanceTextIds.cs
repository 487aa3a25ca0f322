/*
 * Holds integer identifiers for the maintenance screens as public constants, grouped by feature
 * rather than by value. Every constant has a distinct value, and all but Maintenance and Today lie
 * between 500 and 578. Because they are const, their values are copied into each compiled caller,
 * so a changed value takes effect only after those callers are rebuilt.
 */
namespace SellaTra.Presentation.Models.Maintenance
{
    public static class MaintenanceTextIds
    {
        /// <summary>
        /// Lies well below the 500 to 578 block used by the other identifiers here.
        /// </summary>
        public const int Maintenance = 98;
        public const int Predictive = 500;
        public const int Checklists = 501;
        public const int CuttingToolExchange = 502;
        public const int MaintenanceHistory = 503;
        public const int MaintenanceChecklist = 504;
        public const int Assigned = 505;
        public const int Shift = 506;
        /// <summary>
        /// Declared between Shift and PreviewWeekly, whose values 506 and 507 stay consecutive; 321
        /// comes from outside the block.
        /// </summary>
        public const int Today = 321;
        public const int PreviewWeekly = 507;
        public const int PreviewMonthly = 508;
        public const int SensorView = 509;
        public const int CompletionStatus = 510;
        public const int AssemblyPart = 511;
        public const int TaskDescription = 512;
        public const int Check = 513;
        public const int Status = 514;
        public const int NotesObservations = 515;
        public const int NotesWatermark = 516;
        public const int ActionExecutedNoteRequired = 517;
        public const int InsertValue = 518;
        public const int Add = 519;
        public const int Show = 520;
        public const int UnsavedChanges = 521;
        public const int Discard = 522;
        public const int SelectTask = 523;
        public const int CheckAllDailyTasks = 524;
        public const int ToggleOpenOk = 525;
        /// <summary>
        /// Numbering jumps here from 525 to 539, and 539 to 561 then run in order down to
        /// PreviewActiveAction.
        /// </summary>
        public const int PreviewActive = 539;
        public const int PreviewOverdue = 540;
        public const int PreviewLastCompleted = 541;
        public const int PreviewNextDue = 542;
        public const int PreviewAction = 543;
        public const int WeeklyPreviewTitle = 544;
        public const int MonthlyPreviewTitle = 545;
        public const int WeeklyPreviewDescription = 546;
        public const int MonthlyPreviewDescription = 547;
        public const int PreviewActiveInToday = 548;
        public const int PreviewDueToday = 549;
        public const int PreviewDueInOneDay = 550;
        public const int PreviewDueInDays = 551;
        public const int PreviewOneDayOverdue = 552;
        public const int PreviewDaysOverdue = 553;
        public const int PreviewNever = 554;
        public const int PullForward = 555;
        public const int PullForwardDialogTitle = 556;
        public const int PullForwardWeeklyQuestion = 557;
        public const int PullForwardMonthlyQuestion = 558;
        public const int CurrentDueDate = 559;
        public const int AddedToToday = 560;
        public const int PreviewActiveAction = 561;
        /// <summary>
        /// Status texts take 566 and 567, after the due-date group below, so declaration order does
        /// not follow value order.
        /// </summary>
        public const int StatusActionAndOk = 566;
        public const int StatusFaulty = 567;

        /// <summary>
        /// Frequency identifiers run from 528 to 534, and PulledForward then takes 535.
        /// </summary>
        public const int FrequencyDaily = 528;
        public const int FrequencyWeekly = 529;
        public const int FrequencyMonthly = 530;
        public const int FrequencyChainage = 531;
        public const int FrequencyOperatingHours = 532;
        public const int FrequencySensor = 533;
        public const int FrequencyOneTime = 534;
        public const int PulledForward = 535;

        /// <summary>
        /// Values 562 to 565 continue after 561, while 536 to 538 fill the space before
        /// PreviewActive's 539. No two constants here share a value, so check the whole class
        /// before picking a new one.
        /// </summary>
        public const int DueDate = 562;
        public const int FrequencyManual = 563;
        public const int MaintenanceLoadFailed = 564;
        public const int Overdue = 565;
        public const int SelectResponsiblePerson = 536;
        public const int MissingMeasurement = 537;
        public const int MaintenanceSaveFailed = 538;

        // Static overview UI texts
        public const int Search = 568;
        public const int FilterAll = 569;
        public const int FilterNotChecked = 570;
        public const int FilterCompleted = 571;
        public const int FilterFaulty = 572;
        public const int ExpandAll = 573;
        public const int CollapseAll = 574;
        public const int LastNote = 575;
        public const int LastStatus = 576;
        public const int ValidationError = 577;
        public const int TodayMaintenanceTitle = 578;
    }
}
