/*
 * Generates both sides of a binding to a single alarm object. The target side reaches the alarm's
 * variables through a name taken from the target object's dotted name. The source side reads the
 * alarm's properties from the property value cache and follows its VariableName binding to the
 * first bound variable. It registers that variable with the screen output and then binds one-way
 * to Variables.<binding text>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.CodeGeneration;
using Domain.Core.PropertySystem;

namespace Domain.Core.CodeGeneration
{
    internal class AlarmObjectBindingScriptGenerator : BindingScriptGeneratorBase
    {
        #region Public Methods and Operators

        /// <summary>
        /// Object becomes [second-to-last segment of TargetObjectName, "Variables"];
        /// GetVariableName shows a worked case.
        /// </summary>
        public override Task<BindingPointItem> GetTargetScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            return Task.FromResult(new BindingPointItem
                                   {
                                       Object = new List<string> { GetVariableName(bindingContext.TargetObjectName), "Variables" },
                                       Property = GetProperties(bindingContext.PropertyFullName)
                                   });
        }

        public override async Task<BindingPointItem> GetSourceScriptAsync(BindingGeneratorContext bindingContext, ScreenOutput screenOutput)
        {
            var source = bindingContext.Sources.FirstOrDefault();
            // Without a first source or an object id there is nothing to look up, so an empty
            // point is returned instead of an error.
            if (source?.ObjectId is null)
            {
                return new BindingPointItem();
            }

            var propertyInfoCollection
                = await bindingContext.Context.PropertyValueCache.GetPropertiesAsync(ObjectType.Alarm, source.ObjectId.Value).ConfigureAwait(false);
            // A null collection means the cache has nothing for this alarm id, and that is treated
            // as a missing object rather than as an empty binding.
            if (propertyInfoCollection is null)
            {
                throw new ObjectNotFoundException(source.ObjectId.Value, ObjectType.Alarm);
            }

            if (!propertyInfoCollection.TryGetPropertyValue("VariableName", out BindingValue variableName))
            {
                throw CodeGenerationExceptionHelper.CreateException("VariableName key is not found", screenOutput);
            }

            // Only the first source of the VariableName binding is used. If that source has no
            // object id, the binding yields an empty point without an error.
            var sourceVariableName = variableName.BindingSources.FirstOrDefault();
            if (sourceVariableName?.ObjectId is null)
            {
                return new BindingPointItem();
            }

            // The variable is added to the screen output before GetProperty runs. If GetProperty
            // then throws for a missing AlarmType or AlarmRecordType, the variable has already
            // been recorded.
            await PopulateVariableSectionAsync(
                                               sourceVariableName.ObjectId.Value,
                                               variableName.BindingText,
                                               sourceVariableName.ObjectType,
                                               bindingContext.Context,
                                               bindingContext.ScreenId,
                                               screenOutput).ConfigureAwait(false);
            return new BindingPointItem
                   {
                       Object = new List<string> { "Variables", variableName.BindingText },
                       Property = GetProperty(propertyInfoCollection, source.PropertyFullName),
                       Mode = "OneWay"
                   };
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Returns the second-to-last dot-separated segment: "A.B.C" gives "B", "A.B" gives "A",
        /// and a name with no dot gives an empty string.
        /// </summary>
        private static string GetVariableName(string objectFullName)
        {
            var parts = objectFullName.Split('.');
            if (parts.Length <= 1)
            {
                return string.Empty;
            }

            return parts[parts.Length - 2];
        }

        /// <summary>
        /// Rewrites only a leading Message segment; a null, empty or other path is returned
        /// unchanged. AlarmType and AlarmRecordType must both exist, but only when the rewrite is
        /// needed. With AlarmRecordType.AlarmObject the segment becomes the AlarmType member name
        /// followed by Message, so a member named N turns [Message, X] into [NMessage, X]. Any
        /// other record type gives AlarmMessage.
        /// </summary>
        private IList<object> GetProperty(PropertyInfoCollection propertyInfoCollection, string propertyFullName)
        {
            var properties = GetProperties(propertyFullName);
            if (properties is null || !properties.Any())
            {
                return properties;
            }

            if (properties.FirstOrDefault()?.ToString() != "Message")
            {
                return properties;
            }

            if (!propertyInfoCollection.TryGetValue("AlarmType", out var alarmTypeProperty))
            {
                throw new KeyNotFoundException("AlarmType");
            }

            if (!propertyInfoCollection.TryGetValue("AlarmRecordType", out var alarmRecordTypeProperty))
            {
                throw new KeyNotFoundException("AlarmRecordType");
            }

            var alarmType = (AlarmType)alarmTypeProperty.Value;
            properties[0] = (AlarmRecordType)alarmRecordTypeProperty.Value == AlarmRecordType.AlarmObject
                                ? $"{alarmType}Message"
                                : "AlarmMessage";
            return properties;
        }

        private static async Task PopulateVariableSectionAsync(
            Guid bindingSourceObjectId,
            string variableName,
            ObjectType objectType,
            CodeGenerationContext codeGenerationContext,
            Guid? screenId,
            ScreenOutput screenOutput)
        {
            var infoItem = await BindingGeneratorHelper.GetVariableInfoAsync(bindingSourceObjectId, variableName, objectType, codeGenerationContext, screenId)
                                                       .ConfigureAwait(false);
            screenOutput.AddVariable(infoItem);
        }

        #endregion Methods

        private const int VariableNamePosition = 2;
    }
}
