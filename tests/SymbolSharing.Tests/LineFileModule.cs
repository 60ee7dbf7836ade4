using System.IO;
using JaldeMex.SymbolSharing;

namespace SymbolSharing.Tests
{
    /// <summary>
    /// Test helper standing in for a format module (modules plug into the engine as IModuleExtension):
    /// each non-empty line of a text file is a BOOL symbol.
    /// </summary>
    internal sealed class LineFileModule : IModuleExtension
    {
        public int Updates;

        public LinkFormat AssociatedLinkFormat { get; private set; }
        public IInternalSymbolsLink AssociatedLink { get; set; }
        public IConnectionTo ConnectionInfo { get; set; }
        public SymbolsContainerIdentifier SourceSymbolContainer { get; set; }
        public DataTypeList ListOfDataTypes { get; set; }
        public SymbolList ListOfSymbols { get; set; }
        public bool NeedAllIntermediateSourceFiles => false;
        public bool IsOnlyDynamicUpdate => false;

        public void Initialize(LinkFormat WithAssociatedLinkFormat) => AssociatedLinkFormat = WithAssociatedLinkFormat;

        public SymbolsContainerIdentifierList GetSymbolsContainerInformation() => new SymbolsContainerIdentifierList();

        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            var connection = new SimpleFileConnection(WhishedAccess);
            connection.OnSubscribingValidateQuery += c => File.Exists(c.IdentifierName)
                ? SourceValidateConnectionStatus.Valid : SourceValidateConnectionStatus.SourceNotFound;
            return connection;
        }

        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection) => CreatesNewConnection(BasedOnThisConnection.Direction);

        public SubscribeResult Read()
        {
            ListOfSymbols.Clear();
            foreach (string line in File.ReadAllLines(ConnectionInfo.IdentifierName))
            {
                if (line.Trim().Length > 0)
                {
                    new Symbol(AssociatedLink, DataTypeKind.Bit, line.Trim());
                }
            }
            return SubscribeResult.Success;
        }

        public SubscribeResult Update()
        {
            Updates++;
            return Read();
        }

        public bool UpdateWithCachedFile(string FileName) => false;
        public PublishResult Publish() => PublishResult.Failed;
        public PublishResult Publish(IConnectionTo WithConnection) => PublishResult.Failed;
        public void SuspendEvents() { }
        public void ResumeEvents() { }
        public void Close() { }
        public void Dispose() { }

        public event ModuleStateEventHandler OnSourceModified;
        public event ModuleErrorHandler OnError;
        public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
        public event LinkSateFromModuleHandler OnRequestStateSetFromModule;
        public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
    }
}
