namespace SellaTra.Presentation.Models.Localization
{
    /// <summary>
    /// File and API envelope of the application texts: { "version": "...", "data": [ ... ] }.
    /// </summary>
    public class AppTextData
    {
        public string Version { get; set; } = string.Empty;

        public List<AppText> Data { get; set; } = new();
    }
}
