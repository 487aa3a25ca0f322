/*
 * Draws a pipe as a polyline made of two stacked strokes on one canvas: a wide black outer stroke
 * and a narrower dashed inner stroke whose color blends from ColorMin to ColorMax by density.
 * GetVisual builds both paths from Points and keeps them in fields, and AnimateTick then changes
 * those same paths, so GetVisual must run first or each tick updates paths that are not on the
 * canvas. Each tick moves the dash offset to suggest motion and re-tints both strokes from the
 * current flow and density values.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Media;
using SellaTra.Presentation.Models.Cockpit;
using SellaTra.Presentation.Parsers;
using System.Text.Json.Serialization;

namespace SellaTra.Presentation.Controls
{
    /// <summary>
    /// Represents a pipe synoptic object that can animate flow and density.
    /// </summary>
    public class Pipe : SynopticObject
    {
        public Color ColorMin { get; set; } = Colors.Turquoise;
        public Color ColorMax { get; set; } = Colors.Brown;
        public double FlowValue { get; set; } = 10;
        public double DensityValue { get; set; } = 100;
        [JsonIgnore]
        public int DensityMax { get; set; } = 100;
        [JsonIgnore]
        public int FlowMax { get; set; } = 400;
        public List<Point> Points { get; set; } = [];
        public int IdObjectStart { get; set; }
        [JsonIgnore]
        public ConditionNode? ConditionStart { get; set; }
        public int IdTagDensity { get; set; }
        public int IdTagFlow { get; set; }
        public FlowDirection Direction { get; set; }

        public bool IsRealFlow { get; set; }
        private double _offset;
        private readonly SolidColorBrush _colorBrush = new();
        private Path _innerPath = new();
        private Path _outerPath = new();
        private readonly Canvas _canvas = new();
        private Action<SynopticObject>? _onSelect;
        private Action<SynopticObject>? _onEdit;
        private string _idObjectStartExpression = "";

        public string IdObjectStartExpression
        {
            get => _idObjectStartExpression;
            set
            {
                // Parsing runs only when the text changes; if parsing throws, the exception is
                // swallowed and ConditionStart keeps its previous value.
                if (_idObjectStartExpression != value)
                {
                    _idObjectStartExpression = value;
                    try
                    {
                        var parser = new ExpressionParser(value);
                        ConditionStart = parser.Parse();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sets action handlers for selection and edit.
        /// </summary>
        /// <param name="onSelect">Action on select.</param>
        /// <param name="onEdit">Action on edit.</param>
        public void SetActions(Action<SynopticObject>? onSelect, Action<SynopticObject>? onEdit)
        {
            _onSelect = onSelect;
            _onEdit = onEdit;
        }

        private void OnCanvasPressed(object? sender, PointerPressedEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                _onEdit?.Invoke(this);
                return;
            }

            _onSelect?.Invoke(this);
        }

        /// <summary>
        /// Creates the visual representation of the pipe.
        /// </summary>
        /// <param name="onSelect">Action on select.</param>
        /// <param name="onEdit">Action on edit.</param>
        /// <returns>Visual control.</returns>
        public override Control GetVisual(Action<SynopticObject>? onSelect, Action<SynopticObject>? onEdit)
        {
            SetActions(onSelect, onEdit);
            // Density is scaled by a fixed 100 here, so a DensityValue of 50 gives a ratio of 0.5,
            // and values outside 0 to 100 are clamped to the end colors.
            double density = Math.Clamp(DensityValue / 100d, 0, 1);
            _colorBrush.Color = InterpolateColor(ColorMin, ColorMax, density);
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // With fewer than two points the geometry stays empty and the pipe draws nothing.
                if (Points.Count > 1)
                {
                    context.BeginFigure(Points[0], false);
                    for (int i = 1; i < Points.Count; i++)
                    {
                        context.LineTo(Points[i]);
                    }
                }
            }
            // Both paths share one geometry, so the 6-wide inner stroke sits centered on the
            // 8-wide outer stroke and leaves a 1-unit border on each side.
            _outerPath = new Path { Stroke = Brushes.Black, StrokeThickness = 8, Data = geometry };
            _innerPath = new Path
            {
                Stroke = _colorBrush,
                StrokeThickness = 6,
                Data = geometry,
                StrokeDashArray = [30, 1]
            };
            // Clearing lets repeated GetVisual calls reuse the same canvas without stacking old
            // paths; the inner path is added last so it draws on top.
            _canvas.Children.Clear();
            _canvas.Children.Add(_outerPath);
            _canvas.Children.Add(_innerPath);
            return _canvas;
        }

        private static Color InterpolateColor(Color min, Color max, double ratio)
        {
            // Each channel is blended linearly and truncated by the cast. For example, turquoise R
            // 64 to brown R 165 at ratio 0.5 gives 114.5, which becomes 114. Alpha is not blended,
            // so the result is always opaque.
            byte r = (byte)(min.R + (max.R - min.R) * ratio);
            byte g = (byte)(min.G + (max.G - min.G) * ratio);
            byte b = (byte)(min.B + (max.B - min.B) * ratio);
            return Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Animates the pipe (should be called on a timer).
        /// </summary>
        public void AnimateTick()
        {
            // With real flow, the offset grows by FlowValue / FlowMax, so a flow of 200 adds 0.5
            // per tick and a negative flow moves the dashes backward. Otherwise any nonzero flow
            // adds a fixed 0.5, and zero flow stops the motion.
            _offset += IsRealFlow ? (FlowValue / FlowMax) : FlowValue != 0 ? 0.5 : 0;
            _innerPath.StrokeDashOffset = _offset;
            double density = Math.Clamp(DensityValue / (double)DensityMax, 0, 1);
            _colorBrush.Color = InterpolateColor(ColorMin, ColorMax, density);
            // The outer stroke turns goldenrod while flow is nonzero and returns to black when it
            // is zero.
            _outerPath.Stroke = FlowValue != 0 ? Brushes.Goldenrod : Brushes.Black;
            _innerPath.Stroke = _colorBrush;
        }
    }
}
