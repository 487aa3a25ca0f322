using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Cockpit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace SellaTra.Application.Services
{
    /// <summary>
    /// Service for fetching live sensor data from the backend API.
    /// Supports machine-specific data queries.
    /// </summary>
    public class LiveDataService : BaseApiService, ILiveDataService
    {
        private readonly ILogger<LiveDataService> _logger;

        // Use GET for few IDs to avoid HttpClient POST issues, POST for many IDs
        private const int MaxGetSensorIds = 5;

        /// <summary>
        /// The HTTP client comes from the named "ApiClient" registration on the factory.
        /// </summary>
        public LiveDataService(IHttpClientFactory httpClientFactory, ILogger<LiveDataService> logger, IInfoCenterService infoCenterService)
            : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
        {
            // Rejects a null logger, because every catch block writes to it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Get latest sensor data for specified sensor IDs from a specific machine.
        /// Uses the /api/SensorData/latest endpoint.
        /// </summary>
        /// <param name="sensorIds">Collection of sensor IDs</param>
        /// <param name="machineCode">Machine code (e.g., "VCF_11")</param>
        /// <returns>Collection of sensor data</returns>
        public async Task<IEnumerable<SensorData>> GetSensorDataAsync(IEnumerable<int> sensorIds, string machineCode, CancellationToken cancellationToken = default)
        {
            try
            {
                // The IDs are materialized once, so the input sequence is enumerated only once. A
                // null sequence throws here and ends in the catch below as an empty result.
                var sensorIdsList = sensorIds.ToList();

                var baseEndpoint = "api/SensorData/latest";
                TimeSeriesDataDto[]? response;

                // Five IDs or fewer go as GET query parameters. An empty list also takes this
                // path. For example, IDs [3, 7] for "VCF_11" give
                // api/SensorData/latest?machineCode=VCF_11&sensorIds=3&sensorIds=7.
                if (sensorIdsList.Count <= MaxGetSensorIds)
                {
                    // Use GET method for small number of sensors
                    var sensorIdsQuery = string.Join("&", sensorIdsList.Select(id => $"sensorIds={id}"));
                    var endpoint = $"{baseEndpoint}?machineCode={Uri.EscapeDataString(machineCode)}&{sensorIdsQuery}";
                    response = await GetAsync<TimeSeriesDataDto[]>(endpoint);
                }
                else
                {
                    // Use POST method for large number of sensors
                    var request = new LatestSensorDataRequest
                    {
                        MachineCode = machineCode,
                        SensorIds = sensorIdsList
                    };
                    response = await PostAsync<LatestSensorDataRequest, TimeSeriesDataDto[]>(baseEndpoint, request);
                }

                // The Select below is deferred, so MapToSensorData runs only when the caller
                // enumerates the result. That happens after this method has returned and outside
                // this try block.
                if (response == null)
                {
                    return Enumerable.Empty<SensorData>();
                }

                // Convert TimeSeriesDataDto to SensorData for Norbetix Cockpit compatibility
                return response.Select(MapToSensorData);
            }
            catch (Exception ex)
            {
                // Every failure is logged and turned into an empty sequence. Callers therefore see
                // the same result for an error as for a machine with no readings.
                _logger.LogError(ex, "LiveDataService: Error fetching sensor data for machine {MachineCode}", machineCode);
                return Enumerable.Empty<SensorData>();
            }
        }

        /// <summary>
        /// Get latest sensor data with PlcSource and SensorType filters from a specific machine.
        /// Uses the /api/SensorData/latest endpoint with filtering.
        /// </summary>
        public async Task<IEnumerable<SensorData>> GetSensorDataTypeAsync(IEnumerable<int> sensorIds, string machineCode, SensorType sensorType, string plcSource, CancellationToken cancellationToken = default)
        {
            try
            {
                var sensorIdsList = sensorIds.ToList();

                var baseEndpoint = "api/SensorData/latest";
                TimeSeriesDataDto[]? response;

                if (sensorIdsList.Count <= MaxGetSensorIds)
                {
                    // Use GET method for small number of sensors
                    var sensorIdsQuery = string.Join("&", sensorIdsList.Select(id => $"sensorIds={id}"));
                    // On this GET path sensorType is written by its enum name. The POST path sends
                    // the same filter as its integer value.
                    var endpoint = $"{baseEndpoint}?machineCode={Uri.EscapeDataString(machineCode)}&{sensorIdsQuery}&plcSource={Uri.EscapeDataString(plcSource)}&sensorType={sensorType}";
                    response = await GetAsync<TimeSeriesDataDto[]>(endpoint);
                }
                else
                {
                    // Use POST method for large number of sensors
                    var request = new LatestSensorDataRequest
                    {
                        MachineCode = machineCode,
                        SensorIds = sensorIdsList,
                        SensorType = (int)sensorType,
                        PlcSource = plcSource
                    };
                    response = await PostAsync<LatestSensorDataRequest, TimeSeriesDataDto[]>(baseEndpoint, request);
                }

                if (response == null)
                {
                    return Enumerable.Empty<SensorData>();
                }

                // Convert TimeSeriesDataDto to SensorData for Norbetix Cockpit compatibility
                return response.Select(MapToSensorData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LiveDataService: Error fetching sensor data for machine {MachineCode}", machineCode);
                return Enumerable.Empty<SensorData>();
            }
        }

        /// <summary>
        /// Get ALL latest sensor data from a specific machine (used for hub discovery).
        /// No filters - returns all sensors.
        /// </summary>
        public async Task<IReadOnlyList<TimeSeriesDataDto>> GetLatestAllSensorDataAsync(string machineCode, CancellationToken cancellationToken = default)
        {
            try
            {
                // No sensor, source or type filter is sent here. A null response or any failure
                // yields an empty array rather than null.
                var endpoint = $"api/SensorData/latest-all?machineCode={Uri.EscapeDataString(machineCode)}";
                var response = await GetAsync<TimeSeriesDataDto[]>(endpoint);
                return response ?? Array.Empty<TimeSeriesDataDto>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "LiveDataService: Error fetching all latest sensor data for machine {MachineCode}", machineCode);
                return Array.Empty<TimeSeriesDataDto>();
            }
        }

        public Task<DateTime?> GetLastUpdateTimeAsync(string machineCode, CancellationToken cancellationToken = default)
        {
            // No request is made. The result is always null for every machine code.
            return Task.FromResult<DateTime?>(null);
        }

        /// <summary>
        /// Get release command data for a specific tag from a specific machine.
        /// Uses the /api/releases/{tagId} endpoint.
        /// </summary>
        /// <param name="tagId">Tag ID</param>
        /// <param name="machineCode">Machine code</param>
        /// <returns>Release data with event timestamps</returns>
        public async Task<TimeSeriesReleaseDto?> GetReleaseDataAsync(int tagId, string machineCode, CancellationToken cancellationToken = default)
        {
            // Unlike the other fetch methods, this one has no catch. Whatever GetAsync throws
            // reaches the caller.
            var endpoint = $"api/releases/{tagId}?machineCode={Uri.EscapeDataString(machineCode)}";
            return await GetAsync<TimeSeriesReleaseDto>(endpoint);
        }

        /// <summary>
        /// Map TimeSeriesDataDto to Norbetix Cockpit SensorData format.
        /// </summary>
        private static SensorData MapToSensorData(TimeSeriesDataDto dto)
        {
            return new SensorData
            {
                Id = dto.Id,
                SensorId = dto.SensorId,
                ServerName = dto.ServerName,
                MachineCode = dto.MachineCode,
                PlcSource = dto.PlcSource,
                SensorType = dto.SensorType,
                DataType = ParseDataType(dto.DataType),
                ValueNumeric = dto.ValueNumeric,
                ValueBoolean = dto.ValueBoolean,
                ValueInteger = dto.ValueInteger,
                Timestamp = dto.Timestamp.DateTime
            };
        }

        /// <summary>
        /// Parse DataType string to SensorDataType enum.
        /// </summary>
        private static SensorDataType ParseDataType(string? dataType)
        {
            // Matching ignores case, so "BOOL" and "Boolean" both map to Boolean. Null and any
            // unrecognised name, such as "float", fall back to Double.
            return dataType?.ToLowerInvariant() switch
            {
                "bool" => SensorDataType.Boolean,
                "boolean" => SensorDataType.Boolean,
                "int" => SensorDataType.Integer,
                "integer" => SensorDataType.Integer,
                "double" => SensorDataType.Double,
                _ => SensorDataType.Double
            };
        }

        /// <summary>
        /// This is the POST body. ServerName is never set by this service.
        /// </summary>
        private sealed class LatestSensorDataRequest
        {
            [JsonPropertyName("serverName")]
            public string? ServerName { get; set; }

            [JsonPropertyName("machineCode")]
            public string MachineCode { get; set; } = string.Empty;

            [JsonPropertyName("sensorIds")]
            public List<int> SensorIds { get; set; } = new();

            [JsonPropertyName("plcSource")]
            public string? PlcSource { get; set; }

            /// <summary>
            /// This attribute leaves sensorType out of the body when it is null, which is the case
            /// for the unfiltered GetSensorDataAsync call. PlcSource has no such attribute.
            /// </summary>
            [JsonPropertyName("sensorType")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public int? SensorType { get; set; }
        }
    }
}
