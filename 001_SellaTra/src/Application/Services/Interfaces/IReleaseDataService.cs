using SellaTra.Presentation.Models.Diagnosis;
using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Interface for release condition configuration, evaluation, and database interaction
    /// </summary>
    public interface IReleaseDataService
    {
        /// <summary>
        /// Retrieves release condition configurations by group ID
        /// </summary>
        /// <param name="groupId">The group ID</param>
        /// <returns>A list of release data configurations for the specified group</returns>
        Task<List<ReleaseDataConfiguration>> GetReleaseGroupsAsync(int groupId);

        /// <summary>
        /// Retrieves all release condition configurations from the database
        /// </summary>
        /// <returns>A list of release data configurations</returns>
        Task<List<ReleaseDataConfiguration>> GetReleaseDataAsync();

        /// <summary>
        /// Gets the status of a release condition
        /// </summary>
        /// <param name="data">The release data configuration</param>
        /// <returns>The release configuration with state</returns>
        ReleaseConfiguration GetReleaseConfiguration(ReleaseDataConfiguration data);

        /// <summary>
        /// Parses a release data configuration into IoCondition objects
        /// </summary>
        /// <param name="releaseDataItems">The release data items to parse</param>
        /// <returns>A list of IoCondition objects</returns>
        Task<List<IoCondition>> ParseIoConditionsAsync(List<ReleaseDataConfiguration> releaseDataItems);

        /// <summary>
        /// Parses complex logical expressions in the condition text
        /// </summary>
        /// <param name="conditionText">The condition text to parse</param>
        /// <param name="releaseData">The release data configuration containing additional context</param>
        /// <returns>A list of parsed conditions with their operators</returns>
        Task<List<ParsedIoCondition>> ParseComplexIoConditionsAsync(
            string conditionText,
            ReleaseDataConfiguration releaseData);

        /// <summary>
        /// Processes multi-state conditions with support for negation
        /// </summary>
        /// <param name="conditions">The list of parsed conditions to process</param>
        /// <param name="tags">Dictionary of available data tags</param>
        /// <returns>The processed conditions with updated states</returns>
        Task<List<ParsedIoCondition>> ProcessMultiStateConditionsAsync(
            List<ParsedIoCondition> conditions,
            Dictionary<int, TBM_Tag> tags);

        /// <summary>
        /// Determines the visual state of a condition based on the tag's boolean value and configuration
        /// </summary>
        /// <param name="tag">The data tag to evaluate</param>
        /// <param name="configuration">The release condition configuration</param>
        /// <returns>The visual state to display</returns>
        ReleaseConditionState DetermineConditionState(
            TBM_Tag tag,
            ReleaseConfiguration configuration);

        /// <summary>
        /// Validates the given release data configuration
        /// </summary>
        /// <param name="releaseData">The release data configuration to validate</param>
        /// <returns>Validation result indicating if the configuration is valid</returns>
        Task<ValidationResult> ValidateReleaseDataAsync(ReleaseDataConfiguration releaseData);

        /// <summary>
        /// Extract condition levels from a release data configuration
        /// </summary>
        /// <param name="releaseData">The release data configuration</param>
        /// <returns>List of condition levels</returns>
        List<ConditionLevel> ExtractConditionLevels(ReleaseDataConfiguration releaseData);

        /// <summary>
        /// Determines if a release condition has parallel conditions
        /// </summary>
        /// <param name="releaseData">The release data configuration to check</param>
        /// <returns>True if parallel conditions exist, otherwise false</returns>
        bool HasParallelCondition(ReleaseDataConfiguration releaseData);

        /// <summary>
        /// Determines if a release condition has complex logic
        /// </summary>
        /// <param name="releaseData">The release data configuration to check</param>
        /// <returns>True if complex logic exists, otherwise false</returns>
        bool HasComplexConditions(ReleaseDataConfiguration releaseData);

        /// <summary>
        /// Gets the logic type from a logic string
        /// </summary>
        /// <param name="logicString">The logic string from the configuration</param>
        /// <returns>The logic type</returns>
        LogicType GetLogicType(string logicString);

        /// <summary>
        /// Parses condition operators from string
        /// </summary>
        /// <param name="conditionText">The condition text to parse</param>
        /// <returns>List of parsed condition operators</returns>
        List<ConditionOperator> ParseConditionOperators(string conditionText);

        /// <summary>
        /// Evaluates complex logical conditions combining multiple tags
        /// </summary>
        /// <param name="conditions">Parsed conditions to evaluate</param>
        /// <param name="operators">Logical operators between conditions</param>
        /// <returns>True if the complex condition is satisfied, otherwise false</returns>
        bool EvaluateConditionLogic(
            List<ParsedIoCondition> conditions,
            List<ConditionOperator> operators);

        /// <summary>
        /// Gets a SQL tag for condition evaluation
        /// </summary>
        /// <param name="tagId">The tag ID to retrieve</param>
        /// <returns>The SQL tag</returns>
        Task<TBM_Tag> GetTagForConditionAsync(int tagId);

        /// <summary>
        /// Updates a condition's state based on current tag value
        /// </summary>
        /// <param name="condition">Condition to update</param>
        /// <param name="tag">Associated data tag with current value</param>
        /// <returns>Updated condition with new state</returns>
        Task<ParsedIoCondition> UpdateConditionStateAsync(
            ParsedIoCondition condition,
            TBM_Tag tag);

        /// <summary>
        /// Gets simplified display text for condition description
        /// </summary>
        /// <param name="releaseData">The release data configuration</param>
        /// <param name="languageService">The language service for translations</param>
        /// <returns>The formatted display text for the condition</returns>
        string GetDisplayText(ReleaseDataConfiguration releaseData, ILanguageService languageService);

        /// <summary>
        /// Checks if a condition is bypassed based on the bypass set point
        /// </summary>
        /// <param name="tag">The data tag</param>
        /// <param name="configuration">The release condition configuration</param>
        /// <returns>True if bypassed, false otherwise</returns>
        bool IsConditionBypassed(TBM_Tag tag, ReleaseConfiguration configuration);

        /// <summary>
        /// Maps a release condition state to the appropriate color scheme
        /// </summary>
        /// <param name="state">The release condition state</param>
        /// <param name="configuration">The release condition configuration</param>
        /// <returns>The color scheme to use for display</returns>
        string GetColorSchemeForState(ReleaseConditionState state, ReleaseConfiguration configuration);
    }
}
