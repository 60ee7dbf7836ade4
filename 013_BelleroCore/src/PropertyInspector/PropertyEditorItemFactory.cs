/*
 * Picks the editor item for a property context in two stages. First it looks up the context's
 * PresentationType in a static table of constructors. If that yields nothing, a fallback chooses
 * by the kind of context (struct, enum, numeric, gradient stops, list, primitive). The result is
 * wrapped in a PropertyEditorInfo; a context that fits none of the cases gets an info marked Skip.
 */
using Bellero.Core.ApplicationServices;
using Caliburn.Micro;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;

namespace Bellero.Core.PropertyInspector
{
    public class PropertyEditorItemFactory : IPropertyEditorItemFactory
    {
        /// <summary>
        /// Built once per type. Keys are matched as plain case-sensitive strings, and several keys
        /// share one editor class, e.g. "ColorSelector", "ColorCode" and "ColorSetId".
        /// </summary>
        private static readonly Dictionary<string, Func<PropertyEditorItemContext, PropertyEditorItem>> PropertyEditorItemFactoryMethods =
            BuildEditorFactoryMethods();

        private static Dictionary<string, Func<PropertyEditorItemContext, PropertyEditorItem>> BuildEditorFactoryMethods()
        {
            return new Dictionary<string, Func<PropertyEditorItemContext, PropertyEditorItem>>
            {
                {"ColorDisplay", context => new ColorPropertyEditorItem(context)},
                {"ColorSelector", context => new ColorValuePropertyEditorItem(context)},
                {"ColorCode", context => new ColorValuePropertyEditorItem(context)},
                {"ColorSetId", context => new ColorValuePropertyEditorItem(context)},
                {"ColorTransparency", context => new ColorTransparencyPropertyEditorItem(context)},
                {"ColumnWidth", context => new ColumnWidthPropertyEditorItem(context)},
                {
                    "ImageBrowser",
                    context =>
                        new ImageBrowserPropertyEditorItem(
                            new OpenFileDialogOptions {Filter = "Image Files(*.png)|*.png"}, context)
                },
                {
                    "FolderBrowser",
                    context =>
                        new FolderBrowserPropertyEditorItem(
                            new OpenFileDialogOptions
                            {
                                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer)
                            }, context)
                },
                {
                    "ResourceFolderBrowser",
                    context =>
                        new ResourceFolderBrowserPropertyEditorItem(
                            new OpenFileDialogOptions
                            {
                                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer)
                            }, context)
                },
                {"FontType", context => new FontTypePropertyEditorItem(context)},
                {"BrushType", context => new BrushTypePropertyEditorItem(context)},
                {"FillBrushDisplay", context => new BrushPropertyEditorItem(context)},
                {"BorderBrushDisplay", context => new BrushPropertyEditorItem(context)},
                {"RadialGradientBrushCenterPosition", context => new RadialGradientCenterPositionPropertyEditorItem(context)},
                {"LinearGradientBrushAngle", context => new LinearGradientBrushAnglePropertyEditorItem(context)},
                {"PatternBrushPatternType", context => new PatternBrushPatternTypePropertyEditorItem(context)},
                {"Password", context => new PasswordPropertyEditorItem(context) },
                {"IntegerRange", context => new NumericSingleValuePropertyEditorItem(context, true) },
                {"BindingEditor", context => new BindingPropertyEditorItem(context)},
                {"DateFormatEditor", context => new DateTimeFormatPropertyEditorItem(context) },
                {"TimeFormatEditor", context => new DateTimeFormatPropertyEditorItem(context) },
                {"TimeDisplayFormatEditor", context => new DateTimeFormatPropertyEditorItem(context) },
                {"ObjectTransparency", context => new ObjectTransparencyPropertyEditorItem(context) }
            };
        }

        public PropertyEditorInfo CreateEditor(PropertyEditorItemContext propertyEditorItemContext)
        {
            if (propertyEditorItemContext == null)
            {
                throw new ArgumentNullException(nameof(propertyEditorItemContext));
            }

            return CreateEditorCore(propertyEditorItemContext);
        }

        private static PropertyEditorInfo CreateEditorCore(PropertyEditorItemContext propertyEditorItemContext)
        {
            // A presentation type that is null, empty, or not in the table falls back to the
            // kind-based editor.
            return
                CreateEditorByPresentationType(propertyEditorItemContext) ??
                CreateDefaultEditor(propertyEditorItemContext);
        }

        private static PropertyEditorInfo CreateEditorByPresentationType(PropertyEditorItemContext propertyEditorItemContext)
        {
            // Covers both null and empty strings in a single check.
            if (!(propertyEditorItemContext.PresentationType?.Length > 0))
            {
                return null;
            }
            // An unknown key yields no factory, so the null-conditional call below returns null.
            var editorFactoryMethod = PropertyEditorItemFactoryMethods.GetValueOrDefault(propertyEditorItemContext.PresentationType);
            var propertyEditorItem = editorFactoryMethod?.Invoke(propertyEditorItemContext);
            if (propertyEditorItem == null)
            {
                return null;
            }
            return CreateEditorInfo(propertyEditorItem);
        }

        private static PropertyEditorInfo CreateEditorInfo(PropertyEditorItem propertyEditorItem)
        {
            return new PropertyEditorInfo(propertyEditorItem);
        }

        private static PropertyEditorInfo CreateDefaultEditor(PropertyEditorItemContext propertyEditorItemContext)
        {
            // Struct contexts are settled here and never reach the enum, numeric or list checks
            // below. The font-attribute context is tested before the brush type check, and the
            // brush type check before the color context.
            if (propertyEditorItemContext.IsStruct)
            {
                if (propertyEditorItemContext is FontAttributePropertyEditorItemContext fontAttributeEditorContext)
                {
                    return CreateFontAttributeEditorInfo(fontAttributeEditorContext);
                }
                if (BrushTypes.IsBrush(propertyEditorItemContext.Type))
                {
                    return CreateEditorInfo(new BrushPropertyEditorItem(propertyEditorItemContext));
                }
                if (propertyEditorItemContext is ColorPropertyEditorItemContext colorEditorItemContext)
                {
                    return CreateEditorInfo(new ColorPropertyEditorItem(colorEditorItemContext));
                }
                // Any other struct gets the generic struct editor.
                return CreateEditorInfo(new StructPropertyEditorItem(propertyEditorItemContext));
            }

            if (propertyEditorItemContext is EnumPropertyEditorItemContext)
            {
                return CreateEditorInfo(new EnumPropertyEditorItem(propertyEditorItemContext, true));
            }

            // Numeric lists fail this test and, unless they are gradient stops, get the list
            // editor below.
            if (propertyEditorItemContext is INumericValuePropertyEditorItemContext numericItemContext &&
                !propertyEditorItemContext.IsList)
            {
                return CreateEditorInfo(new NumericSingleValuePropertyEditorItem(propertyEditorItemContext, false));
            }

            // Checked before IsList, so a gradient-stops context gets its own editor even if it is
            // also a list.
            if (propertyEditorItemContext is GradientBrushColorStopsPropertyEditorItemContext)
            {
                var result = CreateEditorInfo(new GradientBrushColorStopsPropertyItem(propertyEditorItemContext));
                // The color-stops item builds its own content, so its children are not built
                // automatically.
                result.SkipBuildingChildren = true;
                return result;
            }

            if (propertyEditorItemContext.IsList)
            {
                // Every list that reaches this point gets the numeric list editor.
                return CreateEditorInfo(new NumericListPropertyEditorItem(propertyEditorItemContext));
            }

            if (propertyEditorItemContext.PrimitiveType != PrimitiveType.Unknown)
            {
                return CreateEditorInfo(new SingleValuePropertyEditorItem(propertyEditorItemContext));
            }

            // No editor applies, so the info only tells the caller to leave this property out.
            return new PropertyEditorInfo
            {
                Skip = true
            };
        }

        private static PropertyEditorInfo CreateFontAttributeEditorInfo(FontAttributePropertyEditorItemContext fontAttributeEditorContext)
        {
            // Bold, Italic and Underline are edited by the combined item, so their child rows are
            // hidden; the Shadow child is not skipped and stays visible.
            return CreateEditorInfo(new FontAttributePropertyEditorItem(fontAttributeEditorContext))
                .SkipChild("Bold")
                .SkipChild("Italic")
                .SkipChild("Underline");
        }
    }
}
