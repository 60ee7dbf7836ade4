using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using JaldeMex.SymbolSharing;
using Xunit;

// The engine is a process-wide singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymbolSharing.Modules1.Tests
{
    /// <summary>
    /// A format module joined to the engine's link format and link the way CreateModuleInstance, CreatesTheLink and
    /// LoadModuleForLink hand them, behind the engine's gate (module descriptions, keys), with a connection to a file.
    /// </summary>
    internal sealed class ModuleHost : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("modules1").FullName;
        public readonly List<(ErrorCodes Code, string Info)> Errors = new List<(ErrorCodes, string)>();
        public LinkFormat Format;
        public InternalSymbolsLink Link;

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

        /// <summary>Makes the test folder the engine's module folder (where a module finds its definition files).</summary>
        public void UseAsModuleFolder()
        {
            SymbolsSharingManager._AllowResetOfModuleFolder = true;
            SymbolsSharingManager.ModuleFolder = Folder;
        }

        /// <param name="moduleParameters">The ModuleParameters section the module description gives the format.</param>
        public T Open<T>(T module, string path, SymbolsFormatAccess access = SymbolsFormatAccess.Subscriber,
            string moduleParameters = "<Parameters/>") where T : IModuleExtension
        {
            Format = NewFormat(access, moduleParameters);
            module.OnError += (m, code, info) => Errors.Add((code, info));
            module.Initialize(Format);
            Link = new InternalSymbolsLink(null, null, Format, false);
            Link.AssociatedModule = module;
            module.AssociatedLink = Link;
            module.ListOfDataTypes = Link.DataTypes;
            module.ListOfSymbols = Link.Symbols;
            IConnectionTo connection = module.CreatesNewConnection(access);
            connection.IdentifierName = path;
            Link.Connection = connection;
            Link.UpdateMode = SymbolsLinkUpdateMode.OnDemand;
            return module;
        }

        /// <summary>A link format as the module description gives it (access, manufacturer, ModuleParameters section).</summary>
        public static LinkFormat NewFormat(SymbolsFormatAccess access, string moduleParameters = "<Parameters/>")
        {
            var format = new LinkFormat { FormatAccess = access };
            typeof(LinkFormat).GetField("_ModuleParameters", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(format, moduleParameters);
            typeof(LinkFormat).GetField("_Manufacturer", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(format, "Module maker");
            return format;
        }

        /// <summary>The link's GetContent around the module's read behind its caller check.</summary>
        public SubscribeResult Read(Func<SubscribeResult> read)
        {
            Link.GetContentStarted();
            SubscribeResult result = read();
            Link.GetContentFinished(result);
            return result;
        }

        /// <summary>The link's DoUpdate around the module's update behind its caller check.</summary>
        public SubscribeResult Update(Func<SubscribeResult> update)
        {
            Link.UpdateStarted();
            SubscribeResult result = update();
            Link.UpdateFinished(result == SubscribeResult.Completed);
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
