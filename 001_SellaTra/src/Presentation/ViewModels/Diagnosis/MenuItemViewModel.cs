/*
 * Holds one selectable menu entry whose id, text, position and selection flag notify bound views
 * when changed through the generated properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace SellaTra.Presentation.ViewModels.Diagnosis
{
    public partial class MenuItemViewModel : ObservableObject
    {
        [ObservableProperty] private int _id;
        [ObservableProperty] private string _text = "";
        [ObservableProperty] private bool _isSelected;
        [ObservableProperty] private int _index;

        public MenuItemViewModel() { }

        /// <summary>
        /// Sets the backing fields directly, so construction raises no change notifications.
        /// </summary>
        public MenuItemViewModel(int id, string text, int index, bool isSelected = false)
        {
            _id = id;
            _text = text;
            _index = index;
            _isSelected = isSelected;
        }

        public void SetSelected(bool selected)
        {
            // Uses the generated property so bound views are notified; assigning the current value
            // raises nothing.
            IsSelected = selected;
        }

        public void UpdateText(string newText)
        {
            Text = newText;
        }

        public override string ToString()
        {
            // For id 3, text "Run", index 0, unselected this yields "MenuItem[3]: Run (Index: 0,
            // Selected: False)".
            return $"MenuItem[{Id}]: {Text} (Index: {Index}, Selected: {IsSelected})";
        }
    }
}
