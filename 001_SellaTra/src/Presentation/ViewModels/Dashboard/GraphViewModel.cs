using SellaTra.BusinessLogic.Services;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Api.Graphs;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Padding;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using SellaTra.Presentation.Models.Dashboard;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents the ViewModel for graph.
/// </summary>
public partial class GraphViewModel : ObservableObject {
    /// <summary>
    /// Gets or sets the configuration.
    /// </summary>
    [ObservableProperty]
    private GraphConfiguration _configuration;
}
