using System.Runtime.CompilerServices;

// The text script agent reads the validation context through the internal IValidationContextFactory
// and IValidationContext.
[assembly: InternalsVisibleTo("Bellero.TextScriptAgent")]
// The tests begin behind the signature and licence checks (e.g. the CppAccessor constructed directly,
// not through CppAccessorFactory) and read internal members such as ProjectTemplateInfo's file path.
[assembly: InternalsVisibleTo("Domain.Core.Tests")]
// The stand-in for the IOManager's communication interface library (stubs/IOManager) implements the internal ICppAccessor.
[assembly: InternalsVisibleTo("CommunicationInterface.x64")]
// The editor framework (013) reads PathUtils, IDeviceAddressValidator and IPropertyCollection.GetDirectProperty,
// which are internal.
[assembly: InternalsVisibleTo("Bellero.Core")]
