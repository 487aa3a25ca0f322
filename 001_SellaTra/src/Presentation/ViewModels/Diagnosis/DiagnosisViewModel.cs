using System.Collections;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models.Admin;
using SellaTra.Presentation.Models.Diagnosis;

namespace SellaTra.Presentation.ViewModels.Diagnosis;

/// <summary>
/// The Diagnosis page: a left menu of its sub-pages and the release conditions of the selected
/// machine. "Release conditions" lists, per configuration, one row per configured level (master,
/// 3, 2, 1) and the physical IO row; "Release status" lists one IO row per configuration. The rows
/// take their lights from the project-tags snapshot, polled while the page is shown.
/// </summary>
public partial class DiagnosisViewModel : ViewModelBase
{
    /// <summary>Levels from the top of the chain down: 4 is the master condition.</summary>
    private static readonly int[] Levels = [4, 3, 2, 1];

    private readonly IServiceProvider _serviceProvider;
    private readonly IReleaseConfigurationService _releaseConfigurationService;
    private readonly IProjectMachineContext _projectMachineContext;
    private readonly IProjectTagsService _projectTagsService;
    private readonly ILogger<DiagnosisViewModel> _logger;

    [ObservableProperty]
    private MenuItemViewModel? _selectedMenuItem;

    /// <summary>The sub-page the selected menu item shows.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CurrentRows))]
    private DiagnosisConfigPageType? _currentPage;

    [ObservableProperty]
    private bool _isLoading;

    public DiagnosisViewModel(
        IServiceProvider serviceProvider,
        IReleaseConfigurationService releaseConfigurationService,
        IProjectMachineContext projectMachineContext,
        IProjectTagsService projectTagsService,
        ILogger<DiagnosisViewModel> logger)
    {
        _serviceProvider = serviceProvider;
        _releaseConfigurationService = releaseConfigurationService;
        _projectMachineContext = projectMachineContext;
        _projectTagsService = projectTagsService;
        _logger = logger;

        MenuItems.Add(new MenuItemViewModel((int)DiagnosisConfigPageType.ReleaseConditions, "Release conditions", 0));
        MenuItems.Add(new MenuItemViewModel((int)DiagnosisConfigPageType.ReleaseStatus, "Release status", 1));
        SelectedMenuItem = MenuItems[0];
    }

    public ObservableCollection<MenuItemViewModel> MenuItems { get; } = new();

    /// <summary>Level rows of every configuration, physical IO rows included.</summary>
    public ObservableCollection<LevelDataViewModel> LevelRows { get; } = new();

    /// <summary>One IO row per configuration.</summary>
    public ObservableCollection<IoViewModel> IoRows { get; } = new();

    /// <summary>The rows of the current sub-page.</summary>
    public IEnumerable CurrentRows => CurrentPage == DiagnosisConfigPageType.ReleaseStatus ? IoRows : LevelRows;

    partial void OnSelectedMenuItemChanged(MenuItemViewModel? value)
    {
        foreach (var item in MenuItems)
            item.SetSelected(ReferenceEquals(item, value));
        CurrentPage = value is null ? null : (DiagnosisConfigPageType)value.Id;
    }

    /// <summary>
    /// Loads the release conditions of the selected project and machine, builds the rows and
    /// starts polling the project tags. Runs each time the page is shown.
    /// </summary>
    public async Task LoadAsync()
    {
        await LeaveAsync();
        var machineCode = _projectMachineContext.SelectedMachineCode;
        if (string.IsNullOrEmpty(machineCode)) return;

        IsLoading = true;
        try
        {
            var configurations = await _releaseConfigurationService.GetReleaseConfigurationAsync(
                _projectMachineContext.GetCurrentProjectCode(), machineCode);

            foreach (var config in configurations)
            {
                foreach (var level in Levels.Where(l => ConditionId(config, l) > 0))
                {
                    var row = ActivatorUtilities.CreateInstance<LevelDataViewModel>(_serviceProvider, machineCode);
                    row.Initialize(config, level);
                    LevelRows.Add(row);
                }

                // Level 0 has no condition of its own: the row is the physical IO itself.
                var ioLevel = ActivatorUtilities.CreateInstance<LevelDataViewModel>(_serviceProvider, machineCode);
                ioLevel.Initialize(config, 0, physicalIo: true);
                LevelRows.Add(ioLevel);

                var io = ActivatorUtilities.CreateInstance<IoViewModel>(_serviceProvider, machineCode);
                io.Initialize(config);
                IoRows.Add(io);
            }

            await _projectTagsService.StartBackgroundRefreshAsync(machineCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Loading the release conditions of {MachineCode} failed", machineCode);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>Stops the polling and disposes the rows; runs when the page is left.</summary>
    public async Task LeaveAsync()
    {
        await _projectTagsService.StopBackgroundRefreshAsync();
        foreach (var row in LevelRows) row.Dispose();
        foreach (var row in IoRows) row.Dispose();
        LevelRows.Clear();
        IoRows.Clear();
    }

    private static int ConditionId(ReleaseDataConfiguration config, int level) => level switch
    {
        1 => config.IoConditionID1,
        2 => config.IoConditionID2,
        3 => config.IoConditionID3,
        _ => config.IoConditionIDMaster
    };

    public override void Dispose()
    {
        _ = LeaveAsync();
        base.Dispose();
    }
}
