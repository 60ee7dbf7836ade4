/*
 * Options for fetching objects; Backup() returns options that include both child objects and
 * additional data.
 */
namespace Domain.Core.Common
{
    public class GetOptions
    {
        public bool IncludeChildren { get; set; }

        public bool IncludeAdditionalData { get; set; }

        public static GetOptions Backup()
        {
            return new GetOptions { IncludeAdditionalData = true, IncludeChildren = true };
        }
    }
}
