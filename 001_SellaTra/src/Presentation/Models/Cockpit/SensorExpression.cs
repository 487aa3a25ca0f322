/*
 * Declares two expression trees: ConditionNode trees join integer ids with logical operators, and
 * MathNode trees join constants and id values through binary operators and one-argument functions.
 * The nodes carry structure only; nothing here parses or evaluates them.
 */
namespace SellaTra.Presentation.Models.Cockpit;

// Classi base per condizioni logiche
public abstract class ConditionNode
{
}

public class IdNode : ConditionNode
{
    public int Id { get; set; }
}

public class LogicalNode : ConditionNode
{
    public LogicalOperator Operator { get; set; }  // && or ||
    /// <summary>
    /// Operands are nullable, so code walking the tree has to handle a missing side.
    /// </summary>
    public ConditionNode? Left { get; set; }
    public ConditionNode? Right { get; set; }
}

// Classi per operazioni matematiche su valori numerici
public abstract class MathNode
{
}

public class NumberNode : MathNode
{
    public double Value { get; set; }
}

public class IdValueNode : MathNode
{
    public int Id { get; set; }
}

public class BinaryOpNode : MathNode
{
    public MathOperator Operator { get; set; }  // +, -, *, /
    public MathNode? Left { get; set; }
    public MathNode? Right { get; set; }
}

public class FunctionNode : MathNode
{
    public MathOperator Operator { get; set; }  // sqrt
    public MathNode? Argument { get; set; }
}
