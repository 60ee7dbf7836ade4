using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The default values the property definition store asks the host for, as the test host can give them. The
    /// program's factory (Bellero.Core's DefaultValueProviderFactory) answers the target; screens, contents, master
    /// screens and the graphic objects on them read their defaults from the graphic-object scripts and the object
    /// settings of BRASANO.Core, a WPF type the test host can't load, so they get no values from that source here and
    /// their property definitions' defaults apply.
    /// </summary>
    internal sealed class TestHostDefaultValueProviderFactory : IDefaultValueProviderFactory
    {
        private static readonly IDefaultValueProvider NoScriptDefaults = new NoDefaults();

        private readonly IDefaultValueProviderFactory _program;

        public TestHostDefaultValueProviderFactory(IDefaultValueProviderFactory program)
        {
            _program = program;
        }

        public IDefaultValueProvider GetDefaultValueProvider(ObjectType objectType)
        {
            return objectType == ObjectType.Target ? _program.GetDefaultValueProvider(objectType) : NoScriptDefaults;
        }

        private sealed class NoDefaults : IDefaultValueProvider
        {
            public PropertyInfoCollection GetDefaultValues(string actualTypeName) => null;
        }
    }
}
