using Avalonia.Controls;
using Avalonia.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Controls
{
    /// <summary>
    /// Represents a pump object that can be bound to tags and displayed visually.
    /// </summary>
    public class Pump : SynopticObject
    {

        /// <summary>
        /// Gets or sets the direction of the pump rotation.
        /// </summary>
        public PumpDirection Direction { get; set; }
        /// <summary>
        /// Gets all possible pump directions.
        /// </summary>
        public IEnumerable<PumpDirection> PumpDirections => Enum.GetValues(typeof(PumpDirection)).Cast<PumpDirection>();

        /// <summary>
        /// Specifies the rotation direction of a <see cref="Pump"/>.
        /// </summary>
        public enum PumpDirection
        {
            /// <summary>
            /// Pump rotates to the left (0°).
            /// </summary>
            Left = 0,

            /// <summary>
            /// Pump rotates to the right (180°).
            /// </summary>
            Right = 180,

            /// <summary>
            /// Pump rotates upward (90°).
            /// </summary>
            Up = 90,

            /// <summary>
            /// Pump rotates downward (270°).
            /// </summary>
            Down = 270
        }

        /// <summary>
        /// Tag id for ready state.
        /// </summary>
        public int IdTagReady { get; set; }
        /// <summary>
        /// Tag id for running state.
        /// </summary>
        public int IdTagRun { get; set; }
        /// <summary>
        /// Tag id for fault state.
        /// </summary>
        public int IdTagFault { get; set; }
        /// <summary>
        /// Tag id for frequency.
        /// </summary>
        public int IdTagFrequency { get; set; }
        /// <summary>
        /// Tag id for torque.
        /// </summary>
        public int IdTagTorque { get; set; }
        /// <summary>
        /// Tag id for status.
        /// </summary>
        public int IdTagStatus { get; set; }
        /// <summary>
        /// Tag id for error.
        /// </summary>
        public int IdTagError { get; set; }
        /// <summary>
        /// Tag id for value 1.
        /// </summary>
        public int IdTagVal1 { get; set; }
        /// <summary>
        /// Tag id for value 2.
        /// </summary>
        public int IdTagVal2 { get; set; }
        /// <summary>
        /// Tag id for value 3.
        /// </summary>
        public int IdTagVal3 { get; set; }
        /// <summary>
        /// Tag id for manual mode.
        /// </summary>
        public int IdTagManual { get; set; }

        private bool _isReady;
        private bool _isRun;
        private bool _isFault;
        private bool _isManual;
        private bool _isSelectable;

        /// <summary>
        /// Indicates if the pump is ready.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            // Raise is called on every assignment, even when the value is unchanged. The bindings
            // in GetVisual follow these properties through it.
            set { _isReady = value; Raise(nameof(IsReady)); }
        }
        /// <summary>
        /// Indicates if the pump is running.
        /// </summary>
        public bool IsRun
        {
            get => _isRun;
            set { _isRun = value; Raise(nameof(IsRun)); }
        }
        /// <summary>
        /// Indicates if the pump is in fault state.
        /// </summary>
        public bool IsFault
        {
            get => _isFault;
            set { _isFault = value; Raise(nameof(IsFault)); }
        }
        /// <summary>
        /// Indicates if the pump is in manual mode.
        /// </summary>
        public bool IsManual
        {
            get => _isManual;
            set { _isManual = value; Raise(nameof(IsManual)); }
        }
        /// <summary>
        /// Indicates if the pump is selectable.
        /// </summary>
        public bool IsSelectable
        {
            get => _isSelectable;
            set { _isSelectable = value; Raise(nameof(IsSelectable)); }
        }

        public int IdEnabled { get; set; }

        // Nueva propiedad para controlar la visibilidad
        private bool _isVisible = true;
        /// <summary>
        /// Indicates if the pump is visible.
        /// </summary>
        [JsonIgnore]
        public bool IsVisible
        {
            // This property is skipped by JSON serialisation, so a deserialised pump always starts
            // visible.
            get => _isVisible;
            set { _isVisible = value; Raise(nameof(IsVisible)); }
        }
        /// <summary>
        /// Gets or sets the name of the pump.
        /// </summary>
        public string PumpName { get; set; } = "";
        /// <summary>
        /// Gets or sets whether to show the pump name.
        /// </summary>
        public bool ShowName { get; set; } = true;

        /// <inheritdoc/>
        public override Control GetVisual(Action<SynopticObject>? onSelect, Action<SynopticObject>? onEdit)
        {
            // The size is fixed at 40 by 40 whatever the pump's own geometry.
            var pump = new PumpControl
            {
                Width = 40,
                Height = 40
            };
            // The tooltip shows Name, not PumpName.
            ToolTip.SetTip(pump, Name);

            // Each binding names this object as its Source, so it follows the pump model rather
            // than the control's DataContext. Direction, PumpName and ShowName do not call Raise,
            // so the control takes their values when bound, and later changes to them are not
            // pushed through these bindings.
            pump.Bind(PumpControl.IsReadyProperty, new Binding(nameof(IsReady)) { Source = this });
            pump.Bind(PumpControl.IsRunProperty, new Binding(nameof(IsRun)) { Source = this });
            pump.Bind(PumpControl.IsFaultProperty, new Binding(nameof(IsFault)) { Source = this });
            pump.Bind(PumpControl.IsManualProperty, new Binding(nameof(IsManual)) { Source = this });
            pump.Bind(PumpControl.IsSelectableProperty, new Binding(nameof(IsSelectable)) { Source = this });
            pump.Bind(PumpControl.DirectionProperty, new Binding(nameof(Direction)) { Source = this });
            pump.Bind(PumpControl.PumpNameProperty, new Binding(nameof(PumpName)) { Source = this });
            pump.Bind(PumpControl.ShowNameProperty, new Binding(nameof(ShowName)) { Source = this });
            pump.Bind(PumpControl.IsVisibleProperty, new Binding(nameof(IsVisible)) { Source = this });

            // IsSelected is read once when the visual is built, so a change in selection shows
            // only after GetVisual is called again.
            return new Border
            {
                BorderBrush = IsSelected ? Avalonia.Media.Brushes.Red : Avalonia.Media.Brushes.Transparent,
                BorderThickness = new Avalonia.Thickness(2),
                Child = pump
            };
        }

    }
}
