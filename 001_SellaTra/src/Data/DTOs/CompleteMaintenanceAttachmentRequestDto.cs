namespace SellaTra.Data.DTOs;

public sealed class CompleteMaintenanceAttachmentRequestDto
{
    public int PerformedByPersonId { get; init; }
}
