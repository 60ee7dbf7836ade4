using Bellero.Start;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;

namespace SymbolSharing.SymbolSharingModule.Tests
{
    /// <summary>
    /// Domain.Core's container as the program's start fills it (HostServices.Register, the method App.Main calls),
    /// over the data Domain.Core ships (its property definitions are copied to the output; its app settings are the
    /// test host's testhost.dll.config). The device address definitions come from the driver manager behind its
    /// library's signature check, which refuses the IOManager stand-in and which these tests leave out (no reader:
    /// variable types have no device address). The symbol reader comes from it as VariableImporter gets it.
    /// </summary>
    internal static class DomainCoreSetup
    {
        static DomainCoreSetup()
        {
            HostServices.Register().AddSingleton<IDeviceAddressPropertyDefinitionReader, IDeviceAddressPropertyDefinitionReader>(_ => null);
        }

        /// <summary>
        /// The symbol reader as VariableImporter gets it from the container.
        /// </summary>
        public static SymbolDataReader GetReader() => (SymbolDataReader)DomainServiceProvider.Instance.GetService<ISymbolDataReader>();
    }
}
