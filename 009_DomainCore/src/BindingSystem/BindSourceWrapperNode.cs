/*
 * Wraps an identifier that is a binding source and renders it from BindingSourceInfo rather than
 * from the script node, with a prefix chosen by object type.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.BindingSystem
{
	internal class BindSourceWrapperNode : IdentifierWrapperNode
	{
		public BindSourceWrapperNode(ScriptNode scriptNode, BindingSourceInfo bindingSourceInfo) : base(scriptNode)
		{
			BindingSourceInfo = bindingSourceInfo ?? throw new ArgumentNullException(nameof(bindingSourceInfo));
		}

		public BindingSourceInfo BindingSourceInfo { get; }

		public override string ToExpressionString()
		{
			var typePrefix = ExpressionHelper.GetBindingPrefix(BindingSourceInfo.ObjectType);

			// For record lists, actions and services the object name is left out, and only the
			// prefix and the property path are written.
			if (BindingSourceInfo.ObjectType == ObjectType.RecordList || BindingSourceInfo.ObjectType == ObjectType.Action || BindingSourceInfo.ObjectType == ObjectType.Service)
				return (typePrefix + BindingSourceInfo.PropertyFullName).TrimEnd('.');

			// TrimEnd drops the dot left when the property path is null or empty: object Customer
			// with no property gives the prefix followed by Customer.
			return (typePrefix + BindingSourceInfo.ObjectFullName + "." + BindingSourceInfo.PropertyFullName).TrimEnd('.');
		}
	}
}
