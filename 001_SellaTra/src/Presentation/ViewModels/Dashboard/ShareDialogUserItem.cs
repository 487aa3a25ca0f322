/*
 * Holds one selectable user row for the share dialog, with its identity and display fields fixed
 * at creation; each change to IsSelected calls whatever callback the owner assigned to
 * OnSelectionChanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    /// <summary>
    /// Item in the share dialog user list
    /// </summary>
    public partial class ShareDialogUserItem : ObservableObject
    {
        public int UserId { get; init; }
        
        [ObservableProperty]
        private bool _isSelected;
        
        public System.Action? OnSelectionChanged { get; set; }
        
        /// <summary>
        /// The generated setter runs this only when the value actually changes, and a null callback
        /// is skipped.
        /// </summary>
        partial void OnIsSelectedChanged(bool value) => OnSelectionChanged?.Invoke();
        
        public string DisplayName { get; init; } = string.Empty;
        public string Email { get; init; } = string.Empty;
        public string CompanyName { get; init; } = string.Empty;
    }
}
