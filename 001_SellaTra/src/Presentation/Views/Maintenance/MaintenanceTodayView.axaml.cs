using Avalonia.Controls;
using Avalonia.Data;

namespace SellaTra.Presentation.Views.Maintenance
{
    public partial class MaintenanceTodayView : UserControl
    {
        private static class EntryTextTemplate
        {
            /// <summary>
            /// Returns a fresh TextBlock on each call, so entries never share a control.
            /// </summary>
            public static Control Build()
            {
                var textBlock = new TextBlock();
                // The binding has no explicit source, so it resolves "Name" against the
                // TextBlock's DataContext, inherited from the entry item.
                textBlock.Bind(TextBlock.TextProperty, new Binding("Name"));
                return textBlock;
            }
        }
    }
}
