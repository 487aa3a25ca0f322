using Avalonia.Controls;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// The dashboard's compact date field: a CalendarDatePicker (SelectedDate, drop-down calendar)
/// that shows the date as dd.MM.yyyy and keeps the calendar picker's look.
/// </summary>
public class CustomDatePicker : CalendarDatePicker
{
    protected override Type StyleKeyOverride => typeof(CalendarDatePicker);

    public CustomDatePicker()
    {
        SelectedDateFormat = CalendarDatePickerFormat.Custom;
        CustomDateFormatString = "dd.MM.yyyy";
        IsTodayHighlighted = true;
    }
}
