/*
 * Defines a yes/no connection parameter. The constructor fills the inherited fields: the value
 * starts at the lowercased default, the type is "Activation", and the parameter is never mandatory
 * and never affects the connection status.
 */
using System;

using JaldeMex.SymbolSharing;
namespace JaldeMex.SymbolSharing.XVMFormat
{
    internal sealed class XVMYesNoParameter : ConnectionParameter
    {
        internal XVMYesNoParameter(String WithName,String WithLabel, String WithDefault,Boolean Hiden)
        {
            this.Name = WithName;
            // Lowercasing turns "True" into "true". A null default would throw here.
            this.DefaultValue = WithDefault.ToLowerInvariant();
            this.Value = this.DefaultValue;
            this.Label = WithLabel;
            this.Mandatory = false;
            this.Type = "Activation";
            this._ImpactConnectionStatus = false;
            // Hiden maps directly to Private. SetVisible stores the inverse of its argument.
            this.Private = Hiden;
        }
        public void SetVisible(Boolean Visible)
        {
            this.Private = !Visible;
        }
        /// <summary>
        /// Is the user able to change this parameter
        /// </summary>
        internal Boolean ForceLockThisParameter 
        {
            get { return this.ForceLock; }
            set { this.ForceLock = value; }
        }
        internal void ForceValueWhenLocked(String Value)
        {
            this.ForceValue(Value);
        }
    }
}
