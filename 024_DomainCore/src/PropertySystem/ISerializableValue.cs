namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Lets a value choose the object written in its place during serialization.
    /// </summary>
    public interface ISerializableValue
    {
        /// <summary>
        /// This returns a value for serialization
        /// </summary>
        /// <returns>Object to serialize</returns>
        object Serialize();
    }
}
