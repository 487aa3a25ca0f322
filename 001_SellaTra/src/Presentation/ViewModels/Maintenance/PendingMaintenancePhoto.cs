/*
 * Bundles a photo's file name, content type and raw bytes into one immutable record.
 */
namespace SellaTra.Presentation.ViewModels.Maintenance;

/// <summary>
/// Record equality compares Content by array reference, not by its bytes.
/// </summary>
public sealed record PendingMaintenancePhoto(string FileName, string ContentType, byte[] Content);
