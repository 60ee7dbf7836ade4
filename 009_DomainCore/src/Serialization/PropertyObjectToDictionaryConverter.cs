using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;

namespace Domain.Core.Serialization
{
	/// <summary>
	/// Options for flattening a property object into nested dictionaries.
	/// </summary>
	public class PropertyObjectToDictionaryConverterOptions
	{
		public Func<IProperty, bool> FilterProperty { get; set; }
	}


	internal static class PropertyObjectToDictionaryConverter
	{
		/// <summary>
		/// Only non-default properties that pass the filter are kept; nested collections become
		/// nested dictionaries, so an object with all defaults returns an empty dictionary.
		/// </summary>
		public static IDictionary<string, object> Convert(PropertyObject propertyObject,
			PropertyObjectToDictionaryConverterOptions options = null)
		{
			if (options == null)
			{
				options = new PropertyObjectToDictionaryConverterOptions();
			}

			return AddProperties(propertyObject.Properties, options);
		}

		private static IDictionary<string, object> AddProperties(IPropertyCollection properties,
			PropertyObjectToDictionaryConverterOptions options)
		{
			var dictionary = new Dictionary<string, object>();
			foreach (var property in properties)
			{
				if (property.IsDefault())
				{
					continue;
				}

				// A null filter keeps every property; the filter is applied at every nesting
				// level.
				if ((options.FilterProperty?.Invoke(property) ?? true) == false)
				{
					continue;
				}

				var propertyValue = property.GetValue();
				if (propertyValue is IPropertyCollection)
				{
					// A later property with the same name overwrites an earlier one. A nested
					// collection whose children are all default still adds an empty dictionary
					// under its name.
					dictionary[property.Name] = AddProperties(property as IPropertyCollection, options);
				}
				else
				{
					dictionary[property.Name] = property.GetValue();
				}
			}

			return dictionary;
		}
	}
}
