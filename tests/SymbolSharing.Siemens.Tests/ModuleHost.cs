using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using JaldeMex.SymbolSharing;
using Xunit;

// The engine is a process-wide singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymbolSharing.Siemens.Tests
{
    /// <summary>
    /// A Siemens format module joined to the engine's link format and link the way CreateModuleInstance,
    /// CreatesTheLink and LoadModuleForLink hand them, behind the engine's gate (module descriptions, keys), with a
    /// connection to a project file the test writes.
    /// </summary>
    internal sealed class ModuleHost : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("siemens").FullName;
        public readonly List<(ErrorCodes Code, string Info)> Errors = new List<(ErrorCodes, string)>();
        public LinkFormat Format;
        public InternalSymbolsLink Link;
        public IConnectionTo Connection;

        public ModuleHost()
        {
            // The modules store comments under the UI language, which the engine requires to be named.
            CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        }

        public string Write(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>CreateModuleInstance: the module, initialised with its link format (and so its licence activation).</summary>
        /// <param name="moduleParameters">The ModuleParameters section the module description gives the format.</param>
        public T Create<T>(T module, string moduleParameters) where T : IModuleExtension
        {
            Format = new LinkFormat { FormatAccess = SymbolsFormatAccess.Subscriber };
            typeof(LinkFormat).GetField("_ModuleParameters", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Format, moduleParameters);
            module.OnError += (m, code, info) => Errors.Add((code, info));
            module.Initialize(Format);
            return module;
        }

        /// <summary>
        /// The licence activation refused (no key is made here): the test goes on where an accepted activation
        /// leaves the module.
        /// </summary>
        public static void StartBehindActivation(IModuleExtension module)
        {
            module.GetType().GetField("_ConnectionToAPIEstablished", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(module, true);
        }

        /// <summary>
        /// CreatesTheLink and LoadModuleForLink, then the module's connection to the file, connected (which opens the
        /// project) and the module's only container selected, as the link factory does.
        /// </summary>
        /// <param name="parameters">Connection parameter values the user gives before connecting.</param>
        public void Connect(IModuleExtension module, string path, params (string Name, string Value)[] parameters)
        {
            Link = new InternalSymbolsLink(null, null, Format, false);
            Link.AssociatedModule = module;
            module.AssociatedLink = Link;
            module.ListOfDataTypes = Link.DataTypes;
            module.ListOfSymbols = Link.Symbols;
            Connection = module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
            Connection.IdentifierName = path;
            foreach ((string name, string value) in parameters)
            {
                Connection.Parameters[name].Value = value;
            }
            Link.Connection = Connection;
            Link.UpdateMode = SymbolsLinkUpdateMode.OnDemand;
            Connection.Connect();
            SymbolsContainerIdentifierList containers = module.GetSymbolsContainerInformation();
            Assert.Single(containers);
            Link.SourceSymbolContainer = module.SourceSymbolContainer = containers[0];
        }

        /// <summary>The link's GetContent around the module's read behind its caller check.</summary>
        public SubscribeResult Read(Func<SubscribeResult> read)
        {
            Link.GetContentStarted();
            SubscribeResult result = read();
            Link.GetContentFinished(result);
            return result;
        }

        public void Dispose()
        {
            if (Link != null)
            {
                // Only the engine disposes links: the manager allows it for the time of the call.
                SymbolsSharingManager.AllowLinkDispose = true;
                Link.Dispose();
                SymbolsSharingManager.AllowLinkDispose = false;
            }
            Directory.Delete(Folder, true);
        }
    }
}
