using CommunityToolkit.Mvvm.ComponentModel;
using SellaTra.Presentation.Models.Tags;

namespace SellaTra.Presentation.Models;

/// <summary>
/// Wrapper for PlcDataTag/IoDataTag with selection capability for tag selector
/// </summary>
public partial class SelectablePlcTag : ObservableObject
{
    /// <summary>
    /// Whether this tag is selected for display
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Tag ID number
    /// </summary>
    public int TagID { get; set; }

    /// <summary>
    /// Machine tag name (e.g., "Main_bearing_changeover_from_TBM_to_segment_erector")
    /// </summary>
    public string TagName { get; set; } = string.Empty;

    /// <summary>
    /// Tag description
    /// </summary>
    public string TagDesc { get; set; } = string.Empty;

    /// <summary>
    /// Tag value data type (BOOL, INT, DWORD, etc.)
    /// </summary>
    public string TagType { get; set; } = string.Empty;

    /// <summary>
    /// Unit of measurement (Bar, mm³, etc. - may be empty for I/O tags)
    /// </summary>
    public string TagUnit { get; set; } = string.Empty;

    /// <summary>
    /// Create selectable wrapper for PLC tag
    /// </summary>
    public SelectablePlcTag(PlcDataTag tag, bool isSelected = false)
    {
        // Values are copied once; later changes on tag do not reach this wrapper, and only
        // IsSelected raises PropertyChanged.
        TagID = tag.TagID;
        TagName = tag.TagName;
        TagDesc = tag.TagDesc;
        TagType = tag.TagType;
        TagUnit = tag.TagUnit;
        IsSelected = isSelected;
    }

    /// <summary>
    /// Create selectable wrapper for I/O tag
    /// </summary>
    public SelectablePlcTag(IoDataTag tag, bool isSelected = false)
    {
        // Mirrors the PlcDataTag constructor; keep both copying the same fields.
        TagID = tag.TagID;
        TagName = tag.TagName;
        TagDesc = tag.TagDesc;
        TagType = tag.TagType;
        TagUnit = tag.TagUnit;
        IsSelected = isSelected;
    }

    /// <summary>
    /// Check if this tag matches the search text
    /// </summary>
    public bool MatchesSearchText(string searchText)
    {
        // Null, empty or whitespace-only text matches every tag.
        if (string.IsNullOrWhiteSpace(searchText))
            return true;

        // Not trimmed: " bar" matches only where a space precedes "bar".
        var lowerSearch = searchText.ToLowerInvariant();

        // TagID is compared as decimal text, so "12" matches IDs 12, 112 and 1203. The four string
        // fields must not be null.
        return
            TagID.ToString().Contains(lowerSearch) ||
            TagName.ToLowerInvariant().Contains(lowerSearch) ||
            TagDesc.ToLowerInvariant().Contains(lowerSearch) ||
            TagType.ToLowerInvariant().Contains(lowerSearch) ||
            TagUnit.ToLowerInvariant().Contains(lowerSearch);
    }
}
