/*
 * Connects the symbol-sharing engine to a SUS file, an XML document that lists symbol containers
 * and can be stored plain or encrypted. A connection object names the file. Assigning it wires the
 * publish and subscribe validation handlers, and GetSymbolsContainerInformation probes the file
 * for the containers it declares. Read and Update load the XML and pass it to the structure and
 * container readers. Publish builds a new document from the associated link, can run an XSLT over
 * it, and writes it either plain or through EncryptSUSFileContent. Encrypted files use a root
 * suffixed with _E, hold AES cipher text as base64 and carry a checksum attribute that the decrypt
 * methods verify before decrypting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Xml.Xsl;
using JaldeMex.SymbolSharing.Logging;

namespace JaldeMex.SymbolSharing.SUS
{
    using static LogHelper;
    ///<summary>
    /// SUS Module
    /// </summary>
    ///
    public partial class Module : IModuleExtension, IDisposable, IModuleExecutionContext
    {
        private LinkFormat _AssociatedLinkFormat;
        private SUSFileConnection _ConnectionInfo;
        internal bool SaveAsNonNativeContent;
        private IInternalSymbolsLink _AssociatedLink;
        private SymbolsContainerIdentifier _SourceSymbolContainer;
        /// <summary>
        /// Created once in the constructor and reused: every call to GetSymbolsContainerInformation
        /// clears and refills this same instance.
        /// </summary>
        private SymbolsContainerIdentifierList _ContainerInformation;
        private SymbolList _ListOfSymbols;
        private DataTypeList _ListOfDataTypes;
        private bool _CreatesGroups;

        private Dictionary<string, SourceDataTypeElement> _DataTypesToProcess;

        private bool _PublishSignatureOverride = false;
        private bool _PublishAsPureSUS = false;
        /// <summary>
        /// Selects the encrypted file format for both directions: probing and reading expect the _E
        /// root, and Publish writes through EncryptSUSFileContent.
        /// </summary>
        private bool _FileContentAsEncryptedSUS = false;

        internal bool UseNativeSignature = true;
        /// <summary>
        /// When set, Publish runs the built document through the XSLT named by
        /// _PublishPostProcessXsltFileName before saving it.
        /// </summary>
        private bool _ApplyPublishPostProcess;
        private string _PublishPostProcessXsltFileName;
        internal bool ModuleSettingForDump = false;
        private bool _PublishContainerProperties;

        /// <summary>
        /// These lookups are keyed by item ID and are not created by the constructor, so they must
        /// be assigned before the Collect methods fill them.
        /// </summary>
        protected Dictionary<string, ExistingDataType> _ExistingDataTypes;
        protected Dictionary<string, FuturDataTypesGroup> _FuturDataTypesGroups;
        protected Dictionary<string, FuturDataType> _FuturDataTypeToProcess;
        protected Dictionary<string, ExistingSymbolListItem> _ExistingSymbols;

        public Module()
        {
            _ContainerInformation = new SymbolsContainerIdentifierList();
        }

        public static void Infrastructure_EnsureModuleIsLoadedAndResolved()
        {
            return;
        }


        #region "Connection"
        public IConnectionTo CreatesNewConnection(SymbolsFormatAccess WhishedAccess)
        {
            return new SUSFileConnection(WhishedAccess);
        }
        /// <summary>
        /// The copy keeps the direction of the source and copies each parameter value by name, so
        /// every source parameter name must already exist in the new connection's parameter
        /// collection.
        /// </summary>
        public IConnectionTo CreatesNewConnection(IConnectionTo BasedOnThisConnection)
        {
            // Only a connection made by this module can be cloned, because the copy is always
            // built as a SUSFileConnection.
            if (!(BasedOnThisConnection is SUSFileConnection))
            {
                throw new InvalidOperationException("Connection is not an SUSFileConnection ");
            }

            SUSFileConnection NewConnection = new SUSFileConnection(BasedOnThisConnection.Direction);

            foreach (ConnectionParameter P in BasedOnThisConnection.Parameters)
            {
                NewConnection.Parameters[P.Name].Value = P.Value;
            }

            return NewConnection;
        }

        private void ApplyConnectionParameters()
        {
            return;
        }

        /// <summary>
        /// Flattens a nested data type tree into _ExistingDataTypes: groups are recorded and then
        /// walked recursively, and leaf data types are recorded directly.
        /// </summary>
        private void CollectExistingDataTypes(DataTypeList TheList, DataTypesGroup TheOwner)
        {
            foreach (DataTypeListItem Item in TheList)
            {
                // Any item that is not a DataTypeBase is cast to DataTypesGroup, so an item of a
                // third kind would make the cast throw.
                if (!(Item is DataTypeBase))
                {
                    DataTypesGroup Group = (DataTypesGroup)Item;
                    ExistingDataType GroupEntry = new ExistingDataType
                    {
                        TheDataTypeListItem = Item
                    };
                    // Dictionary.Add throws on a repeated ID, and because every nesting level
                    // shares one flat dictionary, IDs must be unique across the whole tree and not
                    // just within a group.
                    _ExistingDataTypes.Add(Item.ID, GroupEntry);
                    CollectExistingDataTypes(Group.DataTypes, Group);
                }
                else
                {
                    ExistingDataType DataTypeEntry = new ExistingDataType
                    {
                        TheDataTypeListItem = Item
                    };
                    _ExistingDataTypes.Add(Item.ID, DataTypeEntry);
                }
            }
        }

        /// <summary>
        /// Builds the same flat lookup for symbols: anything that is not a Symbol is treated as a
        /// SymbolsGroup, recorded, and walked recursively.
        /// </summary>
        private void CollectExistingSymbols(SymbolList TheList, SymbolsGroup TheOwner)
        {
            foreach (SymbolsListItem Item in TheList)
            {
                Symbol TheSymbolItem = Item as Symbol;
                if (TheSymbolItem == null)
                {
                    SymbolsGroup Group = (SymbolsGroup)Item;
                    ExistingSymbolListItem GroupEntry = new ExistingSymbolListItem
                    {
                        TheSymbol = Item
                    };
                    // As with data types, an ID repeated anywhere in the tree makes Add throw
                    // ArgumentException and ends the collection.
                    _ExistingSymbols.Add(Item.ID, GroupEntry);
                    CollectExistingSymbols(Group.Symbols, Group);
                }
                else
                {
                    string Id = Item.ID;
                    ExistingSymbolListItem SymbolEntry = new ExistingSymbolListItem
                    {
                        TheSymbol = TheSymbolItem
                    };
                    _ExistingSymbols.Add(Id, SymbolEntry);
                }
            }
        }

        public LinkFormat AssociatedLinkFormat
        {
            get { return _AssociatedLinkFormat; }
        }
        public IInternalSymbolsLink AssociatedLink
        {
            get { return _AssociatedLink; }
            set { _AssociatedLink = value; }
        }
        public IConnectionTo ConnectionInfo
        {
            // The old connection is always unsubscribed before the field changes, so reassigning
            // even the same connection leaves exactly one subscription per handler.
            set
            {
                if (value == null)
                {
                    if (_ConnectionInfo != null)
                    {
                        _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                    }
                    _ConnectionInfo = null;
                }
                else if (value is SUSFileConnection)
                {
                    if (_ConnectionInfo != null)
                    {
                        _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
                        _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
                    }
                    _ConnectionInfo = (SUSFileConnection)value;
                    _ConnectionInfo.OnSubscribingValidateQuery += ValidateSubscriberConnection;
                    _ConnectionInfo.OnPublishingValidateQuery += ValidatePublisherConnection;

                }
                else
                {
                    // An unsupported connection type raises an error, and the current connection
                    // and its handlers stay as they were.
                    RaiseError(ErrorCodes.InvalidConnection, "Invalid connection object");
                }
            }
            get { return _ConnectionInfo; }
        }
        public SymbolsContainerIdentifier SourceSymbolContainer
        {
            set { _SourceSymbolContainer = value; }
            get { return _SourceSymbolContainer; }
        }
        public SymbolList ListOfSymbols
        {
            set { _ListOfSymbols = value; }
            get { return _ListOfSymbols; }
        }
        public DataTypeList ListOfDataTypes
        {
            set { _ListOfDataTypes = value; }
            get { return _ListOfDataTypes; }
        }
        public SymbolsLinkList ListOfLinkInTheEngine { get; set; }
        public bool NeedAllIntermediateSourceFiles
        {
            get { return true; }
        }

        public bool IsOnlyDynamicUpdate
        {
            get { return false; }
        }

        internal bool PublishContainerProperties
        {
            set { _PublishContainerProperties = value; }
        }

        #endregion
        #region "Container and agent"

        public void Initialize(LinkFormat WithAssociatedLinkFormat)
        {
            // The format is replaced only when a different instance is passed, so calling this
            // again with the current format has no effect.
            if (_AssociatedLinkFormat != WithAssociatedLinkFormat)
            {
                // a new implementation of the link format of this module happened
                // we have to handle that clear all that is dependant of this kind of projet setting
                _AssociatedLinkFormat = WithAssociatedLinkFormat;
            }
        }

        public void Dispose()
        {
            // Detaching the handlers first ensures the connection's events no longer hold
            // delegates into this module after disposal.
            if (_ConnectionInfo != null)
            {
                _ConnectionInfo.OnSubscribingValidateQuery -= ValidateSubscriberConnection;
                _ConnectionInfo.OnPublishingValidateQuery -= ValidatePublisherConnection;
            }
            ListOfLinkInTheEngine = null;
            _ConnectionInfo = null;
            _ListOfDataTypes = null;
            _ListOfSymbols = null;
            _AssociatedLink = null;
        }

        /// <summary>
        /// Returns the shared _ContainerInformation list, so a caller that kept the previous result
        /// will see it cleared and refilled. With no connection, or a file that does not exist, the
        /// list comes back empty.
        /// </summary>
        public SymbolsContainerIdentifierList GetSymbolsContainerInformation()
        {
            _ContainerInformation.Clear();
            // Module settings are loaded before probing because the encryption flag checked below
            // decides how the file is read.
            GetModuleSettings();

            if (_ConnectionInfo != null)
            {
                if (_ConnectionInfo.Exist())
                {
                    Stream SUSStream = null;
                    try
                    {
                        // probing the file to see if a container is available for us
                        // get the xml content
                        SUSStream = new FileStream(_ConnectionInfo.IdentifierName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                        XmlDocument Content = new XmlDocument();
                        Content.Load(SUSStream);
                        // The file format must match the setting: encrypted mode demands the _E
                        // root and decrypts it, and plain mode rejects an _E root. Both mismatches
                        // throw and end up in the catch below.
                        if (_FileContentAsEncryptedSUS)
                        {
                            if (Content.DocumentElement.Name == "JaldeMexUnifiedSymbol_E")
                            {
                                Content = (XmlDocument)DecriptSUSFileContent(Content);
                            }
                            else
                            {
                                throw new FileFormatException("Expected Encrypted SUS content not found");
                            }
                        }
                        else
                        {
                            if (Content.DocumentElement.Name == "JaldeMexUnifiedSymbol_E")
                            {
                                throw new FileFormatException("This SUS file is Encrypted");
                            }
                        }

                        // After decryption the root has lost its _E suffix, so one name check
                        // covers both formats. Any other root marks the connection as failed
                        // without throwing.
                        if (Content.DocumentElement.Name == "JaldeMexUnifiedSymbol")
                        {
                            foreach (XmlNode ContainerData in Content.DocumentElement.SelectNodes("SymbolContainer"))
                            {
                                // A SymbolContainer element without an ID or Name attribute makes
                                // this access throw, and the catch then treats the whole file as
                                // badly formatted.
                                string Id = ContainerData.Attributes["ID"].Value;
                                string Name = ContainerData.Attributes["Name"].Value;
                                // Containers with an empty ID are skipped. The ID becomes the
                                // container's InternalName, and Name is its display name.
                                if (!string.IsNullOrEmpty(Id))
                                {
                                    InternalSymbolsContainerIdentifier container = new InternalSymbolsContainerIdentifier(Name);
                                    container.InternalName = Id;
                                    _ContainerInformation.Add(container);
                                }
                            }
                        }
                        else
                        {
                            _ConnectionInfo.ConnectionError();
                        }

                        Content = null;
                    }
                    catch (Exception Exc)
                    {
                        OnError(this, ErrorCodes.BadFileFormat, "Unable to extract Container from the file");
                        LogHelper.Error(
                            $"Unable to extract Container from the file {_ConnectionInfo.IdentifierName}",
                            Exc);

                        _ConnectionInfo.ConnectionError();
                    }
                    finally
                    {
                        SUSStream?.Close();
                    }
                }
            }
            return _ContainerInformation;
        }

        #endregion

        #region "Subscriber interface"


        /// <summary>
        /// Reads the file named by the associated link's connection. If it cannot be opened the
        /// result is Error, and otherwise ReadMainStructure decides between Success and Error.
        /// </summary>
        public SubscribeResult Read()
        {
            XmlDocument SourceDoc = null;
            SubscribeResult Result = SubscribeResult.Error;

            if (!OpenSUSXmlDocument(out SourceDoc, AssociatedLink.Connection.IdentifierName))
            {
                return SubscribeResult.Error;
            }

            try
            {
                if (ReadMainStructure(SourceDoc))
                {
                    Result = SubscribeResult.Success;
                }
                else
                {
                    Result = SubscribeResult.Error;
                }
            }
            catch (Exception Exc)
            {
                // Internal and engine exceptions are absorbed, so Result stays Error. Any other
                // exception is wrapped in UserCodeException.
                if (!IsInternalException(Exc) && !IsEngineException(Exc))
                {
                    throw new UserCodeException(Exc);
                }
            }
            finally
            {
                SourceDoc = null;
            }

            return Result;
        }

        /// <summary>
        /// Unlike Read, a file that cannot be opened gives CantConnect, and if UpdateFromContainer
        /// returns false the result stays Error.
        /// </summary>
        public SubscribeResult Update()
        {
            XmlDocument SourceDoc = null;
            SubscribeResult Result = SubscribeResult.Error;

            if (!OpenSUSXmlDocument(out SourceDoc, AssociatedLink.Connection.IdentifierName))
            {
                return SubscribeResult.CantConnect;
            }

            try
            {
                if (UpdateFromContainer(SourceDoc))
                {
                    Result = SubscribeResult.Success;
                }
            }
            catch (Exception Exc)
            {
                if (IsInternalException(Exc) || IsEngineException(Exc))
                {
                    return SubscribeResult.Error;
                }

                throw new UserCodeException(Exc);
            }
            finally
            {
                SourceDoc = null;
            }

            return Result;
        }
        /// <summary>
        /// Applies an update from the given file rather than from the connection's own path, and
        /// marks the connection as established first. This needs _ConnectionInfo to be set.
        /// </summary>
        public bool UpdateWithCachedFile(string FileName)
        {
            XmlDocument SourceDoc = null;
            bool Result = false;

            if (!OpenSUSXmlDocument(out SourceDoc, FileName))
            {
                return false;
            }

            try
            {
                _ConnectionInfo.ConnectionEstablished();
                Result = UpdateFromContainer(SourceDoc);
            }
            catch (Exception Exc)
            {
                if (IsInternalException(Exc) || IsEngineException(Exc))
                {
                    return false;
                }

                throw new UserCodeException(Exc);
            }

            return Result;
        }


        #endregion
        #region "Publisher Interface"

        /// <summary>
        /// Uses the module's own format and connection. The overload below checks that a
        /// caller-supplied connection was made by this module.
        /// </summary>
        public PublishResult Publish()
        {
            return Publish(AssociatedLinkFormat, ConnectionInfo);
        }
        public PublishResult Publish(IConnectionTo WithConnection)
        {
            if (!(WithConnection is SUSFileConnection))
            {
                LogHelper.Error("Publish : the requested Connection has not been provided by SUS module : " + WithConnection.ToString());
                throw new ArgumentException("The Connection is not of Correct Type");
            }
            return Publish(AssociatedLinkFormat, WithConnection);
        }
        /// <summary>
        /// Returns Success without writing when the format is neither WriteOnly nor ReadWrite.
        /// </summary>
        public PublishResult Publish(LinkFormat WithLinkFormat, IConnectionTo WithConnection)
        {
            PublishResult Result = PublishResult.Success;

            try
            {
                // Only Publish if access is fully or WriteOnly
                if (WithLinkFormat.FormatAccess != SymbolsFormatAccess.WriteOnly && WithLinkFormat.FormatAccess != SymbolsFormatAccess.ReadWrite)
                {
                    return Result;
                }

                // create the output XML from the internal structure
                XmlDocument XmlFile = new XmlDocument();
                // Builds the document from scratch on each call: an XML declaration, then the
                // plain root stamped with a ContentVersion attribute, then the container content
                // written from the associated link.
                XmlDeclaration xmldecl = XmlFile.CreateXmlDeclaration("1.0", "UTF-8", null);
                _ = XmlFile.AppendChild(xmldecl);
                XmlNode DataContainer = XmlFile.CreateElement("JaldeMexUnifiedSymbol");
                AddAttribute(DataContainer, "ContentVersion", _Version);
                _ = XmlFile.AppendChild(DataContainer);

                // save all container content
                SaveContainer(DataContainer, AssociatedLink);

                // Transform the output XML file by XSL if necessary
                if (_ApplyPublishPostProcess)
                {
                    // ApplyPostProcess returning null is treated as a failed transform, and the
                    // file is then never written.
                    XmlFile = ApplyPostProcess(XmlFile, _PublishPostProcessXsltFileName);

                    if (XmlFile == null)
                    {
                        return PublishResult.Error;
                    }
                }

                // Save SUS XML to a file.
                if (_FileContentAsEncryptedSUS)
                {
                    // EncryptSUSFileContent rewrites XmlFile in place before saving, so XmlFile no
                    // longer holds the plain tree after this call.
                    if (!EncryptSUSFileContent(XmlFile, WithConnection.IdentifierName, StaticRaiseError))
                    {
                        Result = PublishResult.Error;
                    }
                }
                else
                {
                    XmlFile.Save(WithConnection.IdentifierName);  // Save XMLdocument cause also a file locking, it is not assure till we've exited .NET Framework
                }
                // Modified flags are cleared only once the write has been attempted without an
                // exception. Any thrown error skips this line and leaves the link marked as
                // modified.
                AssociatedLink.ResetAllModifiedFlag();
            }

            catch (IOException Exc)
            {
                // Error occured when trying to open SUS file.                
                LogHelper.Error("IO Error in the Publish process", Exc);
                RaiseError(ErrorCodes.SUSFailedToOpenForWrite, "IO Error in the Publish process for " + _ConnectionInfo.IdentifierName);
                return PublishResult.Error;
            }
            catch (UnauthorizedAccessException Exc)
            {
                // Error occured when trying to write on disk SUS file.
                ((WithConnection as SUSFileConnection)).SourceAccessDenied();
                LogHelper.Error("Access denied while Publishing for " + _ConnectionInfo.IdentifierName, Exc);
                RaiseError(ErrorCodes.SUSFailedToOpenForWrite, "Access denied for " + _ConnectionInfo.IdentifierName);
                return PublishResult.Error;
            }
            catch (NotSupportedException Exc)
            {
                // Error occured when trying to write on disk SUS file.
                (WithConnection as SUSFileConnection).SourceAccessDenied();
                LogHelper.Error("Bad Connection / Invalid path for " + _ConnectionInfo.IdentifierName, Exc);
                RaiseError(ErrorCodes.SUSFailedToOpenForWrite, "Bad Connection / Invalid path for " + _ConnectionInfo.IdentifierName);
                return PublishResult.Error;
            }
            catch (Exception Exc)
            {
                if (IsInternalException(Exc) || IsEngineException(Exc))
                {
                    LogHelper.Error("Error in the Publish process ", Exc);
                    RaiseError(ErrorCodes.SUSFailedToOpenForWrite, "Error in the Publish process for " + _ConnectionInfo.IdentifierName);
                    return PublishResult.Error;
                }
                else
                {
                    // A bare throw rethrows exceptions that are neither internal nor engine ones
                    // with their original stack trace.
                    throw;
                }
            }


            return Result;
        }
        public void SuspendEvents()
        {
            return;
        }

        public void ResumeEvents()
        {
            return;
        }

        #endregion
        #region "Misc"
        public void Close()
        {
            // Disconnecting is skipped when no connection was ever assigned.
            _ConnectionInfo?.Disconnect();
        }

        public void AddDataErrorInfo(DataExchangeErrorCode WithErrorCode, string Message)
        {
            AssociatedLink.AddDataErrorInfo(WithErrorCode, Message);
        }

        public void RaiseModuleError(ErrorCodes WithErrorCode, string ErrorMessage)
        {
            RaiseError(WithErrorCode, ErrorMessage);
        }

        public event ModuleStateEventHandler OnSourceModified;

        public event ModuleWriteModeOnLinkHandler OnRequestWriteAccess;
        public event LinkSateFromModuleHandler OnRequestStateSetFromModule;
        public event ModuleErrorHandler OnError;
        public event QueryLinkCreationEventHander QueryLinkCreation;
        public event QueryLinkCreationEventHander OnRequestVirtualLinkCreation;
        #endregion
        #region "Content Encryption"

        // HEADER
        // The encrypted content is wrapped in <JaldeMexUnifiedSymbol_E> instead of <JaldeMexUnifiedSymbol>
        // Attribute badle is added to <JaldeMexUnifiedSymbol_E> and contains CRC for the content

        //BODY
        //All the content under <JaldeMexUnifiedSymbol_E> is encrypted using Rijindael algorithm The encrypted content generated is similar to following structure

        //<EncryptedData xmlns="http://www.w3.org/2001/04/xmlenc#" Type="http://www.w3.org/2001/04/xmlenc#EncryptedKey">
        //    <EncryptionMethod Algorithm="http://www.w3.org/2001/04/xmlenc#aes256-cbc" />
        //    <CipherData>
        //        <CipherValue>base64 cipher text</CipherValue>
        // </CipherData>
        //</EncryptedData>

        internal static XmlDocument DecriptSUSFileContent(XmlDocument TheXmlDocument)
        {
            // Is SUS file Encrypted?
            var XmlElement = TheXmlDocument.DocumentElement;
            var NameRoot = XmlElement.Name;
            if (NameRoot.EndsWith("_E"))
            {
                NameRoot = NameRoot.Substring(0, NameRoot.Length - 2);
            }
            else
            {
                return TheXmlDocument;
            }

            // Is SUS file badle integraty good?
            string BadleCRC;
            // The badle attribute holds the checksum written at encryption time, and a missing or
            // blank value rejects the file.
            var badle = XmlElement.Attributes["badle"];

            if (badle != null)
            {
                BadleCRC = badle.Value;

                if (string.IsNullOrWhiteSpace(BadleCRC))
                    throw new FileFormatException("CRC is missing for Crypted SUS");
            }
            else
            {
                throw new FileFormatException("CRC is missing for Crypted SUS");
            }

            // The checksum reads the root's inner XML in groups of three characters and adds ((a |
            // b) + c) % 197 for each group. For example, for "ABC", 65 | 66 = 67, 67 + 67 = 134,
            // and 134 % 197 = 134. One or two leftover characters at the end are ignored, and
            // fewer than three characters give 0.
            var SourceCode = XmlElement.InnerXml;

            var array = SourceCode.ToCharArray();
            var xLength = SourceCode.Length;
            int Key = 0;

            for (var i = 0; i < xLength - 2; i += 3)
            {
                Key += ((array[i] | array[i + 1]) + array[i + 2]) % 197;
            }

            // The checksum is compared as a decimal string, so it must match the attribute text
            // exactly.
            if (Key.ToString() != BadleCRC)
            {
                throw new FileFormatException("Invalid CRC- CRC not verified");
            }

            // Creating an XmlDocument to store decrypted content
            var DecryptedXmlDocument = new XmlDocument();
            // EncryptedData.LoadXml needs the full XML Encryption structure, so a template with an
            // empty CipherValue is built under the plain root name, and the stored base64 text is
            // then placed into it.
            String xmlPseudo = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + NameRoot + "><EncryptedData Type=\"http://www.w3.org/2001/04/xmlenc#EncryptedKey\" xmlns=\"http://www.w3.org/2001/04/xmlenc#\"><EncryptionMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#aes256-cbc\" /><CipherData><CipherValue/></CipherData></EncryptedData></" + NameRoot + ">";

            DecryptedXmlDocument.LoadXml(xmlPseudo);
            DecryptedXmlDocument.GetElementsByTagName("CipherValue")[0].InnerXml = XmlElement.InnerXml;

            var encryptedData = DecryptedXmlDocument.GetElementsByTagName("EncryptedData")[0] as System.Xml.XmlElement;
            // The same static key is used by EncryptSUSFileContent. EncryptedXml.EncryptData puts
            // the IV in front of the cipher bytes, and DecryptData reads it back from there, so
            // only the key has to be shared.
            var rijindaelManaged = new RijndaelManaged
            {
                Key = _ExpectedXmlSignatureKey
            };

            var encryptedData1 = new EncryptedData();
            encryptedData1.LoadXml(encryptedData);
            EncryptedXml encryptedXml = new EncryptedXml();
            byte[] rgbOutput = encryptedXml.DecryptData(encryptedData1, rijindaelManaged);
            // ReplaceData swaps the EncryptedData element for the decrypted XML fragment, which
            // leaves the plain root holding the original child elements.
            encryptedXml.ReplaceData(encryptedData, rgbOutput);

            rijindaelManaged.Dispose();
            return DecryptedXmlDocument;
        }

        /// <summary>
        /// Same checksum check and decryption as DecriptSUSFileContent, but for any node. A node
        /// whose name lacks the _E suffix throws SymbolsSharingException instead of being returned
        /// as is.
        /// </summary>
        internal static XmlDocument DecriptSUSXmlNodeContent(XmlNode FromElement)
        {
            // Is SUS file Encrypted?
            var XmlElement = FromElement;
            var NameRoot = XmlElement.Name;
            if (NameRoot.EndsWith("_E"))
            {
                NameRoot = NameRoot.Substring(0, NameRoot.Length - 2);
            }
            else
            {
                throw new SymbolsSharingException("Bad Dump Format");
            }

            // Is SUS file badle integraty good?
            string BadleCRC;
            var badle = XmlElement.Attributes["badle"];

            if (badle != null)
            {
                BadleCRC = badle.Value;

                if (string.IsNullOrWhiteSpace(BadleCRC))
                    throw new FileFormatException("CRC is missing for Crypted SUS");
            }
            else
            {
                throw new FileFormatException("CRC is missing for Crypted SUS");
            }

            // The checksum rule is the same as in DecriptSUSFileContent, and the value must equal
            // the badle attribute text.
            var SourceCode = XmlElement.InnerXml;

            var array = SourceCode.ToCharArray();
            var xLength = SourceCode.Length;
            int Key = 0;

            for (var i = 0; i < xLength - 2; i += 3)
            {
                Key += ((array[i] | array[i + 1]) + array[i + 2]) % 197;
            }

            if (Key.ToString() != BadleCRC)
            {
                throw new FileFormatException("Invalid CRC- CRC not verified");
            }

            // Creating an XmlDocument to store decrypted content
            var DecryptedXmlDocument = new XmlDocument();
            // Rebuilds the XML Encryption wrapper around the node's base64 content under the
            // unsuffixed name so that EncryptedData.LoadXml can read it.
            String xmlPseudo = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + NameRoot + "><EncryptedData Type=\"http://www.w3.org/2001/04/xmlenc#EncryptedKey\" xmlns=\"http://www.w3.org/2001/04/xmlenc#\"><EncryptionMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#aes256-cbc\" /><CipherData><CipherValue/></CipherData></EncryptedData></" + NameRoot + ">";

            DecryptedXmlDocument.LoadXml(xmlPseudo);
            DecryptedXmlDocument.GetElementsByTagName("CipherValue")[0].InnerXml = XmlElement.InnerXml;

            var encryptedData = DecryptedXmlDocument.GetElementsByTagName("EncryptedData")[0] as System.Xml.XmlElement;
            var rijindaelManaged = new RijndaelManaged
            {
                Key = _ExpectedXmlSignatureKey
            };

            var encryptedData1 = new EncryptedData();
            encryptedData1.LoadXml(encryptedData);
            EncryptedXml encryptedXml = new EncryptedXml();
            byte[] rgbOutput = encryptedXml.DecryptData(encryptedData1, rijindaelManaged);
            encryptedXml.ReplaceData(encryptedData, rgbOutput);

            rijindaelManaged.Dispose();
            return DecryptedXmlDocument;
        }

        /// <summary>
        /// The destination is dynamic, so Save binds at run time to the file-name or stream
        /// overload depending on what the caller passes. The caller's document is changed in place,
        /// because its root is replaced by an EncryptedData element.
        /// </summary>
        internal static bool EncryptSUSFileContent(XmlDocument TheXmlDocument, dynamic ToFileNameOrStream, ModuleErrorHandler ErrorReport)
        {
            XmlDocument ResultXmlDocument = null;
            try
            {
                var xmlElement = TheXmlDocument.DocumentElement;
                var NameRoot = xmlElement.Name;
                var rijindaelManaged = new RijndaelManaged
                {
                    Key = _ExpectedXmlSignatureKey
                };

                var encryptedXml = new EncryptedXml(TheXmlDocument);
                // With content: true only the root's children are encrypted. The returned bytes
                // become the cipher value, and the root element is then replaced entirely, since
                // content is false.
                var DataToBeEncrypted = encryptedXml.EncryptData(xmlElement, rijindaelManaged, content: true);
                var encryptedData = new EncryptedData
                {
                    Type = "http://www.w3.org/2001/04/xmlenc#EncryptedKey",
                    EncryptionMethod = new EncryptionMethod("http://www.w3.org/2001/04/xmlenc#aes256-cbc"),
                    CipherData = new CipherData()
                };

                encryptedData.CipherData.CipherValue = DataToBeEncrypted;
                EncryptedXml.ReplaceElement(xmlElement, encryptedData, content: false);

                // The checksum is taken over the base64 text of CipherData with the same triple
                // rule used by the decrypt methods, which later recompute it over the _E root's
                // inner XML.
                var SourceCode = TheXmlDocument.GetElementsByTagName("CipherData")[0].InnerText;
                var array = SourceCode.ToCharArray();
                String CRC = "";
                var xLength = SourceCode.Length;
                int Key = 0;

                for (var i = 0; i < xLength - 2; i += 3)
                {
                    Key += ((array[i] | array[i + 1]) + array[i + 2]) % 197;
                }
                CRC = Key.ToString();

                // The output root is the original name plus _E and carries the checksum in badle.
                // The EncryptedData child in this template only exists until the next step
                // replaces the root's content.
                String xmlPseudo = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + NameRoot + "_E" + " badle=\"" + CRC + "\"><EncryptedData Type=\"http://www.w3.org/2001/04/xmlenc#EncryptedKey\" xmlns=\"http://www.w3.org/2001/04/xmlenc#\"/></" + NameRoot + "_E" + ">";
                ResultXmlDocument = new XmlDocument();
                ResultXmlDocument.LoadXml(xmlPseudo);
                XmlElement ResultXmlElement = ResultXmlDocument.DocumentElement;

                var xmlNode = TheXmlDocument.GetElementsByTagName("CipherData")[0] as XmlNode;
                // Setting InnerXml to the base64 text drops the template child, so the saved root
                // holds only the cipher text that the decrypt methods wrap again.
                ResultXmlElement.InnerXml = xmlNode.InnerText;
            }
            catch (Exception ex)
            {
                // Report it on ErrorReport
                ErrorReport?.Invoke(null, ErrorCodes.SUSFailedToOpenForWrite, "SUS File " + ToFileNameOrStream + " can't be coded ," + ex.Message);

                // Re throw it to parent for resolution
                throw;
            }

            // Save result
            ResultXmlDocument.Save(ToFileNameOrStream);

            // Return true as all went fine
            return true;
        }

        #endregion
    }
}
