/*
 * Builds a tree of group nodes with tag leaves from configuration entries and keeps a filtered
 * copy in step with the search text. LoadFromJson replaces Roots and resolves every title through
 * the two delegates given to the constructor, then filters. Changing SearchText or calling
 * ReapplyFilter rebuilds FilteredRoots from Roots, keeping only groups that match or contain
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Presentation.Models.Cockpit;

namespace SellaTra.Presentation.ViewModels.Cockpit;

public partial class CustomTagTreeViewModel : ViewModelBase
{
    private readonly Func<int, string> _tagToTitle;
    private readonly Func<int, string> _textIdToTitle;
    public IAsyncRelayCommand<AddTagToSectionArgs>?  AddTagToSpecificSectionCommand { get; set; }
    public IAsyncRelayCommand<int>? AddTagByDoubleClickCommand { get; set; }
    [ObservableProperty] private string? _searchText;

    public ObservableCollection<TreeGroupVm> Roots { get; } = new();
    public ObservableCollection<TreeGroupVm> FilteredRoots { get; } = new();
    public IReadOnlyList<CustomSectionVm> AvailableSections { get; set; } = [];


    public CustomTagTreeViewModel(Func<int, string> tagToTitle, Func<int, string> textIdToTitle)
    {
        _tagToTitle = tagToTitle;
        _textIdToTitle = textIdToTitle;
    }

    public void LoadFromJson(IEnumerable<TreeConfiguration> groups)
    {
        // The input is materialized once so it can be counted and looped without enumerating it
        // twice; empty input returns early and leaves the existing Roots and FilteredRoots as they
        // were.
        var treeConfigurations = groups as TreeConfiguration[] ?? groups.ToArray();
        if (treeConfigurations.Length == 0)
        {
            return;
        }

        Roots.Clear();
        foreach (var g in treeConfigurations)
        {
            var gvm = new TreeGroupVm(g.TextApp, _textIdToTitle(g.TextApp));
            foreach (var tid in g.TagIds)
                gvm.Children.Add(new TreeLeafVm(tid, _tagToTitle(tid)));
            Roots.Add(gvm);
        }
        ApplyFilter();
    }

    public void ReapplyFilter() => ApplyFilter();

    private void ApplyFilter()
    {
        FilteredRoots.Clear();
        var hasQ = !string.IsNullOrWhiteSpace(SearchText);
        foreach (var g in Roots)
        {
            if (g.ApplyFilter(SearchText))
            {
                // A blank query collapses every shown group, while any query expands each
                // surviving group so its matching leaves are visible.
                g.IsExpanded = hasQ;
                FilteredRoots.Add(g);
            }
        }
    }

    partial void OnSearchTextChanged(string? value)
    {
        ApplyFilter();
    }
}
