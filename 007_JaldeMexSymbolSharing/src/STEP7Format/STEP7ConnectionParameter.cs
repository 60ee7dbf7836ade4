/*
 * Presents a module's address notation as an optional selection parameter whose two choices are
 * the module's IEC and SIMATIC labels. The constructor takes its starting value from the module's
 * AddressInIEC flag, and setting the value writes that flag back.
 */
namespace JaldeMex.SymbolSharing.STEP7Format
{

    internal class STEP7ConnectionParameter: ConnectionParameter
    {
        internal STEP7ConnectionParameter(string WithName, string WithType, Module AttachedToModule)
        {
            _AttachedToModule = AttachedToModule;
            Name = WithName;
            Label = AttachedToModule.GetLabel(WithName);
            string LabelIEC = _AttachedToModule.GetLabel("IEC");
            string LabelSIEMENS = _AttachedToModule.GetLabel("SIMATIC");
            ValueList = new string[] { LabelIEC, LabelSIEMENS };
            DefaultValue = LabelIEC;
            Mandatory = false;
            Type = WithType;

            if (_AttachedToModule.AddressInIEC)  Value = LabelIEC;
            else Value = LabelSIEMENS;
        }

        public new bool Mandatory
        {
            get { return base.Mandatory; }
            set { base.Mandatory = value; }
        }

        private Module _AttachedToModule;


        protected override void WhenValueSet()
        {
            // Only a value equal to ValueList[0], the IEC label, sets the flag; the SIMATIC label
            // or any other string clears it.
            _AttachedToModule.AddressInIEC = Value.Equals(ValueList[0]);
        }
    }
}
