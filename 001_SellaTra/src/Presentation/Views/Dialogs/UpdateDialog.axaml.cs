using Avalonia.Controls;
using SellaTra.Presentation.ViewModels.Dialogs;

namespace SellaTra.Presentation.Views.Dialogs;

public partial class UpdateDialog : UserControl
{
    /// <summary>
    /// Set once in the constructor and also used as the DataContext, so markup bindings and callers
    /// share one instance.
    /// </summary>
    public UpdateConfirmViewModel ViewModel { get; }

    public UpdateDialog(string currentVersion, string newVersion)
    {
        InitializeComponent();
        ViewModel = new UpdateConfirmViewModel { CurrentVersion = currentVersion, NewVersion = newVersion };
        // Assigned after InitializeComponent so the controls loaded from markup bind to these
        // versions.
        DataContext = ViewModel;
    }
}
