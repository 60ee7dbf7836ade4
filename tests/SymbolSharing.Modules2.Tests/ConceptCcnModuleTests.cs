/*
 * Tests the ConceptCCN module on comma-separated exports where V lines declare variables and the S
 * lines below a V line describe the elements of the type named on it. Each test writes a file into
 * the test folder, wraps the module in a ModuleLink with the column layout from Parameters and
 * runs ReadContent inside the link's read bracket. It then checks the symbols, data types and
 * errors that were collected. Element offsets and structure sizes are running sums of the element
 * sizes, as the worked numbers below show. The last test reaches the ArrayElementIndex type by
 * reflection.
 */
using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using ConceptModule = JaldeMex.SymbolSharing.ConceptCCN.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class ConceptCcnModuleTests : TestFolder
    {
        // The export's columns as the module description gives them: the line kind ("S" for an element of the data
        // type named on the line above), name, type, address and comment.
        private const string Parameters =
            "<Parameters>" +
            "<Separators Field=\",\" /><Header Use=\"false\" /><ChangeResolution Mode=\"SymbolNameDriven\" />" +
            "<RowDefinition>" +
            "<Cell Order=\"1\" HeaderText=\"Kind\" Type=\"NA\" />" +
            "<Cell Order=\"2\" HeaderText=\"Name\" Type=\"Name\" />" +
            "<Cell Order=\"3\" HeaderText=\"Type\" Type=\"GlobalType\" />" +
            "<Cell Order=\"4\" HeaderText=\"Address\" Type=\"NetworkAddress\" />" +
            "<Cell Order=\"5\" HeaderText=\"Comment\" Type=\"DefaultComment\" />" +
            "</RowDefinition>" +
            "</Parameters>";

        [Fact]
        public void ReadsVariablesAndTheDataTypesDescribedUnderThem()
        {
            // Pump1 is declared as MOTOR, so the two S lines after it define MOTOR's fields and do
            // not become symbols.
            File.WriteAllText(PathOf("plant.ccn"),
                "V,Start,BOOL,000001,Start button\r\nV,Level,INT,400010,\r\nV,Pump1,MOTOR,400020,\r\nS,Running,BOOL,,\r\nS,Speed,INT,,\r\n");
            using (var read = new ModuleLink(new ConceptModule(), PathOf("plant.ccn"), Parameters))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((ConceptModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                var start = (Symbol)read.Link.Symbols.GetByName("Start");
                // The tuple compares kind, address, access and comment in one assertion; the
                // address keeps the file's text unchanged.
                Assert.Equal((DataTypeKind.Bit, "000001", AccessMode.amOutputs, "Start button"),
                    (start.DataTypeKind, start.Address.NetworkAddress, start.Access, start.Comment.ToString()));
                var level = (Symbol)read.Link.Symbols.GetByName("Level");
                Assert.Equal((DataTypeKind.SInt16, AccessMode.amRegisters), (level.DataTypeKind, level.Access));
                var motor = Assert.IsType<StructureDataType>(read.Link.DataTypes.GetByName("MOTOR"));
                // Offsets are the sum of the sizes before each field: Running is a bit of size 1
                // at 0, so Speed follows at 1.
                Assert.Equal(new[] { ("Running", DataTypeKind.Bit, 0u), ("Speed", DataTypeKind.SInt16, 1u) },
                    motor.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind, f.Address.UnlocatedAddress.Offset)));
                // The size is the sum of the field sizes, 1 for the bit and 2 for the INT, giving
                // 3.
                Assert.Equal(3, motor.ExternDataSize);
                // The fields' registers follow the variable's address by their offset.
                var pump = (Symbol)read.Link.Symbols.GetByName("Pump1");
                Assert.Same(motor, pump.AttachedType);
                // The variable's address 400020 plus offsets 0 and 1 gives 400020 and 400021.
                Assert.Equal(new[] { "400020", "400021" }, pump.SubSymbols.Cast<SubSymbol>().Select(s => s.Address.NetworkAddress));
                // Element lines describe a type, so neither element name may appear among the
                // link's symbols.
                Assert.DoesNotContain(read.Link.Symbols.Cast<Symbol>(), s => s.Name == "Speed" || s.Name == "Running");
            }
        }

        [Fact]
        public void GivesADerivedStringElementHalfItsLength()
        {
            // A type name with a length in parentheses is a derived string; the description reads the length from it.
            File.WriteAllText(PathOf("plant.ccn"), "V,Recipe1,RECIPE,400100,\r\nS,Title,TEXT(16c),,\r\nS,Count,INT,,\r\n");
            // StringLengthInType is inserted just before RowDefinition, so the rest of the
            // parameters are the same as in the other tests.
            using (var read = new ModuleLink(new ConceptModule(), PathOf("plant.ccn"),
                Parameters.Replace("<RowDefinition>", "<TypeMapping StringLengthInType=\"true\" /><RowDefinition>")))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((ConceptModule)read.Module).ReadContent));

                var recipe = Assert.IsType<StructureDataType>(read.Link.DataTypes.GetByName("RECIPE"));
                // TEXT(16c) gives a 16-character string that takes half its length, 8, so Count
                // starts at offset 8.
                Assert.Equal(new[] { ("Title", DataTypeKind.String, 16, 0u), ("Count", DataTypeKind.SInt16, 0, 8u) },
                    recipe.Fields.Cast<Field>().Select(f => (f.Name, f.DataTypeKind, f.StringLength, f.Address.UnlocatedAddress.Offset)));
                // 8 for the string plus 2 for the INT gives 10.
                Assert.Equal(10, recipe.ExternDataSize);
            }
        }

        [Fact]
        public void ReadsEveryDigitOfADerivedStringLength()
        {
            File.WriteAllText(PathOf("plant.ccn"), "V,Recipe1,RECIPE,400100,\r\nS,Title,TEXT(10),,\r\nS,Count,INT,,\r\n");
            using (var read = new ModuleLink(new ConceptModule(), PathOf("plant.ccn"),
                Parameters.Replace("<RowDefinition>", "<TypeMapping StringLengthInType=\"true\" /><RowDefinition>")))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((ConceptModule)read.Module).ReadContent));

                var recipe = Assert.IsType<StructureDataType>(read.Link.DataTypes.GetByName("RECIPE"));
                // TEXT(10) must read as 10, not as its first digit 1; half of 10 puts Count at
                // offset 5.
                Assert.Equal(new[] { ("Title", 10, 0u), ("Count", 0, 5u) },
                    recipe.Fields.Cast<Field>().Select(f => (f.Name, f.StringLength, f.Address.UnlocatedAddress.Offset)));
            }
        }

        [Fact]
        public void ReadsAnArrayTypeDescribedUnderTwoVariablesAsOneType()
        {
            // Tab1 and Tab2 both declare TAB and both repeat its elements; the second description
            // must not create a second type or report an error.
            File.WriteAllText(PathOf("plant.ccn"),
                "V,Tab1,TAB,400100,\r\nS,[0],INT,,\r\nS,[1],INT,,\r\nV,Tab2,TAB,400200,\r\nS,[0],INT,,\r\nS,[1],INT,,\r\nV,Stop,BOOL,000002,\r\n");
            using (var read = new ModuleLink(new ConceptModule(), PathOf("plant.ccn"), Parameters))
            {
                Assert.Equal(SubscribeResult.OK, read.Read(((ConceptModule)read.Module).ReadContent));

                Assert.Empty(read.Errors);
                var tab = Assert.IsType<ArrayDataType>(Assert.Single(read.Link.DataTypes.Cast<DataTypeBase>()));
                Assert.Equal("TAB", tab.Name);
                // Only V lines become symbols, in file order, and Stop after the second array is
                // still read.
                Assert.Equal(new[] { "Tab1", "Tab2", "Stop" }, read.Link.Symbols.Cast<Symbol>().Select(s => s.Name));
            }
        }

        [Fact]
        public void ReportsAnElementLineWithNoDataTypeAboveIt()
        {
            // The S line comes first, so no V line above it names a type for it to belong to.
            File.WriteAllText(PathOf("plant.ccn"), "S,Speed,INT,,\r\nV,Start,BOOL,000001,\r\n");
            using (var read = new ModuleLink(new ConceptModule(), PathOf("plant.ccn"), Parameters))
            {
                // The read ends with a fatal cancel instead of skipping the line.
                Assert.Equal(SubscribeResult.OnFatalErrorCanceled, read.Read(((ConceptModule)read.Module).ReadContent));

                // The message is compared exactly, leading space included.
                Assert.Contains((ErrorCodes.ReadFileError, " Format : invalid data"), read.Errors);
            }
        }

        [Fact]
        public void ArrayIndexTakesTheLargerValueOfEveryDimension()
        {
            var type = typeof(ConceptModule).Assembly.GetType("JaldeMex.SymbolSharing.ConceptCCN.ArrayElementIndex");
            object index = System.Activator.CreateInstance(type);
            // Form holds a comma-separated index, here of two dimensions.
            type.GetProperty("Form").SetValue(index, "2,5");

            type.GetMethod("GetMaxIndexWith").Invoke(index, new object[] { "3,7" });

            // Each dimension keeps the larger value, so max(2,3) is 3 and max(5,7) is 7; the third
            // slot, which no index filled, stays 0.
            Assert.Equal(new[] { 3, 7, 0 }, (int[])type.GetField("DimensionIndex").GetValue(index));
        }
    }
}
