/*
 * Kinds of operation a click trigger performs; None is the default zero value.
 */
namespace Domain.Core.ScreenDesign.Internals
{
    public enum ClickTriggerOperationType
    {
        None,
        Bit,
        Word,
        String,
        ScreenChange,
        ContentChange
    }
}
