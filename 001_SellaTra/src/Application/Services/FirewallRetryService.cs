/*
 * Runs database work, and when it fails with an error that looks like an Azure SQL firewall block,
 * tries to open the firewall for the signed-in user. Both execute methods filter exceptions
 * through IsFirewallException and then call TryUpdateFirewallAsync. That method takes the username
 * from the auth service, gets the current public IP from the firewall service and requests a rule
 * update. A timestamp guarded by a lock and shared across calls allows at most one successful
 * update in any ten-second window.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services
{
    public class FirewallRetryService : IFirewallRetryService
    {
        private readonly IAuthService _authService;
        private readonly IAzureFirewallService _firewallService;
        private readonly IInfoCenterService _infoCenterService;
        private readonly ILogger<FirewallRetryService> _logger;
        
        /// <summary>
        /// Null until the first success and set only after a successful update, so failed attempts
        /// never start the throttle window.
        /// </summary>
        private DateTime? _lastFirewallUpdate;
        private const int MinSecondsBetweenUpdates = 10;
        private readonly object _updateLock = new object();

        public FirewallRetryService(
            IAuthService authService, 
            IAzureFirewallService firewallService, 
            IInfoCenterService infoCenterService, 
            ILogger<FirewallRetryService> logger)
        {
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _firewallService = firewallService ?? throw new ArgumentNullException(nameof(firewallService));
            _infoCenterService = infoCenterService ?? throw new ArgumentNullException(nameof(infoCenterService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Runs the operation at most twice. The first matching failure triggers a firewall update,
        /// and the operation is called again only if that update reports success. A second failure
        /// of any kind propagates. If the update fails or is throttled, the original exception is
        /// rethrown. Exceptions the filter rejects pass straight through.
        /// </summary>
        public async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> operation, string context)
        {
            try
            {
                return await operation();
            }
            catch (Exception ex) when (IsFirewallException(ex))
            {
                _logger.LogWarning("Firewall exception detected in {Context}. Attempting to update firewall rule.", context);

                if (await TryUpdateFirewallAsync())
                {
                    _logger.LogInformation("Firewall updated successfully. Retrying operation: {Context}", context);
                    
                    try
                    {
                        return await operation();
                    }
                    catch (Exception retryEx)
                    {
                        _logger.LogError(retryEx, "Operation failed after firewall update in {Context}", context);
                        // Rethrows the retry's exception, not the first one.
                        throw;
                    }
                }
                
                _logger.LogError("Failed to update firewall rule in {Context}", context);
                throw;
            }
        }
        
        /// <summary>
        /// Always ends by rethrowing the firewall exception, whatever the update result. The caller
        /// must run the operation again itself, and only that later attempt benefits from the new
        /// rule.
        /// </summary>
        public async Task ExecuteWithoutRetryAsync(Func<Task> operation, string context)
        {
            try
            {
                await operation();
            }
            catch (Exception ex) when (IsFirewallException(ex))
            {
                _logger.LogWarning("Firewall exception detected in {Context}. Attempting to update firewall rule without retry.", context);
                
                // Just update the firewall rule without retrying the operation
                await TryUpdateFirewallAsync();
                throw;
            }
        }

        /// <summary>
        /// Only a SqlException can qualify, so any other type, even one wrapping a SqlException as
        /// its inner exception, returns false. Message matching ignores case.
        /// </summary>
        public bool IsFirewallException(Exception ex)
        {
            // Check for SQL firewall errors
            if (ex is SqlException sqlEx)
            {
                return sqlEx.Number == 40615 || // Cannot open server due to firewall
                       sqlEx.Number == 18456 || // Login failed (often IP-related in Azure SQL)
                       sqlEx.Number == -2 ||    // Timeout expired
                       sqlEx.Number == 10060 || // Connection timeout
                       sqlEx.Number == 53 ||    // Named pipe connection error
                       sqlEx.Message.Contains("firewall", StringComparison.OrdinalIgnoreCase) ||
                       sqlEx.Message.Contains("IP address", StringComparison.OrdinalIgnoreCase) ||
                       sqlEx.Message.Contains("not allowed", StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Every failure path returns false instead of throwing, so the callers decide from the
        /// boolean alone.
        /// </summary>
        private async Task<bool> TryUpdateFirewallAsync()
        {
            if (_authService.CurrentAccount == null)
            {
                _logger.LogWarning("Cannot update firewall: User not authenticated");
                return false;
            }

            // Check if we should throttle updates
            lock (_updateLock)
            {
                // Example: with a success recorded at t=0, a request at t=4s gives 4 < 10 and is
                // refused, while one at t=10s is not below 10 and goes ahead.
                if (_lastFirewallUpdate.HasValue && 
                    (DateTime.UtcNow - _lastFirewallUpdate.Value).TotalSeconds < MinSecondsBetweenUpdates)
                {
                    _logger.LogWarning("Firewall update throttled. Last update was {Seconds} seconds ago.", 
                        (DateTime.UtcNow - _lastFirewallUpdate.Value).TotalSeconds);
                    return false;
                }
            }

            try
            {
                var userName = _authService.CurrentAccount.Username;
                // If the IP lookup fails, it rethrows, and the catch below turns that into false.
                var clientIp = await _firewallService.GetClientIpAddressAsync();

                _logger.LogInformation("Attempting to update firewall rule for user {UserName} with IP {IpAddress}", userName, clientIp);

                var success = await _firewallService.UpdateUserFirewallRuleAsync(userName, clientIp);

                if (success)
                {
                    lock (_updateLock)
                    {
                        _lastFirewallUpdate = DateTime.UtcNow;
                    }
                    _logger.LogInformation("Firewall rule updated successfully for user {UserName}", userName);
                    return true;
                }

                _logger.LogError("Failed to update firewall rule for user {UserName}", userName);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception occurred while updating firewall rule");
                return false;
            }
        }
    }
}
