using System;
using System.Collections.Generic;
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
    /// unknown subtype refused; and the patches from the patch factory that change models: an indexed element's path,
    /// a clone that keeps every operation, and a move from one path to another.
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

        public class Model
        {
            public int[] Values { get; set; }

            public List<string> Items { get; set; } = new List<string> { "a" };
        }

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
        public void APatchTargetsTheIndexedElementAndItsCloneKeepsEveryOperation()
        {
            var patches = _fixture.Get<IPatchFactory>();
            var index = 1;
            // The array element's path holds the index's value.
            Assert.Equal("Values.1", Assert.Single(patches.CreatePatch<Model>(Guid.NewGuid()).Replace(x => x.Values[index], 7).Operations).Path);

            // Two operations on the same path, "Items.0": the first item is removed, then "b" is put in its place.
            var patch = patches.CreatePatch<Model>(Guid.NewGuid()).Remove(x => x.Items, 0).Add(x => x.Items, "b", 0);
            var model = new Model();
            patch.Clone().ApplyTo(model);
            Assert.Equal(new[] { "b" }, model.Items);
        }

        [Fact]
        public void AMoveByPathsTakesTheItemFromItsFromPathToItsToPathAsTheListMoveDoes()
        {
            var patches = _fixture.Get<IPatchFactory>();
            foreach (var patch in new IPatch[] { patches.CreatePatch<Model>(Guid.NewGuid()).Move("Items.0", "Items.2"), patches.CreatePatch<Model>(Guid.NewGuid()).Move(x => x.Items, 0, 2) })
            {
                var model = new Model { Items = new List<string> { "a", "b", "c" } };
                patch.ApplyTo(model);
                Assert.Equal(new[] { "b", "c", "a" }, model.Items);
            }
        }

        [Fact]
        public void AnUnknownSubtypeIsRefused()
        {
            Assert.Throws<PropertyDefinitionNotFoundException>(() => Factory.CreatePropertyObject(ObjectType.GraphicObject, "NoSuchType"));
        }
    }
}
