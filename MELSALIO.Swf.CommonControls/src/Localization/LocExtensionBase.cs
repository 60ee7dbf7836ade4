using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace MELSALIO.Swf.CommonControls.Localization
{
    /// <summary>
    /// Markup extension giving the string stored under Name in Source, kept up to date when the
    /// source changes its locale. Derived extensions set Source to their own translation source.
    /// </summary>
    public abstract class LocExtensionBase : MarkupExtension
    {
        protected LocExtensionBase(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public TranslationSourceBase Source { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding("[" + Name + "]")
            {
                Mode = BindingMode.OneWay,
                Source = Source
            };
            return binding.ProvideValue(serviceProvider);
        }
    }
}
