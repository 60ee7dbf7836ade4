using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    /// <summary>
    /// Maps a property full name to a file name; ResourceValue is excluded from data contract
    /// serialization and must be set again after deserialization.
    /// </summary>
    public class PropertyFileNameMap
    {
        /// <summary>
        /// Полное имя свойства
        /// </summary>
        public string PropertyFullName { get; set; }

        /// <summary>
        /// Имя файла, связанное со свойством
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Значение ресурса, связанное с файлом
        /// </summary>
        [IgnoreDataMember]
        public ResourceValue ResourceValue { get; set; }
    }
}
