/*
 * Rebuilds the text of a bound path that contains array indexers, such as Order.Items[i].Price. It
 * walks the dotted name taken from BindingSourceInfo and replaces each indexer with the text of a
 * BracketedExpressionWrapperNode child. The binding prefix for the object type comes first, and
 * trailing dots are trimmed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Domain.Core.BindingSystem
{
	internal class ArrayIndirectWrapperNode : BindSourceWrapperNode
	{
		public ArrayIndirectWrapperNode(ScriptNode scriptNode, BindingSourceInfo bindingSourceInfo) : base(scriptNode, bindingSourceInfo)
		{
		}

		public override string ToExpressionString()
		{
			StringBuilder sb = new StringBuilder();

			string typePrefix = ExpressionHelper.GetBindingPrefix(BindingSourceInfo.ObjectType);

			if (!string.IsNullOrEmpty(typePrefix))
			{
				sb.Append(typePrefix);
			}

			// With a null property only the object name is split; otherwise object Order and
			// property Items[0].Price give the parts Order, Items[0] and Price.
			string fullName = BindingSourceInfo.PropertyFullName == null ? BindingSourceInfo.ObjectFullName : (BindingSourceInfo.ObjectFullName + "." + BindingSourceInfo.PropertyFullName);
			string[] parts = fullName.Split('.');

			// With no children the result is the prefix alone, without the path.
			if (!Children.Any())
			{
				return sb.ToString();
			}

			int bracketCount = Children.Count;
			int splitCount = parts.Length;
			IList<int> brackets = new List<int>();

 			// Walks from the last child down, so brackets holds child indexes in descending order
 			// and the first '[' met in the name takes the last bracketed child.
 			for (int l = bracketCount - 1; l >= 0; l--)
 			{
 				if (Children[l] is BracketedExpressionWrapperNode)
 				{
 					brackets.Add(l);
 				}
 			}

 			int ind = 0;

			for (int i = 0; i < splitCount; i++)
			{
				var prt = parts[i];

				if (prt.Contains("["))
				{
					// Only the text before the first '[' is kept; the index written in the name is
					// dropped and the child's text, e.g. [i], takes its place. When the name has
					// more '[' than there are bracketed children, the extra ones are left out.
					sb.Append(prt.Substring(0, prt.IndexOf("[", StringComparison.Ordinal)));

					var countBr = prt.Count(x => x == '[');
					for (int j = 0; j < countBr; j++)
					{
						if (brackets.Count > ind)
						{
							if (Children[brackets.ElementAt(ind)] is BracketedExpressionWrapperNode node)
							{
								sb.Append(node.ToExpressionString());
							}

							ind++;
						}
					}
				}
				else
				{
					sb.Append(prt);
				}

				sb.Append('.');
			}

			return sb.ToString().TrimEnd('.');
		}

		public override string ToString()
		{
			return ToExpressionString();
		}
	}
}
