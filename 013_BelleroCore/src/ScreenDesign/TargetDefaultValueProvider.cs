/*
 * Supplies fixed default colour properties for targets and ignores the requested type name.
 * IsPelteTro chooses one of two tables, each holding the same six theme keys. Every hex string is
 * converted to an Integer property, and each call builds a new collection.
 */
using System.Collections.Generic;
using System.Linq;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// Provides and returns the <see cref="Target"/> default property values (taken from Theme).
    /// </summary>
    public class TargetDefaultValueProvider : IDefaultValueProvider
    {
        /// <summary>
        /// Hex colour strings, without a prefix, keyed by full property path; used when IsPelteTro
        /// is false.
        /// </summary>
        private readonly Dictionary<string, string> EotColorDictionary = new Dictionary<string, string>
        {
            {"WebFunction.WebViewer.Theme.MainColors.Primary.Value", "3DCD58" },
            {"WebFunction.WebViewer.Theme.MainColors.PrimaryVariant.Value", "6EDA82" },
            {"WebFunction.WebViewer.Theme.MainColors.Secondary.Value", "36AFA9"},
            {"WebFunction.WebViewer.Theme.MainColors.SecondaryVariant.Value", "A3FFFF"},
            {"WebFunction.WebViewer.Theme.FunctionalColors.Error.Value", "BC4F56"},
            {"WebFunction.WebViewer.Theme.FunctionalColors.Text.Value", "515151"},
        };

        /// <summary>
        /// Uses the same keys as EotColorDictionary, so both tables yield the same property names
        /// with different values.
        /// </summary>
        private readonly Dictionary<string, string> PeltetroColorDictionary = new Dictionary<string, string>
        {
            {"WebFunction.WebViewer.Theme.MainColors.Primary.Value", "005BAC" },
            {"WebFunction.WebViewer.Theme.MainColors.PrimaryVariant.Value", "338EDF" },
            {"WebFunction.WebViewer.Theme.MainColors.Secondary.Value", "81970C"},
            {"WebFunction.WebViewer.Theme.MainColors.SecondaryVariant.Value", "EEFF79"},
            {"WebFunction.WebViewer.Theme.FunctionalColors.Error.Value", "CD505A"},
            {"WebFunction.WebViewer.Theme.FunctionalColors.Text.Value", "ACACAC"},
        };
        private readonly IAppEnvService _appEnvService;

        /// <summary>
        /// Initializes an instance of the <see cref="TargetDefaultValueProvider"/> class.
        /// </summary>
        /// <param name="appEnvService">The <see cref="IAppEnvService"/> instance.</param>
        public TargetDefaultValueProvider(IAppEnvService appEnvService)
        {
            _appEnvService = appEnvService ?? throw Exceptions.ArgumentNull(nameof(appEnvService));
        }
        /// <inheritdoc/>
        public PropertyInfoCollection GetDefaultValues(string actualTypeName)
        {
            // The flag is read on every call, so each result reflects the environment at that
            // moment.
            var colorData = _appEnvService.IsPelteTro ? PeltetroColorDictionary : EotColorDictionary;
            var list = new PropertyInfoCollection();
            // Each hex string is parsed in base 16: for example, "3DCD58" gives 61×65536 + 205×256
            // + 88 = 4050264.
            list.AddRange(colorData.Select(x => new PropertyInfo(x.Key, System.Convert.ToInt32(x.Value, 16), PrimitiveType.Integer)));
            return list;
        }
    }
}
