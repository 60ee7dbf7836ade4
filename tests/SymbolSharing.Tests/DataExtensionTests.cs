/*
 * Checks that the data extensions survive a round trip through their serialized text: named
 * properties, a symbol's value with and without a quality, a value left undefined, and text
 * values. The value tests run inside EngineTests.WithLink, which gives each body a writable link
 * and disposes it with the manager's permission afterwards. The last test hangs a factory on a
 * static event that every provider shares, so it must be removed in finally, or later tests in the
 * process would get it too.
 */
using JaldeMex.SymbolSharing;
using JaldeMex.SymbolSharing.DataExtension;
using Xunit;

namespace SymbolSharing.Tests
{
    public class DataExtensionTests
    {
        [Fact]
        public void PropertiesSerializedToTextReadBackIntoTheSameEntries()
        {
            var written = new DefaultObjectExtensionProperties();
            written.Add(new ExtensionNameValue("Unit", "mm"));
            written.Add(new ExtensionNameValue("Scale", "10"));
            // Writing and reading use the same extension kind, Properties; the text is read into a
            // fresh, empty instance.
            string text = written.ToSerializer(IItemExtensionType.Properties);

            var read = new DefaultObjectExtensionProperties();
            read.FromSerializer(text, IItemExtensionType.Properties);

            // The assertions index 0 and 1, so the entries must come back in the order they were
            // added, not only as a set.
            Assert.Equal(2, read.Count);
            Assert.Equal(("Unit", "mm"), (read[0].Name, read[0].Value));
            Assert.Equal(("Scale", "10"), (read[1].Name, read[1].Value));
        }

        // With a quality the text is written as {Value:12,Quality:"Good"}, without one (none) as {Value:12}.
        [Theory]
        [InlineData(DataQuality.Good)]
        [InlineData(DataQuality.none)]
        public void ValueSerializedWithOrWithoutAQualityReadsBackIntoTheSameValueAndQuality(DataQuality quality)
        {
            EngineTests.WithLink(link =>
            {
                var written = new SimpleValueProvider(new Symbol(link, DataTypeKind.SInt16, "Speed"));
                written.Value = (short)12;
                written.DataQuality = quality;

                var read = new SimpleValueProvider(new Symbol(link, DataTypeKind.SInt16, "Speed2"));
                // The value is read into a second symbol of the same kind but another name, so the
                // result must not depend on the symbol it was written from.
                read.FromSerializer(written.ToSerializer(IItemExtensionType.Value), IItemExtensionType.Value);

                Assert.Equal(((object)(short)12, quality), (read.Value, read.DataQuality));
            });
        }

        [Fact]
        public void UndefinedValueSerializedReadsBackAsNoValueWithItsQuality()
        {
            EngineTests.WithLink(link =>
            {
                var written = new SimpleValueProvider(new Symbol(link, DataTypeKind.SInt16, "Speed"));
                written.DataQuality = DataQuality.NoAnswer;

                var read = new SimpleValueProvider(new Symbol(link, DataTypeKind.SInt16, "Speed2"));
                // The reader starts out holding 5, so the null asserted below shows that reading
                // an undefined value clears an existing one.
                read.Value = (short)5;
                read.FromSerializer(written.ToSerializer(IItemExtensionType.Value), IItemExtensionType.Value);

                Assert.Equal((null, DataQuality.NoAnswer), (read.Value, read.DataQuality));
            });
        }

        [Fact]
        public void TextValuesSerializedReadBackWithoutTheirQuotes()
        {
            EngineTests.WithLink(link =>
            {
                var motor = new StructureDataType(link, null, "T_Motor", "MOTOR");
                // One symbol of the String kind and one of a structure type; each must read the
                // plain text back, without the quotes it was written with.
                foreach ((Symbol writtenSymbol, Symbol readSymbol) in new[] {
                    (new Symbol(link, DataTypeKind.String, "Label"), new Symbol(link, DataTypeKind.String, "Label2")),
                    (new Symbol(link, motor, "Pump"), new Symbol(link, motor, "Pump2")) })
                {
                    var written = new SimpleValueProvider(writtenSymbol);
                    written.Value = "Line 1";
                    written.DataQuality = DataQuality.Good;

                    var read = new SimpleValueProvider(readSymbol);
                    read.FromSerializer(written.ToSerializer(IItemExtensionType.Value), IItemExtensionType.Value);

                    Assert.Equal(("Line 1", DataQuality.Good), (read.Value, read.DataQuality));
                }
            });
        }

        [Fact]
        public void ExtensionReplacedByAMultiExtensionProviderIsAdvertisedByIt()
        {
            // The extensions come from the application's factory, as for a provider made without an owner.
            ItemExtensionProviderEventhandler factory = kind => kind == IItemExtensionType.Properties ? new DefaultObjectExtensionProperties() : null;
            // The factory answers only Properties and gives null for every other kind.
            ItemExtensionProvider.OnItemExtensionProviderRequested += factory;
            try
            {
                EngineTests.WithLink(link =>
                {
                    var speed = new Symbol(link, DataTypeKind.SInt16, "Speed");
                    new DefaultObjectExtensionProperties(speed).Add(new ExtensionNameValue("Unit", "mm"));

                    // After the replacement, the assertions expect the "mm" entry added just
                    // before it still to be reachable through the new provider.
                    speed.ItemExtension = new MultiExtensionProvider();

                    Assert.Equal(IItemExtensionType.Properties, speed.ItemExtension.SupportedExtension);
                    var properties = (IObjectPropertiesExtension)speed.ItemExtension.GetExtensionFor(IItemExtensionType.Properties);
                    Assert.Equal("mm", properties[0].Value);
                });
            }
            finally
            {
                ItemExtensionProvider.OnItemExtensionProviderRequested -= factory;
            }
        }
    }
}
