using Avalonia.Controls;

namespace SellaTra.Presentation.Controls;

/// <summary>
/// The dashboard's compact time field: a 24-hour TimePicker (SelectedTime) with one-minute steps
/// that keeps the time picker's look.
/// </summary>
public class CustomTimePicker : TimePicker
{
    protected override Type StyleKeyOverride => typeof(TimePicker);

    public CustomTimePicker()
    {
        ClockIdentifier = "24HourClock";
        MinuteIncrement = 1;
    }
}
