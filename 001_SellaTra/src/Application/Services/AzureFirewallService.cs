/*
 * Adds the machine's current public IP address to an Azure SQL server's firewall as a
 * single-address rule named after the user. GetClientIpAddressAsync asks an external lookup
 * service for that address. UpdateUserFirewallRuleAsync turns a token from the auth service into
 * an ArmClient, walks to the subscription, resource group and SQL server named in configuration,
 * and then creates or replaces the rule. The token is wrapped in a fixed credential, so every
 * management call made by that ArmClient sends it unchanged.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.ResourceManager;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.Sql;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;

namespace SellaTra.Application.Services
{
    /// <summary>
    /// Keeps no mutable state of its own; each update builds a fresh ArmClient from a newly
    /// acquired token.
    /// </summary>
    public class AzureFirewallService : IAzureFirewallService
    {
        private readonly IConfiguration _configuration;
        private readonly IAuthService _authService;
        private readonly ILogger<AzureFirewallService> _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public AzureFirewallService(IConfiguration configuration, IAuthService authService, ILogger<AzureFirewallService> logger, IHttpClientFactory httpClientFactory)
        {
            _configuration = configuration;
            _authService = authService;
            _logger = logger;
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Returns the reply body trimmed of surrounding whitespace such as a trailing newline; any
        /// failure is logged and rethrown, so callers must handle the exception.
        /// </summary>
        public async Task<string> GetClientIpAddressAsync()
        {
            try
            {
                using var httpClient = _httpClientFactory.CreateClient();
                var response = await httpClient.GetStringAsync("https://api.ipify.org?format=text");
                return response.Trim();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to get client IP address");
                throw;
            }
        }

        /// <summary>
        /// Returns true only after Azure has finished applying the rule. Every failure inside the
        /// try, including a signed-out user, an empty token or missing settings, is caught below
        /// and turned into false instead of reaching the caller.
        /// </summary>
        public async Task<bool> UpdateUserFirewallRuleAsync(string userName, string ipAddress)
        {
            try
            {
                // Ensure user is authenticated
                if (_authService.CurrentAccount == null)
                    throw new UnauthorizedAccessException("User must be authenticated to manage firewall rules");

                // Acquire token for Azure Management scope
                var accessToken = await _authService.GetAccessTokenAsync(new[] { 
                    "https://management.azure.com/user_impersonation"
                });

                // An empty token stops the flow before any ArmClient or configuration lookup
                // happens.
                if (string.IsNullOrEmpty(accessToken))
                    throw new UnauthorizedAccessException("Failed to acquire access token for Azure Management");

                // Create ArmClient with custom credential that reuses the token
                var armClient = new ArmClient(new CustomTokenCredential(accessToken));

                // Get Azure configuration from appsettings.json
                var subscriptionId = _configuration["Azure:SubscriptionId"];
                var resourceGroupName = _configuration["Azure:ResourceGroupName"];
                var serverName = _configuration["Azure:ServerName"];

                // All three keys must be non-empty, because together they identify the one server
                // whose firewall is changed.
                if (string.IsNullOrEmpty(subscriptionId) || string.IsNullOrEmpty(resourceGroupName) || string.IsNullOrEmpty(serverName))
                    throw new InvalidOperationException("Azure configuration (SubscriptionId, ResourceGroupName, ServerName) is missing in appsettings.json");

                // Get subscription
                var subscription = armClient.GetSubscriptionResource(SubscriptionResource.CreateResourceIdentifier(subscriptionId));

                // Get resource group
                var resourceGroup = await subscription.GetResourceGroupAsync(resourceGroupName);
                if (resourceGroup.Value == null)
                    throw new Exception($"Resource group {resourceGroupName} not found");

                // Get SQL server
                var sqlServer = await resourceGroup.Value.GetSqlServerAsync(serverName);
                if (sqlServer.Value == null)
                    throw new Exception($"SQL Server {serverName} not found");

                // Get firewall rule collection
                var firewallRules = sqlServer.Value.GetSqlFirewallRules();

                // Create or update firewall rule
                var ruleName = userName ?? "";
                var firewallRuleData = new SqlFirewallRuleData
                {
                    StartIPAddress = ipAddress,
                    EndIPAddress = ipAddress
                };

                _logger.LogInformation("Creating/updating firewall rule {RuleName} for IP {IpAddress}", ruleName, ipAddress);

                // With WaitUntil.Completed, the await lasts until the long-running operation
                // finishes. Because the rule is created or updated by name, a user who reconnects
                // from a new address has their existing rule rewritten rather than getting a
                // second one.
                await firewallRules.CreateOrUpdateAsync(
                    WaitUntil.Completed,
                    ruleName,
                    firewallRuleData);

                _logger.LogInformation("Firewall rule {RuleName} updated successfully", ruleName);

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to update firewall rule for user {UserName}", userName);
                return false;
            }
        }

        // Custom token credential that reuses MSAL token
        private class CustomTokenCredential : TokenCredential
        {
            private readonly string _accessToken;

            public CustomTokenCredential(string accessToken)
            {
                _accessToken = accessToken;
            }

            /// <summary>
            /// Ignores the requested scopes and the cancellation token. It reports an expiry one
            /// hour after each call instead of the token's real expiry, so the SDK keeps treating
            /// the stored string as valid.
            /// </summary>
            public override AccessToken GetToken(TokenRequestContext requestContext, System.Threading.CancellationToken cancellationToken)
            {
                // Token already acquired, return it as-is
                var expiresOn = DateTimeOffset.UtcNow.AddHours(1); // Assume 1 hour expiration
                return new AccessToken(_accessToken, expiresOn);
            }

            /// <summary>
            /// Async twin of GetToken that returns an already-completed result.
            /// </summary>
            public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, System.Threading.CancellationToken cancellationToken)
            {
                var expiresOn = DateTimeOffset.UtcNow.AddHours(1); // Assume 1 hour expiration
                return new ValueTask<AccessToken>(new AccessToken(_accessToken, expiresOn));
            }
        }
    }
}
