using System;
using System.Linq;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Property objects built by the property object factory from the shipped definitions: the screen-design types as
    /// their own classes, a grid's list of rows with its default elements, copies and a change of subtype, and an
    /// unknown subtype refused.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class PropertyObjectJobTests
    {
        private readonly DomainFixture _fixture;

        public PropertyObjectJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        private IPropertyObjectFactory Factory => _fixture.Get<IPropertyObjectFactory>();

        [Theory]
        [InlineData(ObjectType.Screen, typeof(Screen))]
        [InlineData(ObjectType.Content, typeof(Content))]
        [InlineData(ObjectType.Folder, typeof(Folder))]
        [InlineData(ObjectType.ContentFolder, typeof(ContentFolder))]
        [InlineData(ObjectType.MasterScreen, typeof(MasterScreen))]
        [InlineData(ObjectType.SystemNumericKeypad, typeof(SystemNumericKeypad))]
        [InlineData(ObjectType.SystemStringKeypad, typeof(SystemStringKeypad))]
        public void EachScreenDesignTypeIsBuiltAsItsOwnClass(ObjectType objectType, Type expected)
        {
            var model = Factory.CreatePropertyObject(objectType);

            Assert.IsType(expected, model);
            Assert.Equal(objectType, model.Type);
        }

        [Fact]
        public void AGridGetsItsDefaultRowsWhichAreRemovedCopiedAndRebuiltOnAChangeOfSubtype()
        {
            var grid = Factory.CreatePropertyObject(ObjectType.GraphicObject, "Grid", "G1");
            Assert.IsType<GraphicObject>(grid);
            Assert.Equal(3, grid.GetListItemCount("Rows"));

            grid.SetValue("Rows.1.Height", 40);
            grid.RemoveListElement("Rows", 0, 1);
            Assert.Equal(2, grid.GetListItemCount("Rows"));
            Assert.Equal(40, Convert.ToInt32(grid.GetValue("Rows.0.Height")));

            var copy = Factory.CreateCopy(grid, new CopyOptions(true));
            Assert.NotEqual(grid.UniqueId, copy.UniqueId);
            Assert.Equal(2, copy.GetListItemCount("Rows"));
            Assert.Equal(40, Convert.ToInt32(copy.GetValue("Rows.0.Height")));

            ((IPropertyObjectFactoryInternal)Factory).ChangeType(copy, "Canvas");
            Assert.Equal("Canvas", copy.SubType);
            Assert.DoesNotContain(copy.EnumerateAllProperties(), p => p.FullName.StartsWith("Rows", StringComparison.Ordinal));
            Assert.Equal(2, grid.GetListItemCount("Rows"));
        }

        [Fact]
        public void AnUnknownSubtypeIsRefused()
        {
            Assert.Throws<PropertyDefinitionNotFoundException>(() => Factory.CreatePropertyObject(ObjectType.GraphicObject, "NoSuchType"));
        }
    }
}
