/*
 * Exposes DataTemplate slots for property editors, each property reading and writing its template
 * in the TypeEditors base storage through GetTemplate and SetTemplate. Every property passes its
 * own name via nameof, so the getter and setter of one property use the same name and no two
 * properties pass the same one. None of these setters does more than store the template, so
 * assigning one slot leaves the others untouched, unlike DefaultTypeEditors, whose variable-value
 * setters also fill a lookup by type.
 */
using System.Windows;

namespace Bellero.Core.PropertyInspector
{
	/// <summary>
	/// A new editor slot follows the same two-line shape; SetTemplate takes the template first and
	/// the name second, while GetTemplate takes only the name.
	/// </summary>
	public class CommonTypeEditors : TypeEditors
	{
		public DataTemplate NoEditor
		{
			// Renaming a property also changes the name passed here and in its setter, because
			// both come from nameof rather than from a literal.
			get => GetTemplate(nameof(NoEditor));
			set => SetTemplate(value, nameof(NoEditor));
		}

		public DataTemplate IntellisenseEditor
		{
			get => GetTemplate(nameof(IntellisenseEditor));
			set => SetTemplate(value, nameof(IntellisenseEditor));
		}

		public DataTemplate BindingEditor
		{
			get => GetTemplate(nameof(BindingEditor));
			set => SetTemplate(value, nameof(BindingEditor));
		}

		public DataTemplate ReadOnlyString
		{
			get => GetTemplate(nameof(ReadOnlyString));
			set => SetTemplate(value, nameof(ReadOnlyString));
		}

		public DataTemplate Dimension
		{
			get => GetTemplate(nameof(Dimension));
			set => SetTemplate(value, nameof(Dimension));
		}

		public DataTemplate MultilineText
		{
			get => GetTemplate(nameof(MultilineText));
			set => SetTemplate(value, nameof(MultilineText));
		}

		public DataTemplate IpAddress
		{
			get => GetTemplate(nameof(IpAddress));
			set => SetTemplate(value, nameof(IpAddress));
		}

		public DataTemplate FileBrowser
		{
			get => GetTemplate(nameof(FileBrowser));
			set => SetTemplate(value, nameof(FileBrowser));
		}

		public DataTemplate FolderBrowser
		{
			get => GetTemplate(nameof(FolderBrowser));
			set => SetTemplate(value, nameof(FolderBrowser));
		}

		public DataTemplate ResourceFolderBrowser
		{
			get => GetTemplate(nameof(ResourceFolderBrowser));
			set => SetTemplate(value, nameof(ResourceFolderBrowser));
		}

		public DataTemplate ObjectTransparency
		{
			get => GetTemplate(nameof(ObjectTransparency));
			set => SetTemplate(value, nameof(ObjectTransparency));
		}

		public DataTemplate ObjectHorizontalAlignment
		{
			get => GetTemplate(nameof(ObjectHorizontalAlignment));
			set => SetTemplate(value, nameof(ObjectHorizontalAlignment));
		}

		public DataTemplate ObjectVerticalAlignment
		{
			get => GetTemplate(nameof(ObjectVerticalAlignment));
			set => SetTemplate(value, nameof(ObjectVerticalAlignment));
		}

		public DataTemplate TextHorizontalAlignment
		{
			get => GetTemplate(nameof(TextHorizontalAlignment));
			set => SetTemplate(value, nameof(TextHorizontalAlignment));
		}

		public DataTemplate TextVerticalAlignment
		{
			get => GetTemplate(nameof(TextVerticalAlignment));
			set => SetTemplate(value, nameof(TextVerticalAlignment));
		}

		public DataTemplate FontAttribute
		{
			get => GetTemplate(nameof(FontAttribute));
			set => SetTemplate(value, nameof(FontAttribute));
		}

		public DataTemplate FontType
		{
			get => GetTemplate(nameof(FontType));
			set => SetTemplate(value, nameof(FontType));
		}

		public DataTemplate ColorSetId
		{
			get => GetTemplate(nameof(ColorSetId));
			set => SetTemplate(value, nameof(ColorSetId));
		}

		public DataTemplate ColorCode
		{
			get => GetTemplate(nameof(ColorCode));
			set => SetTemplate(value, nameof(ColorCode));
		}

