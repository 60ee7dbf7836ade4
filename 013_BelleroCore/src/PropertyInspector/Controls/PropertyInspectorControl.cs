using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Bellero.Core;
using Bellero.Core.PropertyInspector;

namespace Bellero.PropertyInspector.Controls
{
    /// <summary>
    /// Lists property editor items (its ItemsSource), each under its display name with the editor
    /// its ViewTemplate gives, or else the application's editor template selector.
    /// </summary>
    public class PropertyInspectorControl : ItemsControl
    {
        private static readonly DataTemplateSelector EditorSelector = new PropertyEditorTemplateSelector();

        /// <summary>
        /// Pushes the value being typed into the focused editor of this control into its item.
        /// </summary>
        public void CommitChanges()
        {
            if (IsKeyboardFocusWithin)
            {
                PropertyChangeCommitHelper.CommitChanges();
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            var container = new HeaderedContentControl
            {
                Focusable = false,
                ContentTemplateSelector = EditorSelector
            };
            container.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(PropertyEditorItem.DisplayName)));
            container.SetBinding(VisibilityProperty, new Binding(nameof(PropertyEditorItem.IsVisible)) { Converter = new BooleanToVisibilityConverter() });
            return container;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is HeaderedContentControl;
        }

        private sealed class PropertyEditorTemplateSelector : DataTemplateSelector
        {
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (!(item is PropertyEditorItem propertyEditorItem))
                {
                    return null;
                }

                return propertyEditorItem.ViewTemplate
                    ?? (Application.Current?.TryFindResource("EditorTemplateSelector") as DataTemplateSelector)?.SelectTemplate(item, container);
            }
        }
    }
}
