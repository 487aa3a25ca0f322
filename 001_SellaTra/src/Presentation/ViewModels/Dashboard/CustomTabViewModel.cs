using SellaTra.BusinessLogic.Services;
using SellaTra.Presentation.Extensions;
using SellaTra.Presentation.Models.Api;
using SellaTra.Presentation.Models.Api.Graphs;
using SellaTra.Presentation.Models.Dashboard;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore.SkiaSharpView;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System.Text.Json;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// Represents the ViewModel for a custom tab, managing graphs, data sources, and settings.
/// </summary>
public partial class CustomTabViewModel : ObservableObject {
    /// <summary>
    /// Gets or sets the selected graph.
    /// </summary>
    [ObservableProperty]
    private GraphViewModel? _selectedGraph;
    /// <summary>
    /// Gets the store selected graph tags command.
    /// </summary>
    public IAsyncRelayCommand StoreSelectedGraphTagsCommand { get; }
}
