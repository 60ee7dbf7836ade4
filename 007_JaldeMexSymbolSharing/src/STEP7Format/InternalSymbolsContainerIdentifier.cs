/*
 * Extends SymbolsContainerIdentifier with a ProjectOrder number and an InternalName property that
 * returns the base Name unchanged.
 */
namespace JaldeMex.SymbolSharing.STEP7Format
{
    public class InternalSymbolsContainerIdentifier : SymbolsContainerIdentifier
    {
        public int ProjectOrder;

        public InternalSymbolsContainerIdentifier(string WithName) : base(WithName)
        {
        }

        public string InternalName
        {
            get => 
                base.Name;
        }
    }
}
