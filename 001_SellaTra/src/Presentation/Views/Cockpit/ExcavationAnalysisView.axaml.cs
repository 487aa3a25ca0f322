/*
 * Code-behind for an Avalonia view holding two LiveCharts cartesian charts, one for excavation
 * history and one for grout history. When the DataContext changes, it detaches from the old view
 * model, subscribes to the new one and merges that view model's reference series into each chart
 * after the chart's leading value series. Pointer movement over a chart is turned into the nearest
 * data index using the plot area and x-axis limits. The view model builds the tooltip text for
 * that index, and the popup is offset to sit just above the plotted point. Leaving the chart, or
 * pointing outside its plot area, clears the view model's open flag for that tooltip.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using SellaTra.Presentation.ViewModels.Cockpit;
using Avalonia;

namespace SellaTra.Presentation.Views.Cockpit
{
    public partial class ExcavationAnalysisView : UserControl
    {
        /// <summary>
        /// View model the handlers currently work with; kept so its PropertyChanged handler can be
        /// removed when the DataContext is replaced. Null whenever the DataContext is not an
        /// ExcavationAnalysisViewModel.
        /// </summary>
        private ExcavationAnalysisViewModel? _vm;

        public ExcavationAnalysisView()
        {
            InitializeComponent();

            // The previous view model's tooltip flags are cleared before unsubscribing, so it is
            // not left with a tooltip marked open after it stops being shown.
            DataContextChanged += (_, _) =>
            {
                if (_vm is not null)
                {
                    _vm.IsExcavationHistoryTooltipOpen = false;
                    _vm.IsGroutHistoryTooltipOpen = false;
                    _vm.PropertyChanged -= OnViewModelPropertyChanged;
                }

                _vm = DataContext as ExcavationAnalysisViewModel;
                if (_vm is null)
                {
                    return;
                }

                _vm.PropertyChanged += OnViewModelPropertyChanged;
                // Both charts are rebuilt right away because the reference series may already be
                // set, and no change notification would arrive for them.
                ApplyExcavationSeries(_vm);
                ApplyGroutSeries(_vm);
            };
        }

        private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_vm is null)
            {
                return;
            }

            // Only the two reference-series properties trigger a rebuild; every other property
            // change is ignored here.
            switch (e.PropertyName)
            {
                case nameof(ExcavationAnalysisViewModel.ExcavationReferenceSeries):
                    ApplyExcavationSeries(_vm);
                    break;
                case nameof(ExcavationAnalysisViewModel.GroutReferenceSeries):
                    ApplyGroutSeries(_vm);
                    break;
            }
        }

        private void ApplyExcavationSeries(ExcavationAnalysisViewModel vm)
        {
            // The first two series already on the excavation chart are kept as its value series;
            // the first one on the grout chart is kept for that chart.
            ApplyChartSeries(ExcavationChart, vm.ExcavationReferenceSeries, 2);
        }

        private void ApplyGroutSeries(ExcavationAnalysisViewModel vm)
        {
            ApplyChartSeries(GroutChart, vm.GroutReferenceSeries, 1);
        }

        /// <summary>
        /// Rebuilds chart.Series as its first valueSeriesCount series followed by the given
        /// reference series. Earlier reference series are dropped because only the leading series
        /// are kept; for example, [A, B, R1, R2] with new references [R3] and a count of 2 becomes
        /// [A, B, R3]. If the chart holds fewer series than the count, it is left unchanged.
        /// </summary>
        private static void ApplyChartSeries(
            LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart,
            System.Collections.Generic.IEnumerable<LiveChartsCore.ISeries> referenceSeries,
            int valueSeriesCount)
        {
            // ToList copies the leading series before chart.Series is replaced, so the new list
            // does not depend on the old collection.
            var valueSeries = chart.Series.Take(valueSeriesCount).ToList();
            if (valueSeries.Count != valueSeriesCount)
            {
                return;
            }

            var allSeries = new System.Collections.Generic.List<LiveChartsCore.ISeries>(valueSeries);
            allSeries.AddRange(referenceSeries);
            chart.Series = allSeries;
        }

        private void ExcavationChart_OnPointerMoved(object? sender, PointerEventArgs e)
        {
            if (_vm is null || sender is not LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart)
            {
                return;
            }

            var position = e.GetPosition(chart);
            if (!TryGetExcavationHistoryIndex(chart, position, out var index))
            {
                CloseExcavationHistoryTooltip();
                return;
            }

            // Blank or whitespace text means there is nothing to show, and the tooltip is closed.
            var tooltipText = _vm.BuildExcavationHistoryTooltipText(index);
            if (string.IsNullOrWhiteSpace(tooltipText))
            {
                CloseExcavationHistoryTooltip();
                return;
            }

            // Text is set before the open flag, and the popup is positioned after opening, once
            // its content is known.
            _vm.ExcavationHistoryTooltipText = tooltipText;
            _vm.IsExcavationHistoryTooltipOpen = true;
            PlaceExcavationHistoryTooltip(chart, index);
        }

        private void ExcavationChart_OnPointerExited(object? sender, PointerEventArgs e)
        {
            CloseExcavationHistoryTooltip();
        }

        /// <summary>
        /// Maps the pointer's x position inside the plot area linearly onto the x-axis range, then
        /// rounds to the nearest index. With no axis limits and 5 values, the range is -0.5 to 4.5.
        /// A pointer at 30% of the width gives -0.5 + 0.3 × 5 = 1.0 and index 1. At 45% it gives
        /// 1.75, which rounds to index 2.
        /// </summary>
        private bool TryGetExcavationHistoryIndex(
            LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart,
            Point pointerPosition,
            out int index)
        {
            index = -1;
            // The length of ExcavationBeltScale1Values is used as the number of x positions on
            // this chart.
            if (_vm is null || _vm.ExcavationBeltScale1Values.Count == 0)
            {
                return false;
            }

            var drawArea = chart.CoreChart.DrawMarginLocation;
            var drawSize = chart.CoreChart.DrawMarginSize;
            if (drawSize.Width <= 0 || drawSize.Height <= 0)
            {
                return false;
            }

            var localX = pointerPosition.X - drawArea.X;
            var localY = pointerPosition.Y - drawArea.Y;
            // A pointer over the axis labels or margins falls outside the plot area and returns
            // false, which closes the tooltip.
            if (localX < 0 || localX > drawSize.Width || localY < 0 || localY > drawSize.Height)
            {
                return false;
            }

            var xAxis = chart.XAxes.FirstOrDefault();
            if (xAxis is null)
            {
                return false;
            }

            // Without explicit limits, each index gets a slot of width 1 centred on it, from -0.5
            // to count - 0.5.
            var min = xAxis.MinLimit ?? -0.5;
            var max = xAxis.MaxLimit ?? (_vm.ExcavationBeltScale1Values.Count - 0.5);
            if (max <= min)
            {
                return false;
            }

            var dataX = min + ((localX / drawSize.Width) * (max - min));
            // Floor(x + 0.5) always rounds a half upward, unlike Math.Round's default banker's
            // rounding.
            var nearestIndex = (int)Math.Floor(dataX + 0.5);
            // Explicit axis limits can extend past the data, so indices outside the list are
            // rejected.
            if (nearestIndex < 0 || nearestIndex >= _vm.ExcavationBeltScale1Values.Count)
            {
                return false;
            }

            index = nearestIndex;
            return true;
        }

        /// <summary>
        /// Converts the data point at the index back into pixel coordinates and offsets the popup
        /// so it sits centred above that point.
        /// </summary>
        private void PlaceExcavationHistoryTooltip(
            LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart,
            int index)
        {
            // Both belt lists must hold the index, because the point's height is the larger of the
            // two values.
            if (_vm is null || index < 0 || index >= _vm.ExcavationBeltScale1Values.Count || index >= _vm.ExcavationBeltScale2Values.Count)
            {
                return;
            }

            var drawArea = chart.CoreChart.DrawMarginLocation;
            var drawSize = chart.CoreChart.DrawMarginSize;
            if (drawSize.Width <= 0 || drawSize.Height <= 0)
            {
                return;
            }

            var xAxis = chart.XAxes.FirstOrDefault();
            var yAxis = chart.YAxes.FirstOrDefault();
            if (xAxis is null || yAxis is null)
            {
                return;
            }

            double xMin = xAxis.MinLimit ?? -0.5;
            double xMax = xAxis.MaxLimit ?? (_vm.ExcavationBeltScale1Values.Count - 0.5);
            double yMin = yAxis.MinLimit ?? 0;
            // With no explicit y limit, yMax is the larger value at this index, floored at 1. The
            // point then maps to the top of the plot; for example, values 3 and 7 give yMax 7 and
            // normalizedY 1.
            double yMax = yAxis.MaxLimit ?? Math.Max(Math.Max(_vm.ExcavationBeltScale1Values[index], _vm.ExcavationBeltScale2Values[index]), 1);
            if (xMax <= xMin || yMax <= yMin)
            {
                return;
            }

            // Inverse of the index mapping. With limits -0.5 to 4.5, index 1 is at 0.3 of the plot
            // width from drawArea.X.
            var px = drawArea.X + ((index - xMin) / (xMax - xMin)) * drawSize.Width;
            var normalizedY = Math.Clamp((Math.Max(_vm.ExcavationBeltScale1Values[index], _vm.ExcavationBeltScale2Values[index]) - yMin) / (yMax - yMin), 0, 1);
            // Screen y grows downward, so the normalized height is flipped. The clamp keeps the
            // point inside the plot even when the value lies outside the axis limits.
            var py = drawArea.Y + ((1 - normalizedY) * drawSize.Height);

            // Measuring with a 480-wide, unbounded-height constraint gives a DesiredSize before
            // the popup has been arranged. Arranged Bounds are preferred, and fixed fallbacks are
            // used when neither size is known.
            ExcavationHistoryTooltipBorder.Measure(new Size(480, double.PositiveInfinity));
            var tooltipWidth = ExcavationHistoryTooltipBorder.Bounds.Width > 0
                ? ExcavationHistoryTooltipBorder.Bounds.Width
                : (ExcavationHistoryTooltipBorder.DesiredSize.Width > 0 ? ExcavationHistoryTooltipBorder.DesiredSize.Width : 260);
            var tooltipHeight = ExcavationHistoryTooltipBorder.Bounds.Height > 0
                ? ExcavationHistoryTooltipBorder.Bounds.Height
                : (ExcavationHistoryTooltipBorder.DesiredSize.Height > 0 ? ExcavationHistoryTooltipBorder.DesiredSize.Height : 210);

            // Centres the tooltip horizontally on the point and clamps it within the chart's
            // width. If the tooltip is wider than the chart, the upper bound becomes 0 and it
            // starts at the left edge.
            var tooltipX = Math.Clamp(px - (tooltipWidth / 2), 0, Math.Max(0, chart.Bounds.Width - tooltipWidth));
            // Places the tooltip 12 pixels above the point. Near the top it is clamped to 0, and
            // it may then overlap the point.
            var tooltipY = Math.Max(0, py - tooltipHeight - 12);

            // With a top-left anchor and bottom-right gravity, the offsets act as the popup's
            // top-left position measured from the anchor's top-left corner.
            ExcavationHistoryPopup.PlacementAnchor = PopupAnchor.TopLeft;
            ExcavationHistoryPopup.PlacementGravity = PopupGravity.BottomRight;
            ExcavationHistoryPopup.HorizontalOffset = tooltipX;
            ExcavationHistoryPopup.VerticalOffset = tooltipY;
        }

        /// <summary>
        /// Only the open flag is cleared; the last tooltip text stays on the view model.
        /// </summary>
        private void CloseExcavationHistoryTooltip()
        {
            if (_vm is null)
            {
                return;
            }

            _vm.IsExcavationHistoryTooltipOpen = false;
        }

        /// <summary>
        /// Same flow as the excavation chart, but driven by the single GroutChartValues list.
        /// </summary>
        private void GroutChart_OnPointerMoved(object? sender, PointerEventArgs e)
        {
            if (_vm is null || sender is not LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart)
            {
                return;
            }

            var position = e.GetPosition(chart);
            if (!TryGetGroutHistoryIndex(chart, position, out var index))
            {
                CloseGroutHistoryTooltip();
                return;
            }

            var tooltipText = _vm.BuildGroutHistoryTooltipText(index);
            if (string.IsNullOrWhiteSpace(tooltipText))
            {
                CloseGroutHistoryTooltip();
                return;
            }

            _vm.GroutHistoryTooltipText = tooltipText;
            _vm.IsGroutHistoryTooltipOpen = true;
            PlaceGroutHistoryTooltip(chart, index);
        }

        private void GroutChart_OnPointerExited(object? sender, PointerEventArgs e)
        {
            CloseGroutHistoryTooltip();
        }

        /// <summary>
        /// Same pointer-to-index mapping as TryGetExcavationHistoryIndex, using the length of
        /// GroutChartValues.
        /// </summary>
        private bool TryGetGroutHistoryIndex(
            LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart,
            Point pointerPosition,
            out int index)
        {
            index = -1;
            if (_vm is null || _vm.GroutChartValues.Count == 0)
            {
                return false;
            }

            var drawArea = chart.CoreChart.DrawMarginLocation;
            var drawSize = chart.CoreChart.DrawMarginSize;
            if (drawSize.Width <= 0 || drawSize.Height <= 0)
            {
                return false;
            }

            var localX = pointerPosition.X - drawArea.X;
            var localY = pointerPosition.Y - drawArea.Y;
            if (localX < 0 || localX > drawSize.Width || localY < 0 || localY > drawSize.Height)
            {
                return false;
            }

            var xAxis = chart.XAxes.FirstOrDefault();
            if (xAxis is null)
            {
                return false;
            }

            var min = xAxis.MinLimit ?? -0.5;
            var max = xAxis.MaxLimit ?? (_vm.GroutChartValues.Count - 0.5);
            if (max <= min)
            {
                return false;
            }

            var dataX = min + ((localX / drawSize.Width) * (max - min));
            var nearestIndex = (int)Math.Floor(dataX + 0.5);
            if (nearestIndex < 0 || nearestIndex >= _vm.GroutChartValues.Count)
            {
                return false;
            }

            index = nearestIndex;
            return true;
        }

        private void PlaceGroutHistoryTooltip(
            LiveChartsCore.SkiaSharpView.Avalonia.CartesianChart chart,
            int index)
        {
            if (_vm is null || index < 0 || index >= _vm.GroutChartValues.Count)
            {
                return;
            }

            var drawArea = chart.CoreChart.DrawMarginLocation;
            var drawSize = chart.CoreChart.DrawMarginSize;
            if (drawSize.Width <= 0 || drawSize.Height <= 0)
            {
                return;
            }

            var xAxis = chart.XAxes.FirstOrDefault();
            var yAxis = chart.YAxes.FirstOrDefault();
            if (xAxis is null || yAxis is null)
            {
                return;
            }

            double xMin = xAxis.MinLimit ?? -0.5;
            double xMax = xAxis.MaxLimit ?? (_vm.GroutChartValues.Count - 0.5);
            double yMin = yAxis.MinLimit ?? 0;
            // With no explicit y limit, the top of the range is this point's own value or 1,
            // whichever is larger.
            double yMax = yAxis.MaxLimit ?? Math.Max(_vm.GroutChartValues[index], 1);
            if (xMax <= xMin || yMax <= yMin)
            {
                return;
            }

            var px = drawArea.X + ((index - xMin) / (xMax - xMin)) * drawSize.Width;
            var normalizedY = Math.Clamp((_vm.GroutChartValues[index] - yMin) / (yMax - yMin), 0, 1);
            var py = drawArea.Y + ((1 - normalizedY) * drawSize.Height);

            GroutHistoryTooltipBorder.Measure(new Size(480, double.PositiveInfinity));
            var tooltipWidth = GroutHistoryTooltipBorder.Bounds.Width > 0
                ? GroutHistoryTooltipBorder.Bounds.Width
                : (GroutHistoryTooltipBorder.DesiredSize.Width > 0 ? GroutHistoryTooltipBorder.DesiredSize.Width : 260);
            // The fallback height is 110 here, against 210 for the excavation tooltip.
            var tooltipHeight = GroutHistoryTooltipBorder.Bounds.Height > 0
                ? GroutHistoryTooltipBorder.Bounds.Height
                : (GroutHistoryTooltipBorder.DesiredSize.Height > 0 ? GroutHistoryTooltipBorder.DesiredSize.Height : 110);

            var tooltipX = Math.Clamp(px - (tooltipWidth / 2), 0, Math.Max(0, chart.Bounds.Width - tooltipWidth));
            var tooltipY = Math.Max(0, py - tooltipHeight - 12);

            GroutHistoryPopup.PlacementAnchor = PopupAnchor.TopLeft;
            GroutHistoryPopup.PlacementGravity = PopupGravity.BottomRight;
            GroutHistoryPopup.HorizontalOffset = tooltipX;
            GroutHistoryPopup.VerticalOffset = tooltipY;
        }

        /// <summary>
        /// Clears the grout tooltip's open flag and leaves its text in place.
        /// </summary>
        private void CloseGroutHistoryTooltip()
        {
            if (_vm is null)
            {
                return;
            }

            _vm.IsGroutHistoryTooltipOpen = false;
        }
    }
}
