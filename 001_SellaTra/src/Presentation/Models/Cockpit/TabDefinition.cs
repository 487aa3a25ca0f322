/*
 * Describes one cockpit tab; only DisplayName notifies bindings through its generated property, so
 * later changes to the other settings are not pushed to the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SellaTra.Presentation.Models.Cockpit;

public partial class TabDefinition : ObservableObject
{
        public string Id { get; set; } = string.Empty;
        [ObservableProperty] private string _displayName = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool IsEnabled { get; set; } = true;
        public string IconName { get; set; } = string.Empty;


}
