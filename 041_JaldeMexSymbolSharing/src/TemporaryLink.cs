using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace JaldeMex.SymbolSharing
{
    //Access to the link is blocked but can be used by the manager and underlying objets
    internal class TemporaryLink : InternalSymbolsLink
    {

        //Usefull to create temporary links on the fly
        public TemporaryLink(LinkFormat WithLinkFormat, bool UseAsInternalSource) : base(null, null, WithLinkFormat, UseAsInternalSource, false)
        {

        }

        /// <summary>
        /// Opens the manager's dispose gate only for the duration of the base Dispose, since links
        /// refuse disposal otherwise; an exception in base.Dispose leaves the gate open.
        /// </summary>
        public override void Dispose()
        {
            SymbolsSharingManager.AllowLinkDispose = true;
            base.Dispose();
            SymbolsSharingManager.AllowLinkDispose = false;
        }

        /// <summary>
        /// Temporary links are never restored; any attempt throws.
        /// </summary>
        public override void LinkRestoreStart()
        {
            throw new LinkAccessException("Can't restaure a Temporary link");
        }
    }
}
