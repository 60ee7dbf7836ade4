/*
 * Builds only the source side of a binding to an alarm group. With no first binding source it
 * returns an empty point; otherwise it binds to the Alarm object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.CodeGeneration;

namespace Domain.Core.CodeGeneration
{
    internal class AlarmGroupBindingScriptGenerator : BindingScriptGeneratorBase
    {
        #region Public Methods and Operators

        public override Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            if (source is null)
            {
                return Task.FromResult(new BindingPointItem());
            }

            var properties = GetProperties(source.PropertyFullName);
            // The source's full object name goes in front of the parsed property path, so a name
            // G1 with a path [A, B] gives Property [G1, A, B].
            properties.Insert(0, source.ObjectFullName);
            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { "Alarm" },
                                       Property = properties
                                   });
        }

        #endregion
    }
}
