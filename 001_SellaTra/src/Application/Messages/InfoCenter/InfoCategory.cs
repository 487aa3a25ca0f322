namespace SellaTra.Application.Messages.InfoCenter;

/// <summary>
/// Source of an info centre message; each category is stored separately.
/// </summary>
public enum InfoCategory
{
    License,
    Machine,
    App
}
