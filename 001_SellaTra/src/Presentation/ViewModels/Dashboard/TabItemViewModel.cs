/*
 * Describes one dashboard tab for binding. Built-in tabs carry a given header and type. Custom
 * tabs are built from a CustomTabConfiguration: the upper-cased title becomes the header, the type
 * is the fixed "CUSTOM", and the configuration's Id is kept. The command properties start as null!
 * and must be assigned by the creator before the view invokes them. Menu texts default to English
 * labels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;
using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    /// <summary>
    /// ViewModel representing a custom tab item in the dashboard
    /// </summary>
    public partial class TabItemViewModel : ObservableObject
    {
        [ObservableProperty]
        private string _header = string.Empty;

        [ObservableProperty]
        private string _tabType = string.Empty;

        [ObservableProperty]
        private bool _isCustomTab = false;

        [ObservableProperty]
        private string? _customTabId = null;

        [ObservableProperty]
        private bool _isSelected = false;

        [ObservableProperty]
        private CustomTabConfiguration? _customTabConfiguration = null;

        // UI command properties
        public ICommand SelectTabCommand { get; set; } = null!;
        public ICommand RenameCommand { get; set; } = null!;
        public ICommand DuplicateCommand { get; set; } = null!;
        public ICommand DeleteCommand { get; set; } = null!;
        public ICommand ShareCommand { get; set; } = null!;

        // Menu text properties
        [ObservableProperty]
        private string _renameMenuText = "Rename";

        [ObservableProperty]
        private string _duplicateMenuText = "Duplicate";

        [ObservableProperty]
        private string _shareMenuText = "Share";

        [ObservableProperty]
        private string _deleteMenuText = "Delete";

        /// <summary>
        /// Constructor for built-in tabs
        /// </summary>
        public TabItemViewModel(string header, string tabType)
        {
            // Assigns backing fields directly, so no PropertyChanged is raised during
            // construction.
            _header = header;
            _tabType = tabType;
            _isCustomTab = false;
        }

        /// <summary>
        /// Constructor for custom tabs
        /// </summary>
        public TabItemViewModel(CustomTabConfiguration customTabConfiguration)
        {
            // The title is upper-cased with the invariant culture, so "Sales q3" becomes "SALES
            // Q3" regardless of the user's locale.
            _header = customTabConfiguration.Title.ToUpperInvariant();
            _tabType = "CUSTOM";
            _isCustomTab = true;
            _customTabId = customTabConfiguration.Id;
            _customTabConfiguration = customTabConfiguration;
        }

        /// <summary>
        /// Update custom tab configuration
        /// </summary>
        public void UpdateCustomTabConfiguration(CustomTabConfiguration customTabConfiguration)
        {
            // Goes through the generated properties so bound views are notified. IsCustomTab and
            // TabType are left unchanged, so calling this on a built-in tab does not make it a
            // custom one.
            CustomTabConfiguration = customTabConfiguration;
            Header = customTabConfiguration.Title.ToUpperInvariant();
            CustomTabId = customTabConfiguration.Id;
        }
    }
}
