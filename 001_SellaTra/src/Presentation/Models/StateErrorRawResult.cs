/*
 * One raw boolean tag reading with its time and machine code; TagId is read from the column named
 * ID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace SellaTra.Presentation.Models;

public class StateErrorRawResult
{
    [Column("ID")]
    public int TagId { get; set; }
    public DateTime TagTime { get; set; }
    public bool TagValue { get; set; }
    public string MachineCode { get; set; } = string.Empty;
}
