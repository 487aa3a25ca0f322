/*
 * Code-behind for an Avalonia user control whose layout is defined in markup.
 */
using Avalonia.Controls;

namespace SellaTra.Presentation.Views.Shared
{
    public partial class StatusBarView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the paired AXAML content into this control.
        /// </summary>
        public StatusBarView()        {            InitializeComponent();        }
    }
}
