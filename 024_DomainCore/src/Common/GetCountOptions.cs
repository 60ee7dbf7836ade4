/*
 * Options for counting; Optimized() returns options with DoNotUseView set to true.
 */
namespace Domain.Core.Common
{
    public class GetCountOptions
    {
        public bool DoNotUseView { get; set; }
        
        public static GetCountOptions Optimized()
        {
            return new GetCountOptions { DoNotUseView = true };
        }
    }
}
