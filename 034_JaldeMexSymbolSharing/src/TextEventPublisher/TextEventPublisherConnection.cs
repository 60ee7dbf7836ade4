using System.IO;

namespace JaldeMex.SymbolSharing.TextEventPublisher
{
    /// <summary>
    /// This class handles the "Connection" to the text event file.
    /// </summary>
    public class TextEventPublisherConnection : DynamicConnection
    {
        /// <summary>
        /// Constructs a new connection with its parameters
        /// </summary>
        /// <param name="WhishedAccess">Write access desired</param>
        public TextEventPublisherConnection(SymbolsFormatAccess WhishedAccess) : base(WhishedAccess)
        {
            // Declare the connection parameters

            TextEventPublisherConnectionParameter cp = new TextEventPublisherConnectionParameter(
                "AutoSetSignature", "Boolean");

            // The parameter is optional and defaults to "true", so the signature is set
            // automatically unless the user turns it off.
            Parameters.Add(cp);
        }

        /// <summary>
        /// Checks if the connection is existing ("connectable")
        /// </summary>
        /// <returns>True if the connection is existing</returns>
        public override bool Exist()
        {
            // No outside tool has to be reachable, so the connection always reports itself as
            // connectable.
            return true;
        }

        /// <summary>
        /// Runs when the user sets the file to use (by providing the file path).
        /// </summary>
        protected override void WhenIdentifierSet()
        {
            // Start the check of the file

            EvaluateState(ConnectionManagementTransition.tConnecting);
        }

        /// <summary>
        /// Makes the connection to the tool
        /// </summary>
        public override void Connect()
        {
            // Moves the state machine on to connected; the file was already checked by the
            // connecting transition started when the path was set.
            EvaluateState(ConnectionManagementTransition.tConnect);
        }

        /// <summary>
        /// A readable name representing your tool
        /// </summary>
        public string ConnectionLinkName
        {
            get
            {
                // Before a file path is set there is no file name to show, so a fixed label is
                // used instead.
                if (string.IsNullOrEmpty(IdentifierName))
                    return "Unknown";
                // Shows only the file name, so "C:\logs\events.txt" displays as "events".
                return Path.GetFileNameWithoutExtension(IdentifierName);
            }
        }
    }
}
