using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Diagnosis;
using SellaTra.Presentation.Models.Cockpit;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for fetching live sensor data from the backend
    /// </summary>
    public interface ILiveDataService
    {
        #region Cockpit Methods

        /// <summary>
        /// Gets sensor data for cockpit pages (uses UI_DISPLAY type)
        /// Queries specific tag IDs
        /// </summary>
        /// <param name="sensorIds">Optional filter to get specific tag IDs</param>
        /// <param name="machineCode">Machine code to filter by (e.g., "TBM01")</param>
        /// <returns>Collection of sensor data</returns>
        Task<IEnumerable<SensorData>> GetSensorDataAsync(
            IEnumerable<int> sensorIds,
            string machineCode,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets sensor data filtered by sensor configuration (leg, vessel, box, IO tags)
        /// Supports Analog (raw & percentage), IO, and Warning tags
        /// </summary>
        /// <param name="sensorIds">Optional filter to get specific tag IDs</param>
        /// <param name="machineCode">Machine code to filter by (e.g., "TBM01")</param>
        /// <param name="sensorType">Type of sensor tags to fetch (Analog, IO, Warning)</param>
        /// <param name="plcSource">PLC source identifier from configuration</param>
        /// <returns>Collection of sensor data for the specified type</returns>
        Task<IEnumerable<SensorData>> GetSensorDataTypeAsync(
            IEnumerable<int> sensorIds,
            string machineCode,
            SensorType sensorType,
            string plcSource,
            CancellationToken cancellationToken = default);

        #endregion

        /// <summary>
        /// Gets the last update timestamp for the machine
        /// </summary>
        /// <param name="machineCode">Machine code to check</param>
        /// <returns>Last update timestamp or null if no data available</returns>
        Task<DateTime?> GetLastUpdateTimeAsync(
            string machineCode,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a single tag object for a specific tag ID (compatible with EF code)
        /// </summary>
        /// <param name="tagId">Tag ID to fetch</param>
        /// <param name="machineCode">Machine code to filter by</param>
        /// <returns>Tag object or null if not found</returns>
        Task<SellaTra.Presentation.Models.TimeSeriesReleaseDto?> GetReleaseDataAsync(
            int tagId,
            string machineCode,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the latest values of all sensors for the machine
        /// </summary>
        /// <param name="machineCode">Machine code</param>
        /// <returns>List of the latest time series values</returns>
        Task<IReadOnlyList<SellaTra.Presentation.Models.TimeSeriesDataDto>> GetLatestAllSensorDataAsync(string machineCode, CancellationToken cancellationToken = default);
    }

}
