/*
 * Defines saving a link group to a stream or an XML node and restoring it from either, each with a
 * reference location. Events let a holder answer link, group and connection-parameter queries and
 * hear dump errors; the engine's lists of links and groups are settable properties.
 */
using System;
using System.IO;
using System.Xml;

namespace JaldeMex.SymbolSharing
{
    public interface IEngineContentDump : IDisposable
    {
        SymbolsLinkList ListOfLinkInTheEngine { get; set; }

        SymbolsLinkGroupList ListOfLinkGroupInTheEngine { get; set; }

        IEngineContentDump InstanceInUse { get; }

        void Save(SymbolsLinkGroup TheGroup, Stream ToStream, string ReferenceLocation);

        void Save(SymbolsLinkGroup TheGroup, XmlNode ToElement, string ReferenceLocation);

        void Restore(Stream FromStream, SymbolsLinkGroup InTheGroup, string ForTheGroup, string ReferenceLocation);

        void Restore(XmlNode FromXmlNode, SymbolsLinkGroup InTheGroup, string ForTheGroup, string ReferenceLocation);

        event QueryLinkCreationEventHander QueryLinkCreation;

        event QueryLinksGroupCreationEventHander QueryLinksGroupCreation;

        event QueryLinkConnectionParameterSetEventHander QueryConnectionParameterModification;

        event ModuleErrorHandler OnDumpError;
    }
}
