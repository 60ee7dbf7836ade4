/*
 * Writes SystemKeypad.lua into the "application" folder under the configured output path.
 * GenerateAsync reports progress and creates the folder if needed, then hands the file path to the
 * base GenerateAsyncInternal. GenerateLuaDataAsync fetches the numeric and string system keypads
 * from the screen design service. It wraps them in SystemKeypadOutput, which exposes each keypad's
 * properties as name/value pairs under NumkeyLabel and KeypadLabel. Language-table bindings are
 * reduced to their integer text reference id, and resource values are converted to int where
 * possible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.CodeGeneration
{
    internal class SystemKeypadGenerator : LuaCodeGenerator
    {
        private const string SystemKeypadFileName = "SystemKeypad.lua";
        private readonly IScreenDesignService _screenDesignService;

        public SystemKeypadGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) 
            : base(serviceFactory, context)
        {
            // The service is resolved once in the constructor, and construction fails with
            // InvalidOperation if it is not registered.
            _screenDesignService = ServiceFactory.GetService<IScreenDesignService>();
            if (_screenDesignService == null)
            {
                throw Exceptions.InvalidOperation("ScreenDesignService not Initialized");
            }
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            var output = await GenerateOutput().ConfigureAwait(false);
            // IncludeDefaults is applied to the wrapped output before it is returned as Lua data.
            return LuaData.Create(output).IncludeDefaults();
        }

        private async Task<object> GenerateOutput()
        {
            // The two keypads are fetched one after the other; if either is null, the
            // SystemKeypadOutput constructor throws.
            var numericKeypad = await _screenDesignService.GetSystemKeypadAsync(ObjectType.SystemNumericKeypad)
                .ConfigureAwait(false);
            var stringKeypad = await _screenDesignService.GetSystemKeypadAsync(ObjectType.SystemStringKeypad)
                .ConfigureAwait(false);

            return new SystemKeypadOutput(numericKeypad, stringKeypad);
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_KEYPADS_INFO"));

            var luaFilePath = Path.Combine(CodeGenerationContext.OutputPath, "application", SystemKeypadFileName);
            if (string.IsNullOrEmpty(luaFilePath))
            {
                return null;
            }

            var directoryName = Path.GetDirectoryName(luaFilePath);
            // CreateDirectory also creates any missing parent folders, so the whole output path
            // does not need to exist beforehand.
            if (!Directory.Exists(directoryName) && !string.IsNullOrEmpty(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            await GenerateAsyncInternal(luaFilePath).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        private sealed class SystemKeypadOutput
        {
            private readonly PropertyObject _numericKeypad;
            private readonly PropertyObject _stringKeypad;

            public SystemKeypadOutput(
                PropertyObject numericKeypad,
                PropertyObject stringKeypad)
            {
                _numericKeypad = numericKeypad ?? throw new ArgumentNullException(nameof(numericKeypad));
                _stringKeypad = stringKeypad ?? throw new ArgumentNullException(nameof(stringKeypad));
            }

            /// <summary>
            /// Both properties are lazy iterators, so the keypad properties are re-read and
            /// re-converted on every enumeration.
            /// </summary>
            public IEnumerable<KeyValuePair<string, object>> NumkeyLabel => GetKeypadOutput(_numericKeypad);

            public IEnumerable<KeyValuePair<string, object>> KeypadLabel => GetKeypadOutput(_stringKeypad);

            /// <summary>
            /// Because this is an iterator, the exception for an unsupported binding is raised only
            /// when the pairs are enumerated, not when SystemKeypadOutput is built.
            /// </summary>
            private static IEnumerable<KeyValuePair<string, object>> GetKeypadOutput(PropertyObject propertyObject)
            {
                foreach (var property in propertyObject.Properties)
                {
                    object propertyValue = property.GetValue();

                    if (propertyValue is BindingValue bindingValue)
                    {
                        // Any binding other than LanguageTableText is rejected, since only that
                        // kind can be reduced to a text id here.
                        if (bindingValue.BindingType != BindingType.LanguageTableText)
                        {
                            throw Exceptions.InvalidOperation("Keypad supports only languageTableText binding");
                        }

                        propertyValue = GetPropertyValueFromLanguageBindingValue(bindingValue);
                    }

                    // This also applies to a resolved binding's FallbackValue. A resource value
                    // that converts to int is emitted as that int; otherwise its Value is emitted
                    // as is.
                    if (propertyValue is ResourceValue resourceValue)
                    {
                        int propertyValueInteger;
                        propertyValue = PrimitiveValueConverter.TryConvert(resourceValue.Value, out propertyValueInteger)
                            ? (object)propertyValueInteger
                            : resourceValue.Value;
                    }

                    yield return new KeyValuePair<string, object>(property.Name, propertyValue);
                }
            }

            // BindingText contains TextRefId:Locale syntax. Hence take 'TextRefId' to get property value.
            private static object GetPropertyValueFromLanguageBindingValue(BindingValue bindingValue)
            {
                // Only the text before the first colon is used. For example, "42:de" gives 42,
                // while "abc:de", text without a colon, or empty text returns FallbackValue.
                const char propertyIdSeparator = ':';

                string bindingText = bindingValue.BindingText;
                if (string.IsNullOrEmpty(bindingText))
                {
                    return bindingValue.FallbackValue;
                }

                int index = bindingText.IndexOf(propertyIdSeparator);
                if (index <= -1)
                {
                    return bindingValue.FallbackValue;
                }

                if (!bindingText.Substring(0, index).TryParseToInt32(out int value))
                {
                    return bindingValue.FallbackValue;
                }

                return value;
            }
        }
    }
}
