/*
 * Sub-page kinds with fixed, non-contiguous values; casting any other integer gives an unnamed
 * value.
 */
namespace SellaTra.Presentation.ViewModels.Cockpit;

/// <summary>
/// 子页面类型。
/// </summary>
public enum InfoPageKind
{
    HourCounter = 43,
    EnergyMeter = 44,
    FireExtinguisher = 50,
    GasDetection = 52,
    FeedSlurryStation = 235
}
