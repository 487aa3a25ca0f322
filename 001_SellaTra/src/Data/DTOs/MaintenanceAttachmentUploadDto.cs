namespace SellaTra.Data.DTOs;

/// <summary>
/// The attachment record created in the first upload step and where to PUT its bytes.
/// </summary>
public sealed class MaintenanceAttachmentUploadDto
{
    public int AttachmentId { get; init; }

    public string UploadUrl { get; init; } = string.Empty;
}
