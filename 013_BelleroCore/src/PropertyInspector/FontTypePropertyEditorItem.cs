using Bellero.Core.Localization;
using Bellero.UI.Shared.Common;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// Represents a read-only font type property editor item
	/// </summary>
	public class FontTypePropertyEditorItem : SingleValuePropertyEditorItem
	{
		/// <summary>
		/// Cached on first use; the enum store is queried once per item.
		/// </summary>
		private IList<EnumValueDefinition> _fontTypes;


		/// <summary>
		/// Initializes a new instance of the <see cref="FontTypePropertyEditorItem"/> class.
		/// </summary>
		/// <param name="editorContext">The property item context.</param>
		public FontTypePropertyEditorItem( PropertyEditorItemContext editorContext )
			: base( editorContext )
		{
		}

		/// <summary>
		/// Gets the fonts list.
		/// </summary>
		public IEnumerable<EnumValueDefinition> FontTypes => GetFontTypes();

		private IEnumerable<EnumValueDefinition> GetFontTypes()
		{
			if ( _fontTypes != null)
			{
				return _fontTypes;
			}

			var enumDefinitionStore = UIServiceProvider.Instance.GetDomainService<IEnumDefinitionStore>();
			// The font list comes from the "FontNameList" enum definition; an enum store without
			// it fails here.
			_fontTypes = enumDefinitionStore.GetEnumDefinition( "FontNameList" ).ValueDefinitions;

			return _fontTypes;
		}


		#region Methods

		/// <summary>
		/// Gets the value of the <see cref="PropertyEditorItem" />.
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public override object Value
		{
			get
			{
				// A binding is returned as is; any other value is mapped to an entry of the font
				// list.
				object value = base.Value as BindingValue;
				return value ?? GetFontType( base.Value );
			}

			set
			{
				SetFontType( value );
			}
		}

		/// <summary>
		/// Gets a value indicating whether the value of the <see cref="PropertyEditorItem" /> is the default one.
		/// </summary>
		/// <value>
		/// <c>true</c> if the value of the <see cref="PropertyEditorItem" /> is the default one; otherwise <c>false</c>.
		/// </value>
		public override bool IsValueDefault
		{
			get
			{
				var value = Value;
				var enumValueDefinition = value as EnumValueDefinition;
				// The value may be a list entry or a raw number; both are reduced to an int before
				// comparing.
				var val = enumValueDefinition != null ? enumValueDefinition.Value : value;
				if ( !val.TryConvert( out int fontType ) )
				{
					// A value that is not a number, such as a binding, never counts as default.
					return false;
				}

				// The default font type depends on the application language, so it can change when
				// the language changes.
				int defaultFontType = LocalizationTextProvider.GetAppLanguageFontType();
				return fontType == defaultFontType;
			}
		}

		#endregion Methods

		/// <summary>
		/// Resets the value to default.
        /// </summary>
        protected override Task ResetToDefaultOverrideAsync()
		{
			// Going through the Value setter stores a plain int, not a ResourceValue.
			Value = LocalizationTextProvider.GetAppLanguageFontType();
			return Task.CompletedTask;
		}


		private void SetFontType( object value )
		{
			if ( value == null )
			{
				// Null is ignored, so the stored font type cannot be cleared through this setter.
				return;
			}

			var enumValueDefinition = value as EnumValueDefinition;
			if ( enumValueDefinition != null )
			{
				// A non-numeric entry value falls back to 0.
				var fontType = enumValueDefinition.Value.TryConvertToNumber<int>().GetValueOrDefault();
				var displayValue = PrimitiveValueConverter.ConvertToString( fontType );
				// A value chosen from the list is stored as a font-type resource whose display
				// text is the number, for example 3 becomes "3".
				base.Value = new ResourceValue( displayValue, fontType, ResourceType.FontType );
				return;
			}

			// Raw input is stored as a plain int; unconvertible input becomes 0.
			var fontTypeValue = value.TryConvertToNumber<int>().GetValueOrDefault();
			base.Value = fontTypeValue;
		}

		private EnumValueDefinition GetFontType( object value )
		{
			var resourceValue = value as ResourceValue;
			// A resource value is matched by its display text, which holds the font-type number as
			// a string.
			value = resourceValue != null ? resourceValue.DisplayValue : value;
			var resolvedValue = value.TryConvertToNumber<int>();

			// Returns null when no list entry has that number.
			return FontTypes.FirstOrDefault( v => Equals( v.Value, resolvedValue ) );
		}

		/// <summary>
		/// Copies the required properties from the specified source to this instance.
		/// </summary>
		/// <param name="sourcePropertyItem">The source.</param>
		/// <param name="oldContext">The old context.</param>
		protected override void CopyPropertiesFromOverride( PropertyEditorItem sourcePropertyItem, PropertyEditorItemContext oldContext )
		{
			base.CopyPropertiesFromOverride( sourcePropertyItem, oldContext );

			// The default depends on the copied value, so the binding must re-read it.
			OnPropertyChanged( nameof( FontTypePropertyEditorItem.IsValueDefault ) );
		}

		/// <summary>
        /// Applies the language of the application.
        /// </summary>
        public override void ApplyApplicationLanguage()
        {
            base.ApplyApplicationLanguage();

			// The default font type follows the application language, so a language change can
			// change IsValueDefault without changing the value.
			OnPropertyChanged( nameof( FontTypePropertyEditorItem.IsValueDefault ) );
        }
	}
}
