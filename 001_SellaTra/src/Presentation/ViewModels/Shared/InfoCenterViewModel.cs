using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Messages.InfoCenter;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Presentation.ViewModels.Shared;

/// <summary>
/// The info centre popup: the messages of <see cref="IInfoCenterService"/>, newest first, filtered
/// by category (index 0 shows all), with read/dismiss actions. Close asks the shell to hide the popup.
/// </summary>
public partial class InfoCenterViewModel : ViewModelBase
{
    private readonly IInfoCenterService _infoCenterService;

    public event EventHandler? CloseRequested;

    /// <summary>Tab captions; index 0 is "All", then one per <see cref="InfoCategory"/>.</summary>
    public IReadOnlyList<string> Categories { get; } =
        ["All", .. Enum.GetNames<InfoCategory>()];

    public ObservableCollection<InfoMessage> Messages { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedCategory))]
    private int _selectedCategoryIndex;

    [ObservableProperty]
    private int _unreadCount;

    public bool HasMessages => Messages.Count > 0;

    public InfoCategory? SelectedCategory
        => SelectedCategoryIndex > 0 ? (InfoCategory)(SelectedCategoryIndex - 1) : null;

    public InfoCenterViewModel(IInfoCenterService infoCenterService)
    {
        _infoCenterService = infoCenterService;
        _infoCenterService.MessagesChanged += OnServiceChanged;
        _infoCenterService.CountsChanged += OnServiceChanged;
        Refresh();
    }

    partial void OnSelectedCategoryIndexChanged(int value) => Refresh();

    [RelayCommand]
    private void MarkAsRead(InfoMessage message) => _infoCenterService.MarkAsRead(message.Id);

    [RelayCommand]
    private void Dismiss(InfoMessage message) => _infoCenterService.Dismiss(message.Id);

    [RelayCommand]
    private void MarkAllAsRead() => _infoCenterService.MarkAllAsRead(SelectedCategory);

    [RelayCommand]
    private void ClearAll() => _infoCenterService.Clear(SelectedCategory);

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Producers may publish from any thread; the lists are rebuilt on the UI thread.
    /// </summary>
    private void OnServiceChanged(object? sender, EventArgs e)
    {
        if (Dispatcher.UIThread.CheckAccess())
            Refresh();
        else
            Dispatcher.UIThread.Post(Refresh);
    }

    private void Refresh()
    {
        Messages.Clear();
        foreach (var message in _infoCenterService.GetAll(SelectedCategory))
            Messages.Add(message);

        UnreadCount = _infoCenterService.TotalUnread;
        OnPropertyChanged(nameof(HasMessages));
    }

    public override void Dispose()
    {
        _infoCenterService.MessagesChanged -= OnServiceChanged;
        _infoCenterService.CountsChanged -= OnServiceChanged;
        base.Dispose();
    }
}
