using SellaTra.Presentation.Models.Filter;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Service for synchronizing filter ranges across dates, rings, and chainages.
    /// When one filter type is updated, this service calculates equivalent ranges for other types.
    /// </summary>
    public interface IFilterSynchronizationService
    {
        /// <summary>
        /// Updates all filter ranges based on a new date range.
        /// Queries backend to find equivalent ring and chainage ranges.
        /// </summary>
        /// <param name="machineCode">Machine code to query</param>
        /// <param name="fromDate">Start date</param>
        /// <param name="toDate">End date</param>
        /// <returns>Calculated filter ranges for all three types</returns>
        Task<FilterRanges> UpdateRangesFromDateAsync(string machineCode, DateTime fromDate, DateTime toDate);

        /// <summary>
        /// Updates all filter ranges based on a new ring range.
        /// Queries backend to find equivalent date and chainage ranges.
        /// </summary>
        /// <param name="machineCode">Machine code to query</param>
        /// <param name="fromRing">Start ring number</param>
        /// <param name="toRing">End ring number</param>
        /// <returns>Calculated filter ranges for all three types</returns>
        Task<FilterRanges> UpdateRangesFromRingAsync(string machineCode, int fromRing, int toRing);

        /// <summary>
        /// Updates all filter ranges based on a new chainage range.
        /// Queries backend to find equivalent date and ring ranges.
        /// </summary>
        /// <param name="machineCode">Machine code to query</param>
        /// <param name="fromChainage">Start chainage in meters</param>
        /// <param name="toChainage">End chainage in meters</param>
        /// <returns>Calculated filter ranges for all three types</returns>
        Task<FilterRanges> UpdateRangesFromChainageAsync(string machineCode, double fromChainage, double toChainage);
    }
}
