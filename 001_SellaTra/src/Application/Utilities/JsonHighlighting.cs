using System.Xml;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;

namespace SellaTra.Application.Utilities;

/// <summary>
/// Registers the "Json" syntax highlighting the machine configuration editor names, in colours
/// for its dark background (AvaloniaEdit's own "Json" is drawn for a light one). Property names
/// are told from string values by the colon that follows them.
/// </summary>
public static class JsonHighlighting
{
    private const string Definition = """
        <SyntaxDefinition name="Json" extensions=".json" xmlns="http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008">
          <Color name="FieldName" foreground="#FF9CDCFE" />
          <Color name="String" foreground="#FFCE9178" />
          <Color name="Number" foreground="#FFB5CEA8" />
          <Color name="Keyword" foreground="#FF569CD6" />
          <RuleSet>
            <Rule color="FieldName">"(?:[^"\\]|\\.)*"(?=\s*:)</Rule>
            <Rule color="String">"(?:[^"\\]|\\.)*"</Rule>
            <Rule color="Number">-?\b\d+(?:\.\d+)?(?:[eE][+-]?\d+)?\b</Rule>
            <Keywords color="Keyword">
              <Word>true</Word>
              <Word>false</Word>
              <Word>null</Word>
            </Keywords>
          </RuleSet>
        </SyntaxDefinition>
        """;

    private static readonly object Gate = new();
    private static bool _registered;

    /// <summary>
    /// Registers the highlighting on the first call; later calls do nothing.
    /// </summary>
    public static void EnsureRegistered()
    {
        lock (Gate)
        {
            if (_registered) return;

            using var reader = XmlReader.Create(new StringReader(Definition));
            var definition = HighlightingLoader.Load(reader, HighlightingManager.Instance);
            HighlightingManager.Instance.RegisterHighlighting("Json", [".json"], definition);
            _registered = true;
        }
    }
}
