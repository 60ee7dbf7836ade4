/*
 * Writes a user group made by the property object factory to a file in the fixture's folder
 * through the property-object serializer, then reads it back as a UserGroup. The test passes only
 * if all of the compared values survive the round trip. The factory and the serializer both come
 * from the shared fixture's container.
 */
using System.IO;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Serialization;
using Domain.Core.UserManagement;
using Xunit;

namespace Domain.Core.Tests
{
    /// <summary>
    /// Property-object files: an object written to a .dat file is read back with its type, name, id and values.
    /// </summary>
    [Collection(DomainCollection.Name)]
    public class PropertyObjectFileJobTests
    {
        private readonly DomainFixture _fixture;

        public PropertyObjectFileJobTests(DomainFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task APropertyObjectIsWrittenToADatFileAndReadBack()
        {
            var path = Path.Combine(_fixture.Folder, "Operators.dat");
            var serializer = _fixture.Get<IPropertyObjectSerializer>();
            // The null second argument gives no subtype. The name given here is one of the values
            // the read object must match.
            var group = _fixture.Get<IPropertyObjectFactory>().CreatePropertyObject<UserGroup>(ObjectType.UserGroup, null, "Operators");
            group.Level = 4;
            group.RemoteAccessRight = RemoteAccessRight.MonitorOperation;

            // The read depends on this write having finished, so the two calls are awaited in
            // order against the same path.
            await serializer.SerializeAsync(path, group);
            var read = await serializer.DeserializeAsync<UserGroup>(path);

            Assert.Equal(ObjectType.UserGroup, read.Type);
            Assert.Equal("Operators", read.Name);
            // Comparing with the written group's id shows that the id comes from the file and is
            // not made anew when the file is read.
            Assert.Equal(group.UniqueId, read.UniqueId);
            Assert.Equal(4, read.Level);
            Assert.Equal(RemoteAccessRight.MonitorOperation, read.RemoteAccessRight);
        }
    }
}
