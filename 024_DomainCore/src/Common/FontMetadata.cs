/*
 * Immutable font description whose values are all set once in the constructor.
 */
using System;

namespace Domain.Core.Common
{
    public class FontMetadata
    {
        /// <summary>
        /// A null name, file name or array throws; the id is not checked, and the array reference
        /// is stored as given.
        /// </summary>
        public FontMetadata(int id, string name, string fileName, string[] supportingFileNames)
        {
            Id = id;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
            SupportingFileNames = supportingFileNames ?? throw new ArgumentNullException(nameof(supportingFileNames));
        }

        public int Id { get; }
        public string Name { get; }
        public string FileName { get; }
        public string[] SupportingFileNames { get; }
    }
}
