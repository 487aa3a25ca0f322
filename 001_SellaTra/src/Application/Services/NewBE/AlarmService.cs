/*
 * Reads alert data for the currently selected machine from the web API and turns it into
 * WarningAlarm objects for the UI. Time-range summaries are split into warnings and alarms, and
 * per-alert details are fetched for a single sensor over a time range. Live alarms get their text
 * from a fallback chain: a language translation, then a text built from warning/alarm/error
 * configurations, then the tag's own description. A separate method merges configurations and
 * alert tags into one flat list of selectable entries for a picker.
 */
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace SellaTra.Application.Services.NewBE
{
    /// <summary>
    /// New backend implementation of IAlarmService.
    /// Calls the REST endpoints of the web API.
    /// </summary>
    public class AlarmService : BaseApiService, IAlarmService
    {
        private readonly IProjectMachineContext _projectMachineContext;
        private readonly ITagService _tagService;
        private readonly ILanguageService _languageService;
        /// <summary>
        /// Optional dependency; when it is null, config-derived live-alarm descriptions and the
        /// configuration entries in the picker list are skipped.
        /// </summary>
        private readonly IWarningAlarmConfigurationService? _warningAlarmConfigService;

        /// <summary>
        /// The HTTP client is the named "ApiClient" from the factory, and the last three
        /// dependencies default to null when not registered.
        /// </summary>
        public AlarmService(
            IHttpClientFactory httpClientFactory,
            ILogger<AlarmService> logger,
            IProjectMachineContext projectMachineContext,
            ILanguageService languageService,
            ITagService tagService,
            IWarningAlarmConfigurationService? warningAlarmConfigService = null,
            AppTimeProvider? appTimeProvider = null,
            IInfoCenterService? infoCenterService = null)
            : base(httpClientFactory.CreateClient("ApiClient"), logger, appTimeProvider, infoCenterService)
        {
            _projectMachineContext = projectMachineContext;
            _tagService = tagService;
            _languageService = languageService;
            _warningAlarmConfigService = warningAlarmConfigService;
        }

        /// <summary>
        /// returns Tuple(Warnings, Alarms) with alerts for a time range
        /// </summary>
        public async Task<(List<WarningAlarm> Warnings, List<WarningAlarm> Alarms)> GetWarningAndAlarmSummariesAsync(
            DateTime start, DateTime end, IEnumerable<int>? selectedTagIds = null)
        {
            // The machine code is read on every call, so switching the selected machine affects
            // the next request without rebuilding the service.
            string machineCode = _projectMachineContext.SelectedMachineCode;
            var baseUrl = "api/alerts/timerange";

            List<AlertDto>? alertDtos;

            // A null or empty tag list means no filter and uses GET; only a non-empty list is sent
            // in a POST body.
            if (selectedTagIds != null && selectedTagIds.Any())
            {
                // Use POST for filtered requests
                var requestBody = new AlertTimeRangeRequest
                {
                    MachineCode = machineCode,
                    StartTime = FormatForApi(start),
                    EndTime = FormatForApi(end),
                    TagIds = selectedTagIds
                };
                alertDtos = await PostAsync<AlertTimeRangeRequest, List<AlertDto>>(baseUrl, requestBody);
            }
            else
            {
                // Use GET for simple requests
                var url = $"{baseUrl}?startTime={FormatForApi(start)}&endTime={FormatForApi(end)}&machineCode={machineCode}";
                alertDtos = await GetAsync<List<AlertDto>>(url);
            }

            // A null response yields two empty lists rather than null.
            if (alertDtos == null)
                return (new List<WarningAlarm>(), new List<WarningAlarm>());

            // Each DTO is mapped once, so both lists below share the same WarningAlarm instances.
            var allAlerts = alertDtos.Select(dto => MapToWarningAlarm(dto)).ToList();

            // Separate by metadata
            var warnings = allAlerts.Where(a => a.Metadata.IsWarning).ToList();
            // The two filters are complementary, so every mapped alert lands in exactly one of the
            // two lists.
            var alarms = allAlerts.Where(a => !a.Metadata.IsWarning).ToList();

            return (warnings, alarms);
        }

        /// <summary>
        /// Maps AlertDto from API to WarningAlarm for UI.
        /// </summary>
        private WarningAlarm MapToWarningAlarm(AlertDto dto)
        {
            // Fallback order: translated text for the sensor, then the API's description, then an
            // empty string, so the result is never null.
            var description = _languageService.GetAlertTextOrNull(dto.SensorId) ?? dto.Description ?? string.Empty;

            // Counts with NrOfTimesAlert 0 become inactive, and 3 becomes active; no occurrence
            // time is set for summaries.
            return new WarningAlarm
            {
                SensorId = dto.SensorId,
                DurationInSeconds = dto.Duration,
                NameOfAlarm = description,
                WarningDescription = description,
                NrOfTimesOccurred = dto.NrOfTimesAlert,
                Metadata = new WarningAlarm.AlarmMetadata
                {
                    IsWarning = dto.IsWarning,
                    IsGreater = dto.IsGreaterThanThreshold,
                    IsError = false
                },
                IsActive = dto.NrOfTimesAlert > 0,
                LastOccurrence = null
            };
        }

        /// <summary>
        /// loads warning and alarm details for a single alert item
        /// </summary>
        public async Task<List<WarningAlarmDetail>> GetWarningAlarmDetailsAsync(WarningAlarm alarmItem, DateTime start, DateTime end)
        {
            string machineCode = _projectMachineContext.SelectedMachineCode;
            var url = $"api/alerts/details?tagId={alarmItem.SensorId}&startTime={FormatForApi(start)}&endTime={FormatForApi(end)}&machineCode={machineCode}";
            // Only SensorId is read from the alarm item, and the deserialized list is returned as
            // received.
            return await GetAsync<List<WarningAlarmDetail>>(url);
        }

        /// <summary>
        /// load current active alarms
        /// </summary>
        public async Task<IEnumerable<WarningAlarm>> GetCurrentAlarmsAsync(IEnumerable<int>? selectedTagIds = null)
        {
            string machineCode = _projectMachineContext.SelectedMachineCode;
            var url = $"api/alerts/live?machineCode={machineCode}";

            var alertData = await GetAsync<IEnumerable<TimeSeriesDataDto>>(url);

            if (alertData == null)
                return Enumerable.Empty<WarningAlarm>();

            // Materialized once so the empty check and the later projection do not enumerate the
            // API result twice.
            var alertDataList = alertData.ToList();

            // Guard: early return if no data
            if (alertDataList.Count == 0)
                return Enumerable.Empty<WarningAlarm>();

            // Distinct ids keep the tag lookup to one entry per sensor even when the live data
            // repeats a sensor.
            var tagIds = alertDataList.Select(d => d.SensorId).Distinct().ToList();
            var alertDataTags = await _tagService.GetAlertDataTagsByIdsAsync(tagIds);
            // ToDictionary throws if the tag service returns two tags with the same TagID.
            var tagLookup = alertDataTags.ToDictionary(t => t.TagID);

            // Load warning/alarm/error configurations once for all alerts
            Dictionary<int, WarningAlarmConfiguration>? warningAlarmConfigs = null;
            Dictionary<int, ErrorConfiguration>? errorConfigs = null;
            // Both configuration maps are loaded once here instead of inside the per-alert lambda;
            // without the service they stay null and descriptions fall through to the tag.
            if (_warningAlarmConfigService != null)
            {
                warningAlarmConfigs = _warningAlarmConfigService.GetAll();
                errorConfigs = _warningAlarmConfigService.GetAllErrors();
            }

            // This Select is lazy, so the translation and description lookups actually run when
            // ToList materializes it on return.
            var alarms = alertDataList.Select(d =>
            {
                // A sensor with no matching tag leaves alertTag null, which
                // BuildDescriptionFromConfigs handles with its own default text.
                tagLookup.TryGetValue(d.SensorId, out var alertTag);
                // Priority: language translation > config-derived description > AlertDataTag.Description
                var description = _languageService.GetAlertTextOrNull(d.SensorId)
                    ?? BuildDescriptionFromConfigs(d.SensorId, warningAlarmConfigs, errorConfigs, alertTag);

                // Live alarms carry no warning/threshold metadata or counts, a null ValueBoolean
                // counts as inactive, and the timestamp is converted to local time.
                return new WarningAlarm
                {
                    SensorId = d.SensorId,
                    DurationInSeconds = 0,
                    NameOfAlarm = description,
                    WarningDescription = description,
                    NrOfTimesOccurred = 0,
                    Metadata = new WarningAlarm.AlarmMetadata
                    {
                        IsWarning = false,
                        IsGreater = false,
                        IsError = false
                    },
                    IsActive = d.ValueBoolean ?? false,
                    LastOccurrence = d.Timestamp.LocalDateTime
                };
            });

            return alarms.ToList();
        }

        /// <summary>
        /// Builds a description for a sensor ID by matching it against known warning/alarm/error configurations.
        /// Priority: WarningAlarmConfiguration > ErrorConfiguration > AlertDataTag.Description
        /// </summary>
        private static string BuildDescriptionFromConfigs(
            int sensorId,
            Dictionary<int, WarningAlarmConfiguration>? warningAlarmConfigs,
            Dictionary<int, ErrorConfiguration>? errorConfigs,
            AlertDataTag? tag)
        {
            // Check warning/alarm configs
            if (warningAlarmConfigs != null && warningAlarmConfigs.TryGetValue(sensorId, out var config))
            {
                // The "Tag {id}" default applies only inside this warning/alarm branch; the final
                // fallback below uses "Sensor #{id}" instead.
                var tagDesc = tag?.Description ?? $"Tag {sensorId}";
                var descriptions = new List<string>();

                // Example: tag "Pump" with both limits set, AlarmDescriptionMin null and
                // AlarmDescriptionMax "Overpressure" gives "Pump: Min Alarm, Overpressure".
                if (config.MinValueAlarm.HasValue)
                    descriptions.Add(config.AlarmDescriptionMin ?? "Min Alarm");
                if (config.MaxValueAlarm.HasValue)
                    descriptions.Add(config.AlarmDescriptionMax ?? "Max Alarm");

                if (descriptions.Count > 0)
                    return $"{tagDesc}: {string.Join(", ", descriptions)}";

                // Reached when a configuration exists but neither limit has a value, giving, for
                // example, "Pump: Alarm".
                return $"{tagDesc}: Alarm";
            }

            // Check error configs
            if (errorConfigs != null && errorConfigs.TryGetValue(sensorId, out var errorConfig))
            {
                // Error configurations return their description as is, without the tag prefix used
                // for warning/alarm entries.
                return errorConfig.Description;
            }

            // Fallback to AlertDataTag description
            return tag?.Description ?? $"Sensor #{sensorId}";
        }

        /// <summary>
        /// Returns all warning, alarm, and error configs as a flat selectable list for UI picker.
        /// </summary>
        public async Task<IEnumerable<SelectableAlarmConfig>> GetAllSelectableConfigsAsync()
        {
            // Declared outside the try so the catch block can still return whatever was collected
            // before a failure.
            var result = new List<SelectableAlarmConfig>();
            try
            {
                // Load WarningAlarm configs
                if (_warningAlarmConfigService != null)
                {
                    // When the configuration service is missing, this whole block is skipped and
                    // the list holds only alert tags.
                    var warningAlarmConfigs = _warningAlarmConfigService.GetAll();

                    // Load PLC data tags for descriptions
                    var plcTags = await _tagService.GetAllPlcDataTagsAsync();

                    foreach (var (configId, config) in warningAlarmConfigs)
                    {
                        // The PLC tag list is scanned linearly for each configuration, and a
                        // missing tag falls back to "Tag {id}".
                        var tagDesc = plcTags?.FirstOrDefault(t => t.TagID == configId)?.TagDesc ?? $"Tag {configId}";

                        // Min alarm entry
                        if (config.MinValueAlarm.HasValue)
                        {
                            // Each configuration yields up to two entries, min with isGreater
                            // false and max with isGreater true, and every entry starts selected.
                            result.Add(new SelectableAlarmConfig(configId, config,
                                isWarning: false, isGreater: false,
                                isSelected: true,
                                $"{tagDesc}: {config.AlarmDescriptionMin ?? "Min Alarm"}"));
                        }

                        // Max alarm entry
                        if (config.MaxValueAlarm.HasValue)
                        {
                            result.Add(new SelectableAlarmConfig(configId, config,
                                isWarning: false, isGreater: true,
                                isSelected: true,
                                $"{tagDesc}: {config.AlarmDescriptionMax ?? "Max Alarm"}"));
                        }
                    }

                    // Load ErrorConfigurations
                    var errorConfigs = _warningAlarmConfigService.GetAllErrors();
                    // Error tags supply the instance text, and a missing tag falls back to "Error
                    // ID {id}".
                    var tags = await _tagService.GetErrorTagsAsync();
                    foreach (var (errorId, errorConfig) in errorConfigs)
                    {
                        var instanceDesc = tags?.FirstOrDefault(t => t.TagID == errorId)?.TagDesc
                            ?? $"Error ID {errorId}";
                        result.Add(new SelectableAlarmConfig(errorId, errorConfig,
                            isSelected: true, instanceDesc, errorConfig.Description,
                            alarmType: AlarmType.StateError));
                    }
                }

                // Load AlertDataTags
                var alertDataTags = await _tagService.GetAllAlertDataTagsAsync();
                // Alert tags are added even when the configuration service is absent, after any
                // configuration and error entries.
                foreach (var tag in alertDataTags)
                {
                    // Skip tags with TagID zero
                    if (tag.TagID == 0) continue;

                    // A translation wins over the tag description; when both are null, "Alert
                    // {id}" fills both text arguments.
                    var desc = _languageService.GetAlertTextOrNull(tag.TagID) ?? tag.Description;
                    result.Add(new SelectableAlarmConfig(tag.TagID, tag,
                        isSelected: true, desc ?? $"Alert {tag.TagID}", desc ?? $"Alert {tag.TagID}",
                        alarmType: AlarmType.StateAlert));
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception from the loaders ends the loop early, and entries gathered so far
                // are kept instead of rethrowing.
                Logger.LogWarning(ex, "Error loading selectable alarm configs, returning partial results");
                // Both branches yield an empty sequence when nothing was collected; otherwise the
                // partial list is returned.
                return result.Any() ? result : Enumerable.Empty<SelectableAlarmConfig>();
            }
        }
    }
}
