/*
 * Numbers click-trigger bit operations, leaving 3 to 9 unassigned before the momentary values 10
 * and 11.
 */
namespace Domain.Core.CodeGeneration
{
    public enum BitClickTriggerOperation
    {
        Set = 0,
        Reset = 1,
        Toggle = 2,
        MomentaryOn = 10,
        MomentaryOff = 11
    }

    internal enum BitStateType
    {
        State,
        Bit,
    }
}
