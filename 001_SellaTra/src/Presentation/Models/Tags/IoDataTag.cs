namespace SellaTra.Presentation.Models.Tags;

/// <summary>
/// One digital I/O tag of a machine.
/// </summary>
public class IoDataTag
{
    public int TagID { get; set; }

    public string TagName { get; set; } = string.Empty;

    public string TagDesc { get; set; } = string.Empty;

    public string TagType { get; set; } = string.Empty;

    /// <summary>
    /// Usually empty for I/O tags.
    /// </summary>
    public string TagUnit { get; set; } = string.Empty;

    /// <summary>
    /// OPC item name of the I/O, shown as the tag name on the diagnosis page.
    /// </summary>
    public string OPCServer { get; set; } = string.Empty;
}
