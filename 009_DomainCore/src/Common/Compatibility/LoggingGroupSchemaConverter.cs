/*
 * Converts legacy property dictionaries into LoggingGroup and LoggingRecord objects during
 * migration. It sets their ids from legacy keys and turns a record's VariableName into a
 * BindingValue through LegacyBindingParser. TryConvertToBinding remembers the most recent
 * LoggingGroup it was given, and GetBindingTargetParentId reports that group's UniqueId as the
 * parent of any binding target. Parent ids are therefore only right when the owning group passes
 * through TryConvertToBinding before the objects that follow it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility
{
    internal class LoggingGroupSchemaConverter : ConventionalModelSchemaConverter
    {
        private readonly LegacyBindingParser _bindingParser;

        /// <summary>
        /// Shared between TryConvertToBinding and GetBindingTargetParentId; it is never cleared, so
        /// it keeps the last group across later objects.
        /// </summary>
        private LoggingGroup _currentLoggingGroup;
            
        public LoggingGroupSchemaConverter(MigrationContext migrationContext)
            : base(migrationContext)
        {
            _bindingParser = new LegacyBindingParser(migrationContext, null);
        }

        /// <summary>
        /// Sets the properties of the specified <paramref name="propertyObject"/>.
        /// </summary>
        /// <param name="propertyObject">The object to initialize.</param>
        /// <param name="properties">The original property values.</param>
        protected override void InitializeObjectOverride(PropertyObject propertyObject, IDictionary<string, object> properties)
        {
            var loggingGroup = propertyObject as LoggingGroup;
            if (loggingGroup != null)
            {
                // A present "GroupId" wins, parsed with the invariant culture, so "42" becomes 42
                // whatever the current culture is.
                if (properties.TryGetValue("GroupId", out var value))
                {
                    loggingGroup.Id = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    // A group without "GroupId" and without a children entry keeps its id.
                    if (properties.TryGetValue(Constants.Children, out var childrenValue) && childrenValue is IList<object> children && children.FirstOrDefault() is IDictionary<string, object> childDictionary && childDictionary.TryGetValue("LoggingGroupId", out value))
                    {
                        // Only the first child is consulted; an empty children list makes
                        // FirstOrDefault return null, the pattern fails and the id is left
                        // unchanged.
                        loggingGroup.Id = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    }
                }
            }

            if (propertyObject is LoggingRecord loggingRecord)
            {
                // Unlike the group path, this indexer has no TryGetValue guard, so a record
                // dictionary without the Id key throws KeyNotFoundException.
                loggingRecord.Id = Convert.ToInt64(properties[Constants.Id], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sets the property value of the specified <paramref name="propertyObject"/>.
        /// </summary>
        /// <param name="propertyObject">The object that should have property values set.</param>
        /// <param name="fullName">Full name of the property.</param>
        /// <param name="originalValue">Original property value.</param>
        protected override SetValueResult TrySetPropertyValueOverride(PropertyObject propertyObject, string fullName, IDictionary<string, object> originalValue)
        {
            var loggingGroup = propertyObject as LoggingGroup;
            if (loggingGroup != null && fullName == "GroupId")
            {
                // The value goes through ToString before parsing, so a missing "GroupId" key or a
                // null value throws here. The id is set directly and Ignore is returned instead of
                // calling the base.
                loggingGroup.Id = Convert.ToInt64(originalValue["GroupId"].ToString(), CultureInfo.InvariantCulture);
                return SetValueResult.Ignore;
            }

            if (propertyObject is LoggingRecord loggingRecord)
            {
                if (fullName == nameof(loggingRecord.VariableName))
                {
                    // Matches on both the exact object instance and the property name; a record
                    // without a recorded legacy binding returns Continue.
                    var bindingResult = LegacyBindingConversionResult.Bindings.FirstOrDefault(x => x.TargetObject == propertyObject && x.TargetPropertyFullName == fullName);
                    if (bindingResult == null)
                    {
                        return SetValueResult.Continue;
                    }

                    // The binding is built with this record's UniqueId and Name and
                    // ObjectType.LoggingRecord. Its type, text, mode and converter fields are then
                    // copied into a new BindingValue.
                    var binding = _bindingParser.ConvertToBinding(ObjectType.LoggingRecord, propertyObject.UniqueId, propertyObject.Name, fullName, bindingResult.BindingData, null, null);
                    
                    loggingRecord.VariableName = new BindingValue(binding.BindingType, binding.BindingText, binding.BindingMode, binding.ConverterName, binding.ConverterId, null, false);
                    return SetValueResult.Ignore;
                }
                else
                {
                    // Every other record property gets the default handling.
                    return base.TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
                }
            }

            return base.TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
        }

        protected override bool TryConvertToBinding(PropertyObject targetObj, string propertyFullName, IDictionary<string, object> bindableDictionary)
        {
            if (targetObj is LoggingGroup loggingGroup)
            {
                // Only groups update the field; records leave it as it is, so records converted
                // after a group resolve to that group.
                _currentLoggingGroup = loggingGroup;
            }

            return base.TryConvertToBinding(targetObj, propertyFullName, bindableDictionary);
        }

        protected override Guid? GetBindingTargetParentId(PropertyObject targetObj)
        {
            // Null until a group has passed through TryConvertToBinding.
            return _currentLoggingGroup?.UniqueId;
        }
    }
}
