/*
 * Gives an object info a readable and writable int Id.
 */
namespace Domain.Core.ScreenDesign
{
    public interface IIdSupportedObjectInfo
    {
        int Id { get; set;  }
    }
}
