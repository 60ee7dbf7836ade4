using System.Globalization;
using System.IO;
using System.Linq;
using JaldeMex.SymbolSharing;
using Xunit;
using CxrModule = JaldeMex.SymbolSharing.OmronCXR.Module;

namespace SymbolSharing.Modules2.Tests
{
    public class OmronCxrModuleTests : TestFolder
    {
        // The symbol table columns (tab separated, no header) and type names the module description gives; the
        // symbols are addressed by their names.
        private const string Parameters =
            "<Parameters>" +
            "<Separators Field=\"#TAB\" /><Header Use=\"false\" /><ChangeResolution Mode=\"SymbolNameDriven\" />" +
            "<TypeMapping StringLengthInType=\"true\" AddressAsUnlocatedByName=\"true\">" +
            "<Type Name=\"BOOL\" In=\"Bit\" /><Type Name=\"INT\" In=\"SInt16\" />" +
            "</TypeMapping>" +
            "<RowDefinition>" +
            "<Cell Order=\"1\" HeaderText=\"Name\" Type=\"Name\" />" +
            "<Cell Order=\"2\" HeaderText=\"Data Type\" Type=\"GlobalType\" />" +
            "<Cell Order=\"3\" HeaderText=\"Access\" Type=\"AccessMode\" />" +
            "</RowDefinition>" +
            "</Parameters>";

        [Fact]
        public void ReadsTheSymbolTableOfTheLibraryFile()
        {
            // The symbol rows sit inside the SYMBOL element, tab separated, one per line.
            File.WriteAllText(PathOf("line.cxr"),
                "<LIBRARY><COMMENT>Line 1</COMMENT><PLCTYPE>CJ2M</PLCTYPE><SYMBOL>\r\nStart\tBOOL\tOUT\r\nLevel\tINT\tIN\r\n</SYMBOL></LIBRARY>");
            // The link comment is kept in the language of the program's UI culture (the invariant culture has none).
            CultureInfo culture = CultureInfo.CurrentUICulture;
            // The culture is restored in finally so that other tests running on this thread keep
            // their own.
            CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            try
            {
                using (var read = new ModuleLink(new CxrModule(), PathOf("line.cxr"), Parameters))
                {
                    Assert.Equal(SubscribeResult.OK, read.Read(((CxrModule)read.Module).ReadContent));

                    Assert.Empty(read.Errors);
                    // The engineering tool is fixed by the module; PLCTYPE becomes the applicative
                    // version and COMMENT the link comment.
                    Assert.Equal(("CX-Programmer", "CJ2M", "Line 1"), (read.Link.EngineeringTool, read.Link.ApplicativeVersion, read.Link.Comment.ToString()));
                    // OUT is read as ReadWrite and IN as ReadOnly. Because
                    // AddressAsUnlocatedByName is set, each address is named after its symbol.
                    Assert.Equal(new[] { ("Start", DataTypeKind.Bit, AccessMode.ReadWrite, "Start"), ("Level", DataTypeKind.SInt16, AccessMode.ReadOnly, "Level") },
                        read.Link.Symbols.Cast<Symbol>().Select(s => (s.Name, s.DataTypeKind, s.Access, s.Address.UnlocatedAddress.Name)));
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void ReadsALibraryFileWithoutAPlcType()
        {
            File.WriteAllText(PathOf("line.cxr"), "<LIBRARY><COMMENT>Line 1</COMMENT><SYMBOL>\r\nStart\tBOOL\tOUT\r\n</SYMBOL></LIBRARY>");
            CultureInfo culture = CultureInfo.CurrentUICulture;
            CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
            try
            {
                using (var read = new ModuleLink(new CxrModule(), PathOf("line.cxr"), Parameters))
                {
                    Assert.Equal(SubscribeResult.OK, read.Read(((CxrModule)read.Module).ReadContent));

                    // With no PLCTYPE element, the applicative version is the empty string, not
                    // null.
                    Assert.Equal(("", "Line 1"), (read.Link.ApplicativeVersion, read.Link.Comment.ToString()));
                    Assert.Equal("Start", Assert.Single(read.Link.Symbols.Cast<Symbol>()).Name);
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }
    }
}
