using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models;

/// <summary>
/// Wrapper for TagId/TagDesc HTTP endpoints with selection capability
/// Used for xPWCC1Grp and other simple ID+Description endpoints
/// </summary>
public partial class SelectableTag : ObservableObject
{
    /// <summary>
    /// Whether this tag is selected for display
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Group/Tag ID number
    /// </summary>
    public int TagID { get; set; }

    /// <summary>
    /// Group/Tag description
    /// </summary>
    public string TagDesc { get; set; } = string.Empty;

    /// <summary>
    /// Create selectable wrapper for tag
    /// </summary>
    public SelectableTag(int tagId, string tagDesc, bool isSelected = false)
    {
        // Only IsSelected raises PropertyChanged; TagID and TagDesc are plain properties, so later
        // changes to them do not update bound views.
        TagID = tagId;
        TagDesc = tagDesc;
        IsSelected = isSelected;
    }
}
