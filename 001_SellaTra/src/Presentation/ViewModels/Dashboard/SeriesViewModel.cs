/*
 * Wraps a chart series and its display brush so views can bind to the series name and toggle its
 * visibility, writing visibility straight through to the series.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using Avalonia.Media;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    public partial class SeriesViewModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public Series property that raises change notification.
        /// </summary>
        [ObservableProperty]
        private ISeries _series;

        [ObservableProperty]
        private SolidColorBrush _colorBrush;

        public string Name => Series.Name ?? string.Empty;

        public bool IsVisible
        {
            get => Series.IsVisible;
            set
            {
                // Skips redundant writes and notifications when the value is unchanged.
                if (Series.IsVisible != value)
                {
                    Series.IsVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public SeriesViewModel(ISeries series, SolidColorBrush colorBrush)
        {
            _series = series;
            _colorBrush = colorBrush;
        }
    }
}
