using System;

namespace Domain.Core.ValidationSystem
{
	internal class FunctionExpressionParameter
	{
		/// <summary>
		/// Gets whether this parameter is local to the object being validated, or is global.
		/// </summary>
		public bool IsLocalParameter => string.IsNullOrEmpty(ObjectIdentifier);

		/// <summary>
		/// Gets a string that says what type of object this parameter is meant to be. If this is null, then the parameter is
		/// a local parameter and belongs to the object being validated at the moment. This will be one of <see cref="ObjectTypeIdentifier"/>
		/// or <see cref="StoreTypeIdentifier"/>. Priority based identifiers  will be resolved at the time validation action is being executed.
		/// </summary>
		public string ObjectIdentifier { get; }

		/// <summary>
		/// Gets the name of the property to use from the object.
		/// </summary>
		public string PropertyName { get; }

		/// <summary>
		/// Pass a null object identifier for a local property of the object being validated.
		/// </summary>
		public FunctionExpressionParameter(string propertyName, string objectIdentifier)
		{
			PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
			ObjectIdentifier = objectIdentifier;
		}
	}
}
