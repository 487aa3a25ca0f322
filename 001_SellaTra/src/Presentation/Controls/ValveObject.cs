/*
 * Model for a valve placed on a synoptic view. It holds a valve type, a close position, PLC tag
 * ids and three state flags. Each flag setter calls Raise so bound visuals update. GetVisual
 * builds a fresh ValveControl and binds its four styled properties to this object. It then wraps
 * the control in a Border whose red or transparent brush is taken from IsSelected at the moment of
 * the call. That means a selection change is only shown on a visual created after it.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Data;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaTra.Presentation.Controls
{
    public class ValveObject : SynopticObject
    {
        // --- Enumerations ---
        public enum ValveClosePosition { Vertical = 0, Horizontal = 90 }
        public enum ValveMode { Manual, Automatic }
        public enum ValveType { TwoWay, ThreeWay }

        // --- Properties ---
        public ValveType Type { get; set; }
        /// <summary>
        /// ValveControl casts this value to int and uses it as a rotation angle in degrees.
        /// </summary>
        public ValveClosePosition ClosePosition { get; set; }
        /// <summary>
        /// Enumerates every ValveClosePosition value, building a new array on each read.
        /// </summary>
        public IEnumerable<ValveClosePosition> ClosePositions => Enum.GetValues<ValveClosePosition>();
        // --- PLC bools ---
        private bool _isOpen;
        private bool _isClose;
        private bool _isFault;

        public int IdTagOpen { get; set; }
        public int IdTagClose { get; set; }
        public int IdTagFault { get; set; }
        public int IdTagStatus { get; set; }
        public int IdTagProp { get; set; }
        public bool IsIo { get; set; }


        /// <summary>
        /// The setter raises the change notification even when the new value equals the old one.
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;
                Raise(nameof(IsOpen));  // INPC for binding
            }
        }


        public bool IsClose
        {
            get => _isClose;
            set
            {
                _isClose = value;
                Raise(nameof(IsClose));
            }
        }

        public bool IsFault
        {
            get => _isFault;
            set
            {
                _isFault = value;
                Raise(nameof(IsFault));
            }
        }
        public override Control GetVisual(Action<SynopticObject> onSelect, Action<SynopticObject> onEdit)
        {
            var valve = new ValveControl();
            // The tooltip text is Name as read here, not a binding.
            ToolTip.SetTip(valve, Name);   // show on hover

            // Each binding uses this object as its Source, so raised notifications for IsOpen,
            // IsClose and IsFault reach the control and trigger its redraw.
            valve.Bind(ValveControl.IsOpenProperty, new Binding(nameof(IsOpen)) { Source = this });
            valve.Bind(ValveControl.IsCloseProperty, new Binding(nameof(IsClose)) { Source = this });
            valve.Bind(ValveControl.IsFaultProperty, new Binding(nameof(IsFault)) { Source = this });
            valve.Bind(ValveControl.ClosePositionProperty, new Binding(nameof(ClosePosition)) { Source = this });

            // Wrap it in a Border that shows the selection
            return new Border
            {
                BorderBrush = IsSelected ? Brushes.Red : Brushes.Transparent,
                BorderThickness = new Thickness(2),
                Child = valve,
            };
        }
    }
}
