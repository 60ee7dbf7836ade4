using Bellero.Core.ScreenDesign;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The default values the property definition store asks the host for, as the test host can give them: the
    /// program's factory (Bellero.Core's DefaultValueProviderFactory) and its providers answer every type, from the
    /// scripts the program ships (CommonScripts). Only the default size that ScreenDefaultValueProvider.GetGlobalDefaults
    /// adds to the global defaults of screens, contents, master screens and graphic objects is left out: it reads
    /// BRASANO.Core's ObjectSettings, which holds a System.Windows.Media.Stretch (PresentationCore) that the test host
    /// can't load, so the method can't run here. Those types get the global defaults of the GlobalPropertyDefinition
    /// script alone, and their property definitions' Width and Height apply.
    /// </summary>
    internal sealed class TestHostDefaultValueProviderFactory : IDefaultValueProviderFactory
    {
        private readonly IDefaultValueProviderFactory _program;

        public TestHostDefaultValueProviderFactory(IDefaultValueProviderFactory program)
        {
            _program = program;
        }

        public IDefaultValueProvider GetDefaultValueProvider(ObjectType objectType)
        {
            var provider = _program.GetDefaultValueProvider(objectType);
            return provider is ScreenDefaultValueProvider screenProvider ? new WithoutObjectSettings(screenProvider) : provider;
        }

        private sealed class WithoutObjectSettings : IScreenDefaultValueProvider
        {
            private readonly ScreenDefaultValueProvider _program;

            public WithoutObjectSettings(ScreenDefaultValueProvider program)
            {
                _program = program;
            }

            public PropertyInfoCollection GetDefaultValues(string actualTypeName) => _program.GetDefaultValues(actualTypeName);

            public PropertyInfoCollection GetGlobalDefaults(string actualTypeName) => _program.GetGlobalScriptDefaults(actualTypeName);
        }
    }
}
