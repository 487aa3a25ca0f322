using Avalonia.Media;
using SellaTra.Presentation.Models.Cockpit;
using System.ComponentModel;

namespace SellaTra.Presentation.Controls
{
    /// <summary>
    /// Base interface for sensor items in a sensor group
    /// </summary>
    public interface ISensorItem : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the field definition for this item
        /// </summary>
        FieldDefinition FieldDefinition { get; }

        /// <summary>
        /// Gets the display value for this item
        /// </summary>
        string DisplayValue { get; }

        /// <summary>
        /// Gets the foreground brush for this item
        /// </summary>
        IBrush ForegroundBrush { get; }
    }

    /// <summary>
    /// Defines how sensor values should be displayed
    /// </summary>
    public enum ValueDisplayLayout
    {
        /// <summary>
        /// Label and value are displayed side by side
        /// </summary>
        Horizontal,

        /// <summary>
        /// Label is displayed above the value
        /// </summary>
        Vertical,

        /// <summary>
        /// Only the value is displayed (no label)
        /// </summary>
        ValueOnly,

        /// <summary>
        /// Modern horizontal layout with value above label (dashboard style)
        /// </summary>
        Stacked
    }
}
