/*
 * Base class that stores DataTemplates by string key and raises TemplateChanged whenever one is
 * set. When GetTemplate or SetTemplate is called without a key, CallerMemberName supplies the
 * calling member's name, so a property whose getter and setter use them shares one entry.
 * GetTemplate performs its lookup through the public, overridable SelectTemplate.
 */
namespace Bellero.Core.PropertyInspector
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using Bellero.Core.TabManagement;

    using Caliburn.Micro;

    public abstract class TypeEditors
    {
        #region Fields

        private readonly Dictionary<string, DataTemplate> _templates = new Dictionary<string, DataTemplate>();

        #endregion

        #region Public Events

        public event EventHandler TemplateChanged;

        #endregion

        #region Methods

        protected void SetTemplate(DataTemplate dataTemplate, [CallerMemberName] string templateKey = null)
        {
            if (templateKey == null)
            {
                throw new ArgumentNullException(nameof(templateKey));
            }

            // Setting an existing key replaces its template and still raises TemplateChanged; a
            // null template is rejected before anything changes.
            this._templates[templateKey] = dataTemplate ?? throw new ArgumentNullException(nameof(dataTemplate));
            this.TemplateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected DataTemplate GetTemplate([CallerMemberName] string templateKey = null)
        {
            if (templateKey == null)
            {
                throw new ArgumentNullException(nameof(templateKey));
            }

            return this.SelectTemplate(templateKey);
        }

        public virtual DataTemplate SelectTemplate(string templateKey)
        {
            return this._templates.GetValueOrDefault(templateKey);
        }

        #endregion
    }
}
