/*
 * Contract for running work that may hit an Azure SQL firewall block and then updating the
 * firewall.
 */
using System;
using System.Threading.Tasks;

namespace SellaTra.Application.Services.Interfaces
{
    public interface IFirewallRetryService
    {
        Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> operation, string context);
        Task ExecuteWithoutRetryAsync(Func<Task> operation, string context);
        bool IsFirewallException(Exception ex);
    }
}
