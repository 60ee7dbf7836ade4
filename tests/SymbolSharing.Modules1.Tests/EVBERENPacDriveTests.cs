/*
 * Drives the EVBERENPacDrive module through ModuleHost over an XML symbol table written to a temp
 * folder. A first read through host.Read fills the link's symbols and types. The file is then
 * rewritten and host.Update runs the module's update over the same link. The table's {0} slot is
 * emptied for the read and filled with one extra variable for the update, so one constant serves
 * both states. The second test checks that a table with empty lists and no header is refused, with
 * the error raised through OnError and collected in ModuleHost.Errors.
 */
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using PacDrive = JaldeMex.SymbolSharing.EVBERENPacDrive;

namespace SymbolSharing.Modules1.Tests
{
    public class EVBERENPacDriveTests
    {
        /// <summary>
        /// The array type runs from Lower 0 to Upper 9, which the test expects as StartIndex 0 and
        /// Size 10 (9 - 0 + 1).
        /// </summary>
        private const string Table = @"<CoDeSysSymbolTable>
<SymbolHeader><ProjectId>Line1-42</ProjectId></SymbolHeader>
<SymbolVarList>
  <Var Type=""T_INT"" Access=""114"">.Counter</Var>
  <Var Type=""T_AXIS"" Access=""110"">Main.Axis1</Var>
  <Var Type=""T_INT"" TopLevelType=""T_AXIS"" Access=""110"">Main.Axis1.Pos</Var>
  <Var Type=""T_ARR"" Access=""110"">.Speeds</Var>
  {0}
</SymbolVarList>
<SymbolTypeList>
  <TypeSimple TypeId=""T_INT"">INT</TypeSimple>
  <TypeString TypeId=""T_STR"" Size=""81"">STRING(80)</TypeString>
  <TypeUserdef TypeId=""T_AXIS""><Name>AXIS</Name><Var Type=""T_INT"" Flags=""259"">Pos</Var><Var Type=""T_STR"" Flags=""259"">Label</Var><Var Type=""T_GONE"" Flags=""259"">Lost</Var></TypeUserdef>
  <TypeArray TypeId=""T_ARR""><BaseType><TypeSimple>INT</TypeSimple></BaseType><Dimension Lower=""0"" Upper=""9""/></TypeArray>
</SymbolTypeList>
</CoDeSysSymbolTable>";

        [Fact]
        public void ReadsTheSymbolTableAndUpdateReusesItsTypes()
        {
            using var host = new ModuleHost();
            string path = host.Write("Line1.xml", Table.Replace("{0}", ""));
            var module = host.Open(new PacDrive.Module(), path);

            Assert.Equal(SubscribeResult.Success, host.Read(module.ReadFromSource));
            // The link's name is the file name without its extension (Line1.xml gives Line1), and
            // its applicative ID is the ProjectId text.
            Assert.Equal(("Line1", "Line1-42"), (host.Link.Name, host.Link.ApplicativeID));
            Symbol counter = (Symbol)host.Link.Symbols.GetByName("Counter");
            Assert.Equal((DataTypeKind.INT, AccessMode.ReadOnly), (counter.DataTypeKind, counter.Access));
            Symbol axis = (Symbol)host.Link.Symbols.GetByName("Axis1");
            Assert.Equal(("Main", "Main.Axis1"), (axis.GroupOwner.Name, axis.Address.UnlocatedAddress.Name));
            StructureDataType axisType = Assert.IsType<StructureDataType>(axis.AttachedType);
            Assert.Equal(new[] { "Pos", "Label", "Lost" }, axisType.Fields.Cast<Field>().Select(f => f.Name));
            // A field of a type the table does not list is read as Unknown.
            Assert.Equal(DataTypeKind.Unknown, axisType.Fields.Cast<Field>().Single(f => f.Name == "Lost").DataTypeKind);
            ArrayDataType speeds = Assert.IsType<ArrayDataType>(((Symbol)host.Link.Symbols.GetByName("Speeds")).AttachedType);
            Assert.Equal((DataTypeKind.INT, 0, 10), (speeds.DataTypeKind, speeds.Dimensions[0].StartIndex, speeds.Dimensions[0].Size));

            // Same path, same type list, one added STRING variable: the update is expected to
            // match each type to the one the link already holds.
            host.Write("Line1.xml", Table.Replace("{0}", @"<Var Type=""T_STR"" Access=""110"">.Label</Var>"));
            Assert.Equal(SubscribeResult.Success, host.Update(module.UpdateFromSource));

            // The symbols and the types still in the file are kept (the same array is found again), the new one is added.
            Assert.Same(counter, host.Link.Symbols.GetByName("Counter"));
            Assert.Same(axisType, ((Symbol)host.Link.Symbols.GetByName("Axis1")).AttachedType);
            Symbol speedsAfter = (Symbol)host.Link.Symbols.GetByName("Speeds");
            Assert.Same(speeds, speedsAfter.AttachedType);
            // The kept array instance still reports Size 10 after being matched again.
            Assert.Equal(10, speeds.Dimensions[0].Size);
            // Label's type is STRING(80) with Size 81, and the symbol's StringLength is expected
            // as 80, not the Size of 81.
            Assert.Equal(80, ((Symbol)host.Link.Symbols.GetByName("Label")).StringLength);
        }

        [Fact]
        public void AMalformedTableIsReported()
        {
            using var host = new ModuleHost();
            // Both lists are present but empty, and there is no SymbolHeader with a ProjectId.
            string path = host.Write("Line1.xml", "<CoDeSysSymbolTable><SymbolVarList/><SymbolTypeList/></CoDeSysSymbolTable>");
            var module = host.Open(new PacDrive.Module(), path);

            Assert.NotEqual(SubscribeResult.Success, host.Read(module.ReadFromSource));
            Assert.Contains(host.Errors, e => e.Code == ErrorCodes.BadFormatSourceFile && e.Info.EndsWith(" Format : invalid data"));
        }
    }
}
