using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Presentation.Models.Tags;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents a PLC data tag that can be selected for display in the dashboard chart.
/// </summary>
public partial class SelectablePlcDataTag : ObservableObject
{
    private readonly PlcDataTag _tag;

    /// <summary>
    /// Gets or sets the callback invoked when this tag's own properties change in a way that requires a chart reload
    /// (e.g., selection toggled, color changed).
    /// </summary>
    public Action? OnChangeRequiresReload { get; set; }

    /// <summary>
    /// When true, property change notifications are suppressed during bulk operations (e.g., SelectAll/DeselectAll/Toggle).
    /// The caller is responsible for triggering a single reload after the bulk operation completes.
    /// </summary>
    public static bool SuppressChangeNotifications { get; set; }

    /// <summary>Gets the PLC tag ID.</summary>
    public int TagID => _tag.TagID;

    /// <summary>Gets the tag name.</summary>
    public string TagName => _tag.TagName;

    /// <summary>Gets the localized tag description.</summary>
    public string TagDesc { get; }

    /// <summary>Gets the tag data type name.</summary>
    public string TagType => _tag.TagType;

    /// <summary>Gets the unit of measurement.</summary>
    public string TagUnit => _tag.TagUnit;

    /// <summary>Gets the aggregation mode indicating how data was aggregated.</summary>
    public TagAggregationMode AggregationMode => _tag.AggregationMode;

    /// <summary>Gets or sets whether this tag is selected for display in the chart.</summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>Gets or sets the configured axis ID for this tag.</summary>
    [ObservableProperty]
    private string _selectedAxisId = "left";

    /// <summary>Gets or sets the hex color string for this tag's series line.</summary>
    [ObservableProperty]
    private string _selectedColor = "#9F351C";

    /// <summary>
    /// Gets or sets a function that returns the next color to use.
    /// Allows this tag to auto-advance to the next color when selected.
    /// </summary>
    public Func<string>? GetNextColor { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectablePlcDataTag"/> class.
    /// </summary>
    /// <param name="tag">The PLC data tag wrapper.</param>
    /// <param name="localizedDesc">Localized tag description.</param>
    public SelectablePlcDataTag(PlcDataTag tag, string localizedDesc)
    {
        _tag = tag;
        TagDesc = localizedDesc;
    }

    /// <summary>
    /// Checks if this tag matches the given search text based on AND/OR logic.
    /// </summary>
    public bool MatchesSearchText(string searchText, bool useAndSearch = true)
    {
        // Null, empty or whitespace search text matches every tag.
        if (string.IsNullOrWhiteSpace(searchText))
            return true;

        // Terms are split on spaces only, with empty entries dropped and invariant-culture
        // lowercasing. For example, "Temp  bar" gives ["temp", "bar"].
        var searchTerms = searchText.ToLowerInvariant()
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // AND mode needs every term to hit at least one field, while OR mode needs any one term to
        // hit. The ID is compared as a substring of its decimal text, so "12" matches ID 112.
        if (useAndSearch)
        {
            return searchTerms.All(term =>
                TagName.ToLowerInvariant().Contains(term) ||
                TagDesc.ToLowerInvariant().Contains(term) ||
                TagType.ToLowerInvariant().Contains(term) ||
                TagUnit.ToLowerInvariant().Contains(term) ||
                TagID.ToString().Contains(term)
            );
        }
        else
        {
            return searchTerms.Any(term =>
                TagName.ToLowerInvariant().Contains(term) ||
                TagDesc.ToLowerInvariant().Contains(term) ||
                TagType.ToLowerInvariant().Contains(term) ||
                TagUnit.ToLowerInvariant().Contains(term) ||
                TagID.ToString().Contains(term)
            );
        }
    }

    partial void OnIsSelectedChanged(bool oldValue, bool newValue)
    {
        // The colour advances only on a false-to-true change and only while the colour is still
        // the default "#9F351C". A colour the user already picked is kept.
        if (newValue && !oldValue && GetNextColor != null && SelectedColor == "#9F351C")
        {
            // Assigning the colour runs OnSelectedColorChanged, which requests its own reload
            // unless notifications are suppressed.
            SelectedColor = GetNextColor();
        }
        // SuppressChangeNotifications is static, so it silences every tag instance at once. The
        // property still changes; only the reload callback is skipped.
        if (!SuppressChangeNotifications)
            OnChangeRequiresReload?.Invoke();
    }

    partial void OnSelectedAxisIdChanged(string? oldValue, string newValue)
    {
        if (!SuppressChangeNotifications)
            OnChangeRequiresReload?.Invoke();
    }

    partial void OnSelectedColorChanged(string? oldValue, string newValue)
    {
        if (!SuppressChangeNotifications)
            OnChangeRequiresReload?.Invoke();
    }
}
