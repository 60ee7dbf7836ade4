using System;

namespace JaldeMex.SymbolSharing.SUS
{
    /// <summary>
    /// Exception that can be raised when about to dump the content of a link
    /// </summary>
    public class DumpException:Exception
    {
        /// <summary>
        /// If known, the cause of the problem, else empty
        /// </summary>
        public string Cause;
        /// <summary>
        /// If known, the location of the problem, else empty
        /// </summary>
        public string Location;
        /// <summary>
        /// If known, the link id that triggered the issue, else empty
        /// </summary>
        public string LinkID;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Message">Message of the exception when raised</param>
        /// <param name="WithCause">Short description of the cause</param>
        /// <param name="AtLocation">Short description of the location</param>
        /// <param name="ForLinkID">The link id that triggered the problem</param>
        public DumpException(string Message, string WithCause, string AtLocation, string ForLinkID) : base(Message)
        {
            // Values are stored as given, with no check for null, so "empty" holds only if the
            // caller passes empty strings.
            Cause = WithCause;
            Location = AtLocation;
            LinkID = ForLinkID;
        }
        /// <summary>
        /// Constructor without any issue description, information will be provided by <see cref="EngineContentDump"/>
        /// </summary>
        /// <param name="Message">Message of the exception when raised</param>
        public DumpException(string Message) : base(Message)
        {
            // Reads whatever EngineContentDump last stored in its static _Exception fields, so the
            // caller must set them before throwing; stale values from an earlier dump would
            // otherwise be reported.
            Cause = EngineContentDump._ExceptionCause;
            Location = EngineContentDump._ExceptionLocation;
            LinkID = EngineContentDump._ExceptionLinkID;
        }

    }
}
