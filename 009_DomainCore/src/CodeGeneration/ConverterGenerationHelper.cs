using Bellero.Shared;
using Bellero.Shared.Serialization;
using Domain.Core.Common;
using Domain.Core.ConverterManagement;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Class ConverterGenerationHelper.
    /// </summary>
    public static class ConverterGenerationHelper
    {
        /// <summary>
        /// The path is relative to the bellero data folder and uses backslash separators.
        /// </summary>
        private static readonly string FormulaFilePath = "Configs\\UnitConverterFormula\\formula.dat";
        private static readonly EnumDefinition UnitDefinition;
        private static readonly EnumDefinition CategoryDefinition;
        private static readonly EnumDefinition RangeFromTypeDefinition;
        private static readonly EnumDefinition RangeToTypeDefinition;
        private static readonly EnumDefinition RangeConditionDefinition;
        private static readonly CategoriesInfo FormulaObjects;

        /// <summary>
        /// Everything is loaded once per process; a failure here makes the type unusable on every
        /// later call with TypeInitializationException.
        /// </summary>
        static ConverterGenerationHelper()
        {
            CategoryDefinition = DomainServiceProvider.Instance.GetService<IEnumDefinitionStore>().GetEnumDefinition("Category");
            UnitDefinition = DomainServiceProvider.Instance.GetService<IEnumDefinitionStore>().GetEnumDefinition("ConverterUnits");
            RangeFromTypeDefinition = DomainServiceProvider.Instance.GetService<IEnumDefinitionStore>().GetEnumDefinition("FromType");
            RangeToTypeDefinition = DomainServiceProvider.Instance.GetService<IEnumDefinitionStore>().GetEnumDefinition("ToType");
            RangeConditionDefinition = DomainServiceProvider.Instance.GetService<IEnumDefinitionStore>().GetEnumDefinition("RangeCondition");
            FormulaObjects = Serializer.DeserializeFromFile<CategoriesInfo>(Path.Combine(DomainServiceProvider.Instance.GetService<IAppEnvService>().BelleRoDataPath, FormulaFilePath));
        }

        /// <summary>
        /// Gets the name of the category enum.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        public static string GetCategoryEnumName(object value)
        {
            // Lookups use object.Equals, so a boxed long will not match an int value; a missing
            // match returns null.
            return CategoryDefinition.ValueDefinitions.FirstOrDefault(s => s.Value.Equals(value))?.Name;
        }

        /// <summary>
        /// Gets the name of the unit enum.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        public static string GetUnitEnumName(object value)
        {
            return UnitDefinition.ValueDefinitions.FirstOrDefault(s => s.Value.Equals(value))?.Name;
        }

        /// <summary>
        /// Gets the name of the range from type enum.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        public static string GetRangeFromTypeEnumName(object value)
        {
            return RangeFromTypeDefinition.ValueDefinitions.FirstOrDefault(s => s.Value.Equals(value))?.Name;
        }

        /// <summary>
        /// Gets the name of the range to type enum.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        public static string GetRangeToTypeEnumName(object value)
        {
            return RangeToTypeDefinition.ValueDefinitions.FirstOrDefault(s => s.Value.Equals(value))?.Name;
        }

        /// <summary>
        /// Gets the name of the range condition enum.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        public static string GetRangeConditionEnumName(object value)
        {
            var conditionEnum = RangeConditionDefinition.ValueDefinitions.FirstOrDefault(s => s.Value.Equals(value))?.Name;
            // "!=" is rewritten to "~=", the inequality operator used by the generated condition
            // scripts.
            return conditionEnum == "!=" ? "~=" : conditionEnum;
        }

        /// <summary>
        /// Gets from tuple.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="toUnit">To unit.</param>
        /// <returns>ValueTuple&lt;System.String, System.String&gt;.</returns>
        public static (string from, string to) GetUnitConverterFromAndTo(string category, string fromUnit, string toUnit)
        {
            // Temperature needs an offset as well as a factor, so it uses fixed formulas and not
            // the formula file.
            if (category == "Temperature")
            {
                return GetTemperatureFormula(fromUnit, toUnit);
            }

            // The formula file is needed only for categories other than Temperature.
            if (FormulaObjects == null)
            {
                throw new InvalidOperationException("Formula cannot be null");
            }
            return GetUnitConverterFormula(category, fromUnit, toUnit);
        }

        /// <summary>
        /// Gets the unit converter formula.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="toUnit">To unit.</param>
        /// <returns>ValueTuple&lt;System.String, System.String&gt;.</returns>
        private static (string from, string to) GetUnitConverterFormula(string category, string fromUnit, string toUnit)
        {
            foreach (var cat in FormulaObjects.Categories)
            {
                if (cat.Category.Equals(category, StringComparison.OrdinalIgnoreCase))
                {
                    var fromDictionary = 0.0;
                    var toDictionary = 0.0;
                    var units = cat.Units;
                    // Each unit factor is relative to its category base; for example from 1000 and
                    // to 1 give formula 0.001, back 1000.
                    fromDictionary = UpdateUnitInformation(fromUnit, toUnit, units, fromDictionary, ref toDictionary);
                    // A missing from-unit leaves its factor at 0, so the formula becomes Infinity
                    // and the forward string is written with the ∞ sign.
                    var formula = toDictionary / fromDictionary;
                    // Invariant formatting keeps '.' as the decimal separator in generated scripts
                    // in every locale.
                    string backFormula = FormattableString.Invariant($"_value *{1 / formula}");

                    return double.IsInfinity(formula) ? (backFormula, FormattableString.Invariant($"_value *{"∞"}")) : (backFormula, FormattableString.Invariant($"_value *{formula}"));
                }
            }

            // An unknown category gives identity formulas.
            return ("_value", "_value");
        }

        private static double UpdateUnitInformation(string fromUnit, string toUnit, IList<UnitInfo> units, double fromDictionary, ref double toDictionary)
        {
            if (units == null)
                return fromDictionary;
            foreach (var unit in units)
            {
                // Matching is case-insensitive; if a unit appears twice, the last match wins.
                if (unit.Unit.Equals(fromUnit, StringComparison.OrdinalIgnoreCase))
                {
                    fromDictionary = Convert.ToDouble(unit.Factor, CultureInfo.InvariantCulture);
                }

                if (unit.Unit.Equals(toUnit, StringComparison.OrdinalIgnoreCase))
                {
                    toDictionary = Convert.ToDouble(unit.Factor, CultureInfo.InvariantCulture);
                }
            }

            return fromDictionary;
        }

        /// <summary>
        /// Gets the temperature formula.
        /// </summary>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="toUnit">To unit.</param>
        /// <returns>ValueTuple&lt;System.String, System.String&gt;.</returns>
        private static (string from, string to) GetTemperatureFormula(string fromUnit, string toUnit)
        {
            // Same units, or no source unit, give identity formulas.
            if (fromUnit == null || fromUnit.Equals(toUnit, StringComparison.OrdinalIgnoreCase))
            {
                return ("_value", "_value");
            }

            switch (fromUnit)
            {
                // The pair is (from, to): the first is the back formula and the second the forward
                // one, as the unit formula path returns them.
                case "F":
                    return ("(_value*1.8)+32", "(_value-32)/1.8");
                case "C":
                    return ("(_value-32)/1.8", "(_value*1.8)+32");
                default:
                    return ("_value", "_value");
            }
        }

        /// <summary>
        /// Gets the name of the range property.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="dataDirection">The data direction.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="isFromType">if set to <c>true</c> [is from type].</param>
        /// <returns>System.String.</returns>
        public static string GetRangePropertyName(int range, string dataDirection, object dataType, bool isFromType)
        {
            // A null data type gives a name without a type suffix, as used for the condition and
            // else flags.
            if (dataType == null)
            {
                return PropertyExtensions.JoinPropertyNames("Range", range.ConvertToString(), dataDirection);
            }

            var convertedType = isFromType ? GetFromDataTypeName(dataType) : GetToDataTypeName(dataType);
            string result;
            switch (convertedType)
            {
                // Color results are stored under fixed property names that do not depend on
                // direction.
                case "ColorID":
                    result = PropertyExtensions.JoinPropertyNames("Range", range.ConvertToString(), ConverterManagement.Constants.ColorIdValue);
                    break;

                case "ColorCode":
                    result = PropertyExtensions.JoinPropertyNames("Range", range.ConvertToString(), ConverterManagement.Constants.ColorCodeValue);
                    break;

                default:
                    // The result name has the form Range, index, then direction_type, e.g.
                    // ToData_Numeric for row 0.
                    result = PropertyExtensions.JoinPropertyNames("Range", range.ConvertToString(), dataDirection + "_" + convertedType);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the name of from data type.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>System.String.</returns>
        private static string GetFromDataTypeName(object dataType)
        {
            return RangeFromTypeDefinition.ValueDefinitions.FirstOrDefault(v => v.Value.Equals(dataType))?.Name;
        }

        /// <summary>
        /// Gets the name of to data type.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>System.String.</returns>
        private static string GetToDataTypeName(object dataType)
        {
            return RangeToTypeDefinition.ValueDefinitions.FirstOrDefault(v => v.Value.Equals(dataType))?.Name;
        }

        /// <summary>
        /// Gets to value.
        /// </summary>
        /// <param name="toType">To type.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.Object.</returns>
        public static object GetToValue(string toType, object value)
        {
            switch (toType)
            {
                case "Boolean":
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);

                case "Numeric":
                case "ColorID":
                case "ColorCode":
                    return value;

                case "String":
                    // String results are wrapped in double quotes for the script; quotes inside
                    // the value are not escaped.
                    return string.Format(CultureInfo.InvariantCulture, "\"{0}\"", value);

                case "DateTime":
                    return GetUnixEpochValue(value);

                case "LanguageText":
                    var bindingValue = value as BindingValue;

                    if (bindingValue != null && bindingValue.BindingSources.Any())
                    {
                        var firstSource = bindingValue.BindingSources.FirstOrDefault();
                        var objectName = firstSource?.ObjectFullName;

                        if (!string.IsNullOrEmpty(objectName))
                        {
                            // For language text the numeric id comes from the first source's
                            // object name.
                            return objectName.TryConvertToNumber<long>();
                        }
                    }

                    return (value);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets from value.
        /// </summary>
        /// <param name="fromType">From type.</param>
        /// <param name="value">The value.</param>
        /// <param name="fromOperator">The from operator.</param>
        /// <returns>System.Object.</returns>
        public static object GetFromValue(int fromType, object value, string fromOperator)
        {
            // A stored "otherwise" value passes through as the else marker regardless of its type.
            if (value.ConvertToString() == "otherwise")
            {
                return "otherwise";
            }

            switch (fromType)
            {
                // The numeric cases follow the stored FromType values; each builds a comparison
                // such as Values[1]>=5 against the single source.
                case 0: // Boolean
                    return string.Format(
                        (IFormatProvider)CultureInfo.InvariantCulture,
                        "Values[1]" + fromOperator + "{0}",
                        GetBoolLowerString(value));

                case 1: // Numeric
                    return string.Format(
                        (IFormatProvider)CultureInfo.InvariantCulture,
                        "Values[1]" + fromOperator + "{0}",
                        value);

                case 2: // String
                    return string.Format(
                        (IFormatProvider)CultureInfo.InvariantCulture,
                        "Values[1]" + fromOperator + "\"{0}\"",
                        value);

                case 3: // DateTime
                    var unixTimeSeconds = GetUnixEpochValue(value);

                    return string.Format(
                        (IFormatProvider)CultureInfo.InvariantCulture,
                        "Values[1]" + fromOperator + "{0}",
                        unixTimeSeconds);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the unix epoch value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.UInt32.</returns>
        private static uint GetUnixEpochValue(object value)
        {
            // A failed parse leaves DateTime.MinValue. NoCurrentDateDefault puts a time-only input
            // on day 0001-01-01, which then takes the branch below.
            DateTime.TryParse(value.ConvertToString(), CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out DateTime dateTime);
            if (dateTime.Date != new DateTime().Date)
            {
                var unixTimeSeconds = dateTime.ToUnixTime();
                return unixTimeSeconds;
            }

            // A time-only value becomes seconds since midnight, e.g. "01:00" gives 3600.
            var unixTimeDays = dateTime.ToUnixTime() - new DateTime().ToUnixTime();
            return unixTimeDays;
        }

        /// <summary>
        /// Gets the bool lower string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        private static string GetBoolLowerString(object value)
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? bool.TrueString.ToLower(CultureInfo.InvariantCulture) : bool.FalseString.ToLower(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Class UnitInfo.
    /// </summary>
    public class UnitInfo
    {
        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public string Unit { get; set; }

        /// <summary>
        /// Gets or sets the factor.
        /// </summary>
        /// <value>The factor.</value>
        public double Factor { get; set; }

        /// <summary>
        /// Gets or sets the base.
        /// </summary>
        /// <value>The base.</value>
        public string Base { get; set; }
    }

    /// <summary>
    /// Class CategoryInfo.
    /// </summary>
    public class CategoryInfo
    {
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the display identifier.
        /// </summary>
        /// <value>The display identifier.</value>
        public string Display_Id { get; set; }

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        /// <value>The units.</value>
        public IList<UnitInfo> Units { get; set; }
    }

    /// <summary>
    /// Class CategoriesInfo.
    /// </summary>
    public class CategoriesInfo
    {
        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>The categories.</value>
        public IList<CategoryInfo> Categories { get; set; }
    }
}
