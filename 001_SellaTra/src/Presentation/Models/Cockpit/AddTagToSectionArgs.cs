namespace SellaTra.Presentation.Models.Cockpit;

/// <summary>Adds the tag <paramref name="TagId"/> to <paramref name="Section"/> of a custom cockpit page.</summary>
public record AddTagToSectionArgs(CustomSectionVm Section, int TagId);
