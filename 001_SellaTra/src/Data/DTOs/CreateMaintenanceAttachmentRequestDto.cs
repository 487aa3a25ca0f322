namespace SellaTra.Data.DTOs;

/// <summary>
/// First step of an upload; ContentLength must equal the number of bytes PUT afterwards.
/// </summary>
public sealed class CreateMaintenanceAttachmentRequestDto
{
    public int PerformedByPersonId { get; init; }

    public string FileName { get; init; } = string.Empty;

    public string ContentType { get; init; } = string.Empty;

    public long ContentLength { get; init; }
}
