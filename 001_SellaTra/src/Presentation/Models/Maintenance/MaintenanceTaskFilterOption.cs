/*
 * Pairs a task filter value with its label and a selected flag, which stay settable after
 * creation.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models.Maintenance;

public sealed class MaintenanceTaskFilterOption
{
    public MaintenanceTaskFilter Value { get; init; }

    public bool IsSelected { get; set; }

    public string Text { get; set; } = string.Empty;
}
