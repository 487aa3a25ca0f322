namespace SellaTra.Presentation.Models.Localization
{
    /// <summary>
    /// One machine text (PLC, OPC, IO, error or alert) with all its translations, keyed by tag ID.
    /// </summary>
    public class PlcText
    {
        public int ID { get; set; }

        public string En { get; set; } = string.Empty;
        public string? It { get; set; }
        public string? De { get; set; }
        public string? Es { get; set; }
        public string? Fr { get; set; }
        public string? No { get; set; }
    }
}
