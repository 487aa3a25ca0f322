/*
 * Plain data for one tree group: its text id, description and tag ids, in order.
 */
using System.Collections.Generic;

namespace SellaTra.Presentation.ViewModels.Cockpit
{
    public class TreeConfiguration
    {
        public int Id { get; set; }
        public int TextApp { get; set; }
        public string Description { get; set; } = "";
        public List<int> TagIds { get; set; } = new();
    }
}
