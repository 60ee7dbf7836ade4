/*
 * A mutable value pairing a CommunicationStatus with a list of strings, returned by
 * CheckSystemVersion and in the lists from ExportRuntimeData and PrepareUpdate. Copying the struct
 * copies only the list reference, so copies share one list.
 */
using System.Collections.Generic;

namespace TransferManagerInterface {
    public struct CommunicationInformation {
        private CommunicationStatus status;

        /// <summary>
        /// Null in a default-constructed instance, because the constructor is the only place that
        /// sets it.
        /// </summary>
        private List<string> informations;

        public CommunicationInformation(CommunicationStatus returnStatus, List<string> ReturnInformations) {
            status = returnStatus;
            informations = ReturnInformations;
        }

        public CommunicationStatus Status {
            get { return status; }
            set { status = value; }
        }

        public List<string> Informations {
            get { return informations; }
            set { informations = value; }
        }
    }
}
