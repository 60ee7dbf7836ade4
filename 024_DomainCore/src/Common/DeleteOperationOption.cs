/*
 * A mutable options holder with one flag, false by default.
 */
namespace Domain.Core.Common
{
    public class DeleteOperationOption
    {
        public bool IgnoreDependentItems { get; set; }
    }
}
