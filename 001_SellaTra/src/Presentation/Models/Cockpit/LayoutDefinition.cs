/*
 * Models a cockpit layout as a tree: each LayoutDefinition holds its child elements, its cell in
 * the parent grid, and row and column sizes kept as strings.
 */
using System.Collections.Generic;

namespace SellaTra.Presentation.Models.Cockpit;

public class LayoutDefinition : ILayoutElement
{
    public required string Id { get; set; }
    public ElementType Type { get; set; }
    public LayoutType LayoutType { get; set; }
    public string? BackgroundColor { get; set; }
    public List<ILayoutElement> Children { get; set; } = new();
    public GridPosition GridPosition { get; set; } = new();
    public List<GridRowDefinition> RowDefinitions { get; set; } = new();
    public List<GridColumnDefinition> ColumnDefinitions { get; set; } = new();
    public Dictionary<string, object>? Metadata { get; set; }
}

public class GridRowDefinition
{
    /// <summary>
    /// Defaults to "*", a star size in grid length notation.
    /// </summary>
    public string Height { get; set; } = "*";
}

public class GridColumnDefinition
{
    public string Width { get; set; } = "*";
}

public class GridPosition
{
    public int Row { get; set; }
    public int Column { get; set; }
    /// <summary>
    /// Spans start at 1 and Row and Column at 0, so a position left unset is the single top-left
    /// cell.
    /// </summary>
    public int RowSpan { get; set; } = 1;
    public int ColumnSpan { get; set; } = 1;
}
