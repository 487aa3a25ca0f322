using CommunityToolkit.Mvvm.ComponentModel;
using System;
using SellaTra.Presentation.Models.Maintenance;

namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>ViewModel für einen einzelnen Wartungseintrag im Monatsvorlauf.</summary>
public partial class MaintenanceMonthlyPreviewItemViewModel : ObservableObject
{
	[ObservableProperty] private string _assemblyName = string.Empty;
	[ObservableProperty] private string _partName      = string.Empty;
	[ObservableProperty] private string _description   = string.Empty;
	/// <summary>
	/// Every property derived from HasActiveInstance needs a NotifyPropertyChangedFor here, or
	/// bindings keep its stale value.
	/// </summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(CanPullForward))]
	[NotifyPropertyChangedFor(nameof(StatusText))]
	[NotifyPropertyChangedFor(nameof(ActionText))]
	[NotifyPropertyChangedFor(nameof(IsOverdue))]
	[NotifyPropertyChangedFor(nameof(IsDueToday))]
	private bool   _hasActiveInstance;

	/// <summary>Datenbank-ID des Wartungsplans.</summary>
	public int ScheduleId { get; init; }

	/// <summary>Datenbank-ID der Aufgabenvorlage.</summary>
	public int TaskDefinitionId { get; init; }

	/// <summary>Übersetzungs-ID der Arbeitsanweisung.</summary>
	public int InstructionTranslationId { get; init; }

	/// <summary>
	/// Null means never completed and shows the Never text.
	/// </summary>
	public DateTime? LastCompletedAt { get; init; }
	public DateOnly  NextDueDate     { get; init; }

	/// <summary>
	/// Starts with the defaults so every text getter works before ApplyLocalization is first
	/// called.
	/// </summary>
	private MaintenancePreviewLocalizationTexts _localizedTexts = MaintenancePreviewLocalizationTexts.Default;

	/// <summary>Formatierter Datum-Text der letzten Durchführung.</summary>
	public string LastCompletedText => LastCompletedAt?.ToString("d", _localizedTexts.Culture)
		?? _localizedTexts.Never;

	/// <summary>Formatierter Datum-Text des nächsten Fälligkeitsdatums.</summary>
	public string NextDueText => NextDueDate.ToString("d", _localizedTexts.Culture);

	/// <summary>Tage bis zur Fälligkeit (negative Werte = überfällig).</summary>
	public int DaysUntilDue => NextDueDate.DayNumber - DateOnly.FromDateTime(DateTime.Now).DayNumber;

	/// <summary>True wenn die Aufgabe bereits überfällig ist und kein Auftrag aktiv ist.</summary>
	public bool IsOverdue => !HasActiveInstance && DaysUntilDue < 0;

	/// <summary>True wenn die Aufgabe heute fällig ist und kein Auftrag aktiv ist.</summary>
	public bool IsDueToday => !HasActiveInstance && DaysUntilDue == 0;

	/// <summary>True wenn kein aktiver Auftrag existiert und Vorziehen möglich ist.</summary>
	public bool CanPullForward => !HasActiveInstance;

	/// <summary>Statustext in der UI-Sprache.</summary>
	public string StatusText
	{
		// An active instance overrides any day count, including overdue ones.
		get
		{
			if (HasActiveInstance)
				return _localizedTexts.ActiveInToday;
			// Arms are tested in order, so < -1 must come before -1. Due three days ago gives -3,
			// and "<<Days>>" becomes "3". A value of 2 or more falls to DueInDays.
			return DaysUntilDue switch
			{
				< -1 => _localizedTexts.DaysOverdue.Replace("<<Days>>", Math.Abs(DaysUntilDue).ToString(_localizedTexts.Culture)),
				-1   => _localizedTexts.OneDayOverdue,
				0    => _localizedTexts.DueToday,
				1    => _localizedTexts.DueInOneDay,
				_    => _localizedTexts.DueInDays.Replace("<<Days>>", DaysUntilDue.ToString(_localizedTexts.Culture))
			};
		}
	}

	/// <summary>Aktionstext in der UI-Sprache.</summary>
	public string ActionText => HasActiveInstance ? _localizedTexts.Active : _localizedTexts.PullForward;

	/// <summary>Aktualisiert die lokalisierten Texte nach einem UI-Sprachwechsel.</summary>
	public void ApplyLocalization(MaintenancePreviewLocalizationTexts localizedTexts)
	{
		// Raise every property that reads the texts or culture. The day count and flags do not
		// depend on them.
		_localizedTexts = localizedTexts;
		OnPropertyChanged(nameof(LastCompletedText));
		OnPropertyChanged(nameof(NextDueText));
		OnPropertyChanged(nameof(StatusText));
		OnPropertyChanged(nameof(ActionText));
	}
}
