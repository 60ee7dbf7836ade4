/*
 * Sets the factory's format-access and visibility filters before stepping its state machine to
 * Initialize.
 */
namespace JaldeMex.SymbolSharing
{
    internal class InternalLinkFactory : LinkFactory
    {
        public InternalLinkFactory(SymbolsFormatAccess WithFormatAccess, FormatVisibility WithVisibility)
        {
            _FormatAccessFilter = WithFormatAccess;
            _VisibilityFilter = WithVisibility;
            DoMachineStep(MachineTransitions.Initialize);
        }
    }
}
