/*
 * Draws a 30×30 valve symbol from two triangles that meet at the centre point (15,15) plus a small
 * circle on that point. Four styled properties (open, closed, fault, close position) drive the
 * look. Each property is observed, and any change re-runs UpdateVisual, which recolours the
 * triangles and rotates the whole canvas about its centre. Avalonia's GetObservable emits the
 * current value on subscribe, so UpdateVisual also runs once during construction. That first run
 * replaces the grey gradient on the triangles; only the centre circle keeps the gradient.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using System;
using System.Collections.Generic;
using Avalonia;

using Avalonia.Media;

namespace SellaTra.Presentation.Controls
{
    public class ValveControl : UserControl
    {
        public static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<ValveControl, bool>(nameof(IsOpen));

        public static readonly StyledProperty<bool> IsCloseProperty =
            AvaloniaProperty.Register<ValveControl, bool>(nameof(IsClose));

        public static readonly StyledProperty<bool> IsFaultProperty =
            AvaloniaProperty.Register<ValveControl, bool>(nameof(IsFault));

        /// <summary>
        /// Defaults to Vertical (0), so a valve with no bound position starts unrotated.
        /// </summary>
        public static readonly StyledProperty<ValveObject.ValveClosePosition> ClosePositionProperty =
            AvaloniaProperty.Register<ValveControl, ValveObject.ValveClosePosition>(nameof(ClosePosition), ValveObject.ValveClosePosition.Vertical);

        public bool IsOpen
        {
            get => GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }
        public bool IsClose
        {
            get => GetValue(IsCloseProperty);
            set => SetValue(IsCloseProperty, value);
        }
        public bool IsFault
        {
            get => GetValue(IsFaultProperty);
            set => SetValue(IsFaultProperty, value);
        }
        public ValveObject.ValveClosePosition ClosePosition
        {
            get => GetValue(ClosePositionProperty);
            set => SetValue(ClosePositionProperty, value);
        }

        /// <summary>
        /// These shapes are kept as fields so UpdateVisual can recolour the triangles and rotate
        /// the canvas after construction.
        /// </summary>
        private readonly Polygon _top, _bottom;
        private readonly Canvas _canvas;
        private readonly Ellipse _center;

        public ValveControl()
        {
            // The control size matches the 30×30 canvas, so the centre of the control is the point
            // (15,15) where the triangles meet.
            Width = 30;
            Height = 30;

            // Default grey gradient
            var greyGradient = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative)
            };
            // The stops run top to bottom, from near white through mid grey to dark grey, giving a
            // shaded look.
            greyGradient.GradientStops.Add(new GradientStop(Color.Parse("#fefefe"), 0.00));
            greyGradient.GradientStops.Add(new GradientStop(Color.Parse("#d0d0d0"), 0.45));
            greyGradient.GradientStops.Add(new GradientStop(Color.Parse("#a0a0a0"), 0.55));
            greyGradient.GradientStops.Add(new GradientStop(Color.Parse("#707070"), 1.00));

            // Canvas layout
            _canvas = new Canvas
            {
                Width = 30,
                Height = 30
            };

            // Top Triangle
            _top = new Polygon
            {
                Points = new List<Point>
                {
                    new Point(5, 0),
                    new Point(25, 0),
                    new Point(15, 15)
                },
                Fill = greyGradient,
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };

            // Bottom Triangle
            _bottom = new Polygon
            {
                Points = new List<Point>
                {
                    new Point(5, 30),
                    new Point(25, 30),
                    new Point(15, 15)
                },
                Fill = greyGradient,
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };

            // Center ellipse
            _center = new Ellipse
            {
                Width = 10,
                Height = 10,
                Fill = greyGradient,
                Stroke = Brushes.Black,
                StrokeThickness = 1
            };

            // Add children
            _canvas.Children.Add(_top);
            _canvas.Children.Add(_bottom);
            // A 10×10 ellipse placed at (10,10) is centred on (15,15), the shared tip of the two
            // triangles.
            Canvas.SetLeft(_center, 10);
            Canvas.SetTop(_center, 10);
            _canvas.Children.Add(_center);

            Content = _canvas;

            // Update visuals when property changes
            this.GetObservable(IsOpenProperty).Subscribe(_ => UpdateVisual());
            // Every property triggers the same full recompute, so colour and rotation always
            // reflect all four values together.
            this.GetObservable(IsCloseProperty).Subscribe(_ => UpdateVisual());
            this.GetObservable(IsFaultProperty).Subscribe(_ => UpdateVisual());
            this.GetObservable(ClosePositionProperty).Subscribe(_ => UpdateVisual());
        }

        /// <summary>
        /// Colour precedence is fault, then open, then neither, so a valve that is both open and
        /// faulted is red. Rotation starts at the ClosePosition value in degrees. Open adds 90, and
        /// a valve that is not open, not closed and not faulted adds 45. Examples: Horizontal and
        /// open gives 90+90=180, green; Vertical with all flags false gives 45, grey; Vertical and
        /// closed gives 0, grey.
        /// </summary>
        private void UpdateVisual()
        {
            var color = IsFault ? Brushes.Red
                      : IsOpen ? Brushes.Green
                        : Brushes.Gray;

            _top.Fill = color;
            _bottom.Fill = color;

            // The enum's numeric values are 0 and 90, so the cast yields the base angle in degrees
            // directly.
            double rotate = (int)ClosePosition;
            if (IsOpen)
                rotate += 90;
            else if (!IsOpen && !IsFault && !IsClose)
                rotate += 45;

            _canvas.RenderTransform = new RotateTransform(rotate);
            // A relative origin of (0.5,0.5) makes the rotation pivot on the centre circle instead
            // of the top-left corner.
            _canvas.RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative);
        }
    }
}
