using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Collections;

namespace JaldeMex.SymbolSharing
{
	//Access to the link is blocked but can be used by the manager and underlying objets
	internal class VirtualLink : ISymbolsLink
	{
        #region private members
        /// <summary>
        /// Tag attached to the link by the caller.
        /// </summary>
        protected object _ReferenceTag;

        /// <summary>
        /// Are we disposed?
        /// </summary>
        private bool _Disposed;
        /// <summary>
        /// Are we validin our collection of Links?
        /// </summary>
        private bool _Invalid;

        /// <summary>
        /// Only these lists and the reference tag carry state; every other member returns a fixed
        /// value and ignores writes.
        /// </summary>
        protected DataTypeList _DataTypeList;
        protected SymbolList _SymbolList;

        #endregion private members

		#region public methods
		public bool EnsureUniqueSymbolNames
		{
			get
			{ return false; }
		  	set { }
		}

		public bool EnsureUniqueDataTypeNames
		{
			get
			{ return false; }
			set { }
		}

		public string ID { get { return null; } }
		
		public SymbolsLinkGroup BelongToGroup { get { return null; } internal set { } }

		public LinkFormat Format { get { return null; } set { } }
		
		public object ReferenceTag
		{
			get { return _ReferenceTag; }
			set { _ReferenceTag = value; }
		}

		public bool ReadOnly
		{
            get { return false; }
            protected set { }
		}

		public SymbolsLinkUpdateMode UpdateMode { get { return SymbolsLinkUpdateMode.None; } set { } }

		public SymbolsLinkState State { get { return SymbolsLinkState.Unknown; } internal set { } }

		public SymbolsLinkSource Source { get { return SymbolsLinkSource.NoSource; } internal set { } }

		public bool IsInvalid { get { return _Invalid; } }
		

		public IConnectionTo Connection { get { return null; } set { } }

		public SymbolsContainerIdentifier SourceSymbolContainer { get { return null; } set { } }

		/// <summary>
		/// Reports the current time on every read rather than a stored date.
		/// </summary>
		public DateTime SourceFileDate { get { return DateTime.Now; } internal set { } }

		public DateTime LastUpdateDate { get { return DateTime.Now; } internal set { } }

        public String ApplicativeID { get { return null; } set { } }
        
        public MultiLanguageString Comment { get { return null; } }

		public DataTypeList DataTypes { get { return _DataTypeList; } }
		public SymbolList Symbols { get { return _SymbolList; } }

		public string Manufacturer { get { return null; } set { } }

		public string EngineeringTool { get { return null; } set { } }
		
		public string Name { get { return null; } set { } }

		public string ApplicativeVersion { get { return null; } set { } }

		public event LinkEventHandler OnLinkInformationChanged;

		public SpecificLinkProperties SpecificLinkProperties { get { return null; } }
		public event LinkEventHandler OnSymbolsLinkSourceApplicativeStatusChanged;
		public SymbolsLinkSourceApplicativeStatus SymbolsLinkSourceApplicativeStatus
		{
            get { return SymbolsLinkSourceApplicativeStatus.InformationNotSupported; }
            set { }
		}
		public event LinkEventHandler OnSpecificLinkPropertiesChanged;

		public event LinkEventHandler OnSourceFileDateChanged;
		public event LinkEventHandler OnLastUpdateDateChanged;

		public event LinkEventHandler OnUpdateModeChanged;

		public event LinkEventHandler OnStateChanged;

		public event LinkEventHandler OnLinkUpdated;
		public event LinkEventHandler OnLinkPublished;
		public event LinkEventHandler OnNameChanged;
		public event LinkEventHandler OnSourceChanged;
		public event LinkEventHandler OnReferenceTagChanged;

        public DataErrorList DataErrors { get { return null; } }

        /// <summary>
        /// Link closing Event
        /// Will be fired just before the link is closed.
        /// </summary>
        /// <remarks>It is allowed to call all  Link.Close</remarks>
        public event LinkEventHandler OnLinkClosing;

        /// <summary>
        /// Link closed Event
        /// Will be fired after the link was closed.
        /// </summary>
        /// <remarks>It is prohibited to call any Link related methods</remarks>
        public event LinkEventHandler OnLinkClosed;

