/*
 * Feeds the Domain.Core symbol reader with links built over TypeLineModule text files. Each test
 * writes one line per symbol, and CreateLink wires module, link and connection by hand and reads
 * the file into the link. ReadLink then runs the reader for equipment PLC1 and collects its rows,
 * and the finally block disposes the link inside the manager's dispose window. The checks cover
 * folder, type and variable rows, error rows for types the import cannot take, internal addresses
 * and the choice of variable type from a kind and a type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.VariableManagement;
using JaldeMex.SymbolSharing;
using Xunit;

// The engine and Domain.Core's service provider are process-wide singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymbolSharing.SymbolSharingModule.Tests
{
    public class SymbolDataReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so every test writes into its own folder, which
        /// Dispose deletes with its content.
        /// </summary>
        private readonly string _Folder = Directory.CreateTempSubdirectory("symbolreader").FullName;

        public void Dispose() => Directory.Delete(_Folder, true);

        /// <summary>
        /// Builds the link the engine's factory would build behind its gate (as CreateModuleInstance,
        /// LoadModuleForLink and CreatesTheLink hand it): the module, the link and the connection to
        /// the file, then reads the content.
        /// </summary>
        private InternalSymbolsLink CreateLink(params string[] lines)
        {
            string path = Path.Combine(_Folder, "symbols.txt");
            File.WriteAllLines(path, lines);
            // The order follows the engine: the module is initialised with the format first, then
            // module and link get each other and the link's lists, so the symbols the module
            // creates during GetContent have a link to land in.
            var format = new LinkFormat { FormatAccess = SymbolsFormatAccess.Subscriber };
            var module = new TypeLineModule();
            module.Initialize(format);
            var link = new InternalSymbolsLink(null, null, format, false);
            link.AssociatedModule = module;
            module.AssociatedLink = link;
            module.ListOfDataTypes = link.DataTypes;
            module.ListOfSymbols = link.Symbols;
            IConnectionTo connection = module.CreatesNewConnection(SymbolsFormatAccess.Subscriber);
            connection.IdentifierName = path;
            link.Connection = connection;
            link.UpdateMode = SymbolsLinkUpdateMode.ReadFromDevice;
            link.GetContent();
            return link;
        }

        private static void DisposeLink(InternalSymbolsLink link)
        {
            // Only the engine disposes links: the manager allows it for the time of the call.
            SymbolsSharingManager.AllowLinkDispose = true;
            link.Dispose();
            SymbolsSharingManager.AllowLinkDispose = false;
        }

        private static List<RawData> ReadLink(InternalSymbolsLink link, out SymbolDataReader reader)
        {
            reader = DomainCoreSetup.GetReader();
            // The equipment name is the prefix the tests expect in the folder row and in structure
            // type references such as "PLC1.Motor".
            reader.EquipmentName = "PLC1";
            return reader.EnumerateLinkRows(link).ToList();
        }

        /// <summary>
        /// Single throws on no match or on more than one, so a duplicated row for a name fails the
        /// test as surely as a missing one.
        /// </summary>
        private static RawData Row(IEnumerable<RawData> rows, string name) => rows.Single(r => !r.HasError && r["Name"] == name);

        [Fact]
        public void LinkSymbolsAndDataTypesBecomeVariableTypeAndVariableRows()
        {
            InternalSymbolsLink link = CreateLink("Level : REAL", "Pump : Motor{Start:BOOL,Speed:INT}", "Temps : Celsius=REAL[1..2]");
            try
            {
                List<RawData> rows = ReadLink(link, out SymbolDataReader reader);

                Assert.Equal("VariableFolder", rows[0][0]);
                Assert.Equal("PLC1", rows[0]["FolderName"]);
                Assert.Equal("Structure", Row(rows, "Motor")[0]);
                Assert.Equal("INT", Row(rows, "Motor.Speed")["ElementType"]);
                // The array's type name comes from the engine, not from the line, so it is looked
                // up rather than written out.
                string arrayType = link.DataTypes.OfType<ArrayDataType>().Single().Name;
                Assert.Equal("REAL", Row(rows, arrayType)["ElementType"]);
                Assert.Equal("1..2", Row(rows, arrayType)["Dimensions"]);

                VariableType motor = reader.VariableTypesToAdd.Single(t => t.Name == "Motor");
                Assert.Equal(new[] { "Start", "Speed" }, motor.Children.Select(c => c.Name));
                Assert.All(motor.Children.Cast<VariableType>(), c => Assert.Equal(motor.UniqueId, c.ParentId));

                Assert.Equal("REAL", Row(rows, "Level")["Type"]);
                Assert.Equal("PLC1.Motor", Row(rows, "Pump")["Type"]);
                Assert.Equal(("ChildVariable", "BOOL"), (Row(rows, "Pump.Start")[0], Row(rows, "Pump.Start")["Type"]));
                Assert.Equal("PLC1." + arrayType, Row(rows, "Temps")["Type"]);
                // The children keep the declared lower bound: 1..2 gives Temps[1] and Temps[2],
                // not indexes counted from zero.
                Assert.Equal(new[] { "Temps[1]", "Temps[2]" }, rows.Where(r => r[0] == "ChildVariable" && r["Name"].StartsWith("Temps")).Select(r => r["Name"]));
            }
            finally
            {
                DisposeLink(link);
            }
        }

        [Fact]
        public void TypesTheImportCannotTakeBecomeErrorRows()
        {
            InternalSymbolsLink link = CreateLink("Ptr : POINTER", "Drive : Axis{Code:Char,Speed:INT}");
            try
            {
                List<RawData> errors = ReadLink(link, out _).Where(r => r.HasError).ToList();

                Assert.Equal(2, errors.Count);
                // The two messages are told apart by their start: the field error names the member
                // Code, the symbol error names Ptr.
                Assert.Contains(errors, e => e["ErrorType"] == nameof(ErrorTypes.DataTypeInvalid) && e["Value"].StartsWith("Code - ("));
                Assert.Contains(errors, e => e["ErrorType"] == nameof(ErrorTypes.DataTypeNotSupported) && e["Value"].StartsWith("Ptr- ("));
            }
            finally
            {
                DisposeLink(link);
            }
        }

        [Fact]
        public void InternallyAddressedMembersLieInTheSymbolsBlock()
        {
            InternalSymbolsLink link = CreateLink("Pump@3:16 : Motor{Start:BOOL,Speed:INT@2}", "Levels@3:40 : INT[0..2]*2");
            try
            {
                List<RawData> rows = ReadLink(link, out _);

                // Addresses read "[block] {offset}": Pump sits at block 3 offset 16, and its Speed
                // field at 16 + 2 = 18.
                Assert.Equal("[3] {16}", Row(rows, "Pump")["Address"]);
                Assert.Equal("[3] {18}", Row(rows, "Pump.Speed")["Address"]);
                Assert.Equal("[3] {40}", Row(rows, "Levels")["Address"]);
                // Levels starts at 40 with elements of 2 bytes ("*2"), so index 2 of 0..2 lies at
                // 40 + 2 × 2 = 44.
                Assert.Equal("[3] {44}", Row(rows, "Levels[2]")["Address"]);
            }
            finally
            {
                DisposeLink(link);
            }
        }

        [Fact]
        public void TheTypeNameDecidesOnlyForTheKindsThatCarryOne()
        {
            // UDINT takes the type name into account, so "DT" makes it DATE_AND_TIME, while for
            // INT the same name changes nothing and POINTER stays Unknown whatever the name.
            Assert.Equal(VariableTypes.DATE_AND_TIME, SymbolTypeManager.GetTypeFromSymbolDataTypeKind(DataTypeKind.UDINT, "DT"));
            Assert.Equal(VariableTypes.TIME_OF_DAY, SymbolTypeManager.GetTypeFromSymbolDataTypeKind(DataTypeKind.TOD, "TOD"));
            Assert.Equal(VariableTypes.INT, SymbolTypeManager.GetTypeFromSymbolDataTypeKind(DataTypeKind.INT, "DT"));
            Assert.Equal(VariableTypes.USINT, SymbolTypeManager.GetTypeFromSymbolDataTypeKind(DataTypeKind.BYTE, null));
            Assert.Equal(VariableTypes.Unknown, SymbolTypeManager.GetTypeFromSymbolDataTypeKind(DataTypeKind.POINTER, "INT"));
        }
    }
}
