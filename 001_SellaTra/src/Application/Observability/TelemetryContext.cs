/*
 * Holds one process-wide set of business attributes (project, machine, user, page) that log events
 * and spans both copy. Setters write under one lock, and readers get a copied snapshot, so they
 * can iterate it while setters keep running.
 */
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;
using System.Diagnostics;
using SellaTra.Presentation.Models.Auth;
using SellaTra.Presentation.ViewModels;

namespace SellaTra.Application.Observability;

/// <summary>
/// Ambient Norbetix business context copied onto both logs and spans.
/// </summary>
public static class TelemetryContext
{
    /// <summary>
    /// Must match the name passed to AddSource, or spans from ActivitySource are not collected.
    /// </summary>
    public const string ActivitySourceName = "SellaTra";
    public static readonly ActivitySource ActivitySource = new(ActivitySourceName);

    private static readonly object SyncRoot = new();
    private static readonly Dictionary<string, object?> Attributes = new();
    public static void SetProject(int? id, string? code)
    {
        Set("norbetix.project.id", id);
        Set("norbetix.project.code", code);
    }

    public static void SetMachine(int? id, string? code)
    {
        Set("norbetix.machine.id", id);
        Set("norbetix.machine.code", code);
    }

    public static void SetUser(string? id) => Set("user.id", id);
    public static void ClearUser() => Set("user.id", null);

    public static void SetPage(string? page, string? label = null, string? detail = null)
    {
        Set("norbetix.page", page);
        Set("norbetix.page.label", label);
        Set("norbetix.page.detail", detail);
    }

    internal static IReadOnlyList<KeyValuePair<string, object?>> Snapshot()
    {
        lock (SyncRoot)
        {
            return new List<KeyValuePair<string, object?>>(Attributes);
        }
    }

    /// <summary>
    /// A null value removes the key instead of storing null, so snapshots never carry empty
    /// attributes.
    /// </summary>
    private static void Set(string key, object? value)
    {
        lock (SyncRoot)
        {
            if (value is null)
                Attributes.Remove(key);
            else
                Attributes[key] = value;
        }
    }
}
