/*
 * Shared property names for type, identity, name and children keys, plus binding and converter
 * fields. The five Property-suffixed constants drop that suffix in their values, so TypeProperty
 * holds "Type".
 */
using Domain.Core.Serialization;

namespace Domain.Core.Serialization
{
	internal static class KnownProperties
	{
		internal const string TypeProperty = "Type";
		internal const string SubTypeProperty = "SubType";
		internal const string UniqueIdProperty = "UniqueId";
		internal const string NameProperty = "Name";
		internal const string ChildrenProperty = "Children";
		internal const string BindingType = "BindingType";
		internal const string BindingText = "BindingText";
		internal const string BindingMode = "BindingMode";
		internal const string ConverterName = "ConverterName";
		internal const string ConverterId = "ConverterId";
		internal const string FallbackValue = "FallbackValue";
	}
}
