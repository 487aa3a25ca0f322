namespace SellaTra.Data.DTOs;

/// <summary>
/// A task template with its place in the assembly &gt; part hierarchy; names and the instruction
/// are translation ids resolved through the maintenance translations.
/// </summary>
public sealed class MaintenanceTaskDefinitionDto
{
    public int Id { get; init; }

    public int AssemblyId { get; init; }

    public int AssemblyNameTranslationId { get; init; }

    public int AssemblySortOrder { get; init; }

    public int PartId { get; init; }

    public int PartNameTranslationId { get; init; }

    public int PartSortOrder { get; init; }

    public int SortOrder { get; init; }

    public int InstructionTranslationId { get; init; }

    /// <summary>
    /// True when a status change of this task must carry a measured value.
    /// </summary>
    public bool RequiresMeasuredValue { get; init; }
}
