/*
 * Holds a callable's name, its expression text and its parameter count; the constructor sets all
 * three, and each can be changed later.
 */
namespace Domain.Core.BindingSystem
{
	internal class InvocationExpression : IInvocationExpression
	{
		public InvocationExpression(string name, string expression, int parameterCount)
		{
			Name = name;
			Expression = expression;
			ParameterCount = parameterCount;
		}

		public string Expression { get; set; }
		public string Name { get; set; }
		public int ParameterCount { get; set; }
	}
}
