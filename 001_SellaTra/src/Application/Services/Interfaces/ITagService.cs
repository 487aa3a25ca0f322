using SellaTra.Presentation.Models;
using SellaTra.Presentation.Models.Tags;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Represents a service for cached tag access.
    /// </summary>
    public interface ITagService
    {
        /// <summary>
        /// Loads every tag and populates the in-memory cache.
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// Retrieves every PLC data tag.
        /// </summary>
        Task<IEnumerable<PlcDataTag>> GetAllPlcDataTagsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a single PLC data tag by its identifier.
        /// </summary>
        Task<PlcDataTag> GetPlcDataTagByIdAsync(int tagId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves the PLC data tags that match the provided identifiers.
        /// </summary>
        Task<IEnumerable<PlcDataTag>> GetPlcDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves error data tags that match the provided identifiers.
        /// </summary>
        Task<IEnumerable<PlcDataTag>> GetErrorDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves all error tags.
        /// </summary>
        Task<IEnumerable<PlcDataTag>> GetAllErrorTagsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves error tags for UI selection.
        /// </summary>
        Task<IEnumerable<SelectableTag>> GetErrorTagsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves every IO data tag.
        /// </summary>
        Task<IEnumerable<IoDataTag>> GetAllIoDataTagsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a single IO data tag by its identifier.
        /// </summary>
        Task<IoDataTag> GetIoDataTagByIdAsync(int tagId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves the IO data tags that match the provided identifiers.
        /// </summary>
        Task<IEnumerable<IoDataTag>> GetIoDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves every alert data tag.
        /// </summary>
        Task<IEnumerable<AlertDataTag>> GetAllAlertDataTagsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a single alert data tag by its identifier.
        /// </summary>
        Task<AlertDataTag> GetAlertDataTagByIdAsync(int tagId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves the alert data tags that match the provided identifiers.
        /// </summary>
        Task<IEnumerable<AlertDataTag>> GetAlertDataTagsByIdsAsync(IEnumerable<int> tagIds, CancellationToken cancellationToken = default);
    }
}