		public DataTemplate ColorSelector
		{
			get => GetTemplate(nameof(ColorSelector));
			set => SetTemplate(value, nameof(ColorSelector));
		}

		public DataTemplate FillBrushDisplay
		{
			get => GetTemplate(nameof(FillBrushDisplay));
			set => SetTemplate(value, nameof(FillBrushDisplay));
		}

		public DataTemplate BorderBrushDisplay
		{
			get => GetTemplate(nameof(BorderBrushDisplay));
			set => SetTemplate(value, nameof(BorderBrushDisplay));
		}

		public DataTemplate ColorDisplay
		{
			get => GetTemplate(nameof(ColorDisplay));
			set => SetTemplate(value, nameof(ColorDisplay));
		}

		public DataTemplate ColorTransparency
		{
			get => GetTemplate(nameof(ColorTransparency));
			set => SetTemplate(value, nameof(ColorTransparency));
		}

		public DataTemplate ColumnWidth
		{
			get => GetTemplate(nameof(ColumnWidth));
			set => SetTemplate(value, nameof(ColumnWidth));
		}

		public DataTemplate RadialGradientBrushCenterPosition
		{
			get => GetTemplate(nameof(RadialGradientBrushCenterPosition));
			set => SetTemplate(value, nameof(RadialGradientBrushCenterPosition));
		}

		public DataTemplate LinearGradientBrushAngle
		{
			get => GetTemplate(nameof(LinearGradientBrushAngle));
			set => SetTemplate(value, nameof(LinearGradientBrushAngle));
		}

		public DataTemplate PatternBrushPatternType
		{
			get => GetTemplate(nameof(PatternBrushPatternType));
			set => SetTemplate(value, nameof(PatternBrushPatternType));
		}

		public DataTemplate GradientBrushColorStops
		{
			get => GetTemplate(nameof(GradientBrushColorStops));
			set => SetTemplate(value, nameof(GradientBrushColorStops));
		}

		public DataTemplate LineStartMarker
		{
			get => GetTemplate(nameof(LineStartMarker));
			set => SetTemplate(value, nameof(LineStartMarker));
		}

		public DataTemplate LineEndMarker
		{
			get => GetTemplate(nameof(LineEndMarker));
			set => SetTemplate(value, nameof(LineEndMarker));
		}

		public DataTemplate LineCapMarker
		{
			get => GetTemplate(nameof(LineCapMarker));
			set => SetTemplate(value, nameof(LineCapMarker));
		}

		public DataTemplate ShadowLocation
		{
			get => GetTemplate(nameof(ShadowLocation));
			set => SetTemplate(value, nameof(ShadowLocation));
		}

		public DataTemplate CornerStyle
		{
			get => GetTemplate(nameof(CornerStyle));
			set => SetTemplate(value, nameof(CornerStyle));
		}

		public DataTemplate Password
		{
			get => GetTemplate(nameof(Password));
			set => SetTemplate(value, nameof(Password));
		}

		public DataTemplate IntegerRangeEditor
		{
			get => GetTemplate(nameof(IntegerRangeEditor));
			set => SetTemplate(value, nameof(IntegerRangeEditor));
		}

		public DataTemplate URL
		{
			get => GetTemplate(nameof(URL));
			set => SetTemplate(value, nameof(URL));
		}

		public DataTemplate HexEditor
		{
			get => GetTemplate(nameof(HexEditor));
			set => SetTemplate(value, nameof(HexEditor));
		}

		public DataTemplate DateFormatEditor
		{
			get => GetTemplate(nameof(DateFormatEditor));
			set => SetTemplate(value, nameof(DateFormatEditor));
		}

		public DataTemplate TimeFormatEditor
		{
			get => GetTemplate(nameof(TimeFormatEditor));
			set => SetTemplate(value, nameof(TimeFormatEditor));
		}

		public DataTemplate TimeDisplayFormatEditor
		{
			get => GetTemplate(nameof(TimeDisplayFormatEditor));
			set => SetTemplate(value, nameof(TimeDisplayFormatEditor));
		}

		public DataTemplate NumberFormatEditor
		{
			get => GetTemplate(nameof(NumberFormatEditor));
			set => SetTemplate(value, nameof(NumberFormatEditor));
		}
	}
}
