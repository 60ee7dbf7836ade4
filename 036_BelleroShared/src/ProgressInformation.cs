/*
 * Holds progress counts and a message; Percentage truncates, so 1 of 3 completed items gives 33.
 */
namespace Bellero.Shared
{
    public class ProgressInformation
    {
        private const int MaxValue = 100;

        public int Id { get; set; }
        public int CompletedItems { get; set; }
        public int TotalItems { get; set; }
        public int Percentage => (int)(((double)CompletedItems / TotalItems) * MaxValue);
        public string Message { get; set; }
    }
}
