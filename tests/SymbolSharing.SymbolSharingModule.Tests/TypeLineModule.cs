/*
 * Reads a text file of symbol lines into the link's lists, one symbol per line, and offers nothing
 * to publish. Initialize keeps the link format, and CreatesNewConnection returns a file connection
 * whose subscribe check only asks whether the file exists. Read creates the symbols and their data
 * types against AssociatedLink, which must be set before it runs. Update simply reads again, and
 * the events are declared but never raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JaldeMex.SymbolSharing;

namespace SymbolSharing.SymbolSharingModule.Tests
{
    /// <summary>
    /// Test helper standing in for a format module (modules plug into the engine as IModuleExtension).
    /// Each line of a text file is a symbol: "Level : REAL" (a basic kind), "Levels : INT[0..3]" (an
    /// array; "Celsius=REAL[1..2]" has elements of the named type Celsius; a trailing "*2" gives the
    /// element size in bytes) or "Pump : Motor{Start:BOOL,Speed:INT@2}" (a structure, created once
    /// per name; "@2" is a field's offset). "Pump@3:16" gives the symbol the internal address block 3,
    /// offset 16.
    /// </summary>
    internal sealed class TypeLineModule : IModuleExtension
    {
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

        /// <summary>
        /// The check runs on the connection's IdentifierName when subscribing: an existing file is
        /// Valid, anything else is SourceNotFound.
        /// </summary>
        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            var connection = new SimpleFileConnection(WhishedAccess);
            connection.OnSubscribingValidateQuery += c => File.Exists(c.IdentifierName)
                ? SourceValidateConnectionStatus.Valid : SourceValidateConnectionStatus.SourceNotFound;
            return connection;
        }

        /// <summary>
        /// Only the direction is taken over; the new connection starts without the other
        /// connection's identifier.
        /// </summary>
        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection) => CreatesNewConnection(BasedOnThisConnection.Direction);

        public SubscribeResult Read()
        {
            // Structures are shared by name only within one Read call: a second "Motor{...}" line
            // reuses the first structure, and its own field list is never parsed.
            var structures = new Dictionary<string, StructureDataType>();
            foreach (string line in File.ReadAllLines(ConnectionInfo.IdentifierName))
            {
                // Every line needs " : ", or parts has one entry and parts[1] throws; the count of
                // 2 keeps any later " : " inside the type text.
                string[] parts = line.Split(" : ", 2, StringSplitOptions.TrimEntries);
                // "Pump@3:16" splits into "Pump" and "3:16"; a name without '@' gives one entry
                // and no address.
                string[] name = parts[0].Split('@');
                string type = parts[1];
                Symbol symbol;
                if (type.EndsWith("}"))
                {
                    string typeName = type.Substring(0, type.IndexOf('{'));
                    if (!structures.TryGetValue(typeName, out StructureDataType structure))
                    {
                        structure = new StructureDataType(AssociatedLink, null, null, typeName);
                        // For "Motor{Start:BOOL,Speed:INT@2}" this cuts out
                        // "Start:BOOL,Speed:INT@2}", drops the brace and splits the fields at
                        // commas.
                        foreach (string field in type.Substring(typeName.Length + 1).TrimEnd('}').Split(','))
                        {
                            // "Speed:INT@2" gives Speed, INT and 2; the third part, when present,
                            // is the offset.
                            string[] fieldParts = field.Split(':', '@');
                            // The field is given structure.Fields as its list and is not added
                            // anywhere else; the reader tests find Start and Speed there in line
                            // order. Enum.Parse is case-sensitive and throws on a name
                            // DataTypeKind lacks.
                            var newField = new Field(structure.Fields, null, fieldParts[0]) { DataTypeKind = Enum.Parse<DataTypeKind>(fieldParts[1]) };
                            if (fieldParts.Length > 2)
                            {
                                newField.Address.UnlocatedAddress.Offset = uint.Parse(fieldParts[2]);
                            }
                        }
                        structures.Add(typeName, structure);
                    }
                    symbol = new Symbol(AssociatedLink, structure, name[0]);
                }
                else if (type.Contains('['))
                {
                    string[] element = type.Substring(0, type.IndexOf('[')).Split('=');
                    // The text between '[' and ']' is split at "..": "1..2" gives 1 and 2.
                    string[] range = type.Substring(type.IndexOf('[') + 1, type.IndexOf(']') - type.IndexOf('[') - 1).Split("..");
                    int start = int.Parse(range[0]);
                    // Both bounds count: 1..2 holds 2 elements, 0..2 holds 3.
                    int count = int.Parse(range[1]) - start + 1;
                    ArrayDataType array;
                    if (element.Length > 1)
                    {
                        // Each line gets its own named type; unlike structures, named types are
                        // not shared by name.
                        var named = new NamedBasicDataType(AssociatedLink, null, null, Enum.Parse<DataTypeKind>(element[1])) { Name = element[0] };
                        array = new ArrayDataType(AssociatedLink, null, DataTypeKind.Named, named, start, count);
                    }
                    else
                    {
                        array = new ArrayDataType(AssociatedLink, null, Enum.Parse<DataTypeKind>(element[0]), null, start, count);
                    }
                    if (type.Contains('*'))
                    {
                        // The text after '*' is the element size, multiplied by the count:
                        // "INT[0..2]*2" gives 2 × 3 = 6 bytes.
                        array.ExternDataSize = int.Parse(type.Substring(type.IndexOf('*') + 1)) * count;
                    }
                    symbol = new Symbol(AssociatedLink, array, name[0]);
                }
                else
                {
                    // A basic kind needs the exact enum member name, such as REAL or BOOL.
                    symbol = new Symbol(AssociatedLink, Enum.Parse<DataTypeKind>(type), name[0]);
                }

                // "3:16" sets block 3 as Base and 16 as Offset.
                if (name.Length > 1)
                {
                    string[] address = name[1].Split(':');
                    symbol.Address.UnlocatedAddress.Base = uint.Parse(address[0]);
                    symbol.Address.UnlocatedAddress.Offset = uint.Parse(address[1]);
                }
            }
            // A line that cannot be parsed ends the read with an exception rather than a result.
            return SubscribeResult.Success;
        }

        public SubscribeResult Update() => Read();
        public bool UpdateWithCachedFile(string FileName) => false;
        /// <summary>
        /// Publishing always fails, with or without a given connection.
        /// </summary>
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
