using SellaTra.Presentation.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SellaTra.Application.Services.Interfaces
{

    /// <summary>
    /// Interface for sensor configurations payload management system - supports both warnings and errors
    /// </summary>
    public interface IWarningAlarmConfigurationService
    {
        /// <summary>
        /// Gets all warning configurations
        /// </summary>
        /// <returns>Dictionary of all loaded warning configurations</returns>
        Dictionary<int, WarningAlarmConfiguration> GetAll();

        /// <summary>
        /// Gets warning configurations by specific IDs
        /// </summary>
        /// <param name="ids">Array of configuration IDs to retrieve</param>
        /// <returns>Dictionary containing only the requested configurations</returns>
        Dictionary<int, WarningAlarmConfiguration> GetByIds(params int[] ids);

        /// <summary>
        /// Gets all error configurations
        /// </summary>
        /// <returns>Dictionary of all loaded error configurations</returns>
        Dictionary<int, ErrorConfiguration> GetAllErrors();

        /// <summary>
        /// Gets a warning configuration by specific ID
        /// </summary>
        /// <param name="id">Configuration ID to retrieve</param>
        /// <returns>WarningAlarmConfiguration instance or null if not found</returns>
        WarningAlarmConfiguration GetById(int id);

        /// <summary>
        /// Gets an error configuration by specific ID
        /// </summary>
        /// <param name="id">Error Configuration ID to retrieve</param>
        /// <returns>ErrorConfiguration instance or null if not found</returns>
        ErrorConfiguration GetErrorById(int id);

        /// <summary>
        /// Adds or updates a warning configuration in the payload
        /// </summary>
        /// <param name="id">Configuration ID</param>
        /// <param name="configuration">Warning configuration to add or update</param>
        void AddOrUpdateConfiguration(int id, WarningAlarmConfiguration configuration);

        /// <summary>
        /// Adds or updates an error configuration in the payload
        /// </summary>
        /// <param name="id">Error Configuration ID</param>
        /// <param name="errorConfiguration">Error configuration to add or update</param>
        void AddOrUpdateErrorConfiguration(int id, ErrorConfiguration errorConfiguration);

        /// <summary>
        /// Removes a warning configuration from the payload
        /// </summary>
        /// <param name="id">Configuration ID to remove</param>
        /// <returns>True if configuration was found and removed, otherwise false</returns>
        bool RemoveConfiguration(int id);

        /// <summary>
        /// Removes an error configuration from the payload
        /// </summary>
        /// <param name="id">Error Configuration ID to remove</param>
        /// <returns>True if configuration was found and removed, otherwise false</returns>
        bool RemoveErrorConfiguration(int id);

        /// <summary>
        /// Loads all warning configurations and populates the working payload
        /// </summary>
        /// <returns>Task representing the async load operation</returns>
        Task LoadConfigurationsAsync();

        /// <summary>
        /// Saves the current working payload
        /// </summary>
        /// <returns>Task representing the async save operation</returns>
        Task SaveConfigurationsAsync();

        /// <summary>
        /// Gets the number of loaded warning configurations
        /// </summary>
        /// <returns>Count of loaded warning configurations</returns>
        int GetConfigurationCount();

        /// <summary>
        /// Gets the number of loaded error configurations
        /// </summary>
        /// <returns>Count of loaded error configurations</returns>
        int GetErrorConfigurationCount();

        /// <summary>
        /// Sets the current machine code
        /// </summary>
        void SetCurrentMachineCode(string machineCode);

        /// <summary>
        /// Gets all available machine codes
        /// </summary>
        IEnumerable<string> GetAvailableMachineCodes();

        #region Alert Configuration Methods

        /// <summary>
        /// Gets all alert configurations
        /// </summary>
        /// <returns>Dictionary of all loaded alert configurations</returns>
        Dictionary<int, AlertConfiguration> GetAllAlerts();

        /// <summary>
        /// Gets all alert configurations asynchronously
        /// </summary>
        /// <returns>Dictionary of all loaded alert configurations</returns>
        Task<Dictionary<int, AlertConfiguration>> GetAllAlertsAsync();

        /// <summary>
        /// Gets an alert configuration by specific ID
        /// </summary>
        AlertConfiguration GetAlertById(int id);

        /// <summary>
        /// Adds or updates an alert configuration in the payload
        /// </summary>
        void AddOrUpdateAlertConfiguration(int id, AlertConfiguration alertConfiguration);

        /// <summary>
        /// Removes an alert configuration from the payload
        /// </summary>
        bool RemoveAlertConfiguration(int id);

        /// <summary>
        /// Gets the number of loaded alert configurations
        /// </summary>
        int GetAlertConfigurationCount();

        /// <summary>
        /// Loads alert configurations for a machine and populates the working payload
        /// </summary>
        /// <returns>Task representing the async load operation</returns>
        Task LoadAlertConfigurationsForMachineAsync(string machineCode);

        #endregion

    }
}
