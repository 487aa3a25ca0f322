namespace SellaTra.Presentation.Models.Localization
{
    /// <summary>
    /// File and API envelope of one machine text type: { "version": "...", "data": [ ... ] }.
    /// </summary>
    public class PlcTextData
    {
        public string Version { get; set; } = string.Empty;

        public List<PlcText> Data { get; set; } = new();
    }
}
