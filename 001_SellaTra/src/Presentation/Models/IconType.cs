namespace SellaTra.Presentation.Models;

/// <summary>
/// Defines the type of icon to display
/// </summary>
public enum IconType
{
    /// <summary>
    /// Image uses an image source; MaterialIcon uses an icon name.
    /// </summary>
    Image,
    MaterialIcon
}
