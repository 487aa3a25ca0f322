namespace SellaTra.Data.DTOs;

public sealed class MaintenanceAttachmentDto
{
    public int Id { get; init; }

    public string FileName { get; init; } = string.Empty;

    public string ContentType { get; init; } = string.Empty;

    public long ContentLength { get; init; }

    /// <summary>
    /// PendingUpload until the complete call succeeds.
    /// </summary>
    public MaintenanceAttachmentState State { get; init; }
}
