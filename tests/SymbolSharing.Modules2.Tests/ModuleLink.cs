using System;
using System.Collections.Generic;
using System.Reflection;
using JaldeMex.SymbolSharing;

namespace SymbolSharing.Modules2.Tests
{
    /// <summary>
    /// A module with its link format and link, joined the way the engine's CreateModuleInstance, CreatesTheLink and
    /// LoadModuleForLink join them, with the connection set to a file; the module's errors are collected.
    /// </summary>
    internal sealed class ModuleLink : IDisposable
    {
        public readonly LinkFormat Format;
        public readonly InternalSymbolsLink Link;
        public readonly IModuleExtension Module;
        public readonly List<(ErrorCodes Code, string Message)> Errors = new List<(ErrorCodes, string)>();

        /// <param name="InternalSource">A link of the program's own content (writable), as the one it publishes from.</param>
        public ModuleLink(IModuleExtension TheModule, string Path, string ModuleParameters = "<Parameters />",
            SymbolsFormatAccess Access = SymbolsFormatAccess.SubscriberPublisher, bool InternalSource = false)
        {
            Module = TheModule;
            Format = new LinkFormat { FormatAccess = Access };
            // What the engine reads from the module description: the module parameters, the manufacturer and the
            // module's file.
            SetDescription("_ModuleParameters", ModuleParameters);
            SetDescription("_Manufacturer", "Maker");
            SetDescription("_DllName", TheModule.GetType().Assembly.ManifestModule.Name);
            Module.Initialize(Format);
            Link = new InternalSymbolsLink(null, null, Format, InternalSource);
            Link.AssociatedModule = Module;
            Module.AssociatedLink = Link;
            Module.ListOfDataTypes = Link.DataTypes;
            Module.ListOfSymbols = Link.Symbols;
            Module.OnError += (m, code, message) => Errors.Add((code, message));
            IConnectionTo connection = Module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
            connection.IdentifierName = Path;
            Link.Connection = connection;
            Link.UpdateMode = SymbolsLinkUpdateMode.OnDemand;
        }

        private void SetDescription(string Field, string Value) =>
            typeof(LinkFormat).GetField(Field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Format, Value);

        /// <summary>
        /// Reads the file as GetContent does, with the module's own read in place of IModuleExtension.Read.
        /// </summary>
        public SubscribeResult Read(Func<SubscribeResult> ModuleRead)
        {
            Link.GetContentStarted();
            SubscribeResult result = ModuleRead();
            Link.GetContentFinished(result);
            return result;
        }

        /// <summary>
        /// A publisher connection of the module to a file.
        /// </summary>
        public IConnectionTo PublisherConnection(string Path)
        {
            IConnectionTo connection = Module.CreatesNewConnection(SymbolsFormatAccess.Publisher);
            connection.IdentifierName = Path;
            return connection;
        }

        public void Dispose()
        {
            // Only the engine disposes links: the manager allows it for the time of the call.
            SymbolsSharingManager.AllowLinkDispose = true;
            try
            {
                Link.Dispose();
            }
            finally
            {
                SymbolsSharingManager.AllowLinkDispose = false;
            }
        }
    }
}
