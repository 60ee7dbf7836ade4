using System.ComponentModel.DataAnnotations;

namespace Domain.Core.SystemArchitecture
{
    /// <summary>
    /// Just for loading of rows as Key<=>Value pairs.
    /// </summary>
    public class NameValuePairEntity
    {
        /// <summary>
        /// Name is the key, so each name can appear in only one loaded pair.
        /// </summary>
        [Key]
        public string Name { get; set; }
        
        public string Value { get; set; }
    }
}