		#endregion public methods

		#region Close
		/// <summary>
		/// Permanently close the Link. When Close Link can't be accessed anymore.
		/// </summary>
		/// <remarks>Memory cleaning operation</remarks>
		/// <exception cref="LinkAccessException"><b>CloseLink</b> is not permitted in the current Link state. Access denied.</exception>
		public void Dispose()
		{
            // Marked invalid before the permission check, so even a refused Dispose leaves the
            // link flagged invalid.
            _Invalid = true;

            // Disposal is only allowed while the manager has set AllowLinkDispose; otherwise this
            // throws after invalidating.
            if (SymbolsSharingManager.AllowLinkDispose == false)
            {
                //Only able to close link from manager
                throw new LinkAccessException("Can't Dispose VirtualLink " + ID + "out of the Engine");
            }

            if (_Disposed)
                return;

            _Disposed = true;

            // Nothing here assigns the lists, so if they were never set these calls throw
            // NullReferenceException.
            _SymbolList.Dispose();
            _SymbolList = null;

            _DataTypeList.Dispose();
            _DataTypeList = null;

            _ReferenceTag = null;
        }

		/// <summary>
		/// Not implemented. Does nothing, return always false
		/// </summary>
		/// <returns></returns>
		public bool UpdateNow() { return false; }

		/// <summary>
		/// Not implemented. Does nothing, return always false
		/// </summary>
		/// <param name="WithConnection"></param>
		/// <returns></returns>
		public bool ChangeConnection(IConnectionTo WithConnection) { return false; }

		/// <summary>
		/// Not implemented. Does nothing, return always false
		/// </summary>
		/// <returns></returns>
		public bool Publish() { return false; }

		/// <summary>
		/// Not implemented. Does nothing, return always false
		/// </summary>
		/// <param name="WithConnection"></param>
		/// <param name="ReplaceConnection"></param>
		/// <returns></returns>
		public bool PublishAs(IConnectionTo WithConnection, bool ReplaceConnection) { return false; }

		/// <summary>
		/// Not implemented. Does nothing, return always false
		/// </summary>
		/// <param name="WithLinkFormat"></param>
		/// <param name="WithConnection"></param>
		/// <param name="ReplaceFormatAndConnection"></param>
		/// <returns></returns>
		public bool PublishAs(LinkFormat WithLinkFormat, IConnectionTo WithConnection, bool ReplaceFormatAndConnection) { return false; }

		/// <summary>
		/// Not implemented. Does nothing, return always null
		/// </summary>
		public IConnectionTo GetVirginConnection(SymbolsFormatAccess WhishedAccess = SymbolsFormatAccess.Subscriber) { return null; }
		/// <summary>
		/// Not implemented. Does nothing, return always null
		/// </summary>
		public IConnectionTo GetVirginConnection(LinkFormat TheFormatToUse, SymbolsFormatAccess WhishedAccess= SymbolsFormatAccess.Subscriber) { return null; }

		/// <summary>
		/// Not implemented. Does nothing, return always null
		/// </summary>
		public IConnectionTo GetVirginConnection(IConnectionTo BasedOnThisConnection) { return null; }


        /// <summary>
        /// Not implemented. Does nothing, return always false
        /// </summary>
        /// <param name="ComprareLink">Comparison Link</param>
        /// <param name="OnlyUserDefined">If true only the user defined symbols are taken into account, that is to say symbol which are not AS, modules or communication scanners</param>
        /// <returns></returns>
        public bool HasSameContentThan(ISymbolsLink ComprareLink, bool OnlyUserDefined = false) { return false; }

		/// <summary>
		/// Not implemented. Does nothing, return always null
		/// </summary>
		public IEnumerator<Symbol> GetFlatStructureEnumerator() { return null; }
		/// <summary>
		/// Get an IPathable item according to the id provided Not implemented. Does nothing, return always null
		/// </summary>
		/// <param name="WithID"></param>
		/// <returns></returns>
		public IItemCommonProperties GetItemByID(string WithID) { return null; }

		public override string ToString()
		{
            return "Virtual";
		}


        #endregion
	}
}
