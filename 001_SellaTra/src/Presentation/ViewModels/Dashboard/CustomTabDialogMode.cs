/*
 * Two dialog modes; Create is zero and therefore the default when no mode is set.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.ViewModels;

namespace SellaTra.Presentation.ViewModels.Dashboard
{
    public enum CustomTabDialogMode
    {
        Create,
        Rename,
    }
}
