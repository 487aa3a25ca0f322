/*
 * Row shape whose Column attributes map the properties to the columns ID, tagTime and tagValue.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace SellaTra.Presentation.Models;

public class CurrentErrorDatabaseResult
{
    [Column("ID")]
    public int ID { get; set; }
    [Column("tagTime")]
    public DateTime TagTime { get; set; }
    [Column("tagValue")]
    public bool TagValue { get; set; }
}
