/*
 * Adjusts the conventional legacy-to-model conversion for converters. Range values are ignored
 * here because ConverterMigrator rebuilds the Range list itself. The Expression property is
 * handled only by this class: its binding text, or otherwise the raw expression, is written to the
 * model, and an intermediate binding is queued on the MigrationContext when the parsed binding has
 * sources. Everything else goes to the base conversion.
 */
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility;

internal class ConverterModelSchemaConverter : ConventionalModelSchemaConverter
{
    private readonly LegacyBindingParser _bindingParser;

    public ConverterModelSchemaConverter(MigrationContext migrationContext)
        : base(migrationContext)
    {
        _bindingParser = new LegacyBindingParser(migrationContext);
    }

    protected override SetValueResult TrySetPropertyValueOverride(PropertyObject propertyObject, string fullName, IDictionary<string, object> originalValue)
    {
        if (fullName == Constants.RangeProperty)
        {
            return SetValueResult.Ignore;
        }

        if (fullName == "Expression")
        {
            if (originalValue.TryGetValue(Constants.Name, out string? name)
                && name == "Expression")
            {
                if (originalValue[Constants.ValueProperty] is Dictionary<string, object> valueDictionary)
                {
                    var v = (Dictionary<string, object>)valueDictionary[Constants.Source];
                    var expressionProperty = propertyObject.GetProperty(fullName);
                    // Mode is forced to OneWay in the legacy dictionary before both parser calls,
                    // so each binding is built as one-way.
                    valueDictionary["Mode"] = BindingMode.OneWay.ToString();
                    var binding = _bindingParser.ConvertToBinding(
                        ObjectType.Converter,
                        propertyObject.UniqueId,
                        propertyObject.Name,
                        fullName,
                        valueDictionary,
                        "Expression",
                        null);

                    // Without a parsed binding, the Expression text of the Source dictionary is
                    // stored as the value instead.
                    string? newValue = binding?.BindingText ?? v["Expression"]?.ToString();
                    (expressionProperty as IPropertyInternal)?.SetValueInternal(newValue);

                    if (binding is not null)
                    {
                        var bindingSources = binding.BindingSources;
                        if (bindingSources is not null && bindingSources.Count > 0)
                        {
                            var intermediateBinding = _bindingParser.ConvertToIntermediateBinding(
                                ObjectType.Converter,
                                propertyObject.UniqueId,
                                propertyObject.Name,
                                fullName,
                                valueDictionary,
                                "Expression",
                                null);

                            MigrationContext!.AddBinding(intermediateBinding);
                        }
                    }
                }
            }

            // Expression returns Ignore even when no value was set, so the base never writes it.
            return SetValueResult.Ignore;
        }

        return base.TrySetPropertyValueOverride(propertyObject, fullName, originalValue);
    }

    /// <summary>
    /// Returning false for an Expression entry keeps the base from turning it into an ordinary
    /// binding and leaves it to TrySetPropertyValueOverride.
    /// </summary>
    protected override bool TryConvertToBinding(PropertyObject targetObj, string propertyFullName, IDictionary<string, object> bindableDictionary)
    {
        if (bindableDictionary.TryGetValue(Constants.Name, out string? name)
            && name == "Expression")
        {
            return false;
        }

        return base.TryConvertToBinding(targetObj, propertyFullName, bindableDictionary);
    }
}
