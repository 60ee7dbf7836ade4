/*
 * Checks two gates on the real fixture: CppAccessorFactory refuses the driver library shipped
 * beside the test assembly because it does not pass the signature validator, and with no licence
 * installed, the licence state and the target validator each report nothing as licensed.
 */
using System.IO;
using Bellero.Shared;
using Domain.Core.Common;
using Domain.Core.SystemArchitecture;
using Domain.Core.ValidationSystem;
using IOManager;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// The checks the jobs begin behind: the driver library is loaded only once its signature verifies, and without
    /// a licence no edition and no target is licensed.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class LicenceAndSignatureRuleTests
    {
        private readonly DomainFixture _fixture;

        public LicenceAndSignatureRuleTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheUnsignedDriverLibraryIsRefused()
        {
            var folder = Path.GetDirectoryName(typeof(CommunicationInterface).Assembly.Location);
            // The file's presence is asserted first, so the later exception comes from the
            // signature check and not from a missing file.
            Assert.True(File.Exists(Path.Combine(folder, "CommunicationInterface.x64.dll")));

            Assert.Throws<SignatureValidationFailedException>(() => CppAccessorFactory.Create(folder, _fixture.Get<ISignatureValidator>()));
        }

        [Fact]
        public void WithoutALicenceNoEditionOrTargetIsLicensed()
        {
            var state = _fixture.Get<IVersionLicenseState>();
            var targetValidator = _fixture.Get<ITargetLicenseValidator>();

            // Application state None also means neither edition check nor any per-target check
            // below can pass.
            Assert.Equal(LicenseState.None, state.ApplicationLicenseState);
            Assert.False(state.IsExpress() || state.IsProfessional());
            Assert.False(state.HasAnyLicenseState("ZENZAI"));
            Assert.False(state.IsValid("ZENZAI"));
            Assert.False(targetValidator.IsValid("ZENZAI"));
        }
    }
}
