/*
 * Error entry for display; its members are plain auto-properties, so setting them raises no change
 * notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models;

public class CurrentError : ObservableObject
{
    public int TagID { get; set; }
    public string Description { get; set; } = string.Empty;
    public DateTime? ErrorDateTime { get; set; }
    public string Unit { get; set; } = string.Empty;
    public bool IsError { get; set; }
}
