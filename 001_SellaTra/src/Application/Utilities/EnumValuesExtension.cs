using Avalonia.Markup.Xaml;

namespace SellaTra.Application.Utilities;

/// <summary>
/// The values of an enum type, in declaration order, as an items source (combo boxes of enum
/// settings).
/// </summary>
public class EnumValuesExtension : MarkupExtension
{
    public Type? EnumType { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return EnumType is { IsEnum: true } ? Enum.GetValues(EnumType) : Array.Empty<object>();
    }
}
