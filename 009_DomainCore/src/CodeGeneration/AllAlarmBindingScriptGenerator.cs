/*
 * Generates both binding sides for the all-alarms object and addresses the Alarm object on either
 * side. The target takes its property path from the context's PropertyFullName, and the source
 * takes it from the first source's path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.CodeGeneration;

namespace Domain.Core.CodeGeneration
{
    internal class AllAlarmBindingScriptGenerator : BindingScriptGeneratorBase
    {
        #region Public Methods and Operators

        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { "Alarm" },
                                       Property = GetProperties(bindingContext.PropertyFullName)
                                   });
        }

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            if (source != null)
            {
                return Task.FromResult(new BindingPointItem
                                       {
                                           Object = new List<string> { "Alarm" },
                                           Property = GetProperties(source.PropertyFullName)
                                       });
            }

            // With no source the result is an empty point, not an exception.
            return Task.FromResult(new BindingPointItem());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both methods here call this override, so on either side a leading ExportStatus segment
        /// is replaced by ExportData. For example, [ExportStatus, X] becomes [ExportData, X]. A
        /// null result from the base passes through unchanged.
        /// </summary>
        protected override IList<object> GetProperties(string propertyFullName)
        {
            var properties = base.GetProperties(propertyFullName);
            var property = properties?.FirstOrDefault();
            if (property?.ToString() == "ExportStatus")
            {
                properties[0] = "ExportData";
            }

            return properties;
        }

        #endregion
    }
}
