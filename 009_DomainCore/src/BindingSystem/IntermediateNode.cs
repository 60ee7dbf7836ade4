/*
 * Base for script nodes whose value is a list of child expressions with attached single-line
 * comments. A node is built either from a saved dictionary, using the Expression and
 * SingleLineComments keys, or from a syntax node, by collecting comment trivia and parsing each
 * child syntax node; in both cases IExpressionParser creates the children.
 * GetSaveDictionaryInternal writes the same two keys back, so saved output can be read by the
 * dictionary constructor. ToString writes the comments as // lines before the text from
 * ToStringInternal, which subclasses supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bellero.Shared.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Domain.Core.BindingSystem
{
	/// <summary>
	/// Класс, объединяющий общую функциональность вычисляемых выражений в узлах дерева
	/// </summary>
	public abstract class IntermediateNode : ScriptNode
	{
		/// <summary>
		/// Stays null when the dictionary constructor returns early; it is read through
		/// LineComments, which creates it on demand.
		/// </summary>
		private List<string> singleLineComments;

		protected IntermediateNode(IDictionary<string, object> data, IExpressionParser parser) : base(data, parser)
		{
			if (data == null)
			{
				return;
			}

			// Comments are read only when an Expression key is present, so null data or a
			// dictionary without that key gives a node with no children and no comments.
			if (!data.ContainsKey("Expression"))
			{
				return;
			}

			singleLineComments = new List<string>();

			if (data.ContainsKey("SingleLineComments"))
			{
				#region для приведения к IList<string> полей line comment

				// The stored list may come back as strings or as plain objects; in the second case
				// items that are not strings are filtered out.
				var comments = data["SingleLineComments"] as IList<string>;

				if (comments == null)
				{
					comments = (data["SingleLineComments"] as IList<object>).OfType<string>().ToArray();
				}

				#endregion
				foreach (var comment in comments)
				{
					singleLineComments.Add(comment);
				}
			}

			var expression = data["Expression"] as IList<object>;
			AddChildNodesFromDictionary(expression);
		}

		protected IntermediateNode(SyntaxNode node, IExpressionParser parser, bool isLineCommentAvailable = true) : base(node, parser)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			singleLineComments = new List<string>();
			// Takes the comment trivia that leads the node's own tokens; if there is none and the
			// flag allows it, looks one level down at the tokens of the child nodes.
			var outer = GetComments(node.ChildTokens());

			if (!outer.Any() & isLineCommentAvailable)
			{
				outer = GetComments(node.ChildNodes().SelectMany(x => x.ChildTokens()));
			}

			foreach (var trivia in outer)
			{
				AddSingleLineComment(trivia.ToFullString());
			}

			AddChildNodesFromSyntaxNode(node);
		}

		protected virtual void AddChildNodesFromDictionary(IList<object> expression)
		{
			if (expression != null)
			{
				// Items that are not dictionaries are skipped, as are entries for which the parser
				// returns null.
				foreach (var item in expression.OfType<IDictionary<string, object>>())
				{
					var toAdd = Parser.Parse(item);
					if (toAdd != null)
					{
						AddChild(toAdd);
					}
				}
			}
		}

		protected virtual void AddChildNodesFromSyntaxNode(SyntaxNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			IEnumerable<SyntaxNode> childNodes = node.ChildNodes();

			if (childNodes != null && childNodes.Any())
			{
				// Each direct child syntax node is parsed in order and added as a child.
				foreach (var toAdd in childNodes.Select(x => Parser.Parse(x)))
				{
					AddChild(toAdd);
				}
			}
		}

		/// <summary>
		/// Множество строковых комментариев
		/// </summary>
		protected IEnumerable<string> LineComments
		{
			get
			{
				if (singleLineComments == null)
				{
					singleLineComments = new List<string>();
				}

				return singleLineComments;
			}
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			// For example, the comments total and net give "\n// total\n// net\n" before the body.
			if (LineComments.Any())
			{
				sb.Append("\n");
			}

			foreach (var comment in LineComments)
			{
				sb.Append("// ");
				sb.Append(comment);
				sb.Append("\n");
			}

			return sb?.ToString() + ToStringInternal();
		}

		protected void AddSingleLineComment(string comment)
		{
			if (string.IsNullOrEmpty(comment))
			{
				return;
			}

			// Strips a leading // and the surrounding spaces, so the trivia "// total " is stored
			// as "total"; null or empty text is ignored.
			singleLineComments.Add(comment.RemoveIfStartsWith("//", StringComparison.OrdinalIgnoreCase).Trim());
		}

		protected override IDictionary<string, object> GetSaveDictionaryInternal(IDictionary<string, object> data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			// Keys are written only when there is something to save; children that are not
			// ScriptNode are left out of Expression.
			if (LineComments.Any())
			{
				data["SingleLineComments"] = singleLineComments;
			}

			if (Children != null && Children.Any())
			{
				data["Expression"] = Children.OfType<ScriptNode>().Select(x => (object)x.GetSaveDictionary()).ToList();
			}

			return data;
		}

		private static IEnumerable<SyntaxTrivia> GetComments(IEnumerable<SyntaxToken> tokens)
		{
			if (tokens == null)
			{
				return new List<SyntaxTrivia>(0);
			}

			// Keeps only SingleLineCommentTrivia from the leading trivia; the result is turned
			// into an array, so the constructor's Any check and its loop both read the same items.
			return tokens
					.Where(x => x.HasLeadingTrivia)
					.SelectMany(x => x.LeadingTrivia)
					.Where(x => x.IsKind(SyntaxKind.SingleLineCommentTrivia))
					.ToArray();
		}

		protected abstract string ToStringInternal();
	}
}
