using Avalonia.Media;
using Avalonia.Media.Fonts;

namespace SellaTra;

/// <summary>
/// The fonts under Presentation/Assets/Fonts, reachable as "fonts:Norbetix#Family". A family the
/// folder does not hold (no font files ship with the source) is drawn with Inter instead.
/// </summary>
public sealed class NorbetixFontCollection : EmbeddedFontCollection
{
    private static readonly FontFamily Fallback = new("fonts:Inter#Inter");

    public NorbetixFontCollection()
        : base(new Uri("fonts:Norbetix", UriKind.Absolute),
               new Uri("avares://SellaTra/Presentation/Assets/Fonts", UriKind.Absolute))
    {
    }

    public override bool TryGetGlyphTypeface(string familyName, FontStyle style, FontWeight weight,
        FontStretch stretch, out IGlyphTypeface glyphTypeface)
    {
        return base.TryGetGlyphTypeface(familyName, style, weight, stretch, out glyphTypeface)
               || FontManager.Current.TryGetGlyphTypeface(new Typeface(Fallback, style, weight, stretch), out glyphTypeface);
    }
}
