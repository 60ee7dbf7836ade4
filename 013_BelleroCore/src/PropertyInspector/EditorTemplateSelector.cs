/*
 * Chooses the DataTemplate used to edit a property in the property inspector. Two lookup tables
 * are rebuilt whenever their editor set is assigned or raises TemplateChanged: one keyed by
 * primitive type from DefaultTypeEditors, one keyed by editor item class from CommonTypeEditors.
 * GetTemplate first tries a presentation-type name, then the editor item's exact class, and only
 * then falls back to list, enum, primitive or placeholder templates from the default set. A shared
 * instance is read from application resources under the key EditorTemplateSelector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Bellero.Core.Controls;
using Domain.Core.Common;
using Caliburn.Micro;

namespace Bellero.Core.PropertyInspector
{
    public class EditorTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Filled by BuildPrimitiveTypeTemplateMap; several primitive types share one template, so
        /// the same value appears under more than one key.
        /// </summary>
        private readonly Dictionary<PrimitiveType, DataTemplate> _defaultTemplateMap = new Dictionary<PrimitiveType, DataTemplate>();
        /// <summary>
        /// Keyed by exact runtime class, so a subclass of a listed editor item does not match its
        /// base class's entry.
        /// </summary>
        private readonly Dictionary<Type, DataTemplate> _editorTypeTemplateMap = new Dictionary<Type, DataTemplate>();

        private static EditorTemplateSelector _instance;

        public static EditorTemplateSelector Instance
        {
            get
            {
                // Only a successful lookup is stored, so while the resource is missing each access
                // searches again and throws.
                if (_instance != null) return _instance;

                _instance = Application.Current?.TryFindResource("EditorTemplateSelector") as EditorTemplateSelector;
                return _instance ?? throw new InvalidOperationException("Application resources are not loaded.");
            }
        }

        private DefaultTypeEditors _defaultTypeEditors;

        public DefaultTypeEditors DefaultTypeEditors
        {
            get => _defaultTypeEditors;
            set
            {
                // Assigning an equal set does nothing; otherwise the handler moves from the old
                // set to the new one, so only the current set can trigger rebuilds.
                if (Equals(value, _defaultTypeEditors)) return;

                if (_defaultTypeEditors != null)
                    _defaultTypeEditors.TemplateChanged -= OnDefaultTypeEditorsTemplateChanged;

                _defaultTypeEditors = value;

                if (_defaultTypeEditors != null)
                    _defaultTypeEditors.TemplateChanged += OnDefaultTypeEditorsTemplateChanged;

                BuildPrimitiveTypeTemplateMap();
            }
        }

        private void OnDefaultTypeEditorsTemplateChanged(object sender, EventArgs e)
        {
            BuildPrimitiveTypeTemplateMap();
        }

        private void BuildPrimitiveTypeTemplateMap()
        {
            // Cleared first, so assigning null leaves the map empty rather than holding templates
            // of the previous set.
            _defaultTemplateMap.Clear();

            var editors = DefaultTypeEditors;
            if (editors == null) return;

            _defaultTemplateMap[PrimitiveType.Boolean] = editors.BooleanEditor;
            // Chained assignment gives SByte, Int16 and Integer the same integer editor.
            _defaultTemplateMap[PrimitiveType.SByte] =
            _defaultTemplateMap[PrimitiveType.Int16] =
            _defaultTemplateMap[PrimitiveType.Integer] = editors.IntegerEditor;
            _defaultTemplateMap[PrimitiveType.Int64] =
            _defaultTemplateMap[PrimitiveType.Long] = editors.LongEditor;
            // Unsigned types up to 32 bits share one editor, while UInt64 gets its own below.
            _defaultTemplateMap[PrimitiveType.Byte] =
            _defaultTemplateMap[PrimitiveType.UInt16] =
            _defaultTemplateMap[PrimitiveType.UInt32] = editors.UIntegerEditor;
            _defaultTemplateMap[PrimitiveType.UInt64] = editors.UInteger64Editor;
            _defaultTemplateMap[PrimitiveType.Single] =
            _defaultTemplateMap[PrimitiveType.Double] = editors.DoubleEditor;
            _defaultTemplateMap[PrimitiveType.Decimal] = editors.DecimalEditor;
            _defaultTemplateMap[PrimitiveType.Date] = editors.DateEditor;
            _defaultTemplateMap[PrimitiveType.DateTime] = editors.DateTimeEditor;
            _defaultTemplateMap[PrimitiveType.TimeSpan] = editors.TimeSpanEditor;
            _defaultTemplateMap[PrimitiveType.String] = editors.StringEditor;
        }

        private CommonTypeEditors _commonTypeEditors;

        public CommonTypeEditors CommonTypeEditors
        {
            get => _commonTypeEditors;
            set
            {
                if (Equals(value, _commonTypeEditors)) return;

                if (_commonTypeEditors != null)
                    _commonTypeEditors.TemplateChanged -= OnCommonTypeEditorsTemplateChanged;

                _commonTypeEditors = value;

                if (_commonTypeEditors != null)
                    _commonTypeEditors.TemplateChanged += OnCommonTypeEditorsTemplateChanged;

                BuildEditorTypeTemplateMap();
            }
        }

        private void OnCommonTypeEditorsTemplateChanged(object sender, EventArgs e)
        {
            BuildEditorTypeTemplateMap();
        }

        private void BuildEditorTypeTemplateMap()
        {
            // Cleared first for the same reason as the primitive map, so a null common set leaves
            // no class entries behind.
            _editorTypeTemplateMap.Clear();

            var editors = CommonTypeEditors;
            if (editors == null) return;

            _editorTypeTemplateMap[typeof(BrushPropertyEditorItem)] = editors.FillBrushDisplay;
            _editorTypeTemplateMap[typeof(ColorPropertyEditorItem)] = editors.ColorDisplay;
            _editorTypeTemplateMap[typeof(ColorTransparencyPropertyEditorItem)] = editors.ColorTransparency;
            _editorTypeTemplateMap[typeof(ColorValuePropertyEditorItem)] = editors.ColorSelector;
            _editorTypeTemplateMap[typeof(ColumnWidthPropertyEditorItem)] = editors.ColumnWidth;
            _editorTypeTemplateMap[typeof(DimensionPropertyEditorItem)] = editors.Dimension;
            _editorTypeTemplateMap[typeof(FileBrowserPropertyEditorItem)] = editors.FileBrowser;
            _editorTypeTemplateMap[typeof(FolderBrowserPropertyEditorItem)] = editors.FolderBrowser;
            _editorTypeTemplateMap[typeof(FontAttributePropertyEditorItem)] = editors.FontAttribute;
            // Image browser items reuse the file browser template.
            _editorTypeTemplateMap[typeof(ImageBrowserPropertyEditorItem)] = editors.FileBrowser;
            _editorTypeTemplateMap[typeof(LinearGradientBrushAnglePropertyEditorItem)] = editors.LinearGradientBrushAngle;
            _editorTypeTemplateMap[typeof(PasswordPropertyEditorItem)] = editors.Password;
            _editorTypeTemplateMap[typeof(PatternBrushPatternTypePropertyEditorItem)] = editors.PatternBrushPatternType;
            _editorTypeTemplateMap[typeof(RadialGradientCenterPositionPropertyEditorItem)] = editors.RadialGradientBrushCenterPosition;
            _editorTypeTemplateMap[typeof(ResourceFolderBrowserPropertyEditorItem)] = editors.ResourceFolderBrowser;
        }

        /// <summary>
        /// Items that are not property editors are left to the base selector.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is PropertyEditorItem propertyEditorItem)
                return GetTemplate(propertyEditorItem);

            return base.SelectTemplate(item, container);
        }

        public DataTemplate GetTemplate(PropertyEditorItem propertyEditorItem)
        {
            if (propertyEditorItem == null) throw new ArgumentNullException(nameof(propertyEditorItem));
            // Common editors come first; the default fallback chain is only consulted when they
            // produce nothing.
            return GetTemplateFromCommonEditors(propertyEditorItem) ?? GetDefaultTemplate(propertyEditorItem);
        }

        private DataTemplate GetTemplateFromCommonEditors(PropertyEditorItem propertyEditorItem)
        {
            // Without a common editor set this step yields null, so the presentation-type lookup
            // in DefaultTypeEditors is not tried either.
            if (CommonTypeEditors == null) return null;
            var presentationType = propertyEditorItem.PresentationType;
            // A null or empty presentation type skips the name lookup and goes straight to the
            // class map.
            if (presentationType?.Length > 0)
            {
                var template = CommonTypeEditors.SelectTemplate(presentationType) ?? DefaultTypeEditors?.SelectTemplate(presentationType);
                if (template != null) return template;
            }

            var type = propertyEditorItem.GetType();
            return _editorTypeTemplateMap.GetValueOrDefault(type);
        }

        private DataTemplate GetDefaultTemplate(PropertyEditorItem propertyEditorItem)
        {
            if (DefaultTypeEditors == null) return null;

            // The order of checks decides the result: a list property whose context type is
            // Integer still gets ListEditor, because IsList is tested before the primitive type.
            if (propertyEditorItem.IsList) return DefaultTypeEditors.ListEditor;
            if (propertyEditorItem is EnumPropertyEditorItem) return DefaultTypeEditors.EnumEditor;
            if (propertyEditorItem.Context.PrimitiveType != PrimitiveType.None)
                return PrimitiveEditorTemplate(propertyEditorItem.Context.PrimitiveType);
            // Non-primitive values get NoEditor unless their parent is a list, in which case they
            // get ListItemEditor.
            if (propertyEditorItem.Parent?.IsList != true) return DefaultTypeEditors.NoEditor;
            return DefaultTypeEditors.ListItemEditor;
        }

        private DataTemplate PrimitiveEditorTemplate(PrimitiveType primitiveType)
        {
            // A primitive type missing from the map, or mapped to a null template, falls back to
            // the string editor.
            return _defaultTemplateMap.GetValueOrDefault(primitiveType) ?? DefaultTypeEditors?.StringEditor;
        }
    }
}
