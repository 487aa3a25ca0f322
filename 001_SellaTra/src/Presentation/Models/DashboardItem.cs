/*
 * Observable dashboard entry whose TagNameDisplay joins the tag name and unit. The constructor
 * fills all parts first and then builds the display once. Later changes to TagName or Unit rebuild
 * it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models;

public partial class DashboardItem : ObservableObject
{
    public DashboardItem(DashboardItemType itemType, int tagId, string tagName, string unit, string imageSource)
    {
        ItemType = itemType;
        TagId = tagId;
        _tagName = tagName; // Directly set backing field to avoid triggering UpdateTagNameDisplay prematurely if Unit is not yet set
        _unit = unit;       // Directly set backing field
        _imageSource = imageSource;
        BotText = "_";
        // Separator status is fixed by the item type at construction; it is not recomputed if set
        // later.
        IsSeparator = itemType == DashboardItemType.Separator;
        UpdateTagNameDisplay(); // Now call to update display after all parts are set
    }

    private string _unit;
    public string Unit
    {
        get => _unit;
        set
        {
            // SetProperty returns false when the value is unchanged, so the display is only
            // rebuilt on a real change.
            if (SetProperty(ref _unit, value))
            {
                UpdateTagNameDisplay();
            }
        }
    }

    private string _tagName;
    public string TagName
    {
        get => _tagName;
        set
        {
            if (SetProperty(ref _tagName, value))
            {
                UpdateTagNameDisplay();
            }
        }
    }

    public int TagId { get; }
    public DashboardItemType ItemType { get; }

    [ObservableProperty]
    private bool _isSeparator;
    [ObservableProperty]
    private string _tagNameDisplay = string.Empty;
    [ObservableProperty]
    private string _imageSource = string.Empty;
    [ObservableProperty]
    private string _botText = "_";

    /// <summary>
    /// Appends the unit in parentheses only when it is non-empty. For example, "Pressure" with
    /// "bar" gives "Pressure (bar)", while "Pressure" with "" gives "Pressure". Assigning
    /// TagNameDisplay raises its change notification through the generated property.
    /// </summary>
    private void UpdateTagNameDisplay()
    {
        TagNameDisplay = _tagName + (!string.IsNullOrEmpty(_unit) ? $" ({_unit})" : "");
    }
}
