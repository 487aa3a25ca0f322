/*
 * Observable node in a tree of entries, each carrying a model type, an optional feature, an icon
 * and a label. Nodes link to their parent and hold an observable child list. Several display
 * properties (expand icon, chevron kind, child visibility) are computed from Children.Count and
 * IsExpanded, so they must be re-announced whenever either changes. Toggling IsExpanded does this
 * through the generated setter's attributes, and AddChild does it after adding.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models;

public partial class ListItemTemplate : ObservableObject
{
    public Type ModelType { get; }
    public ApplicationFeature? Feature { get; }
    public string IconKey { get; }
    public string Label { get; }
    public IconType IconType { get; }

    public ListItemTemplate Parent { get; private set; }


    /// <summary>
    /// These computed properties raise no notifications on their own; AddChild and the IsExpanded
    /// attributes announce them.
    /// </summary>
    public bool HasChildren => Children.Count > 0;
    public bool IsImageIcon => IconType == IconType.Image;
    public bool IsMaterialIcon => IconType == IconType.MaterialIcon;
    public bool IsExpandIconVisible => HasChildren;
    public string ExpandIconKind => IsExpanded ? "ChevronDown" : "ChevronRight";
    public bool AreChildrenVisible => HasChildren && IsExpanded;
    /// <summary>
    /// Delegates to the main constructor with no feature.
    /// </summary>
    public ListItemTemplate(Type modelType, string iconKey, string label, IconType iconType) : this(modelType, null, iconKey, label, iconType) 
    {
        
    }
    public ObservableCollection<ListItemTemplate> Children { get; } = [];

    /// <summary>
    /// The generated setter also notifies ExpandIconKind and AreChildrenVisible, because both
    /// depend on IsExpanded.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ExpandIconKind))]
    [NotifyPropertyChangedFor(nameof(AreChildrenVisible))]
    private bool _isExpanded;
    [ObservableProperty]
    private bool _isEnabled = true;
    [ObservableProperty]
    private double _opacity = 1;
    [ObservableProperty]
    private string _tooltip;

    public ListItemTemplate(Type modelType, ApplicationFeature? feature, string iconKey, string label, IconType iconType)
    {
        ModelType = modelType;
        Feature = feature;
        IconKey = iconKey;
        Label = label;
        IconType = iconType;
    }

    /// <summary>
    /// Sets the child's Parent, then appends it, then re-announces every property derived from the
    /// child count. Calling Children.Add directly would leave Parent unset and skip these
    /// notifications.
    /// </summary>
    public void AddChild(ListItemTemplate child)
    {
        child.Parent = this;
        Children.Add(child);

        OnPropertyChanged(nameof(HasChildren));
        OnPropertyChanged(nameof(IsExpandIconVisible));
        OnPropertyChanged(nameof(AreChildrenVisible));
        OnPropertyChanged(nameof(ExpandIconKind));
    }
}
