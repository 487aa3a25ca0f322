/*
 * Tracks a reload flag and message, raising property-change notifications. BeginReload and
 * EndReload bracket each reload.
 */
using System.ComponentModel;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IApplicationReloadState : INotifyPropertyChanged
    {
        bool IsReloading { get; }
        string Message { get; }

        void BeginReload(string message);

        void EndReload();
    }
}
