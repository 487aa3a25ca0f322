/*
 * Holds one release condition row as plain get/set properties. Every string starts empty and every
 * id starts at zero, so a member that is never set reads as "" or 0 rather than null.
 */
namespace SellaTra.Presentation.Models.Diagnosis;

/// <summary>
/// One release condition row of a machine: the physical I/O (Io*), its condition chain
/// (conditions 1-3 and master) and the tags of levels 1-3 (each with an optional second tag, suffix F).
/// </summary>
public class ReleaseDataConfiguration
{
    /// <summary>
    /// The Io* members describe the physical I/O itself. IoNorbetixTagID stays 0 when it is not
    /// set.
    /// </summary>
    public string IoDigitalIO { get; set; } = string.Empty;
    public string IoFeedOPCName { get; set; } = string.Empty;
    public string IoFeedOPCdescription { get; set; } = string.Empty;
    public int IoNorbetixTagID { get; set; }

    /// <summary>
    /// Each condition is a name paired with an id. Conditions 1 to 3 and the master follow the same
    /// pattern, so adding a condition means adding both members.
    /// </summary>
    public string IoCondition1 { get; set; } = string.Empty;
    public int IoConditionID1 { get; set; }
    public string IoCondition2 { get; set; } = string.Empty;
    public int IoConditionID2 { get; set; }
    public string IoCondition3 { get; set; } = string.Empty;
    public int IoConditionID3 { get; set; }
    public string IoConditionMaster { get; set; } = string.Empty;
    public int IoConditionIDMaster { get; set; }

    public string IoWithdelay { get; set; } = string.Empty;
    public bool IoSafetycircuit { get; set; }

    /// <summary>
    /// "negative" inverts the I/O light.
    /// </summary>
    public string IoIOLogic { get; set; } = string.Empty;
    public string IoPlcAddress { get; set; } = string.Empty;
    public bool IsBypassed { get; set; }

    /// <summary>
    /// Levels 1 to 3 each carry the same eight members in the same order. When no second tag is
    /// present, the F members keep their defaults: "" for strings and 0 for the id.
    /// </summary>
    public string Level1FeedOPCName { get; set; } = string.Empty;
    public int Level1NorbetixTagID { get; set; }
    public string Level1DatablockPLC { get; set; } = string.Empty;
    public string Level1Formula { get; set; } = string.Empty;
    public string Level1FeedOPCNameF { get; set; } = string.Empty;
    public int Level1NorbetixTagIDF { get; set; }
    public string Level1DatablockPLCF { get; set; } = string.Empty;
    public string Level1TagLogic { get; set; } = string.Empty;

    /// <summary>
    /// Same layout as level 1, with the same defaults.
    /// </summary>
    public string Level2FeedOPCName { get; set; } = string.Empty;
    public int Level2NorbetixTagID { get; set; }
    public string Level2DatablockPLC { get; set; } = string.Empty;
    public string Level2Formula { get; set; } = string.Empty;
    public string Level2FeedOPCNameF { get; set; } = string.Empty;
    public int Level2NorbetixTagIDF { get; set; }
    public string Level2DatablockPLCF { get; set; } = string.Empty;
    public string Level2TagLogic { get; set; } = string.Empty;

    /// <summary>
    /// Same layout as levels 1 and 2. It is the last of the three level groups.
    /// </summary>
    public string Level3FeedOPCName { get; set; } = string.Empty;
    public int Level3NorbetixTagID { get; set; }
    public string Level3DatablockPLC { get; set; } = string.Empty;
    public string Level3Formula { get; set; } = string.Empty;
    public string Level3FeedOPCNameF { get; set; } = string.Empty;
    public int Level3NorbetixTagIDF { get; set; }
    public string Level3DatablockPLCF { get; set; } = string.Empty;
    public string Level3TagLogic { get; set; } = string.Empty;
}
