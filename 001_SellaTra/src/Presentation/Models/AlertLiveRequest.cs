/*
 * Request naming a machine and the tag ids to query; TagIds is null unless set.
 */
namespace SellaTra.Presentation.Models
{
    public class AlertLiveRequest
    {
        public string MachineCode { get; set; } = string.Empty;
        public IEnumerable<int> TagIds { get; set; }
    }
}
