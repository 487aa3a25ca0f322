/*
 * Line of text in a detail list, flagged when it should act as a header.
 */
namespace SellaTra.Presentation.Models;

public class DetailListItem
{
    public string Text { get; set; } = string.Empty;
    public bool IsHeader { get; set; }
}
