/*
 * Time units. The four unnumbered members continue from 3, so Hour is 4 and Second is 7.
 */
namespace Domain.Core.DataLoggingManagement;

public enum Unit 
{
    Seconds = 0,
    Minutes = 1,
    Hours = 2,
    HundredMillSeconds = 3,
    Hour,
    Millisecond,
    Minute,
    Second
}
