using System;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Link built by the engine under a temporary ID; it owns the source connection and the module
    /// association until handed over to a final link.
    /// </summary>
    internal class SymbolsLinkCreator : BaseSymbolsLink
    {
        private bool _TransferedToFinalLink = false;
        /// <summary>
        /// Shared by every instance and incremented without a lock, so temporary IDs are unique
        /// only while links are created from one thread at a time.
        /// </summary>
        private static int _TmpLinkCpt = 0;

        /// <summary>
        /// The symbol container source identifier to which this link is associated
        /// The property is created in "construction" step
        /// </summary>
        public SymbolsContainerIdentifier SourceSymbolContainer { get; set; }

        /// <summary>
        /// The Connection to the source symbol container.
        /// Connection is created by the link in Method "InitSourceConnection"
        /// </summary>
        public IConnectionTo Connection
        {
            get
            {
                return (_Connection);
            }
            set
            {
                // Null clears both the stored connection and the module's connection info, so the
                // module never keeps a connection the link has dropped.
                if (value == null)
                {
                    _Connection = null;


                    if (_AssociatedModule != null)
                    {
                        _AssociatedModule.ConnectionInfo = value;
                    }
                    return;
                }

                // Else Are we requesting a change ?
                if (!value.Equals(_Connection))
                {
                    // A value that is not a ConnectionBase is stored as null here, while the
                    // module still receives the original value.
                    _Connection = value as ConnectionBase;

                    if (_AssociatedModule != null)
                    {
                        _AssociatedModule.ConnectionInfo = value;
                    }
                }


            }
        }


        /// <summary>
        /// Creates the symbols link.
        /// Done by Symbols Sharing Manager or DO NOT USE IT BY YOURSELF, YOU'LL MESS !!!
        /// </summary>
        /// <param name="WithLinkFormat">The with link format.</param>
        /// <returns>SymbolsLinkCreator instance</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="SymbolsSharingException"> can be returned by method LoadModule of class SymbolsSharingManager</exception>
        public static SymbolsLinkCreator CreatesLink(LinkFormat WithLinkFormat)
        {
            // bad argument
            if (WithLinkFormat == null)
            {
                throw new ArgumentNullException(
                    "WithLinkFormat", "WithLinkFormat cannot be null");
            }

            SymbolsLinkCreator TheLink = null;

            // creates a ID for this link using the symbol container identifier
            _TmpLinkCpt++;
            string ID = "__TmpSL" + _TmpLinkCpt.ToString();


            try
            {
                TheLink = new SymbolsLinkCreator(ID, WithLinkFormat);
                // A failure here is caught below; the link is disposed and the exception is
                // passed on to the caller.
                SymbolsSharingManager.LoadModuleForLink(TheLink);


            }
            catch
            {
                // cleanup link creation
                if (TheLink != null)
                {
                    // Disposal is allowed only for the duration of this cleanup, then locked again
                    // so other code cannot dispose links.
                    SymbolsSharingManager.AllowLinkDispose = true;
                    TheLink.Dispose();
                    SymbolsSharingManager.AllowLinkDispose = false;
                }
                throw;
            }

            return TheLink;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="T:JaldeMex.SymbolSharing.BaseSymbolsLink" />.
        /// </summary>
        public override void Dispose()
        {
            // Locks on the instance so disposal does not interleave with other code locking the
            // same link.
            lock (this)
            {
                // Inherit
                base.Dispose();

                // Ask the link to close all underlying asynchronous processes
                EvaluateState(InternalLinkEvent.CloseLink);

                _Connection = null;
                this.AssociatedModule = null;
            }
        }





        /// <summary>
        /// Set once the link has been handed over to its final link; from then on OnDispose skips
        /// the base cleanup.
        /// </summary>
        internal bool TransferedToFinalLink
        {
            get { return _TransferedToFinalLink; }
            set { _TransferedToFinalLink = value; }
        }







        internal void DiscardAttachedProperties()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolsLinkCreator"/> class.
        /// SHOULD NOT BE CALLED BY YOURSELF BUT ONLY BY DEVELOPER
        /// </summary>
        /// <param name="ID">The unique ID of this link. This iD will be deleted and replaced by the final symbol container identifier in method <code>LoadModule</code> of engine
        /// For internal usage, it should created as "_TmpLink#nn"
        /// /// Please DO NOT USE FOR THIS PURPOSE ARGUMENTS,THAT IS DONE AUTOMATICALLY</param>
        /// <param name="WithLinkFormat">The link format.</param>
        /// <exception cref="System.ArgumentNullException">WithLinkFormat</exception>
        protected SymbolsLinkCreator(string ID, LinkFormat WithLinkFormat)
            : base(ID, false)
        {
            // 1 check argument first
            if (WithLinkFormat == null)
            {
                throw new ArgumentNullException(
                   "WithLinkFormat", "WithLinkFormat cannot be null");
            }


            // The manufacturer is taken from the format at construction and is not updated if the
            // format changes later.
            _FormatInUse = WithLinkFormat;
            _Manufacturer = WithLinkFormat.Manufacturer;
        }


        /// <summary>
        /// Called when the link is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            // Because we use the base symbols link so we should call a "OnDispose" method

            if (_TransferedToFinalLink == false)
            {
                base.OnDispose();
            }
        }
    }
}
