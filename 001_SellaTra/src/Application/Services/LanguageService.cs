/*
 * Loads translated text tables for the application and for the selected project and machine from
 * JSON files under the application base directory. It serves them by integer ID, or by TagName for
 * app texts, in the current language or a given one. SyncAndLoadAllAsync fills the two common
 * tables first and then, only when project and machine codes are set, the machine tables,
 * replacing each dictionary whole and raising DataReloaded. Project and machine change events from
 * the configuration service trigger ReloadAsync, while the text getters call EnsureLoaded, which
 * starts a background load without waiting for it. A second path syncs versioned translations from
 * an HTTP API into a file cache under Data/Translations and can rebuild the tables from that
 * cache. Missing languages fall back to English, and missing IDs fall back to an empty string,
 * null or a type-prefixed placeholder.
 */
using SellaTra.Application.Services.Interfaces;
using SellaTra.Application.Utilities;
using SellaTra.Presentation.Models.Localization;
using SellaTra.Presentation.Models.Tags;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SellaTra.Application.Services
{
    /// <summary>
    /// Language service that loads texts from local JSON files for the current project/machine context.
    /// Maintains multi-language support for dropdown selection.
    /// </summary>
    public class LanguageService : ILanguageService
    {
        private readonly ILogger<LanguageService> _logger;
        private readonly IConfigurationService _configurationService;
        private readonly IProjectMachineContext _projectMachineContext;
        /// <summary>
        /// Named client from the factory. The API paths built below are relative, so they resolve
        /// against this client's base address.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Each text table maps an entry ID to its record. The loaders only ever assign a whole new
        /// dictionary and never edit one in place, so a reader holding an old reference keeps a
        /// consistent snapshot.
        /// </summary>
        private Dictionary<int, AppText> _appTexts;
        private Dictionary<int, PlcText> _plcTexts;
        private Dictionary<int, PlcText> _opcTexts;
        private Dictionary<int, PlcText> _ioTexts;
        private Dictionary<int, PlcText> _errorTexts;
        private Dictionary<int, PlcText> _alertTexts;
        private Dictionary<int, AppText> _customAppText;
        /// <summary>
        /// Maps a tag ID to its unit string, with no per-language variants.
        /// </summary>
        private Dictionary<int, string> _unitTexts;
        private SupportedLanguage _currentLanguage;
        /// <summary>
        /// Set to true only at the end of a load that reached the machine tables, and cleared again
        /// by ReloadAsync.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Kept as an int so EnsureLoaded can claim it with Interlocked.CompareExchange: 0 means no
        /// background load is claimed, 1 means one has been started.
        /// </summary>
        private int _isLoading;

        /// <summary>
        /// Maps a trimmed TagName to its AppText ID, compared ignoring case. It is rebuilt after
        /// every AppText load and swapped in as a new dictionary.
        /// </summary>
        private Dictionary<string, int> _appTextIndex = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Root of the downloaded-translation cache. Common types sit directly in this folder, and
        /// machine types sit under project and machine subfolders.
        /// </summary>
        private static readonly string CacheBaseDir = Path.Combine(AppContext.BaseDirectory, "Data", "Translations");

        /// <summary>
        /// Case-insensitive matching lets PascalCase model properties read camelCase JSON. The
        /// camelCase policy governs the names the serializer writes and expects.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        // Versioned translation types (served by API)
        private static readonly string[] CommonTypes = { "appText", "customAppText" };
        /// <summary>
        /// Type names listed here are tied to a project and machine. Only these get project and
        /// machine query parameters in API URLs and project and machine subfolders in the cache.
        /// Any other type name is handled as common. These camelCase API names are separate from
        /// the PascalCase keys of FilePathTemplates.
        /// </summary>
        private static readonly string[] MachineTypes = { "plcText", "opcText", "errorText", "alertText", "ioText" };
        // Local data file locations per text type
        private static readonly Dictionary<string, string> FilePathTemplates = new()
        {
            ["AppText"] = Path.Combine("Data", "CommonJson", "AppText.json"),
            ["CustomAppText"] = Path.Combine("Data", "CommonJson", "CustomAppText.json"),
            ["PlcText"] = Path.Combine("Data", "Project", "{projectCode}", "Machines", "{machineCode}", "PlcDataText.json"),
            ["OpcText"] = Path.Combine("Data", "Project", "{projectCode}", "Machines", "{machineCode}", "OpcDataText.json"),
            ["PlcDataTag"] = Path.Combine("Data", "Project", "{projectCode}", "Machines", "{machineCode}", "PlcDataTag.json"),
            ["ErrorText"] = Path.Combine("Data", "Project", "{projectCode}", "Machines", "{machineCode}", "ErrorDataText.json"),
            ["AlertText"] = Path.Combine("Data", "Project", "{projectCode}", "Machines", "{machineCode}", "AlertDataText.json"),
            ["IoText"] = Path.Combine("Data", "Project", "{projectCode}", "Machines", "{machineCode}", "IoDataText.json"),
        };

        /// <summary>
        /// Raised synchronously from the CurrentLanguage setter with the new value.
        /// </summary>
        public event EventHandler<SupportedLanguage>? LanguageChanged;
        /// <summary>
        /// Raised only by a load that got past the project and machine check. The early return for
        /// missing codes refreshes the common tables without raising it.
        /// </summary>
        public event EventHandler? DataReloaded;

        /// <summary>
        /// Getters read this at call time, so changing it affects later lookups without reloading
        /// any file. Overloads that take a language argument ignore it.
        /// </summary>
        public SupportedLanguage CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // Assigning the language that is already current does nothing and raises no event.
                if (value != _currentLanguage)
                {
                    _currentLanguage = value;
                    LanguageChanged?.Invoke(this, _currentLanguage);
                }
            }
        }

        /// <summary>
        /// Starts with English and empty tables, so getters called before any load return their
        /// fallbacks instead of failing. Subscribing to both configuration events makes every
        /// project or machine switch run a full reload.
        /// </summary>
        public LanguageService(
            ILogger<LanguageService> logger,
            IConfigurationService configurationService,
            IProjectMachineContext projectMachineContext,
            IHttpClientFactory httpClientFactory)
        {
            _logger = logger;
            _configurationService = configurationService;
            _projectMachineContext = projectMachineContext;
            _httpClient = httpClientFactory.CreateClient("ApiClient");

            // Default language
            _currentLanguage = SupportedLanguage.En;

            _appTexts = new Dictionary<int, AppText>();
            _plcTexts = new Dictionary<int, PlcText>();
            _ioTexts = new Dictionary<int, PlcText>();
            _opcTexts = new Dictionary<int, PlcText>();
            _unitTexts = new Dictionary<int, string>();
            _errorTexts = new Dictionary<int, PlcText>();
            _alertTexts = new Dictionary<int, PlcText>();
            _customAppText = new Dictionary<int, AppText>();

            _configurationService.ProjectChanged += OnProjectChanged;
            _configurationService.MachineChanged += OnMachineChanged;
        }

        /// <summary>
        /// Builds the index in a local dictionary and assigns it only at the end, so a concurrent
        /// lookup sees either the old index or the new one, never a partial one. Names are trimmed
        /// and blank ones are skipped. On a clash, such as ' Save ' for ID 10 and 'save' for ID 12,
        /// TryAdd keeps whichever entry is enumerated first, and the other is only logged.
        /// </summary>
        private void RebuildAppTextIndex()
        {
            var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var (id, text) in _appTexts)
            {
                var tag = text.TagName?.Trim();
                if (!string.IsNullOrEmpty(tag) && !index.TryAdd(tag, id))
                {
                    _logger.LogWarning("Duplicate AppText TagName '{TagName}' (IDs {FirstId} and {SecondId}); keeping first", tag, index[tag], id);
                }
            }

            _appTextIndex = index;
        }

        /// <summary>
        /// Runs the first full load and awaits it, unlike EnsureLoaded, which does not wait.
        /// </summary>
        public async Task InitializeAsync()
        {
            await SyncAndLoadAllAsync();
        }

        /// <summary>
        /// Reloads all language resources (AppText, PlcText, UnitText) for the current project/machine context.
        /// Called automatically when project or machine changes.
        /// </summary>
        public async Task ReloadAsync()
        {
            _logger.LogInformation("Reloading language data due to project or machine change");
            // Cleared before loading, so the flag stays false while the tables are being replaced.
            _isLoaded = false;
            await SyncAndLoadAllAsync();
        }

        /// <summary>
        /// Fire-and-forget: the load is started but not awaited. The current caller reads whatever
        /// tables exist right now, possibly empty, and may get its fallback; later calls see the
        /// loaded data. Only the caller whose CompareExchange flips _isLoading from 0 to 1 starts a
        /// load, so concurrent getters do not each start one.
        /// </summary>
        private void EnsureLoaded()
        {
            if (!_isLoaded && Interlocked.CompareExchange(ref _isLoading, 1, 0) == 0)
            {
                _ = SyncAndLoadAllAsync();
            }
        }

        /// <summary>
        /// AppText goes first and the index is rebuilt right after it, because TagName lookups
        /// depend on both. Each loader catches its own errors and returns an empty dictionary, so
        /// one bad file empties only its own table and does not stop the sequence.
        /// </summary>
        private async Task SyncAndLoadAllAsync()
        {
            // Load common app texts first (needed for TagName index and combined AppText display)
            _appTexts = await LoadAppTexts();
            RebuildAppTextIndex();
            _customAppText = await LoadCustomAppTexts();

            var projectCode = GetCurrentProjectCode();
            var machineCode = GetCurrentMachineCode();
            // Codes that are empty or exactly 'UNKNOWN' count as not selected. In that case only
            // the two common tables are refreshed, and the machine tables keep their previous
            // contents.
            if (string.IsNullOrEmpty(projectCode) || projectCode == "UNKNOWN" ||
                string.IsNullOrEmpty(machineCode) || machineCode == "UNKNOWN")
            {
                // No project/machine selected yet — common language loaded, but PLC data
                // will be loaded when a project+machine is set (ReloadAsync called by project change)
                _logger.LogWarning("Project or machine code not set, skipping tag file load");
                return;
            }

            // Load PLC-specific texts
            _plcTexts = await LoadPlcTexts();
            _opcTexts = await LoadOpcTexts();
            _ioTexts = await LoadIoTexts();
            _unitTexts = await LoadUnitTexts();
            _errorTexts = await LoadErrorTexts();
            _alertTexts = await LoadAlertTexts();

            // Raised synchronously, before _isLoaded and _isLoading are updated.
            DataReloaded?.Invoke(this, EventArgs.Empty);
            _isLoaded = true;
            // Releases the claim taken in EnsureLoaded, so a later EnsureLoaded can start a new
            // load once _isLoaded has been cleared again.
            _isLoading = 0;
        }

        /// <summary>
        /// Checks versions against server and downloads outdated translations to file cache.
        /// </summary>
        private async Task<bool> SyncTranslationsAsync(Dictionary<string, string> serverVersions)
        {
            // serverVersions maps a type name such as 'plcText' to the server's version string, in
            // the shape FetchVersionsFromApiAsync returns. The result is true if at least one type
            // was downloaded and passed to WriteCacheFile.
            bool anyUpdated = false;

            foreach (var (type, serverVersion) in serverVersions)
            {
                var cachePath = GetCacheFilePath(type);

                // Check local file version from cached JSON
                var localVersion = ReadCachedVersion(cachePath);
                // Both conditions are needed. ReadCachedVersion already returns null for a missing
                // file, but the existence check stops a null server version from matching that
                // null. Example: cached '3' against server '4' falls through and downloads; cached
                // '4' against server '4' is skipped.
                if (localVersion == serverVersion && File.Exists(cachePath))
                {
                    _logger.LogDebug("Translation '{Type}' is up to date (version {Version})", type, serverVersion);
                    continue;
                }

                _logger.LogInformation("Translation '{Type}' needs update: cached={Cached}, server={Server}",
                    type, localVersion ?? "none", serverVersion);

                // A failed download is logged and the loop moves on. The previous cache file for
                // that type, if any, stays in place, and the remaining types are still checked.
                try
                {
                    var json = await DownloadTranslationJsonAsync(type);
                    if (json != null)
                    {
                        // The JSON response from API already has the envelope format
                        WriteCacheFile(cachePath, json);
                        _logger.LogInformation("Translation '{Type}' downloaded and cached", type);
                        // Set even in a browser runtime, where WriteCacheFile writes nothing.
                        anyUpdated = true;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to download translation '{Type}', keeping cached version if any", type);
                }
            }

            return anyUpdated;
        }

        #region Data Loading

        /// <summary>
        /// Rebuilds every table from the download cache instead of from the Data folder, using the
        /// camelCase type names shared with the API and GetCacheFilePath. As in the file path, the
        /// TagName index is rebuilt right after AppText.
        /// </summary>
        private void LoadAllFromCache()
        {
            _appTexts = LoadFromCache<AppTextData, AppText>("appText", d => d.Data.ToDictionary(x => x.ID, x => x));
            RebuildAppTextIndex();
            _customAppText = LoadFromCache<AppTextData, AppText>("customAppText", d => d.Data.ToDictionary(x => x.ID, x => x));
            _plcTexts = LoadFromCache<PlcTextData, PlcText>("plcText", d => d.Data.ToDictionary(x => x.ID, x => x));
            _opcTexts = LoadFromCache<PlcTextData, PlcText>("opcText", d => d.Data.ToDictionary(x => x.ID, x => x));
            _errorTexts = LoadFromCache<PlcTextData, PlcText>("errorText", d => d.Data.ToDictionary(x => x.ID, x => x));
            _alertTexts = LoadFromCache<PlcTextData, PlcText>("alertText", d => d.Data.ToDictionary(x => x.ID, x => x));
            _ioTexts = LoadFromCache<PlcTextData, PlcText>("ioText", d => d.Data.ToDictionary(x => x.ID, x => x));
            // Tag units use their own path logic, because 'plcDataTag' is not in MachineTypes and
            // GetCacheFilePath would place it in the flat folder.
            _unitTexts = LoadUnitTextsFromCache();
        }

        /// <summary>
        /// Looks up a PascalCase key in FilePathTemplates, which throws KeyNotFoundException for an
        /// unknown key, and then fills in the placeholders. Example: PlcText with project 'P1' and
        /// machine 'M2' gives Data/Project/P1/Machines/M2/PlcDataText.json under the base
        /// directory. The common templates contain no placeholders, so the replacements leave them
        /// unchanged.
        /// </summary>
        private string GetDataFilePath(string type)
        {
            var relativePath = FilePathTemplates[type];
            return Path.Combine(AppContext.BaseDirectory, relativePath
                .Replace("{projectCode}", GetCurrentProjectCode())
                .Replace("{machineCode}", GetCurrentMachineCode()));
        }

        /// <summary>
        /// A null result from JsonAssetReader is treated as a missing file. A null envelope or null
        /// Data list gives an empty table. Any exception is logged and also gives an empty table;
        /// this includes the ArgumentException ToDictionary throws when two records share an ID, so
        /// one duplicate ID discards the whole file.
        /// </summary>
        private async Task<Dictionary<int, AppText>> LoadAppTexts()
        {
            try
            {
                var filePath = GetDataFilePath("AppText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("AppText.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, AppText>();
                }

                var data = JsonSerializer.Deserialize<AppTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize AppText.json");
                    return new Dictionary<int, AppText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} app texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading AppText.json");
                return new Dictionary<int, AppText>();
            }
        }

        /// <summary>
        /// Same steps and failure handling as LoadAppTexts, for the common CustomAppText file.
        /// </summary>
        private async Task<Dictionary<int, AppText>> LoadCustomAppTexts()
        {
            try
            {
                var filePath = GetDataFilePath("CustomAppText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("CustomAppText.json file not found at {FilePath}", filePath);                    
                    return new Dictionary<int, AppText>();
                }

                var data = JsonSerializer.Deserialize<AppTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize CustomAppText.json");
                    return new Dictionary<int, AppText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} custom app texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading CustomAppText.json");
                return new Dictionary<int, AppText>();
            }
        }

        /// <summary>
        /// Same steps as LoadAppTexts, but the file comes from the current project and machine
        /// folder and is read as a PlcText envelope.
        /// </summary>
        private async Task<Dictionary<int, PlcText>> LoadPlcTexts()
        {
            try
            {
                var filePath = GetDataFilePath("PlcText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("PlcDataText.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, PlcText>();
                }

                var data = JsonSerializer.Deserialize<PlcTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize PlcDataText.json");
                    return new Dictionary<int, PlcText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} PLC texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading PlcDataText.json");
                return new Dictionary<int, PlcText>();
            }
        }

        /// <summary>
        /// Same steps as LoadPlcTexts, for the OPC text file in the same machine folder.
        /// </summary>
        private async Task<Dictionary<int, PlcText>> LoadOpcTexts()
        {
            try
            {
                var filePath = GetDataFilePath("OpcText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("OpcDataText.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, PlcText>();
                }

                var data = JsonSerializer.Deserialize<PlcTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize OpcDataText.json");
                    return new Dictionary<int, PlcText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} OPC texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading OpcDataText.json");
                return new Dictionary<int, PlcText>();
            }
        }

        /// <summary>
        /// Same steps as LoadPlcTexts, for the IO text file in the same machine folder.
        /// </summary>
        private async Task<Dictionary<int, PlcText>> LoadIoTexts()
        {
            try
            {
                var filePath = GetDataFilePath("IoText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("IoDataText.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, PlcText>();
                }

                var data = JsonSerializer.Deserialize<PlcTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize IoDataText.json");
                    return new Dictionary<int, PlcText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} IO texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading IoDataText.json");
                return new Dictionary<int, PlcText>();
            }
        }

        /// <summary>
        /// Unlike the other loaders, PlcDataTag.json is read as a bare JSON array rather than as an
        /// envelope with version and data. A file holding only null reaches ToDictionary with a
        /// null source and throws, and duplicate TagIDs throw too; the catch turns both into an
        /// empty table.
        /// </summary>
        private async Task<Dictionary<int, string>> LoadUnitTexts()
        {
            try
            {
                // Unit texts loaded from same project/machine directory as PlcText
                var filePath = GetDataFilePath("PlcDataTag");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("PlcDataTag.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, string>();
                }

                var data = JsonSerializer.Deserialize<List<PlcDataTag>>(jsonContent, JsonOptions);
                // A null TagUnit becomes an empty string, so a known tag never produces the Unit_
                // placeholder in GetUnitText.
                var result = data!.ToDictionary(x => x.TagID, x => x.TagUnit ?? string.Empty);

                _logger.LogInformation("Loaded {Count} unit texts ()", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading unit texts from PlcDataTag.json");
                return new Dictionary<int, string>();
            }
        }

        /// <summary>
        /// Same steps as LoadPlcTexts, for the error text file in the machine folder.
        /// </summary>
        private async Task<Dictionary<int, PlcText>> LoadErrorTexts()
        {
            try
            {
                var filePath = GetDataFilePath("ErrorText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("ErrorDataText.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, PlcText>();
                }

                var data = JsonSerializer.Deserialize<PlcTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize ErrorDataText.json");
                    return new Dictionary<int, PlcText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} error texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading ErrorDataText.json");
                return new Dictionary<int, PlcText>();
            }
        }

        /// <summary>
        /// Same steps as LoadPlcTexts, for the alert text file in the machine folder.
        /// </summary>
        private async Task<Dictionary<int, PlcText>> LoadAlertTexts()
        {
            try
            {
                var filePath = GetDataFilePath("AlertText");
                var jsonContent = await JsonAssetReader.ReadAllTextAsync(filePath);
                if (jsonContent is null)
                {
                    _logger.LogWarning("AlertDataText.json file not found at {FilePath}", filePath);
                    return new Dictionary<int, PlcText>();
                }

                var data = JsonSerializer.Deserialize<PlcTextData>(jsonContent, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize AlertDataText.json");
                    return new Dictionary<int, PlcText>();
                }

                var result = data.Data.ToDictionary(x => x.ID, x => x);
                _logger.LogInformation("Loaded {Count} alert texts (version {Version})", result.Count, data.Version);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading AlertDataText.json");
                return new Dictionary<int, PlcText>();
            }
        }

        #endregion

        #region Cache Loading

        /// <summary>
        /// Generic reader for a cached envelope: TData is the deserialized file and the converter
        /// turns it into a table. It reads synchronously with File.ReadAllText. A missing file, a
        /// null result or any exception yields an empty table; this includes an exception thrown
        /// inside the converter for a null Data list or duplicate IDs.
        /// </summary>
        private Dictionary<int, TItem> LoadFromCache<TData, TItem>(string type, Func<TData, Dictionary<int, TItem>> converter)
            where TData : class
        {
            try
            {
                var filePath = GetCacheFilePath(type);
                if (!File.Exists(filePath))
                {
                    _logger.LogWarning("No cached file for '{Type}' at {Path}", type, filePath);
                    return new Dictionary<int, TItem>();
                }

                var json = File.ReadAllText(filePath);
                var data = JsonSerializer.Deserialize<TData>(json, JsonOptions);
                if (data is null)
                {
                    _logger.LogWarning("Failed to deserialize cached file for '{Type}'", type);
                    return new Dictionary<int, TItem>();
                }

                var result = converter(data);
                _logger.LogInformation("Loaded {Count} entries from cache for '{Type}'", result.Count, type);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading cached translation for '{Type}'", type);
                return new Dictionary<int, TItem>();
            }
        }

        /// <summary>
        /// Cached tag units use the PlcDataTagData envelope, unlike the bare array read from the
        /// Data folder. The path mirrors GetCacheFilePath for machine types:
        /// Data/Translations/P1/M2/plcDataTag.json for codes P1 and M2, or the flat
        /// Data/Translations/plcDataTag.json when either code is empty.
        /// </summary>
        private Dictionary<int, string> LoadUnitTextsFromCache()
        {
            try
            {
                var projectCode = GetCurrentProjectCode();
                var machineCode = GetCurrentMachineCode();
                var filePath = string.IsNullOrEmpty(projectCode) || string.IsNullOrEmpty(machineCode)
                    ? Path.Combine(CacheBaseDir, "plcDataTag.json")
                    : Path.Combine(CacheBaseDir, projectCode, machineCode, "plcDataTag.json");

                if (!File.Exists(filePath))
                {
                    _logger.LogWarning("No cached file for plcDataTag at {Path}", filePath);
                    return new Dictionary<int, string>();
                }

                var json = File.ReadAllText(filePath);
                var data = JsonSerializer.Deserialize<PlcDataTagData>(json, JsonOptions);
                if (data?.Data == null)
                {
                    _logger.LogWarning("Failed to deserialize cached file for plcDataTag");
                    return new Dictionary<int, string>();
                }

                var result = data.Data.ToDictionary(x => x.TagID, x => x.TagUnit ?? string.Empty);
                _logger.LogInformation("Loaded {Count} unit texts from cache", result.Count);
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading cached unit texts");
                return new Dictionary<int, string>();
            }
        }

        #endregion

        #region API

        /// <summary>
        /// Asks the API for a map of type name to version string for the current context. Any
        /// failure, including network errors, error status codes and malformed JSON, is logged and
        /// returns null, so a caller must treat null as "versions unknown".
        /// </summary>
        private async Task<Dictionary<string, string>?> FetchVersionsFromApiAsync()
        {
            try
            {
                var url = BuildVersionCheckUrl();
                _logger.LogDebug("Fetching translation versions from {Url}", url);
                var response = await _httpClient.GetFromJsonAsync<Dictionary<string, string>>(url, JsonOptions);
                if (response != null)
                {
                    _logger.LogInformation("Fetched {Count} translation versions from API", response.Count);
                }
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch translation versions from API");
                return null;
            }
        }

        /// <summary>
        /// Unlike the version fetch, this lets failures escape. EnsureSuccessStatusCode throws
        /// HttpRequestException on a non-success status, and SyncTranslationsAsync catches it per
        /// type.
        /// </summary>
        private async Task<string?> DownloadTranslationJsonAsync(string type)
        {
            var url = BuildTranslationUrl(type);
            _logger.LogDebug("Downloading translation '{Type}' from {Url}", type, url);
            var response = await _httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        #endregion

        #region Path Helpers

        /// <summary>
        /// Adds escaped project and machine codes only when both are non-empty; otherwise it
        /// requests the versions without any context.
        /// </summary>
        private string BuildVersionCheckUrl()
        {
            var projectCode = GetCurrentProjectCode();
            var machineCode = GetCurrentMachineCode();
            if (string.IsNullOrEmpty(projectCode) || string.IsNullOrEmpty(machineCode))
                return "api/translations/versions";
            return $"api/translations/versions?projectCode={Uri.EscapeDataString(projectCode)}&machineCode={Uri.EscapeDataString(machineCode)}";
        }

        /// <summary>
        /// Common types never carry query parameters. Example: 'plcText' with project 'A B' and
        /// machine 'M1' gives api/translations/plcText?projectCode=A%20B&amp;machineCode=M1, while
        /// 'appText' gives api/translations/appText.
        /// </summary>
        private string BuildTranslationUrl(string type)
        {
            if (Array.IndexOf(MachineTypes, type) < 0)
                return $"api/translations/{type}";

            var projectCode = GetCurrentProjectCode();
            var machineCode = GetCurrentMachineCode();
            if (string.IsNullOrEmpty(projectCode) || string.IsNullOrEmpty(machineCode))
                return $"api/translations/{type}";
            return $"api/translations/{type}?projectCode={Uri.EscapeDataString(projectCode)}&machineCode={Uri.EscapeDataString(machineCode)}";
        }

        /// <summary>
        /// Example: 'appText' maps to Data/Translations/appText.json under the base directory, and
        /// 'plcText' with P1 and M2 maps to Data/Translations/P1/M2/plcText.json. If either code is
        /// empty, a machine type falls back to the flat Data/Translations/plcText.json, which is
        /// the same file for every machine.
        /// </summary>
        private string GetCacheFilePath(string type)
        {
            if (Array.IndexOf(MachineTypes, type) < 0)
                return Path.Combine(CacheBaseDir, $"{type}.json");

            var projectCode = GetCurrentProjectCode();
            var machineCode = GetCurrentMachineCode();
            if (string.IsNullOrEmpty(projectCode) || string.IsNullOrEmpty(machineCode))
                return Path.Combine(CacheBaseDir, $"{type}.json");

            return Path.Combine(CacheBaseDir, projectCode, machineCode, $"{type}.json");
        }

        /// <summary>
        /// Returns the root 'version' string of a cached file. It returns null when the file is
        /// missing, the JSON is invalid, the property is absent, or the property is not a string
        /// (GetString throws and the catch swallows it). Matching the name with TryGetProperty is
        /// case-sensitive. A null result makes SyncTranslationsAsync download that type again.
        /// </summary>
        private static string? ReadCachedVersion(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            try
            {
                var json = File.ReadAllText(filePath);
                using var doc = JsonDocument.Parse(json);
                if (doc.RootElement.TryGetProperty("version", out var versionProp))
                    return versionProp.GetString();
            }
            catch
            {
                // Corrupt file — will be re-downloaded
            }

            return null;
        }

        /// <summary>
        /// In a browser runtime nothing is written, so no cache file ever exists there and every
        /// sync downloads again. Elsewhere the parent folder is created first, because
        /// File.WriteAllText does not create directories, and an existing file is overwritten.
        /// </summary>
        private static void WriteCacheFile(string filePath, string json)
        {
            if (OperatingSystem.IsBrowser())
                return;

            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(filePath, json);
        }

        #endregion

        #region Context Helpers

        /// <summary>
        /// The context signals "no project" by throwing InvalidOperationException, which becomes an
        /// empty string that callers treat as not selected. Other exception types propagate to the
        /// caller.
        /// </summary>
        private string GetCurrentProjectCode()
        {
            try
            {
                return _projectMachineContext.GetCurrentProjectCode();
            }
            catch (InvalidOperationException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A null SelectedMachineCode becomes an empty string, so callers need only one emptiness
        /// check.
        /// </summary>
        private string GetCurrentMachineCode()
        {
            return _projectMachineContext.SelectedMachineCode ?? string.Empty;
        }

        #endregion

        // --- Public API ---

        public string GetAppText(int id)
        {
            // May start a background load but does not wait for it. A missing ID returns an empty
            // string here; the OrNull variants return null, and the PLC, OPC, IO, error, alert and
            // unit getters return a type-prefixed placeholder.
            EnsureLoaded();
            if (_appTexts.TryGetValue(id, out var appText))
            {
                return GetLocalizedText(appText, _currentLanguage);
            }
            _logger.LogWarning("AppText with ID {Id} not found", id);
            return string.Empty;
        }

        public string GetCustomAppText(int id)
        {
            EnsureLoaded();
            if (_customAppText.TryGetValue(id, out var appText))
            {
                return GetLocalizedText(appText, _currentLanguage);
            }
            _logger.LogWarning("CustomAppText with ID {Id} not found", id);
            return string.Empty;
        }

        /// <summary>
        /// Retrieves application text for the specified identifier, or null when missing.
        /// </summary>
        public string? GetAppTextOrNull(int id)
        {
            // Logs the same warning as GetAppText; only the value returned for a missing ID
            // differs.
            EnsureLoaded();
            if (_appTexts.TryGetValue(id, out var appText))
            {
                return GetLocalizedText(appText, _currentLanguage);
            }
            _logger.LogWarning("AppText with ID {Id} not found", id);
            return null;
        }

        public string GetAppText(int id, SupportedLanguage language)
        {
            // The language passed in applies to this call only, and CurrentLanguage is not
            // changed.
            EnsureLoaded();
            if (_appTexts.TryGetValue(id, out var appText))
            {
                return GetLocalizedText(appText, language);
            }
            _logger.LogWarning("AppText with ID {Id} not found", id);
            return string.Empty;
        }

        public string GetAppText(string tagName, string? fallback = null)
        {
            // The lookup goes through _appTextIndex and then _appTexts. The second lookup covers
            // an index entry whose ID is not in the current table. The key is not trimmed here, so
            // it must equal a trimmed TagName apart from case: 'save' finds 'Save', but ' Save'
            // does not.
            EnsureLoaded();
            if (!string.IsNullOrWhiteSpace(tagName)
                && _appTextIndex.TryGetValue(tagName, out var id)
                && _appTexts.TryGetValue(id, out var appText))
            {
                return GetLocalizedText(appText, _currentLanguage);
            }

            // A fallback that is supplied, even an empty string, is returned in place of the empty
            // result, and the miss is logged only at debug level.
            if (fallback != null)
            {
                _logger.LogDebug("AppText with TagName '{TagName}' not found, using fallback", tagName);
                return fallback;
            }

            _logger.LogWarning("AppText with TagName '{TagName}' not found", tagName);
            return string.Empty;
        }

        /// <summary>
        /// Retrieves application text by TagName, or null when missing.
        /// </summary>
        public string? GetAppTextOrNull(string tagName)
        {
            EnsureLoaded();
            // Same two-step lookup as the TagName overload of GetAppText, with null in place of a
            // fallback.
            if (!string.IsNullOrWhiteSpace(tagName)
                && _appTextIndex.TryGetValue(tagName, out var id)
                && _appTexts.TryGetValue(id, out var appText))
            {
                return GetLocalizedText(appText, _currentLanguage);
            }

            _logger.LogWarning("AppText with TagName '{TagName}' not found", tagName);
            return null;
        }

        public string? GetPlcTextOrNull(int id)
        {
            EnsureLoaded();
            if (_plcTexts.TryGetValue(id, out var plcText))
                return GetLocalizedText(plcText, _currentLanguage);

            _logger.LogWarning("PlcText with ID {Id} not found", id);
            return null;
        }

        public string GetPlcText(int id)
        {
            // Example: a missing ID 42 returns 'PlcText_42', so the gap shows on screen instead of
            // leaving a blank.
            EnsureLoaded();
            if (_plcTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("PlcText with ID {Id} not found", id);
            return $"PlcText_{id}";
        }

        public string GetPlcText(int id, SupportedLanguage language)
        {
            EnsureLoaded();
            if (_plcTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, language);
            }
            _logger.LogWarning("PlcText with ID {Id} not found", id);
            return $"PlcText_{id}";
        }

        public string GetErrorText(int id)
        {
            EnsureLoaded();
            if (_errorTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("ErrorText with ID {Id} not found", id);
            // Each table has its own placeholder prefix: 'ErrorText_', 'AlertText_', 'IOText_',
            // 'OPCText_' and 'Unit_', so a placeholder shows which table lacked the ID.
            return $"ErrorText_{id}";
        }

        public string GetErrorText(int id, SupportedLanguage language)
        {
            EnsureLoaded();
            if (_errorTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, language);
            }
            _logger.LogWarning("ErrorText with ID {Id} not found", id);
            return $"ErrorText_{id}";
        }

        public string GetAlertText(int id)
        {
            EnsureLoaded();
            if (_alertTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("AlertText with ID {Id} not found", id);
            return $"AlertText_{id}";
        }

        public string? GetAlertTextOrNull(int id)
        {
            EnsureLoaded();
            if (_alertTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("AlertText with ID {Id} not found", id);
            return null;
        }

        public string GetAlertText(int id, SupportedLanguage language)
        {
            EnsureLoaded();
            if (_alertTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, language);
            }
            _logger.LogWarning("AlertText with ID {Id} not found", id);
            return $"AlertText_{id}";
        }

        public string GetIoText(int id)
        {
            EnsureLoaded();
            if (_ioTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("Io with ID {Id} not found", id);
            return $"IOText_{id}";
        }

        public string GetIoText(int id, SupportedLanguage language)
        {
            EnsureLoaded();
            if (_ioTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, language);
            }
            _logger.LogWarning("Io with ID {Id} not found", id);
            return $"IOText_{id}";
        }

        public string GetUnitText(int id)
        {
            // Unit strings are returned as stored, with no language fallback; a tag whose unit was
            // null returns an empty string.
            EnsureLoaded();
            if (_unitTexts.TryGetValue(id, out var unitText))
            {
                return unitText;
            }
            _logger.LogWarning("UnitText with ID {Id} not found", id);
            return $"Unit_{id}";
        }

        public string GetUnitText(int id, SupportedLanguage language)
        {
            return GetUnitText(id); // Units don't have translations, just return the unit
        }


        public string? GetOPCTextOrNull(int id)
        {
            EnsureLoaded();
            if (_opcTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("OPCText with ID {Id} not found", id);
            return null;
        }

        public string GetOPCText(int id)
        {
            EnsureLoaded();
            if (_opcTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, _currentLanguage);
            }
            _logger.LogWarning("OPCText with ID {Id} not found", id);
            return $"OPCText_{id}";
        }

        /// <summary>
        /// Gets OPC text by ID directly in the specified language without changing current language.
        /// </summary>
        public string GetOPCText(int id, SupportedLanguage language)
        {
            EnsureLoaded();
            if (_opcTexts.TryGetValue(id, out var plcText))
            {
                return GetLocalizedText(plcText, language);
            }
            _logger.LogWarning("OPCText with ID {Id} not found", id);
            return $"OPCText_{id}";
        }

        public IEnumerable<SupportedLanguage> GetAvailableLanguages()
        {
            // Lists every value defined in SupportedLanguage, sorted by value, whether or not any
            // loaded text has content in that language.
            return Enum.GetValues(typeof(SupportedLanguage)).Cast<SupportedLanguage>();
        }

        /// <summary>
        /// Every language except English falls back to the English text when its own text is null
        /// or empty, and any value outside the listed cases also gets English. Example: with De
        /// empty and En 'Start', De returns 'Start'. English itself is returned as stored.
        /// </summary>
        private string GetLocalizedText(AppText appText, SupportedLanguage language)
        {
            return language switch
            {
                SupportedLanguage.En => appText.En,
                SupportedLanguage.It => !string.IsNullOrEmpty(appText.It) ? appText.It : appText.En,
                SupportedLanguage.De => !string.IsNullOrEmpty(appText.De) ? appText.De : appText.En,
                SupportedLanguage.Es => !string.IsNullOrEmpty(appText.Es) ? appText.Es : appText.En,
                SupportedLanguage.Fr => !string.IsNullOrEmpty(appText.Fr) ? appText.Fr : appText.En,
                SupportedLanguage.No => !string.IsNullOrEmpty(appText.No) ? appText.No : appText.En,
                _ => appText.En
            };
        }

        /// <summary>
        /// Same fallback rules for PLC-style records, used by the PLC, OPC, IO, error and alert
        /// tables.
        /// </summary>
        private string GetLocalizedText(PlcText plcText, SupportedLanguage language)
        {
            return language switch
            {
                SupportedLanguage.En => plcText.En,
                SupportedLanguage.It => !string.IsNullOrEmpty(plcText.It) ? plcText.It : plcText.En,
                SupportedLanguage.De => !string.IsNullOrEmpty(plcText.De) ? plcText.De : plcText.En,
                SupportedLanguage.Es => !string.IsNullOrEmpty(plcText.Es) ? plcText.Es : plcText.En,
                SupportedLanguage.Fr => !string.IsNullOrEmpty(plcText.Fr) ? plcText.Fr : plcText.En,
                SupportedLanguage.No => !string.IsNullOrEmpty(plcText.No) ? plcText.No : plcText.En,
                _ => plcText.En
            };
        }

        /// <summary>
        /// An event handler must return void, and an exception escaping an async void method cannot
        /// be awaited by the code that raised the event. The whole reload is therefore wrapped
        /// here, and failures are only logged.
        /// </summary>
        private async void OnProjectChanged(object? sender, ProjectChangedEventArgs e)
        {
            try
            {
                _logger.LogInformation("Project changed, reloading language data");
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to reload language data after project change");
            }
        }

        /// <summary>
        /// Each machine change starts its own full reload, common tables included, in the same way
        /// as a project change.
        /// </summary>
        private async void OnMachineChanged(object? sender, MachineChangedEventArgs e)
        {
            try
            {
                _logger.LogInformation("Machine changed, reloading language data");
                await ReloadAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to reload language data after machine change");
            }
        }

        /// <summary>
        /// Envelope of the cached tag file, with explicit 'version' and 'data' names; only Data is
        /// read, by LoadUnitTextsFromCache. The defaults apply only when a member is omitted, and
        /// an explicit null for data still yields null, which is why the reader checks for it.
        /// </summary>
        private class PlcDataTagData
        {
            [JsonPropertyName("version")]
            public string Version { get; set; } = string.Empty;

            [JsonPropertyName("data")]
            public List<PlcDataTag> Data { get; set; } = new();
        }
    }
}
