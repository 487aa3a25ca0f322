using SellaTra.Application.Services;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Presentation.ViewModels.Dashboard;

/// <summary>
/// ViewModel for the standalone graphs window that can be opened as a separate OS window.
/// Inherits all graph functionality from ProductionViewModel but can be hosted independently.
/// </summary>
public class ProductionGraphsWindowViewModel : ProductionViewModel
{
    /// <summary>
    /// Forwards all dependencies unchanged and adds no state of its own, so any change to
    /// ProductionViewModel's constructor parameters must be mirrored here for this window to keep
    /// building.
    /// </summary>
    public ProductionGraphsWindowViewModel(
        IConfigurationService configurationService,
        IDashboardService dashboardService,
        ITagService tagService,
        IFileDialogService fileDialogService,
        ICsvExportService csvExportService,
        IProjectMachineContext projectMachineContext,
        INumberFormatService numberFormatService)
        : base(configurationService, dashboardService, tagService, fileDialogService, csvExportService, projectMachineContext, numberFormatService)
    {
    }
}
