/*
 * Tree node view models for the tag tree: every node carries an observable Title, IsExpanded and
 * IsMatch. A group filters itself recursively, rebuilding FilteredChildren from Children on each
 * call and asking nested groups and leaves whether they survive.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;

namespace SellaTra.Presentation.ViewModels.Cockpit
{
    public abstract partial class TreeNodeVm : ObservableObject
    {
        [ObservableProperty] private string _title = "";
        [ObservableProperty] private bool _isExpanded;
        [ObservableProperty] private bool _isMatch;
    }

    public class TreeGroupVm : TreeNodeVm
    {
        public int TextAppId { get; }

        /// <summary>
        /// Children may be nested groups as well as leaves. The filter only handles those two node
        /// types, so any other node type never reaches FilteredChildren.
        /// </summary>
        public ObservableCollection<TreeNodeVm> Children { get; } = new();

        public ObservableCollection<TreeNodeVm> FilteredChildren { get; } = new();

        public TreeGroupVm(int textAppId, string title)
        {
            TextAppId = textAppId;
            Title = title;
        }

        public bool ApplyFilter(string? q)
        {
            FilteredChildren.Clear();
            // A null or blank query matches every node, so FilteredChildren then holds every group
            // and leaf child; otherwise matching is a case-insensitive substring test, so "ab"
            // matches "Tab list".
            var groupMatch = string.IsNullOrWhiteSpace(q) ||
                             Title.Contains(q, StringComparison.OrdinalIgnoreCase);
            IsMatch = groupMatch;

            foreach (var node in Children)
            {
                if (node is TreeGroupVm sub)
                {
                    if (sub.ApplyFilter(q)) FilteredChildren.Add(sub);
                }
                else if (node is TreeLeafVm leaf)
                {
                    if (leaf.ApplyFilter(q)) FilteredChildren.Add(leaf);
                }
            }

            // The group survives if its own title matches or any child survived. A matching group
            // still lists only matching children: for the query "x", a group "Box" with one leaf
            // "Tea" is kept but ends with empty FilteredChildren.
            return groupMatch || FilteredChildren.Count > 0;
        }
    }

    /// <summary>Leaf Node</summary>
    public class TreeLeafVm : TreeNodeVm
    {
        public int TagId { get; }

        public TreeLeafVm(int tagId, string title)
        {
            TagId = tagId;
            Title = title;
        }

        public bool ApplyFilter(string? q)
        {
            // IsMatch is set on every call, including for leaves that their parent then leaves
            // out.
            IsMatch = string.IsNullOrWhiteSpace(q) ||
                      Title.Contains(q, StringComparison.OrdinalIgnoreCase);
            return IsMatch;
        }
    }
}
