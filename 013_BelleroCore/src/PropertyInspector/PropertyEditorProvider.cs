/*
 * Base for providers that supply custom editor contexts and editor infos. The public methods
 * forward to protected overrides, and the helpers build PropertyEditorInfo objects with data
 * templates. Templates are looked up by key in the resource at TemplateUri; when that is null, as
 * by default, every template is null. Default<T> hands out one shared instance per provider type.
 */
using Domain.Core.PropertySystem;
using System;
using System.Windows;
using Bellero.UI.Shared.Helpers;

namespace Bellero.Core.PropertyInspector
{
    public abstract class PropertyEditorProvider : IPropertyEditorProvider
    {
        protected virtual Uri TemplateUri => null;

        public static T Default<T>() where T : class, IPropertyEditorProvider
        {
            // The nested generic class holds one lazily created instance for each closed T.
            return DefaultInternal<T>.Instance;
        }

        public PropertyEditorItemContext CreateCustomContext(IProperty property, string fullName, PropertyDefinition propertyDefinition, PropertyEditorContext context)
        {
            return CreateCustomContextOverride(property, fullName, propertyDefinition, context);
        }

        protected virtual PropertyEditorItemContext CreateCustomContextOverride(IProperty property, string fullName,
            PropertyDefinition propertyDefinition, PropertyEditorContext context)
        {
            // Returning null means this provider adds no custom context for the property.
            return null;
        }

        public PropertyEditorInfo GetPropertyEditorInfo(PropertyEditorItemContext editorItemContext)
        {
            return GetPropertyEditorInfoOverride(editorItemContext);
        }

        protected abstract PropertyEditorInfo GetPropertyEditorInfoOverride(PropertyEditorItemContext editorItemContext);


        protected PropertyEditorInfo CreateEditorInfo(string templateKey)
        {
            // A null key or no TemplateUri gives an info with no template instead of an error.
            var viewTemplate = TemplateUri != null && templateKey != null ? CustomTemplateHelper.GetTemplate(templateKey, TemplateUri) : null;
            return new PropertyEditorInfo
            {
                ViewTemplate = viewTemplate
            };
        }
        protected PropertyEditorInfo CreateEditorInfo(DataTemplate viewTemplate)
        {
            return new PropertyEditorInfo
            {
                ViewTemplate = viewTemplate
            };
        }

        protected PropertyEditorInfo CreateEditorInfo(PropertyEditorItem item, string templateKey)
        {
            if (templateKey == null)
            {
                throw new ArgumentNullException(nameof(templateKey));
            }

            // Unlike the overload without an item, a null key throws here, but a missing
            // TemplateUri still gives a null template.
            var template = TemplateUri != null ? CustomTemplateHelper.GetTemplate(templateKey, TemplateUri) : null;
            return CreateEditorInfo(item, template);
        }

        protected DataTemplate GetTemplate(string templateKey)
        {
            if (templateKey == null)
            {
                throw new ArgumentNullException(nameof(templateKey));
            }

            return TemplateUri != null ? CustomTemplateHelper.GetTemplate(templateKey, TemplateUri) : null;
        }

        protected PropertyEditorInfo CreateEditorInfo(PropertyEditorItem item, DataTemplate viewTemplate = null)
        {
            return new PropertyEditorInfo(item)
            {
                ViewTemplate = viewTemplate
            };
        }

        private static class DefaultInternal<T> where T : class, IPropertyEditorProvider
        {
            /// <summary>
            /// Created on first access to this T; Activator.CreateInstance&lt;T&gt; needs a public
            /// parameterless constructor and throws if there is none.
            /// </summary>
            public static readonly T Instance = Activator.CreateInstance<T>();
        }
    }
}
