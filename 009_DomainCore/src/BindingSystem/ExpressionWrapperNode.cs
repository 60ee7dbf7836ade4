/*
 * Base of the wrapper tree that sits over script nodes: each wrapper keeps its ScriptNode and must
 * supply both an expression string and a display string.
 */
namespace Domain.Core.BindingSystem
{
	internal abstract class ExpressionWrapperNode : TreeNodeBase<ExpressionWrapperNode>
    {
	    protected ExpressionWrapperNode(ScriptNode scriptNode)
	    {
		    Node = scriptNode;
	    }
	    
	    public ScriptNode Node { get; protected set; }

	    public abstract string ToExpressionString();

	    public abstract override string ToString();
    }
}
