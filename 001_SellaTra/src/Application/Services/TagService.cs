/*
 * Loads the four tag lists of the selected machine from the backend in one go and serves every
 * lookup from that copy until the selected machine code changes. Each public method calls
 * GetTagsAsync, which compares the current code with _loadedFor and reloads under _loadLock only
 * on a mismatch. Lookups then filter the cached lists in memory. Only one machine's lists are
 * held, so switching from machine A to B and back to A reads A again.
 */
using Microsoft.Extensions.Logging;
using SellaTra.Application.Services.Interfaces;
using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Tags;

namespace SellaTra.Application.Services;

/// <summary>
/// The selected machine's tag lists from the backend (api/machines/{machineCode}/tags?kind=plc,
/// io, alert or error), cached until another machine is selected. Without a selected machine the
/// lists are empty.
/// </summary>
public class TagService : BaseApiService, ITagService
{
    private readonly IProjectMachineContext _projectMachineContext;
    /// <summary>
    /// Lets one caller load at a time, so callers that arrive together wait for the first load
    /// instead of each sending its own four requests.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new(1, 1);
    /// <summary>
    /// The machine code whose lists _tags holds; it stays null until the first successful load.
    /// </summary>
    private string? _loadedFor;
    private TagLists _tags = TagLists.Empty;

    public TagService(
        IHttpClientFactory httpClientFactory,
        ILogger<TagService> logger,
        IProjectMachineContext projectMachineContext,
        IInfoCenterService? infoCenterService = null)
        : base(httpClientFactory.CreateClient("ApiClient"), logger, infoCenterService: infoCenterService)
    {
        _projectMachineContext = projectMachineContext;
    }

    public async Task InitializeAsync() => await GetTagsAsync();

    public async Task<IEnumerable<PlcDataTag>> GetAllPlcDataTagsAsync(CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Plc;

    /// <summary>
    /// FirstOrDefault gives the type's default when no tag has the id.
    /// </summary>
    public async Task<PlcDataTag> GetPlcDataTagByIdAsync(int tagId, CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Plc.FirstOrDefault(t => t.TagID == tagId);

    public async Task<IEnumerable<PlcDataTag>> GetPlcDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default) =>
        ByIds((await GetTagsAsync()).Plc, tagIds, t => t.TagID);

    public async Task<IEnumerable<PlcDataTag>> GetErrorDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default) =>
        ByIds((await GetTagsAsync()).Error, tagIds, t => t.TagID);

    public async Task<IEnumerable<PlcDataTag>> GetAllErrorTagsAsync(CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Error;

    /// <summary>
    /// Turns each error tag into an id and description pair, copied into a list.
    /// </summary>
    public async Task<IEnumerable<SelectableTag>> GetErrorTagsAsync(CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Error.Select(t => new SelectableTag(t.TagID, t.TagDesc)).ToList();

    public async Task<IEnumerable<IoDataTag>> GetAllIoDataTagsAsync(CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Io;

    public async Task<IoDataTag> GetIoDataTagByIdAsync(int tagId, CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Io.FirstOrDefault(t => t.TagID == tagId);

    public async Task<IEnumerable<IoDataTag>> GetIoDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default) =>
        ByIds((await GetTagsAsync()).Io, tagIds, t => t.TagID);

    public async Task<IEnumerable<AlertDataTag>> GetAllAlertDataTagsAsync(CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Alert;

    public async Task<AlertDataTag> GetAlertDataTagByIdAsync(int tagId, CancellationToken cancellationToken = default) =>
        (await GetTagsAsync()).Alert.FirstOrDefault(t => t.TagID == tagId);

    public async Task<IEnumerable<AlertDataTag>> GetAlertDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default) =>
        ByIds((await GetTagsAsync()).Alert, tagIds, t => t.TagID);

    /// <summary>
    /// Keeps the order of the cached list, not of tagIds, and duplicate or unknown ids add nothing.
    /// With cached tag ids 3, 5 and 7, a request for 7, 3 and 9 gives the tags 3 and 7, in that
    /// order.
    /// </summary>
    private static List<T> ByIds<T>(IReadOnlyList<T> tags, IEnumerable<int> tagIds, Func<T, int> id)
    {
        var wanted = tagIds.ToHashSet();
        return tags.Where(t => wanted.Contains(id(t))).ToList();
    }

    /// <summary>
    /// The lists of the selected machine, read once per machine; when the backend cannot be
    /// reached the call throws and the next call reads again.
    /// </summary>
    private async Task<TagLists> GetTagsAsync()
    {
        // This fast path skips the lock: with no machine selected it returns the shared empty
        // lists, and with a matching _loadedFor it returns the cached lists.
        var machineCode = _projectMachineContext.SelectedMachineCode;
        if (string.IsNullOrEmpty(machineCode)) return TagLists.Empty;
        if (_loadedFor == machineCode) return _tags;

        await _loadLock.WaitAsync();
        try
        {
            // The check is repeated inside the lock because another caller may have finished
            // loading the same machine while this one waited.
            if (_loadedFor == machineCode) return _tags;

            var path = $"api/machines/{Uri.EscapeDataString(machineCode)}/tags?kind=";
            // The four reads run one after another, and a null answer becomes an empty list. The
            // assignment happens only after all four return, so if one read throws, _tags and
            // _loadedFor keep the previous pair and the next call reads again.
            _tags = new TagLists(
                await GetAsync<List<PlcDataTag>>(path + "plc") ?? new List<PlcDataTag>(),
                await GetAsync<List<PlcDataTag>>(path + "error") ?? new List<PlcDataTag>(),
                await GetAsync<List<IoDataTag>>(path + "io") ?? new List<IoDataTag>(),
                await GetAsync<List<AlertDataTag>>(path + "alert") ?? new List<AlertDataTag>());
            _loadedFor = machineCode;
            Logger.LogInformation("Loaded tags of {MachineCode}: {Plc} PLC, {Error} error, {Io} IO, {Alert} alert",
                machineCode, _tags.Plc.Count, _tags.Error.Count, _tags.Io.Count, _tags.Alert.Count);
            return _tags;
        }
        finally
        {
            _loadLock.Release();
        }
    }

    private sealed record TagLists(
        IReadOnlyList<PlcDataTag> Plc,
        IReadOnlyList<PlcDataTag> Error,
        IReadOnlyList<IoDataTag> Io,
        IReadOnlyList<AlertDataTag> Alert)
    {
        /// <summary>
        /// A single shared instance, returned whenever no machine is selected.
        /// </summary>
        public static TagLists Empty { get; } = new(new List<PlcDataTag>(), new List<PlcDataTag>(), new List<IoDataTag>(), new List<AlertDataTag>());
    }
}
