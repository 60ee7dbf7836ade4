using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Diagnostics;

using JaldeMex.SymbolSharing.AdditionalCommon;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;


namespace JaldeMex.SymbolSharing.XVMFormat
{
    /// <summary>
    /// The flags below are set by OnGetSpecificModulesettings and
    /// OnFillLinkInformationInfoFromSource and then read by every load and update pass, so the
    /// behaviour of those passes depends on those two having run first on the same instance.
    /// </summary>
    public class Module : ModuleCommonBase , IModuleExtension, IDisposable
    {
        /// <summary>
        /// True for an XVMExchangeFile root and false for VariablesExchangeFile, the XSY case in
        /// this code's comments. It decides whether AreaBlock, AreaOffset, IndirectionKind and
        /// TypeSize attributes are read, and whether symbols count as Located.
        /// </summary>
        bool _SourceIsXVM;
        /// <summary>
        /// Set from connection parameter 0 when its value is TRUE in any case. When set, symbols
        /// that lack an IsVariableHMI attribute are skipped, both on first load and on update.
        /// </summary>
        bool _UseOnlyHMIVariables;
        /// <summary>
        /// Starts as true, and the Filter setting resets it to true when its attribute is absent.
        /// When true and pure IEC conversion is off, a String sub element at an odd offset gets the
        /// Unaligned Address text instead of a register address.
        /// </summary>
        bool _DiscardWordUnalignedAddresses = true;
        /// <summary>
        /// True when the export version is at least 13.1; on update, the stored creation version
        /// must also reach 13.1. Only then can connection parameter 1 switch resolution to
        /// invariant IDs.
        /// </summary>
        bool _CanSupportIDResolution;
        /// <summary>
        /// Result of parameter 1 when ID resolution is possible: a parameter value of TRUE turns it
        /// off, and anything else turns it on. When true, _ResolutionDrivenType is forced to
        /// IdDriven.
        /// </summary>
        bool _UseIDResolution;
        /// <summary>
        /// Lets symbols without a topologicalAddress through the load and update filters. It is
        /// forced to false whenever _OnlyMODBUSAccessibleSymbols is set.
        /// </summary>
        bool _AllowUnlocatedSymbols;
        /// <summary>
        /// For the VariablesExchangeFile format, lets FBSource nodes be collected as function block
        /// types. XVM sources collect them whatever this flag says.
        /// </summary>
        bool _XSYAllowFunctionBlock;
        /// <summary>
        /// Keeps only symbols whose address passes IsAddressIsSupportedByMODBUS. It also makes
        /// Located false, so such symbols get NetworkValueBased addresses without block and offset
        /// data.
        /// </summary>
        bool _OnlyMODBUSAccessibleSymbols;
        /// <summary>
        /// Comes from the Address setting. When true, word addresses of boolean, byte, string, real
        /// and double kinds are rewritten by ConvertToPureIECRegisterAddress, for symbols and for
        /// sub elements alike.
        /// </summary>
        bool _ConvertToPureIECSyntaxAddresses;
        /// <summary>
        /// True when the export has a logicConf element. It enables resource groups and task-based
        /// rates for program units, and it changes where program groups take their IDs from.
        /// </summary>
        bool _CanUsePouUsageDescription;
        /// <summary>
        /// Raised only while UpdateDataTypes runs, so that recursive type resolution from
        /// ConvertAsDataTypeKind goes to UpdateADataType instead of ReadADataType.
        /// </summary>
        bool _ProcessingUpdate;

        /// <summary>
        /// Written into NetworkAddress in place of an address when conversion meets an odd word
        /// offset for a two-word kind, or when a sub element's field kind is Unsupported.
        /// </summary>
        string  _UserText_AddressErrorString = "Address Error";
        /// <summary>
        /// Written into NetworkAddress for string or complex sub elements whose offset is not a
        /// multiple of _StructureAlignSize.
        /// </summary>
        string _UserText_UnAlignedAddressErrorString = "Unaligned Address";
        /// <summary>
        /// Divisor for the alignment test in CalculateLocatedPartSubElementAddress: with 2, an
        /// offset of 5 is unaligned and an offset of 4 is aligned.
        /// </summary>
        byte _StructureAlignSize = 2;
        // 1 for Byte,2 for Word

        ModuleCommonBase.ResolutionDrivenType _DefaultResolutionDrivenType;



        /// <summary>
        /// Sets switches of the base class: all intermediate versions are required, and data type
        /// names must be unique while symbol names need not be.
        /// </summary>
        public Module() :base()
        {
            _NeedAllIntermediateVersions = true;
            _EnsureUniqueSymbolNames = false;
            _EnsureUniqueDataTypeNames = true;
        }



        #region ModuleCommonBase base methods

        /// <summary>
        /// Parses the stream into a new XmlDocument that is handed back through TheSourceDocument.
        /// For an XVMExchangeFile root, each &lt;crypted&gt; element is decrypted and its inner
        /// content is spliced in after it. A VariablesExchangeFile root is accepted as it is. Any
        /// other root, malformed XML, an IO error or a block that cannot be decrypted returns
        /// Rejected after the error is recorded on the link.
        /// </summary>
        protected override SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument)
        {

            // The document is created before the try, so the out parameter holds an object even
            // when loading fails.
            TheSourceDocument = new XmlDocument();

            string StrErrorInfo = "";

            try
            {
                (TheSourceDocument as XmlDocument).Load(FromStream);
                
                // Enterprise Export File
                if ((TheSourceDocument as XmlDocument).DocumentElement.Name == "XVMExchangeFile")
                {
                    _SourceIsXVM = true;

                    string decrypted = string.Empty;
                    // The // path searches the whole document, so crypted blocks nested at any
                    // depth are processed, one after the other in document order.
                    XmlNodeList cryptedBlocks = (TheSourceDocument as XmlDocument).DocumentElement.SelectNodes("//crypted");

                    // sometimes application not use Fb crypted block
                    if (cryptedBlocks != null)
                    {
                        for ( int i=0;i< cryptedBlocks.Count;i++ )
                        {
                            XmlNode cNode = cryptedBlocks[i];

                            try
                            {
	                            // A decrypt failure is treated as a corrupted file: the whole open
	                            // is rejected, not only this block.
	                            decrypted = Crypto.Decrypt(cNode.InnerText);
                            }
                            catch
                            {
                                StrErrorInfo = "File Content Corrupted";
                                // The error goes both to the link's data error list and to
                                // RaiseError, with the connection identifier appended to the
                                // raised text.
                                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, StrErrorInfo);
                                RaiseError(ErrorCodes.FileIsNotSupported, StrErrorInfo + " : " + _ConnectionInfo.IdentifierName);
                                return SubscribeResult.Rejected;
                            }

                            // A decrypted text holding an empty <crypted/> element contributes no
                            // nodes, but the original element is still emptied below.
                            if (decrypted.Contains("<crypted/>"))
                            {
                                decrypted = "";
                            }
                            else
                            {
                                // Takes the text between the opening tag and the closing tag;
                                // adding 9 skips the nine characters of "<crypted>". Example:
                                // "<crypted><x/></crypted>" gives start 9, end 13 and the
                                // substring "<x/>".
                                int start = decrypted.IndexOf("<crypted>") + 9;
                                int end = decrypted.IndexOf("</crypted");

                                // A missing closing tag makes end -1, which gives a negative
                                // length. That case, like an empty section, is reported and
                                // rejects the open.
                                if (end - start <= 0)
	                            {
                                    end = start;

                                    StrErrorInfo = "Crypted Section sounds invalid or badly formated";
                                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, StrErrorInfo);
                                    RaiseError(ErrorCodes.FileIsNotSupported, StrErrorInfo + " : " + _ConnectionInfo.IdentifierName);
                                    return SubscribeResult.Rejected;
		                        }	
	                        
                                decrypted = decrypted.Substring(start, end - start);
                            }
        
	                        // Wrapping the section in <c> lets a fragment with several top-level
	                        // nodes, or with plain text, parse as one element.
	                        XmlTextReader BodyReader = new XmlTextReader(new StringReader("<c>" + decrypted + "</c>"));

	                        XmlNode parentnode = cNode.ParentNode;
	                        XmlNode referenceNode = cNode;
	                        // the parsing result (sequence of node to insert)
	                        int position = 0;
	                        // ReadNode creates the nodes in the source document, so that
	                        // InsertAfter can accept them. The <c> wrapper itself is thrown away
	                        // and only its children are used.
	                        XmlNodeList parsedNodes = (TheSourceDocument as XmlDocument).ReadNode(BodyReader).ChildNodes;
	                        // The children are copied to an array first. Inserting a node into the
	                        // tree removes it from the wrapper, which would shift the live
	                        // ChildNodes list while it is being walked.
	                        XmlNode[] resultnodes = new XmlNode[parsedNodes.Count];

	                        foreach (XmlNode childnode in parsedNodes)
	                        {
		                        resultnodes[position] = childnode;
		                        position++;
	                        }

	                        foreach (XmlNode node in resultnodes)
	                        {
		                        // Each node goes after the one inserted before it, so the
		                        // decrypted nodes keep their order directly after the crypted
		                        // element.
		                        parentnode.InsertAfter(node, referenceNode);
		                        referenceNode = node;
	                        }
	                        // RemoveAll clears the crypted element's children and attributes but
	                        // leaves the empty element in place. When this is an FBSource's own
	                        // crypted child, DecryptFuntionBlockContent later finds blank text and
	                        // reads fields from the FBSource node, where the spliced nodes now
	                        // sit.
	                        cNode.RemoveAll();
                        }
                    }
                }

                // Exchange File
                else if ((TheSourceDocument as XmlDocument).DocumentElement.Name == "VariablesExchangeFile")
                {
                    _SourceIsXVM = false;
                }

                //  None
                else
                {
                    _SourceIsXVM = false;
                    // Thrown into the XmlException handler below, so an unknown root is reported
                    // as a badly formatted file.
                    throw new System.Xml.XmlException("Not XVM nor XSY file");
                }

            }
            catch (IOException lEx)
            {
                // Only IO failures also put the connection in error through ConnectionError; the
                // XML failure path below just records and raises the error.
                StrErrorInfo = "IO error wile reading the file";
                LogHelper.Error(StrErrorInfo, lEx);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileTransferFailure, StrErrorInfo);
                RaiseError(ErrorCodes.ErrorOnFile, StrErrorInfo);
                ((ConnectionBase)_ConnectionInfo).ConnectionError();
                return SubscribeResult.Rejected;

            }
            catch (XmlException lEx)
            {
                StrErrorInfo = "The file is not correctly formated";
                LogHelper.Error(StrErrorInfo, lEx);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, StrErrorInfo);
                RaiseError(ErrorCodes.ErrorOnFile, StrErrorInfo);
                return SubscribeResult.Rejected;
            }
            return SubscribeResult.Success;
        }

        /// <summary>
        /// Nothing is released here: the parsed document is passed out to the caller and is not
        /// stored in a field.
        /// </summary>
        protected override void OnDispose()
        {
        }

        protected override void OnClose()
        {
        }

        /// <summary>
        /// Reads the Filter and Address children of the settings root. Each flag falls back to its
        /// default when its attribute is absent, but if the Filter or Address element itself is
        /// missing, its flags keep whatever values they had before. Only the exact text "true"
        /// enables a flag, so "True" or "1" leave it false.
        /// </summary>
        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {

            // The lookup takes the first direct child element named Filter of the settings root.
            XmlNode settingData = TheSettings.DocumentElement["Filter"];
            

            if(settingData!= null)
            {
                XmlAttribute attAllowUnlocated = settingData.Attributes["AllowUnlocated"];

                if (attAllowUnlocated != null)
                {
                    _AllowUnlocatedSymbols = attAllowUnlocated.Value == "true";
                }
                else
                {
                    _AllowUnlocatedSymbols = false;
                }

                XmlAttribute attXSYAllowFunctionBlock = settingData.Attributes["AllowFunctionBlock"];

                if (attXSYAllowFunctionBlock != null)
                {
                    _XSYAllowFunctionBlock = attXSYAllowFunctionBlock.Value == "true";
                }
                else
                {
                    _XSYAllowFunctionBlock = false;
                }

                XmlAttribute attOnlyMODBUSAccessibleSymbols = settingData.Attributes["OnlyMODBUSAccessibleSymbols"];

                if (attOnlyMODBUSAccessibleSymbols != null)
                {
                    _OnlyMODBUSAccessibleSymbols = attOnlyMODBUSAccessibleSymbols.Value  == "true";
                }
                else
                {
                    _OnlyMODBUSAccessibleSymbols = false;
                }

                // MODBUS filtering needs a located address, so unlocated symbols are disallowed
                // whatever AllowUnlocated said. The order matters because AllowUnlocated has
                // already been read at this point.
                if (_OnlyMODBUSAccessibleSymbols)
                {
                    _AllowUnlocatedSymbols = false;
                }

                
                XmlAttribute attDiscardWordUnalignedAddresses = settingData.Attributes["DiscardWordUnalignedAddresses"];

                if (attDiscardWordUnalignedAddresses != null)
                {
                    _DiscardWordUnalignedAddresses = attDiscardWordUnalignedAddresses.Value == "true";
                }
                else
                {
                    _DiscardWordUnalignedAddresses = true;
                }   

            }

            // Snapshot of the configured resolution mode, taken here so that later changes of
            // _ResolutionDrivenType in OnFillLinkInformationInfoFromSource do not affect
            // DefaultUploadedProjectSupportParameter.
            _DefaultResolutionDrivenType = _ResolutionDrivenType;
                         

            // When the Address element is missing, ConvertToPureIECSyntax keeps its previous
            // value.
            XmlNode AddressingData = TheSettings.DocumentElement["Address"];
            if (AddressingData != null)
            {

                XmlAttribute attConvert2Pure = AddressingData.Attributes["ConvertToPureIECSyntax"];
                if (attConvert2Pure != null)
                {
                    _ConvertToPureIECSyntaxAddresses = attConvert2Pure.Value == "true";
                }
                else
                {
                    _ConvertToPureIECSyntaxAddresses = false;
                }
            }

        }

        /// <summary>
        /// True when the resolution mode captured with the settings is name driven.
        /// </summary>
        internal bool DefaultUploadedProjectSupportParameter
        {
            get { return _DefaultResolutionDrivenType == ResolutionDrivenType.NameDriven; }
        }



        /// <summary>
        /// Returns the node that function block fields are read from. With a non-blank
        /// &lt;crypted&gt; child, its text is decrypted, the part between &lt;crypted&gt; and
        /// &lt;/crypted is wrapped in &lt;c&gt; and loaded into a fresh document returned through
        /// CryptedPart, and that document's root is returned. With no crypted child, blank text, or
        /// any failure while decrypting or parsing, SourceLocation itself is returned.
        /// </summary>
        XmlNode DecryptFuntionBlockContent(XmlNode SourceLocation, ref XmlDocument CryptedPart)
        {
            XmlNode res = SourceLocation;
            XmlNode cryptedNode = SourceLocation.SelectSingleNode("crypted");
            if (cryptedNode != null)
            {
                if (!string.IsNullOrWhiteSpace(cryptedNode.InnerText))
                {
                    try
                    {
                        string content = Crypto.Decrypt(cryptedNode.InnerText);

                        int start = content.IndexOf("<crypted>") + 9;
                        int end = content.IndexOf("</crypted");

                        // A missing tag is not checked apart here: the Substring or LoadXml
                        // exception it causes lands in the catch, and SourceLocation is returned.
                        content = "<c>" + content.Substring(start, end - start) + "</c>";

                        CryptedPart = new XmlDocument();
                        CryptedPart.LoadXml(content);

                        res = CryptedPart.DocumentElement;
                    }
                    catch
                    {
                        return res;
                    }
                }
            }
            return res;
        }



        /// <summary>
        /// Tests, after upper-casing, whether a topological address can be reached through MODBUS.
        /// %M addresses pass with no '.' or '\' part, or as %MW with exactly one such part. %IW
        /// addresses pass with at most one part, and everything else fails. Examples: %MW10 and
        /// %MW10.3 pass, %M5.1 fails, %IW3.2 passes, %IW0.1.2 fails, %Q4 fails, and an empty
        /// address fails.
        /// </summary>
        private bool IsAddressIsSupportedByMODBUS(string TopologicalAddress)
        {
            string Addr = TopologicalAddress.ToUpper();
            
            if ( Addr.StartsWith("%M"))
            {
                string[] subPart = Addr.Split(new char[] {'.', '\\'});
                if (subPart.Length > 1)
                {
                    if (Addr.StartsWith("%MW") && (subPart.Length<=2))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else if (Addr.StartsWith("%IW"))
            {
                string[] subPart = Addr.Split(new char[] { '.', '\\' });
                if (subPart.Length > 2)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }  
            return false;
        }
        
        
        private AccessMode EvaluateAccessFromAddress( string TheAddress)
        {
            string addr = TheAddress.ToUpper(); 
            if ( addr.StartsWith("%M"))
	        {
                return AccessMode.ReadWrite;
	        }
            if (addr.StartsWith("%I"))
            {
                return AccessMode.Write;
            }
            if (addr.StartsWith("%Q"))
            {
                return AccessMode.ReadWrite;
            }
            if (addr.StartsWith("%S"))
            {
                return AccessMode.ReadWrite;
            }
            if (addr.StartsWith("%K"))
            {
                return AccessMode.Constant;
            }

            return AccessMode.Unknown;
        }
  

        /// <summary>
        /// Gives 8-bit and boolean data a bit suffix on %MW, %MD or %KW addresses that lack one.
        /// %MW5 becomes %MW5.0, or %MW5.8 when SecondBoolOnStructure marks the upper half of the
        /// register. Addresses that already contain a '.', and all other prefixes, are only
        /// upper-cased.
        /// </summary>
        private string ReformatLocatedAddressFor8BitsData(string FromAddress, bool SecondBoolOnStructure = false)
        {
            string res = FromAddress.ToUpper();

            if ( res.StartsWith("%MW") || res.StartsWith("%MD") || res.StartsWith("%KW") )
            {
                   if (!res.Contains("."))
		            {
                        res = res + "." + (SecondBoolOnStructure?8:0).ToString();
                  }
            }
 
       	    return res;
        }

        /// <summary>
        /// Splits an upper-cased prefix from the numeric offset, so %MW12 gives "%MW" and 12.
        /// Longer prefixes are tested before their one-letter forms (%MW, %MD and %MF before %M,
        /// %QW before %Q, %IW before %I), because %M would otherwise take %MW and leave "W12"
        /// unparsable. It returns false for any other prefix or for a non-numeric rest, such as
        /// %MW12.3 or %MB4, and Offset is then 0.
        /// </summary>
        private bool ExtractAddressParts( string Address , out string BasseAddress, out uint Offset)
        {
            bool res = true;

            BasseAddress = string.Empty;
            Offset = 0;


            if (Address.ToUpper().StartsWith("%MW"))
            {
                BasseAddress = "%MW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%MD"))
            {
                BasseAddress = "%MD";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }
            else if (Address.ToUpper().StartsWith("%MF"))
            {
                BasseAddress = "%MF";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }
            else if (Address.ToUpper().StartsWith("%M"))
            {
                BasseAddress = "%M";
                if (!UInt32.TryParse(Address.Substring(2), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%QW"))
            {
                BasseAddress = "%QW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%IW"))
            {
                BasseAddress = "%IW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%KW"))
            {
                BasseAddress = "%KW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }


            else if (Address.ToUpper().StartsWith("%SW"))
            {
                BasseAddress = "%SW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%Q"))
            {
                BasseAddress = "%Q";
                if (!UInt32.TryParse(Address.Substring(2), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%I"))
            {
                BasseAddress = "%I";
                if (!UInt32.TryParse(Address.Substring(2), out Offset))
                {
                    res = false;
                }
            }


            else
            {
                res = false;
            }

            return res;
        }

        /// <summary>
        /// Same prefix split as the three-argument overload, but a trailing ".n" is first taken off
        /// as SubIndex: %MW10.9 gives "%MW", 10 and 9. Without a dot, SubIndex is 0. A non-numeric
        /// suffix makes the result false, but the prefix is still parsed.
        /// </summary>
        private bool ExtractAddressParts(string Address, out string BasseAddress, out UInt32 Offset, out UInt32 SubIndex)
        {
            bool res = true;

            BasseAddress = string.Empty;
            Offset = 0;


            // firstly separate Mainpart and subindex (meaning after .n)
            int posOfLastDot = Address.LastIndexOf(".");
            if ( posOfLastDot == -1)
          {
                SubIndex = 0;
            }
            else
          {
                if (!UInt32.TryParse(Address.Substring(posOfLastDot + 1), out SubIndex))
                {
                    res = false;
                }

                Address = Address.Substring(0, posOfLastDot);
            }


            if (Address.ToUpper().StartsWith("%MW"))
            {
                BasseAddress = "%MW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%MD"))
            {
                BasseAddress = "%MD";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }
            else if (Address.ToUpper().StartsWith("%MF"))
            {
                BasseAddress = "%MF";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }
            else if (Address.ToUpper().StartsWith("%M"))
            {
                BasseAddress = "%M";
                if (!UInt32.TryParse(Address.Substring(2), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%QW"))
            {
                BasseAddress = "%QW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%IW"))
            {
                BasseAddress = "%IW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%SW"))
            {
                BasseAddress = "%SW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%KW"))
            {
                BasseAddress = "%KW";
                if (!UInt32.TryParse(Address.Substring(3), out Offset))
                {
                    res = false;
                }
            }
            else if (Address.ToUpper().StartsWith("%Q"))
            {
                BasseAddress = "%Q";
                if (!UInt32.TryParse(Address.Substring(2), out Offset))
                {
                    res = false;
                }
            }

            else if (Address.ToUpper().StartsWith("%I"))
            {
                BasseAddress = "%I";
                if (!UInt32.TryParse(Address.Substring(2), out Offset))
                {
                    res = false;
                }
            }


            else
            {
                res = false;
            }

            return res;
        }
        
        /// <summary>
        /// Rewrites a word-based address into the byte, float or double register form that matches
        /// the data kind, for the pure IEC syntax option. An address whose prefix does not match
        /// the case is returned unchanged. Byte forms double the word offset and add SubIndex/8, so
        /// %MW10 gives %MB20 and %MW10.9 gives %MB21. Two-word forms halve an even offset, so %MW10
        /// gives %MF5 while %MW11 gives the Address Error text.
        /// </summary>
        private string ConvertToPureIECRegisterAddress(string InputAddress, DataTypeKind ForKind, UInt32 BitOffset)
        {
            string addressBase;

            UInt32 Offset;
            UInt32 SubIndex;

            // init for no modification
            string res = InputAddress;

            switch (ForKind)
            {
                case DataTypeKind.Boolean:

                    if (InputAddress.StartsWith("%MW"))
                    {   
                        // The bit index only chooses the low or high byte: sub indexes 0 to 7 add
                        // 0, and 8 to 15 add 1.
                        ExtractAddressParts(InputAddress, out addressBase, out Offset, out SubIndex);
    
                        if (SubIndex == 0)
                        {
                            res = "%MB" + (Offset * 2).ToString();
                        }
                        else
	                    {
		                    res = "%MB" + (Offset * 2 + SubIndex/8).ToString();
	                    }                        
                    }

                    if (InputAddress.StartsWith("%KW"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset, out SubIndex);
    
                        if (SubIndex == 0)
                        {
                            res= "%KB" + (Offset * 2).ToString();
                        }
                        else
	                    {
		                    res = "%KB" + (Offset * 2 + SubIndex/8).ToString();
	                    }                        
                    }

                    break;

                case DataTypeKind.ByteInt:
                case DataTypeKind.ByteUint:

                    if (InputAddress.StartsWith("%MW"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset, out SubIndex);
    
                        if (SubIndex == 0)
                        {
                            res= "%MB" + (Offset * 2).ToString();
                        }
                        else
	                    {
		                    res = "%MB" + (Offset * 2 + SubIndex/8).ToString();
	                    }                        
                    }

                    if (InputAddress.StartsWith("%KW"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset, out SubIndex);
    
                        if (SubIndex == 0)
                        {
                            res= "%KB" + (Offset * 2).ToString();
                        }
                        else
	                    {
		                    res = "%KB" + (Offset * 2 + SubIndex/8).ToString();
	                    }                        
                    }
                    break;

                case DataTypeKind.String:

                    // For strings, the caller's BitOffset is added to the parsed sub index.
                    // CalculateLocatedPartSubElementAddress passes 8 for an unaligned string, so
                    // %MW7 becomes %MB15.
                    ExtractAddressParts(InputAddress, out addressBase, out Offset, out SubIndex);

                    SubIndex = SubIndex + BitOffset;
                    if (InputAddress.StartsWith("%MW"))
                    {   

                        if (SubIndex == 0)
                        {
                            res = "%MB" + (Offset * 2).ToString();
                        }
                        else
	                    {
		                    res = "%MB" + (Offset * 2 + SubIndex/8).ToString();
	                    }                        
                    }

                    if (InputAddress.StartsWith("%KW"))
                    {   
                        if (SubIndex == 0)
                        {
                            res = "%KB" + (Offset * 2).ToString();
                        }
                        else
	                    {
		                    res = "%KB" + (Offset * 2 + SubIndex/8).ToString();
	                    }                        
                    }

                    break;
        

                // Real kinds are addressed in units of two word offsets: the word offset must be
                // even and is halved, and an odd one gives the Address Error text.
                case DataTypeKind.WordReal:
                case DataTypeKind.TwowordReal:

                    if (InputAddress.StartsWith("%MW"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
    
                        if (Offset % 2 == 1) // Odd Address : ERROR
                        {
                            res = this._UserText_AddressErrorString;
                        }
                        else
	                    {
		                    res = "%MF" + (Offset / 2).ToString();
	                    }                        
                    }

                    if (InputAddress.StartsWith("%KW"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
    
                        if (Offset % 2 == 1)  // Odd Address : ERROR
 		                {
		                    res = this._UserText_AddressErrorString;
 		                }
		                else
                        {
		                    res = "%KF" + (Offset / 2).ToString();
                        }                        
                    }                                    

                    break;


                // Double kinds accept %MD and %KD input and halve an even offset, so %MD8 becomes
                // %MD4. An odd offset gives the Address Error text.
                case DataTypeKind.DoubleInt:
                case DataTypeKind.Dword:


                    if (InputAddress.StartsWith("%MD"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
    
                        if (Offset % 2 == 1) // Odd Address : ERROR
                        {
                            res = this._UserText_AddressErrorString;
                        }
                        else
	                    {
		                    res = "%MD" + (Offset / 2).ToString();
	                    }                        
                    }

                    if (InputAddress.StartsWith("%KD"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
    
                        if (Offset % 2 == 1)  // Odd Address : ERROR
 		                {
		                    res = this._UserText_AddressErrorString;
 		                }
		                else
                        {
		                    res = "%KD" + (Offset / 2).ToString();
                        }                        
                    }                                    

                    break;


                // Int and WordUint accept %MD and %MF input and halve them in the same way. A %MW
                // address matches neither test and passes through unchanged.
                case DataTypeKind.Int:
                case DataTypeKind.WordUint:

                    if (InputAddress.StartsWith("%MD"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
    
                        if (Offset % 2 == 1) // Odd Address : ERROR
                        {
                            res = this._UserText_AddressErrorString;
                        }
                        else
	                    {
		                    res = "%MD" + (Offset / 2).ToString();
	                    }                        
                    }

                    if (InputAddress.StartsWith("%MF"))
                    {   
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
    
                        if (Offset % 2 == 1) // Odd Address : ERROR
                        {
                            res = this._UserText_AddressErrorString;
                        }
                        else
	                    {
		                    res = "%MF" + (Offset / 2).ToString();
	                    }                        
                    }


                break;

                // Complex kinds turn a %MD address back into %MW with the same number, so %MD6
                // becomes %MW6.
                case DataTypeKind.Array:
                case DataTypeKind.Structure:
                case DataTypeKind.FunctionBlock:

                    if (InputAddress.StartsWith("%MD"))
                    {
                        ExtractAddressParts(InputAddress, out addressBase, out Offset);
                        res = "%MW" + Offset.ToString();
                    }

                    break;
            }

            return res;
        }

        /// <summary>
        /// External size in bytes of a single element of a basic kind; 0 for kinds not listed.
        /// String bytes are StringLength / 2 here (the engine gives IsoString the same kind as String).
        /// </summary>
        private int GetExternDataSizeForType(DataTypeKind ForDataTypeKind, int StringLength)
        {
            int res = 0;

            switch(ForDataTypeKind)
            {
                // 8 bit Boolean
                case DataTypeKind.Boolean:
                    res = 1;
                    break;

                    // 16 bits
                case DataTypeKind.WordInt:
                case DataTypeKind.CODESYSDUT:
                    res = 2;
                    break;

                    // 8 bit Byte Real
                case DataTypeKind.ByteReal:
                    res = 1;
                    break;

                // 8 bit Byte Integer
                case DataTypeKind.ByteInt:
                case DataTypeKind.ByteUint:
                    res = 1;
                    break;

                // 16 bits Integer
                case DataTypeKind.WordUint:
                    res = 2;
                    break;

                // 32 bits Double Integer
                case DataTypeKind.DoubleInt:
                case DataTypeKind.Dword:
                    res = 4;
                    break;

                // 64 bits Long Integer
                case DataTypeKind.LongInt:
                case DataTypeKind.Twodword:
                    res = 8;
                    break;

                // 16 bits bit structure
                case DataTypeKind.WordBitSet:
                    res = 2;
                    break;

                // 32 bits Real
                case DataTypeKind.WordReal:
                    res = 4;
                    break;

                // 64 bits Long Real
                case DataTypeKind.TwowordReal:
                    res = 8;
                    break;

                // string
                case DataTypeKind.String:
                    res = StringLength / 2;
                    break;

                // Date
                case DataTypeKind.Date:
                    res = 2;
                    break;

                // Date and time
                case DataTypeKind.DateAndTime:
                    res = 2;
                    break;

                // Time
                case DataTypeKind.IECTimer:
                    res = 2;
                    break;

                // Time of day
                case DataTypeKind.Tod:
                    res = 2;
                    break;

                // An Unsupported kind counts as 2 bytes, not 0.
                case DataTypeKind.Unsupported:
                    res = 2;
                    break;

                // Kinds not listed here, such as Int, Array or Structure, give 0.
                default:
                    break;
            }
            return res;
        }
               
        #endregion

        #region Update Data Type Utilities

        /// <summary>
        /// The trimmed product version up to its first space, the part that is parsed as a version.
        /// </summary>
        private static string VersionTextBeforeSpace(string productVersion)
        {
            string versionText = productVersion.Trim();
            int firstSpacePos = versionText.IndexOf(' ');
            // Example: " 13.1 SP2 " trims to "13.1 SP2" and yields "13.1". A text with no space is
            // returned whole.
            return firstSpacePos > 0 ? versionText.Substring(0, firstSpacePos) : versionText;
        }

        /// <summary>
        /// Copies header data from the export into the link and settles how items will be matched.
        /// It recomputes _SourceIsXVM from the root and reads the HMI-only option, product,
        /// company, application IDs and content header. From the product versions it decides
        /// whether ID resolution is possible, and then sets or locks connection parameter 1 and
        /// _ResolutionDrivenType to match.
        /// </summary>
        protected override bool OnFillLinkInformationInfoFromSource(object SourceContent)
        {
            XmlNode rootNode = ((SourceContent as XmlDocument).DocumentElement) as XmlNode;
            Version XVMVersion = new Version();
            Tuple<string, string> UPInformation = null;

            _SourceIsXVM = (rootNode.Name == "XVMExchangeFile");

            // Parameter 0 is read as a text flag: TRUE in any case turns on HMI-only filtering.
            _UseOnlyHMIVariables = _ConnectionInfo.Parameters[0].Value.ToUpper() == "TRUE";



            // XVM exports are recorded with an intermediate application status, and other exports
            // with a source status.
            if (_SourceIsXVM)
            {
                _AssociatedLink.SymbolsLinkSourceApplicativeStatus = SymbolsLinkSourceApplicativeStatus.UnityProApplication_Intermediate;
            }
            else
            {
                _AssociatedLink.SymbolsLinkSourceApplicativeStatus = SymbolsLinkSourceApplicativeStatus.UnityProApplication_Source;
            }

            XmlAttribute AttributeData;

            XmlNode NodeData = rootNode.SelectSingleNode("fileHeader");
            if (NodeData != null)
            {

                AttributeData = NodeData.Attributes["product"];
                if (AttributeData != null)
                {
                    // The base helper splits the product attribute into a tool name (Item1) and a
                    // version text (Item2).
                    UPInformation = CalculateUnityProNameAndVersion(AttributeData.Value);                    
                    _AssociatedLink.EngineeringTool = UPInformation.Item1;
                    string authorizedVersion = VersionTextBeforeSpace(UPInformation.Item2);

                    // Only the text before the first space of the product version is parsed. A
                    // missing product attribute leaves UPInformation null, and an empty version
                    // is then recorded.
                    XVMVersion = new Version(authorizedVersion);

                }

                AttributeData = NodeData.Attributes["company"];
                if (AttributeData != null)
                {
                    // One specific company value is replaced by a fixed manufacturer name; any
                    // other value is copied unchanged.
                    if (AttributeData.Value == "Zallanex Automation")
                    {
                        _AssociatedLink.Manufacturer = "JaldeMex";
                    }
                    else
                    {
                        _AssociatedLink.Manufacturer = AttributeData.Value;
                    }
                }
                
            }

            // applicationIDs is optional; without it, the identification properties are left as
            // they were.
            XmlNode appIDNode = rootNode.SelectSingleNode("applicationIDs");
            if(appIDNode != null)
            {
                // Builds one <Property Name=... Value=.../> element for each of CID, MID, AID, LID
                // and DID that is present, in that order, and hands the concatenated text to
                // SetIdentificationProperties. CID also becomes the link's ApplicativeID.
                String customInfo = String.Empty;
                AttributeData = appIDNode.Attributes["CID"];
                if (AttributeData != null)
                {
                    _AssociatedLink.ApplicativeID = AttributeData.Value;
                    customInfo += "<Property Name=\"CID\" Value=\"" + AttributeData.Value + "\" />"; 
                }
                AttributeData = appIDNode.Attributes["MID"];
                if (AttributeData != null)
                {
                    customInfo += "<Property Name=\"MID\" Value=\"" + AttributeData.Value + "\" />"; 
                }
                AttributeData = appIDNode.Attributes["AID"];
                if (AttributeData != null)
                {
                    customInfo += "<Property Name=\"AID\" Value=\"" + AttributeData.Value + "\" />"; 
                }
                AttributeData = appIDNode.Attributes["LID"];
                if (AttributeData != null)
                {
                    customInfo += "<Property Name=\"LID\" Value=\"" + AttributeData.Value + "\" />"; 
                }
                AttributeData = appIDNode.Attributes["DID"];
                if (AttributeData != null)
                {
                    customInfo += "<Property Name=\"DID\" Value=\"" + AttributeData.Value + "\" />";
                }

                _AssociatedLink.SpecificLinkProperties.SetIdentificationProperties(customInfo);
            }           

            // On first load, both version properties get the current export's version, and ID
            // support only needs that version to be at least 13.1. On update, only the
            // used-version property changes, and the stored creation version must also parse and
            // reach 13.1, so a link first created from an older export stays name driven. Example:
            // created "12.0" and current "14.0" give false.
            if (!_IsInUpdate)
            {
                _AssociatedLink.SpecificLinkProperties.SetOtherProperty("CreatedWithUnityProVersion", (UPInformation != null ? UPInformation.Item2 : String.Empty));
                _AssociatedLink.SpecificLinkProperties.SetOtherProperty("UnityProVersionUsed", (UPInformation != null ? UPInformation.Item2 : String.Empty));

                _CanSupportIDResolution = (XVMVersion >= new Version("13.1"));
            }
            else
            {
                _AssociatedLink.SpecificLinkProperties.SetOtherProperty("UnityProVersionUsed", (UPInformation != null ? UPInformation.Item2 : String.Empty));

                if (String.IsNullOrEmpty(_AssociatedLink.SpecificLinkProperties.GetOtherProperties("CreatedWithUnityProVersion")))
                {
                    _CanSupportIDResolution = false;
                }
                else
                {
                    // The stored text is cut at its first space, as on first load, before parsing;
                    // a text that does not parse makes ID support false.
                    string createdVersionText = VersionTextBeforeSpace(_AssociatedLink.SpecificLinkProperties.GetOtherProperties("CreatedWithUnityProVersion"));
                    Version createdVersion;
                    _CanSupportIDResolution = Version.TryParse(createdVersionText, out createdVersion) && (createdVersion >= new Version("13.1")) && (XVMVersion >= new Version("13.1"));
                }
            }


            // contentHeader supplies the application name, its version and its comment.
            NodeData = rootNode.SelectSingleNode("contentHeader");
            if (NodeData != null)
            {

                AttributeData = NodeData.Attributes["name"];
                if (AttributeData != null)
                {
                    _AssociatedLink.Name = AttributeData.Value;
                }


                AttributeData = NodeData.Attributes["version"];
                if (AttributeData != null)
                {
                    _AssociatedLink.ApplicativeVersion = AttributeData.Value;
                }


                // NodeData is reused for the comment child of contentHeader; its text becomes the
                // link comment in the current language.
                NodeData = NodeData.SelectSingleNode("comment");
                if (NodeData != null)
                {
                    _AssociatedLink.Comment.SetString(NodeData.InnerText,_Language);
                }
                
            }
                        
            // Older version of Enterprise (at last v 9) prevents sue of safety and process usage
            NodeData = rootNode.SelectSingleNode("logicConf");
            // Exports without logicConf have no resources or task descriptions, so symbols are
            // loaded without resource groups, and program units take their group ID from
            // dataBlock.
            _CanUsePouUsageDescription = (NodeData != null); 
   

            // here evaluate the UnityProVersion to evaluate if ID is possible !
            ((XVMYesNoParameter) _ConnectionInfo.Parameters[1]).ForceLockThisParameter = (!_SourceIsXVM || !_CanSupportIDResolution);
            // Parameter 1 is locked for non-XVM sources and for exports that cannot carry
            // invariant IDs. When IDs are possible, a parameter value of TRUE in any case selects
            // name matching and anything else selects ID matching. Otherwise the parameter is
            // reset to false if it can still be edited, and an IdDriven mode falls back to
            // NameDriven.
            if (_CanSupportIDResolution)
            {
                _UseIDResolution = (((XVMYesNoParameter)_ConnectionInfo.Parameters[1]).Value.ToUpper() != "TRUE");
            }
            else
            {
                if (!((XVMYesNoParameter)_ConnectionInfo.Parameters[1]).Locked)
                {
                    ((XVMYesNoParameter)_ConnectionInfo.Parameters[1]).Value = "false";
                }
                _UseIDResolution = false;
                if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                {
                    _ResolutionDrivenType = ResolutionDrivenType.NameDriven;
                }
            }

            // Applied last, so that it overrides whatever mode the base class configured.
            if (_UseIDResolution)
            {
                _ResolutionDrivenType = ResolutionDrivenType.IdDriven;
            }

            return true;
        }

        #region Full Load Support

        /// <summary>
        /// Indexes each DDTSource in _DataTypesToProcess by type name, without building anything
        /// yet. FBSource nodes are indexed too for XVM sources, or when AllowFunctionBlock is set.
        /// In ID-driven mode, each element also keeps its InvariantID value, which later becomes
        /// the created type's ID. This index lets a field refer to a type that is declared later in
        /// the file.
        /// </summary>
        protected override bool CollectSourceDataTypes(object SourceContent)
        {


            XmlNode rootNode = ((SourceContent as XmlDocument).DocumentElement) as XmlNode;

            XmlNode ddtSource;

            SourceDataTypeElement NextSource = null;

            // A document without a root returns here, before the Clear below, so the previous
            // index stays in place.
            if (rootNode == null)
            {
                return true;
            }

            // Cleared so that a new collection does not keep types from an earlier document.
            _DataTypesToProcess.Clear();

            // Only direct children of the root are searched, so type declarations must sit at top
            // level.
            foreach (XmlNode DDTSourceItem in rootNode.SelectNodes("DDTSource"))
            {
                // Read the attribut
                NextSource = new SourceDataTypeElement();

                NextSource.SourceLocation = DDTSourceItem;
                // DDTName is required: a DDTSource without it throws here.
                NextSource.TypeName = DDTSourceItem.Attributes["DDTName"].Value;

                if (this._ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                {
                    ddtSource = DDTSourceItem.SelectSingleNode("attribute[@name='InvariantID']");
                    if (ddtSource != null)
                    {
                        NextSource.ID = ddtSource.Attributes["value"].Value;
                    }
                }
                _DataTypesToProcess.Add(NextSource.TypeName, NextSource);
            }

            // FBSource types are skipped for the VariablesExchangeFile format unless
            // AllowFunctionBlock is set.
            if (_SourceIsXVM || _XSYAllowFunctionBlock)
            {
                // Add Function block
                foreach (XmlNode FBSourceItem in rootNode.SelectNodes("FBSource"))
                {
                    NextSource = new SourceDataTypeElement();
                    NextSource.SourceLocation = FBSourceItem;
                    NextSource.TypeName = FBSourceItem.Attributes["nameOfFBType"].Value;

                    if (this._ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                    {
                        ddtSource = FBSourceItem.SelectSingleNode("attribute[@name='InvariantID']");
                        if (ddtSource != null)
                        {
                            NextSource.ID = ddtSource.Attributes["value"].Value;
                        }
                    }
                    _DataTypesToProcess.Add(NextSource.TypeName, NextSource);
                }
            }

            return true;
        }


        /// <summary>
        /// Builds each collected type in turn. The values are copied to a list first, because
        /// building a type can add on-the-fly array types to _DataTypesToProcess through
        /// CreatesNonDDTArray, which would otherwise change the dictionary while it is enumerated.
        /// Types already built as dependencies of earlier ones are skipped through their Done flag,
        /// and the result is true.
        /// </summary>
        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            bool Ok = true;

            // Construct the Datatypes

            List<SourceDataTypeElement> ElementsToProcess = new List<SourceDataTypeElement>(_DataTypesToProcess.Values);

            foreach (SourceDataTypeElement NextDataType in ElementsToProcess)
            {
                ReadADataType(NextDataType);
            }

            ElementsToProcess.Clear();

            return Ok;
        }




        /// <summary>
        /// Builds one collected type and then attaches its signature, external size, frozen origin
        /// and comment. Done is set before building, so a later reference returns at once.
        /// InProgress stays true while the fields are read, so a type reached again through its own
        /// fields is reported by ConvertAsDataTypeKind as a definition loop instead of recursing
        /// without end.
        /// </summary>
        private void ReadADataType(SourceDataTypeElement TheSource)
        {
            if (TheSource.Done)
            {
                return;
            }

            TheSource.Done = true;
            TheSource.InProgress = true;

            XmlElement CommentNode;

            // Create the Data Type

            if (_IsInUpdate && (_ResolutionDrivenType == ResolutionDrivenType.IdDriven))
            {
                // In ID-driven update, an existing type that already holds this name is renamed by
                // appending a GUID string, so the name is free for the type being created.
                DataTypeListItem conflictingType = _ListOfDataTypes.GetByName(TheSource.TypeName);
                if (conflictingType != null)
                {
                    Guid FreeChars = Guid.NewGuid();
                    string s = FreeChars.ToString();
                    conflictingType.Name = conflictingType.Name + s;
                }
            }


            // A DDTSource holds either a structure child or an array child. Anything else is
            // logged and returns with CreatedType still null and InProgress still set.
            if (TheSource.SourceLocation.Name == "DDTSource")
            {
                if (TheSource.SourceLocation["structure"] != null)
                {
                    TheSource.CreatedType = ReadStructure(TheSource);
                }
                else if (TheSource.SourceLocation["array"] != null)
                {
                    TheSource.CreatedType = ReadArray(TheSource);
                }
                else
                {
                    string dataTypeName = TheSource.SourceLocation.Attributes["DDTName"].Value;
                    string strMessage = "Invalid Derived Data Type format " + dataTypeName;
                    LogHelper.Error(strMessage);

                    strMessage = "Invalid Derived Data Type format " + dataTypeName;

                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage + " at " + XmlUtiliies.GetXPathOfNode(TheSource.SourceLocation));
                    return;
                }

            }
            else  // FBSource
            {
                ProcessFBNode(TheSource);
            }


            // GetAttributeValue returns null when the attribute is missing, so the signature can
            // be null.
            TheSource.CreatedType.Signature = GetAttributeValue(TheSource.SourceLocation, "TypeSignatureCheckSumString");

            int ExternalSize;
            // TypeSize is only taken from XVM sources; otherwise ExternDataSize is left as the
            // constructor set it.
            if (_SourceIsXVM)
            {
                if (Int32.TryParse(GetAttributeValue(TheSource.SourceLocation, "TypeSize"), out ExternalSize))
                {
                    TheSource.CreatedType.ExternDataSize = ExternalSize;
                }
            }


            // Any non-empty IsTypeLocked value marks the type as frozen, whatever that value says.
            if (!string.IsNullOrEmpty(GetAttributeValue(TheSource.SourceLocation, "IsTypeLocked")))
            {
                TheSource.CreatedType.Origin = OriginType.OriginatedFromAFrozenDataType;
            }

            CommentNode = TheSource.SourceLocation["comment"];           
            if (CommentNode != null)
            {
                TheSource.CreatedType.Comment.SetMonolanguageString(CommentNode.InnerText, _Language);
            }

            TheSource.InProgress = false;
        }


        /// <summary>
        /// Creates a structure type whose ID is the collected InvariantID in ID-driven mode, or a
        /// fresh ID from the link otherwise. Its fields are read from structure/variables with no
        /// forced access, so each field keeps its own RequestAccessRight.
        /// </summary>
        private StructureDataType ReadStructure(SourceDataTypeElement TheSource)
        {
            string freeID;
            XmlNode theNode = TheSource.SourceLocation;


            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                freeID = TheSource.ID;
            }
            else
            {
                freeID = _AssociatedLink.DataTypes.GetFreeID();
            }

            StructureDataType Result = new StructureDataType(_AssociatedLink, null, freeID, theNode.Attributes["DDTName"].Value);
            Result.IsBlockMode = true;

            // Read the fields
            ReadFields(theNode, "structure/variables", Result.Fields, AccessMode.Unknown);

            return Result;
        }

        /// <summary>
        /// Creates an array type under the same ID rule as ReadStructure, and parses its dimensions
        /// and element type from the formal text of the array child.
        /// </summary>
        private ArrayDataType ReadArray(SourceDataTypeElement TheSource)
        {
            string freeID;
            XmlNode theNode = TheSource.SourceLocation;

            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                freeID = TheSource.ID;
            }
            else
            {
                freeID = _AssociatedLink.DataTypes.GetFreeID();
            }

            ArrayDataType Result = new ArrayDataType(_AssociatedLink, null, freeID, theNode.Attributes["DDTName"].Value);
            Result.IsBlockMode = true;

            // The array child's text is the formal declaration, for example ARRAY[1..4] OF INT.
            SetArraySizeAndType(Result, theNode["array"].InnerText);
            return Result;
        }

        /// <summary>
        /// Builds an array type for an inline ARRAY[...] OF ... type name that no DDTSource
        /// declares. Its name comes from MakeItemNameIECCompatibleName, it is marked
        /// CreatedOnTheFly, and it is stored in _DataTypesToProcess as already Done, so later uses
        /// of the same text find it instead of creating another copy. Example: ARRAY[0..9] OF INT
        /// gives one dimension starting at 0 with size 10 and element kind Int.
        /// </summary>
        private ArrayDataType CreatesNonDDTArray(string WithName)
        {
            // Six characters skip "ARRAY["; the element type is everything after " OF ".
            string Dimensions = WithName.Substring(6, WithName.IndexOf("]") - 6);
            string ElementDataTypeName = WithName.Substring(WithName.IndexOf(" OF ") + 4);
            string[] Bounds = Dimensions.Split(',');
     

            DataTypeBase AttachedType;
            int ExtractedStringLength;
            bool isIecPointer;
            string constructedName = JaldeMex.SymbolSharing.Utility.Utilities.MakeItemNameIECCompatibleName(WithName);

            DataTypeKind ForKind = ConvertAsDataTypeKind(ElementDataTypeName, "", out AttachedType, out ExtractedStringLength, out isIecPointer);

            ArrayDataType Result = new ArrayDataType(_AssociatedLink, null, _AssociatedLink.DataTypes.GetFreeID(), constructedName);

            // Kinds up to Unsupported are basic and are stored as the element kind; higher kinds
            // are complex and are carried by the attached type.
            if ((int)ForKind <= (int)DataTypeKind.Unsupported)
            {
                Result.DataTypeKind = ForKind;
            }
            else
            {
                Result.AttachedType = AttachedType;
            }

            if ((int)Result.DataTypeKind <= (int)DataTypeKind.Unsupported)
            {
                Result.ElementUserVisibleTypeName = ElementDataTypeName;
            }
            Result.UserVisibleTypeName = WithName;
            Result.Origin = OriginType.CreatedOnTheFly;

            if (ForKind == DataTypeKind.String)
            {
                Result.StringLength = ExtractedStringLength;
            }
            
            foreach (string NextBounds in Bounds)
            {
                // Each bound has the form lo..hi, with optional minus signs, and Size is hi - lo +
                // 1, so -2..3 gives start -2 and size 6. A bound text that does not match leaves
                // empty groups, and Int32.Parse then throws.
                Match currentMatch = Regex.Match(NextBounds, @"(-?\d+)\.\.(-?\d+)");

                ArrayDimension addedDimension = new ArrayDimension(Result);

                addedDimension.StartIndex = System.Int32.Parse(currentMatch.Groups[1].Value);
                addedDimension.Size = System.Int32.Parse(currentMatch.Groups[2].Value) - addedDimension.StartIndex + 1;
            }

            SourceDataTypeElement CreatedElement = new SourceDataTypeElement();
            CreatedElement.TypeName = constructedName;
            CreatedElement.Done = true;
            CreatedElement.CreatedType = Result;

            _DataTypesToProcess.Add(constructedName, CreatedElement);
            return Result;
        }


        /// <summary>
        /// Creates a function block type and reads its four field lists. Fields come from an
        /// ExternalToolsOnly child when one is present, and otherwise from the decrypted crypted
        /// part or from the FBSource node itself. Inputs and in/outs are forced to ReadWrite and
        /// outputs to Write, while public locals keep their own RequestAccessRight.
        /// </summary>
        private void ProcessFBNode(SourceDataTypeElement TheSource)
        {
            XmlNode FBNode = TheSource.SourceLocation;
            string FBName = FBNode.Attributes["nameOfFBType"].Value;
            string FBCreationTime = FBNode.Attributes["dateTime"].Value;

            string freeID;

            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                freeID = TheSource.ID;
            }
            else
            {
                freeID = _AssociatedLink.DataTypes.GetFreeID();
            }

            FunctionBlockDataType Result = new FunctionBlockDataType(_AssociatedLink, null, freeID, FBName);
            // CreatedType is set here, not returned, because ReadADataType reads it from TheSource
            // after this method returns.
            TheSource.CreatedType = Result;

            Result.Synchronous = false;

            // Decrypt parameter part
            // by default we use internal body
            XmlNode FBInformationPart;
            XmlDocument DecryptedPart = null;
            
            // ExternalToolsOnly takes precedence, so a block that has both does not need
            // decrypting.
            if (TheSource.SourceLocation.SelectSingleNode("ExternalToolsOnly") != null)
            {
                    // new XVM FCT is available
                    FBInformationPart = TheSource.SourceLocation.SelectSingleNode("ExternalToolsOnly");                   
            }
            else
            {
                // DecryptedPart holds the decrypted document while its fields are read.
                FBInformationPart = DecryptFuntionBlockContent(TheSource.SourceLocation, ref DecryptedPart);
            }

            // Read the fields
            ReadFields(FBInformationPart, "inputParameters/variables", Result.InputFields, AccessMode.ReadWrite);
            ReadFields(FBInformationPart, "inOutParameters/variables", Result.InOutFields, AccessMode.ReadWrite);
            ReadFields(FBInformationPart, "outputParameters/variables", Result.OutputFields, AccessMode.Write);
            ReadFields(FBInformationPart, "publicLocalVariables/variables", Result.Parameters, AccessMode.Unknown);
            DecryptedPart = null;

            // Compute Access
            if ((Result.InOutFields.Count > 0) || ((Result.InputFields.Count > 0) && (Result.OutputFields.Count > 0)))
            {
                // Theses are Read Write
                Result.Access = AccessMode.ReadWrite;
            }
            else if (Result.InputFields.Count > 0)
            {
                // Inputs alone also give ReadWrite, like the combined case above. Outputs alone
                // give Write, no parameters give Unknown, and public locals are not counted here.
                Result.Access = AccessMode.ReadWrite;
            }
            else if (Result.OutputFields.Count > 0)
            {
                Result.Access = AccessMode.Write;
            }
            else
            {
                Result.Access = AccessMode.Unknown;
            }
        }

        /// <summary>
        /// Reads each declaration node that TheXpath matches under TheNode as a field of TheList,
        /// in document order. ReadAField skips fields that are hidden or whose type cannot be
        /// resolved.
        /// </summary>
        private void ReadFields(XmlNode TheNode, string TheXpath, FieldList TheList, AccessMode TheAccess)
        {

            int cursor = 0;
            foreach (XmlNode NextDeclHolder in TheNode.SelectNodes(TheXpath))
            {
                ReadAField(NextDeclHolder, TheList, TheAccess, TheList.Owner, ref cursor);
            }
        }


        /// <summary>
        /// Creates one field from a variables node and returns it, or returns null when the node
        /// carries IsVariableHidden or its type kind is Unknown. In ID-driven mode the InvariantID
        /// value becomes the field ID. For XVM sources the attribute list sets block, offset,
        /// indirection and access; for other sources only a forced TheAccess is applied.
        /// </summary>
        private Field ReadAField(XmlNode TheFieldNode, FieldList TheList, AccessMode TheAccess, DataTypeBase TheParent,
                                         ref int NextLocatingOffset)
        {
            int ExtractedStringLength = 0;

            Field ResultField = null;
            string freeID = null;

            if ((TheFieldNode.SelectSingleNode("attribute[@name='IsVariableHidden']") != null))
            {
                return null;
            }

            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                XmlNode id = TheFieldNode.SelectSingleNode("attribute[@name='InvariantID']");
                if (id != null)
                {
                    freeID = id.Attributes["value"].Value;
                }
            }

            string fieldName = TheFieldNode.Attributes["name"].Value;
            string fieldTypeName = TheFieldNode.Attributes["typeName"].Value;


            bool isIecPointer;
            // TheParent is reused as the out slot for the resolved attached type; the owner passed
            // in is not read after this call.
            DataTypeKind localKind = ConvertAsDataTypeKind(fieldTypeName, "", out TheParent, out ExtractedStringLength, out isIecPointer);

            if (localKind == DataTypeKind.Unknown)
            {
                LogHelper.Info("Skipping field " + fieldName + " because Kind could not be determined");

                string strMessage = "Field " + fieldName + " kind of Data Type not found";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                return null;
            }


            ResultField = new Field(TheList, freeID, fieldName);

            // Complex kinds take the resolved type. Basic kinds store the kind, the string length
            // for strings, and the type name as written.
            if ((int)localKind > (int)DataTypeKind.Unsupported)
            {
                ResultField.AttachedType = TheParent;
            }
            else
            {
                ResultField.DataTypeKind = localKind;

                if ((localKind == DataTypeKind.String) || (localKind == DataTypeKind.IsoString))
                {
                    ResultField.StringLength = ExtractedStringLength;
                }
                ResultField.UserVisibleTypeName = fieldTypeName;
            }

            XmlElement CommentNode = TheFieldNode["comment"];
            if (CommentNode != null)
            {
                ResultField.Comment.SetMonolanguageString(CommentNode.InnerText, _Language);
            }



            // Addressing ...
            bool HasIndirectAccess = false;

            UInt32 Base = 0;
            UInt32 Offset = 0;

            if (_SourceIsXVM)
            {
                // Attributes are handled in document order. A RequestAccessRight seen after
                // IndirectionKind 4 is ignored, while one seen before it is applied and then
                // overwritten with None below.
                foreach (XmlNode NextAttributeItem in TheFieldNode.SelectNodes("attribute"))
                {
                    string AttributeName = NextAttributeItem.Attributes["name"].Value;

                    switch (AttributeName)
                    {
                        case "AreaBlock":
                            Base = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                            break;

                        case "AreaOffset":
                            Offset = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                            break;

                        // IndirectionKind 0 is direct, 1 to 3 are indirect, and 4 marks a field
                        // whose access is cut off. Any other value is reported and treated as
                        // direct.
                        case "IndirectionKind":
                            switch (NextAttributeItem.Attributes["value"].Value)
                            {
                                case "0":
                                    // NONE
                                    ResultField.Address.Indirect = IndirectAccessMode.DirectAccess;
                                    break;

                                case "1":
                                case "2":
                                case "3":
                                    ResultField.Address.Indirect = IndirectAccessMode.IndirectAccess;
                                    break;

                                case "4":
                                    HasIndirectAccess = true;
                                    break;

                                default:
                                    string strMessage = "Unknown IndirectionKind type for " + ResultField.FullName;
                                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.UnsupportedAddressing, strMessage);
                                    RaiseError(ErrorCodes.FileIsNotSupported, strMessage);
                                    ResultField.Address.Indirect = IndirectAccessMode.DirectAccess;
                                    break;
                            }
                            break;

                        case "RequestAccessRight":
                            // A field's own access right is used only when the enclosing list
                            // forces none. Values 0 to 3 map to None, Write, ReadWrite and Read,
                            // and other values leave access unchanged.
                            if (!HasIndirectAccess && TheAccess == AccessMode.Unknown)
                            {
                               
                                switch (NextAttributeItem.Attributes["value"].Value)
                                {
                                    case "0":
                                        // None
                                        ResultField.Access = AccessMode.None;
                                        break;

                                    case "1":
                                        // W
                                        ResultField.Access = AccessMode.Write;
                                        break;

                                    case "2":
                                        // RW
                                        ResultField.Access = AccessMode.ReadWrite;
                                        break;

                                    case "3":
                                        // R
                                        ResultField.Access = AccessMode.Read;
                                        break;

                                    default:
                                        break;
                                }
                            }
                            break;
                        default:
                            break;

                    }
                }

                // No Indirect access mode can only be set if the field has not its own value 


                if (HasIndirectAccess)
                {
                    // Kind 4 fields are reset to direct access with no access right and no
                    // internal addressing, and their Base and Offset are not stored.
                    ResultField.Address.Indirect = IndirectAccessMode.DirectAccess;
                    ResultField.Access = AccessMode.None;
                    ResultField.Address.UnlocatedAddress.InternalAddressing = false;
                }
                else
                {
                    ResultField.Address.UnlocatedAddress.Base = Base;
                    ResultField.Address.UnlocatedAddress.Offset = Offset;
                    // A forced list access overrides anything that RequestAccessRight set above.
                    if (TheAccess != AccessMode.Unknown)
                    {
                        ResultField.Access = TheAccess;
                    }
                }
            }
            else
            {
                if (TheAccess != AccessMode.Unknown)
                {
                    ResultField.Access = TheAccess;
                }
            }

            return ResultField;
        }

        /// <summary>
        /// Multiplies the element size by the product of the dimension sizes, for arrays of basic
        /// elements. Arrays of complex elements and arrays without dimensions give 0. Example:
        /// dimensions of 4 and 3 with DoubleInt elements give 4 bytes times 12 elements, which is
        /// 48.
        /// </summary>
        int CalculateArrayExternalSize(ArrayDataType TheArrayDataType)
        {
            int Result = 0;
            int FactorStringLength = 1;

            foreach (ArrayDimension NextDimension in TheArrayDataType.Dimensions)
            {
                FactorStringLength = FactorStringLength * NextDimension.Size;
            }

            if (TheArrayDataType.Dimensions.Count == 0)
            {
                FactorStringLength = 0;
            }

            if ((int)TheArrayDataType.DataTypeKind <= (int)DataTypeKind.Unsupported)
            {
                Result = GetExternDataSizeForType(TheArrayDataType.DataTypeKind, TheArrayDataType.StringLength);
                Result = Result * FactorStringLength;
            }
            return Result;
        }

        int CalculateStructureExternalSize(StructureDataType TheArrayDataType)
        {
            return 0;
        }


        #endregion


        #region Common Work Methodes

        /// <summary>
        /// Looks for a child &lt;attribute name="X"&gt; of TheNode and returns the value attribute
        /// of the first match, or null when there is none. Example: &lt;attribute name="TypeSize"
        /// value="12"/&gt; gives "12". The name is placed inside a quoted XPath literal, so it must
        /// not contain a single quote.
        /// </summary>
        private string GetAttributeValue(XmlNode TheNode, string AttributeName)
        {
            XmlNodeList FoudItems = TheNode.SelectNodes("attribute[@name='" + AttributeName + "']");

            if (FoudItems.Count == 0)
            {
                return null;
            }

            return FoudItems[0].Attributes["value"].Value;
        }


        #region Array Utility

        /// <summary>
        /// Parses a formal array text such as ARRAY[1..200, 3..5] OF string[100] into the element
        /// kind or attached type, plus one new dimension for each bound pair. An element kind of
        /// Unsupported is logged and returns false before anything is changed. Dimensions are
        /// appended, so this expects an array that has none yet; UpdateArraySizeAndType is the
        /// variant that reuses existing ones.
        /// </summary>
        public bool SetArraySizeAndType(ArrayDataType TheArray, string TheFormalName)
        {
            //ARRAY[1..200, 3..5] OF string[100]  for string[100]
            //ARRAY[1..200, 3..5] OF LD_CONSTANTE for DDT LD_CONSTANTE
            //ARRAY[1..200, 3..5] OF MV_CONSTANTE for DDT MV_CONSTANTE
            //ARRAY[1..200, 3..5] OF MV_CONSTANTE (IS COMMENT)  for type MV_CONSTANTE
            //ARRAY[1..4] OF INT for INT
            //ARRAY[0..2] OF MAV_CONSTANTE
            //ARRAY[0..2] OF BOOL
            string Dimensions = TheFormalName.Substring(6, TheFormalName.IndexOf("]") - 6);
            // Example: ARRAY[1..4] OF INT gives Dimensions "1..4" and element "INT". With two
            // dimensions, the split below yields "1..200" and " 3..5", and the regex ignores the
            // leading space.
            string ElementDataTypeName = TheFormalName.Substring(TheFormalName.IndexOf(" OF ") + 4);
            string[] Bounds = Dimensions.Split(',');

            DataTypeBase AttachedType;
            int ExtractedStringLength;
            bool isIecPointer;

            // A null address makes a BOOL element resolve to Boolean without any address test.
            DataTypeKind ForKind = ConvertAsDataTypeKind(ElementDataTypeName, null, out AttachedType,
                                                                     out ExtractedStringLength, out isIecPointer);

            if (ForKind == DataTypeKind.Unsupported)
            {
                string strMessage = "Kind not found for type or is not defined " + ElementDataTypeName;

                LogHelper.Info(strMessage);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                return false;
            }

            if ((int)ForKind <= (int)DataTypeKind.Unsupported)
            {
                TheArray.DataTypeKind = ForKind;
                TheArray.ElementUserVisibleTypeName = ElementDataTypeName;
                if (ForKind == DataTypeKind.String || ForKind == DataTypeKind.IsoString)
                {
                    TheArray.StringLength = ExtractedStringLength;
                }
            }
            else
            {
                TheArray.AttachedType = AttachedType;
            }
            TheArray.UserVisibleTypeName = TheFormalName;

            for (int i = 0; i < Bounds.Length; i++)
            {
                Match currentMatch = Regex.Match(Bounds[i], @"(-?\d+)\.\.(-?\d+)");

                ArrayDimension addedDimension = new ArrayDimension(TheArray);

                // Example: the bound 3..5 gives start 3 and size 3.
                addedDimension.StartIndex = System.Int32.Parse(currentMatch.Groups[1].Value);
                addedDimension.Size = System.Int32.Parse(currentMatch.Groups[2].Value) - addedDimension.StartIndex + 1;
            }
            return true;
        }

        #endregion



        #endregion

#endregion   // Full load support

        #region Basic Utilities

        /// <summary>
        /// Maps an elementary IEC type name to a DataTypeKind, or returns Unknown for any other
        /// name. A "REF_TO " prefix, in that exact case, is stripped from TheName by reference and
        /// reported through IsIECPOinter, so callers go on with the referenced type's name. Names
        /// are matched without regard to case, except the string[n] form, which must be lower case.
        /// STRING gives length 16 and string[n] gives n.
        /// </summary>
        private DataTypeKind ConvertAsBasicKind(ref string TheName, string TheAddress, out int WithStringLength, out bool IsIECPOinter)
        {
            WithStringLength = 0;

            // Detect IEC Pointer syntax
            IsIECPOinter = TheName.StartsWith("REF_TO ");
            if (IsIECPOinter)
            {
                TheName = TheName.Substring(7);
            }

            switch (TheName.ToUpper())
            {
                case "UDINT":
                case "DWORD":
                    return DataTypeKind.Dword;

                case "LWORD":
                    return DataTypeKind.Twodword;

                case "DINT":
                    return DataTypeKind.DoubleInt;

                case "INT":
                    return DataTypeKind.Int;

                case "UINT":
                case "WORD":
                    return DataTypeKind.WordUint;

                case "STRING":
                    WithStringLength = 16;
                    return DataTypeKind.String;

                case "BYTE":
                    return DataTypeKind.ByteUint;

                case "REAL":
                    return DataTypeKind.WordReal;

                // Check address to enable BOOL on %MW% or %SW% seen as boolean and ignored by old tool Import Unity
                // When new XVMTool export are available the export have "%MW%0.x" that will be ignored to get
                // the right syntax
                case "BOOL":
                // Each path for BOOL and EBOOL returns Boolean; the address only decides which
                // branch does so.
                case "EBOOL":
		            if ((TheAddress != null))
		            {
                         if ( TheAddress.StartsWith("%MW") || TheAddress.StartsWith("%SW") || TheAddress.StartsWith("%IW") || TheAddress.StartsWith("%QW") ) // 16 bits memory visualized as boolean
                         {
                             return DataTypeKind.Boolean;
                         }
                         if ( TheAddress.StartsWith("%MI") || TheAddress.StartsWith("%SI") || TheAddress.StartsWith("%I") || TheAddress.StartsWith("%Q") ) // Real Boolean type
                         {
                             return DataTypeKind.Boolean; 
                         }
                         else
                         {
                             return DataTypeKind.Boolean;
                         }
                    }
                    else
                    {
				         return DataTypeKind.Boolean;
                    }


                case "DT":
                    return DataTypeKind.DateAndTime;

                case "TOD":
                    return DataTypeKind.Tod;

                case "DATE":
                    return DataTypeKind.Date;

                case "TIME":
                    return DataTypeKind.IECTimer;
                default:

                    // String with length
                    if (TheName.StartsWith("string["))
                    {
                        // Seven characters skip "string[" and the last character is the closing
                        // bracket, so "string[100]" gives 100. A non-numeric length is reported,
                        // and String is still returned with length 0.
                        if (!Int32.TryParse(TheName.Substring(7, TheName.Length - 8), out WithStringLength))
                        {
                            string strMessage = "Bad String length value for " + TheName;

                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                            RaiseError(ErrorCodes.FileIsNotSupported, strMessage + " : " + _ConnectionInfo.IdentifierName);
                        }
                        return DataTypeKind.String;
                    }
                    break;
            }
            return DataTypeKind.Unknown;
        }

        /// <summary>
        /// Resolves a type name during the first load. Elementary names come from
        /// ConvertAsBasicKind, inline arrays reuse or create an on-the-fly array type, names
        /// containing a space are unsupported, and collected type names are built on demand and
        /// then mapped from their complex kind. A definition loop returns Unknown, which makes
        /// callers skip the item; names that are not found give Unsupported, so the item is still
        /// created.
        /// </summary>
        private DataTypeKind ConvertAsDataTypeKind(string TheName, string TheAddress, out DataTypeBase AttachedType, out int WithStringLength, out bool IsIECPOinter)
        {
            SourceDataTypeElement SourceElement = null;

            AttachedType = null;
            WithStringLength = 0;
            string TypeNameWithoutRef = TheName;
            DataTypeKind LocalKind = ConvertAsBasicKind(ref TypeNameWithoutRef, TheAddress, out WithStringLength, out IsIECPOinter);

            if (LocalKind != DataTypeKind.Unknown)
            {
                return LocalKind;
            }

            // Is an array ?
            if (TypeNameWithoutRef.StartsWith("ARRAY["))
            {
                // The same naming as in CreatesNonDDTArray is used, so a second use of the same
                // array text finds the entry that the first one created.
                string constructedName = JaldeMex.SymbolSharing.Utility.Utilities.MakeItemNameIECCompatibleName(TypeNameWithoutRef);

                if (!_DataTypesToProcess.TryGetValue(constructedName, out SourceElement))
                {
                    AttachedType = CreatesNonDDTArray(TypeNameWithoutRef);
                }
                else
                {
                    AttachedType = SourceElement.CreatedType;
                }
                return DataTypeKind.Array;
            }

            // modifier are  not supported 
            if (TypeNameWithoutRef.IndexOf(" ") >= 0)
            {
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, "Unsupported modifier for type :" + TypeNameWithoutRef);
                return DataTypeKind.Unsupported;
            }


            if (_DataTypesToProcess.TryGetValue(TypeNameWithoutRef, out SourceElement))
            {
                // A type still InProgress is being read higher up the call stack, so this
                // reference closes a cycle. It is reported, and the item that uses it is skipped.
                if (SourceElement.InProgress)
                {
                    // Loop definition error
                    string strMessage = "Definition in loop for " + TypeNameWithoutRef;
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConvertionUnsupported, strMessage);
                    RaiseError(ErrorCodes.FileIsNotSupported, strMessage + " : " + _ConnectionInfo.IdentifierName);

                    return DataTypeKind.Unknown;
                }

                // A type declared later in the file is built now, before the item that uses it.
                // During update it goes through UpdateADataType, so that existing types are
                // reused.
                if (!SourceElement.Done)
                {
                    // Sometimes referenced types are not defined on the container side
                    if (_ProcessingUpdate)
                    {
                        UpdateADataType(SourceElement);
                    }
                    else
                    {
                        ReadADataType(SourceElement);
                    }
                }

                AttachedType = SourceElement.CreatedType;
                // An element left without a type has Done reset, so a later reference tries to
                // build it again.
                if (AttachedType == null)
                {
                    // We failed to convert it (can be due to being in loop)
                    SourceElement.Done = false;
                    return DataTypeKind.Unsupported;
                }

                // Standard result to preserved compatibility in EDIT
                return DataTypeBase.ConvertAsDataTypeKind(AttachedType.Kind);
            }

            // Names that are neither elementary, nor arrays, nor collected are Unsupported rather
            // than Unknown, so the item using them is still created.
            return DataTypeKind.Unsupported;
        }

        #endregion

        #region Full Load methods

        #region Symbol Support


        /// <summary>
        /// Creates symbols in three passes: resource groups from logicConf when it is present, then
        /// program-unit groups, then global dataBlock variables. The resource pass comes first
        /// because program units look up their parent group by resource name. Only the global pass
        /// feeds the result, and it returns true.
        /// </summary>
        protected override bool LoadSourceSymbols(object SourceContent)
        {
            bool Ok = true;

            XmlNode rootNode = ((SourceContent as XmlDocument).DocumentElement) as XmlNode;
            if (_CanUsePouUsageDescription)
            {
                LoadProcessAndSafetySymbols(rootNode);
            }

            LoadPOUSSymbols(rootNode);

            // Global variables get a rate of read on access, since they belong to no task.
            ValueModificationRate AssignedRate = ValueModificationRate.GetNonAssociatedValueModificationRate();
            AssignedRate.RateType = ValueModificationRateType.ReadOnAccess;

            Ok = Ok & LoadGlobalVariables(rootNode, AssignedRate);

 
            return Ok;
        }

        /// <summary>
        /// Creates one group for each logicConf resource, with frozen origin, and loads its
        /// variables into it. The resource named safe gets a cyclical rate with TimeBase 20. Other
        /// resources take the rate of their MAST task description, otherwise of their first task
        /// description, and otherwise read on access.
        /// </summary>
        private bool LoadProcessAndSafetySymbols(XmlNode TheRootNode)
        {
            // 2 Solutions :
            // 1 - to use the resource
            // 2 - to use the taskDesc

            //  taskDesc[@task='MAST']
            XmlNode processAndSafetyDefinition = TheRootNode.SelectSingleNode("logicConf");
            if (processAndSafetyDefinition != null)
            {
                foreach (XmlNode NextResource in processAndSafetyDefinition.SelectNodes("resource"))
                {
                    ValueModificationRate AssignedRate = ValueModificationRate.GetNonAssociatedValueModificationRate();

                    string ResourceName = NextResource.Attributes["resName"].Value;
                    // The group ID is "$SAFETY$" plus the resource name for every resource, safety
                    // or process; the update pass looks groups up by this same ID.
                    SymbolsGroup ParentResourceGroup = new SymbolsGroup(_AssociatedLink, null, "$SAFETY$" + ResourceName, ResourceName);
                    ParentResourceGroup.Origin = OriginType.OriginatedFromAFrozenDataType;


                    if (ResourceName == "safe")
                    {
                        AssignedRate.RateType = ValueModificationRateType.Cyclical;
                        AssignedRate.TimeBase = 20;
                    }
                    else
                    {
                        // process
                        // UnityPro1.4 Not Works
                        // Nor with the FBs Instances
                        // Try to Task MAST First
                        XmlNode RateDef = NextResource.SelectSingleNode("taskDesc[@task='MAST']");
                        if (RateDef == null)
                        {
                            // Indexing an empty node list gives null, which falls through to read
                            // on access below.
                            RateDef = NextResource.SelectNodes("taskDesc")[0];
                        }

                        if (RateDef == null)
                        {
                            AssignedRate.RateType = ValueModificationRateType.ReadOnAccess;
                        }
                        else
                        {
                            GetModificationRateDefinition(RateDef, ref AssignedRate);
                        }
                    }


                    // Process IN OUT and Temp
                    foreach (XmlNode NextVariable in NextResource.SelectNodes("inputParameters/variables"))
                    {
                        // Inputs and outputs are passed ReadWrite and private locals Write, as the
                        // section access that is combined with each variable's own access.
                        ProcessASymbol(NextVariable, ParentResourceGroup, AssignedRate, AccessMode.ReadWrite);
                    }
                    foreach (XmlNode NextVariable in NextResource.SelectNodes("outputParameters/variables"))
                    {
                        ProcessASymbol(NextVariable, ParentResourceGroup, AssignedRate, AccessMode.ReadWrite);
                    }
                    foreach (XmlNode NextVariable in NextResource.SelectNodes("privateLocalVariables/variables"))
                    {
                        ProcessASymbol(NextVariable, ParentResourceGroup, AssignedRate, AccessMode.Write);
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Creates one group for each programUnit and loads its parameters and public locals into
        /// it with the task's rate. With logicConf, the group's parent is the resource whose task
        /// lists the program, and its ID comes from the InvariantID of a private local whose type
        /// is "$" plus the program name, or is the program name when no such variable exists.
        /// Without logicConf, the ID comes from a matching dataBlock variable, or stays null.
        /// </summary>
        private bool LoadPOUSSymbols(XmlNode TheRootNode)
        {
            // Load The Information from the Program part
            foreach (XmlNode NextPou in TheRootNode.SelectNodes("programUnit"))
            {
                string ProgramName = NextPou.Attributes["name"].Value;
                string InstanceInvariantGUID = null;

                SymbolsGroup ParentResourceGroup = null;
                ValueModificationRate AssignedRate = ValueModificationRate.GetNonAssociatedValueModificationRate();

                if (_CanUsePouUsageDescription)
                {
                    // The first programUnitDesc found decides both the resource, two levels up,
                    // and the rate, taken from its taskDesc parent.
                    XmlNodeList taskVariables = TheRootNode.SelectNodes("logicConf/resource/taskDesc/programUnitDesc[@name='" + ProgramName + "']");

                    if (taskVariables.Count > 0)
                    {
                        XmlNode progDesc = taskVariables[0] ;
                        string resHolderName = progDesc.ParentNode.ParentNode.Attributes["resName"].Value;
                        ParentResourceGroup = _AssociatedLink.GetSymbolsGroupByName(resHolderName);
                        InstanceInvariantGUID = ProgramName;

                        GetModificationRateDefinition(progDesc.ParentNode, ref AssignedRate);
                    }

                    XmlNodeList privateVariables = TheRootNode.SelectNodes("logicConf/resource/privateLocalVariables/variables[@typeName='$" + ProgramName + "']");

                    if (privateVariables.Count > 0)
                    {
                        InstanceInvariantGUID = privateVariables[0].SelectSingleNode("attribute[@name='InvariantID']").Attributes["value"].Value;
                        // The last two characters of the instance's InvariantID are dropped to
                        // form the group ID. An instance variable without InvariantID throws here.
                        InstanceInvariantGUID = InstanceInvariantGUID.Substring(0, InstanceInvariantGUID.Length - 2);
                    }
                
                }
                else
                {
                    XmlNodeList dataBlockVariables = TheRootNode.SelectNodes("dataBlock/variables[@typeName='$" + ProgramName + "']");
                    if (dataBlockVariables.Count > 0)
                    {
                        InstanceInvariantGUID = dataBlockVariables[0].SelectSingleNode("attribute[@name='InvariantID']").Attributes["value"].Value;
                        InstanceInvariantGUID = InstanceInvariantGUID.Substring(0, InstanceInvariantGUID.Length - 2);
                    }
                }

                // Specification change: new POUS should be on a specific new group
                SymbolsGroup theNewPousGroup = new SymbolsGroup(_AssociatedLink, ParentResourceGroup, InstanceInvariantGUID, ProgramName);
                theNewPousGroup.Origin = OriginType.Normal;

                foreach (XmlNode NextVariable in NextPou.SelectNodes("inputParameters/variables"))
                {
                    ProcessASymbol(NextVariable, theNewPousGroup, AssignedRate, AccessMode.ReadWrite);
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("inOutParameters/variables"))
                {
                    ProcessASymbol(NextVariable, theNewPousGroup, AssignedRate, AccessMode.ReadWrite);
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("outputParameters/variables"))
                {
                    ProcessASymbol(NextVariable, theNewPousGroup, AssignedRate, AccessMode.Write);
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("publicLocalVariables/variables"))
                {
                    ProcessASymbol(NextVariable, theNewPousGroup, AssignedRate, AccessMode.ReadWrite);
                }
            }

            return true;
        }

        /// <summary>
        /// Loads each dataBlock variable that has no typeCategory attribute as a top-level symbol
        /// with no forced access, all of them sharing GroupRate.
        /// </summary>
        private bool LoadGlobalVariables(XmlNode TheRootNode, ValueModificationRate GroupRate)
        {
            // Load The Information from the Program part
            foreach (XmlNode NextVariable in TheRootNode.SelectNodes("dataBlock/variables"))
            {
                // Variables carrying a typeCategory attribute are not loaded as globals.
                if ((NextVariable.Attributes["typeCategory"] == null))
                {
                    ProcessASymbol(NextVariable, null, GroupRate, AccessMode.Unknown);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a task description's taskType: periodic and cyclic become Cyclical, and any other
        /// type becomes read on access. The time base comes from the valueType attribute, or from
        /// maxExecTime for cyclic tasks. Example: periodic with valueType="50" gives Cyclical with
        /// TimeBase 50.
        /// </summary>
        void GetModificationRateDefinition(XmlNode FromNode, ref ValueModificationRate GroupRate)
        {
            // use task type
            // periodic
            // automatic Periodic update "Cyclical"
            // cyclic
            // freewheeling "Cyclical"
            // manual

            string timeBaseType = "valueType";
            // taskType and the chosen time attribute are read without a null check, so a task
            // description lacking them throws.
            switch (FromNode.Attributes["taskType"].Value)
            {
                case "periodic":
                    GroupRate.RateType = ValueModificationRateType.Cyclical;
                    break;

                case "cyclic" :
                    GroupRate.RateType = ValueModificationRateType.Cyclical;
                    timeBaseType = "maxExecTime";
                    break;

                default:
                    // Every other task type is read on access
                    GroupRate.RateType = ValueModificationRateType.ReadOnAccess;
                    break; 
            }

            ushort timeBase;

            // TryParse leaves 0 on failure, so an unparsable or negative time gives TimeBase 0.
            UInt16.TryParse(FromNode.Attributes[timeBaseType].Value, out timeBase);

            GroupRate.TimeBase = timeBase;
        }

        /// <summary>
        /// Creates one symbol from a variables node, or returns without one when a filter applies:
        /// HMI-only without IsVariableHMI, an internal "$" type, no address while unlocated symbols
        /// are barred, an address that fails the MODBUS test, or an Unknown type kind. It then sets
        /// type, string length, comment, network and unlocated addresses, indirection, access and
        /// rate. Last, it derives sub element addresses for types that have sub elements.
        /// </summary>
        private void ProcessASymbol(XmlNode TheSymbolNode, SymbolsGroup ParentGroup, ValueModificationRate TargetRate, AccessMode ParentAccess)
        {
            AccessMode BaseAccess = AccessMode.Unknown;
            bool IndirectAccess = false;
            int ExtractedStringLength = 0;
           
            if (_UseOnlyHMIVariables && (TheSymbolNode.SelectSingleNode("attribute[@name='IsVariableHMI']") == null))
            {
                return;
            }

            bool Located = true;

            string varName = TheSymbolNode.Attributes["name"].Value;
            string typeName = TheSymbolNode.Attributes["typeName"].Value;

            // XVM export some variable that do not have their type included and prefixed as internal
            if (typeName.StartsWith("$"))
            {
                // Program instance variables have types named "$" plus the program name;
                // LoadPOUSSymbols uses them only for group IDs, so they never become symbols here.
                return;
            }
            string varAddress = "";

            if (TheSymbolNode.Attributes["topologicalAddress"] != null)
            {
                varAddress = TheSymbolNode.Attributes["topologicalAddress"].Value;
            }


            // Unlocated symbols pass only when they are allowed. The MODBUS test runs on whatever
            // address is present, so an empty address fails it.
            if (!_AllowUnlocatedSymbols && string.IsNullOrEmpty(varAddress))
            {
                return;
            }

            if (_OnlyMODBUSAccessibleSymbols && !IsAddressIsSupportedByMODBUS(varAddress))
            {
                return;
            }


            DataTypeBase AttachedType;
            bool isIecPointer;

            // The address is passed so that BOOL resolution can look at it, though every BOOL path
            // gives Boolean.
            DataTypeKind LocalKind = ConvertAsDataTypeKind(typeName, varAddress, out AttachedType, out ExtractedStringLength, out isIecPointer);

            if (LocalKind == DataTypeKind.Unknown)
            {
                LogHelper.Info("Skipping symbol/field " + varName + " because kind could not be determined");
                string strMessage = "Symbol/Field " + varName + " kind of Data Type not found";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                return;
            }

            Symbol NewSymbol = null;

            // In ID-driven mode the symbol ID is the InvariantID. During update, a symbol in the
            // same group (or at top level) that already has the name under another ID is first
            // renamed with a GUID suffix, so the new symbol can take the name.
            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                // The name have been associated to all Variable
                string Invariant = null;
                XmlNode ID = TheSymbolNode.SelectSingleNode("attribute[@name='InvariantID']");
                if (ID != null)
                {
                    Invariant = ID.Attributes["value"].Value;
                }

                if (_IsInUpdate)
                {
                    SymbolsListItem conflictingSymbol = null;
                    if (ParentGroup != null)
                    {
                        conflictingSymbol = ParentGroup.Symbols.GetByName(varName);
                    }
                    else
                    {
                        conflictingSymbol = _ListOfSymbols.GetByName(varName);
                    }
                    if (conflictingSymbol != null && conflictingSymbol.ID != Invariant)
                    {
                        // The conflicting symbol have it's name updated with the fact it's obsolete
                        string s = Guid.NewGuid().ToString();
                        conflictingSymbol.Name = conflictingSymbol.Name + s;
                    }
                }

                NewSymbol = new Symbol(_AssociatedLink, ParentGroup, Invariant, varName);


                if ((AttachedType != null))
                {
                    NewSymbol.AttachedType = AttachedType;
                }
                else
                {
                    NewSymbol.DataTypeKind = LocalKind;
                }

            }
            else
            {
                // In name-driven mode the type or kind goes straight to the Symbol constructor,
                // and no invariant ID is used.
                if (AttachedType != null)
                {
                    NewSymbol = new Symbol(_AssociatedLink, ParentGroup, AttachedType, varName);
                }
                else
                {
                    NewSymbol = new Symbol(_AssociatedLink, ParentGroup, LocalKind, varName);
                }
            }


            if (LocalKind == DataTypeKind.String || LocalKind == DataTypeKind.IsoString)
            {
                NewSymbol.StringLength = ExtractedStringLength;
            }

            if ((int)LocalKind <= (int)DataTypeKind.Unsupported)
            {
                // Custom data type names are handled by the AttachedType property
                NewSymbol.UserVisibleTypeName = typeName;
            }






            // Located means the block and offset attributes are used: XVM exports that are not
            // filtered for MODBUS. REF_TO symbols start an indirection chain as
            // FirstLocalizedInTree, and other non-located symbols are direct.
            Located = _SourceIsXVM && !_OnlyMODBUSAccessibleSymbols;
            if (isIecPointer)
            {
                NewSymbol.Address.Indirect = IndirectAccessMode.FirstLocalizedInTree;
            }
            else if (!Located)  // XSY
            {
                NewSymbol.Address.Indirect = IndirectAccessMode.DirectAccess;
            }
            XmlElement CommentNode = TheSymbolNode["comment"];

            if (CommentNode != null)
            {
                if (!String.IsNullOrEmpty(CommentNode.InnerText))
                {
                    NewSymbol.Comment.SetMonolanguageString(CommentNode.InnerText, _Language);
                }
            }

            if (!String.IsNullOrEmpty(varAddress))
            {
                if (Located)
                {
                    // Located symbols carry both a network address and block/offset data; the
                    // others carry only the network address.
                    NewSymbol.Address.LocatedType = LocatingType.BothAddress;
                }
                else
                {
                    NewSymbol.Address.LocatedType = LocatingType.NetworkValueBased;
                }

                // The kind is read from the new symbol, so a complex type gets no bit suffix here.
                // Example: a BOOL at %MW3 becomes %MW3.0, and then %MB6 when pure IEC syntax is
                // on.
                if (NewSymbol.DataTypeKind == DataTypeKind.Boolean || NewSymbol.DataTypeKind == DataTypeKind.ByteUint || NewSymbol.DataTypeKind == DataTypeKind.ByteInt)
                {
                    varAddress = ReformatLocatedAddressFor8BitsData(varAddress, false);
                }

                if (_ConvertToPureIECSyntaxAddresses)
                {
                    varAddress = ConvertToPureIECRegisterAddress(varAddress, NewSymbol.DataTypeKind, 0);
                }

                NewSymbol.Address.NetworkAddress = varAddress;

            }

            bool AllowXSYAccessAssignation;
            // Attributes are scanned in document order, and a symbol without AreaBlock has
            // internal addressing turned off. For indirection kinds 1 to 3, IndirectOffset copies
            // the Offset read so far, so it takes AreaOffset only if that attribute came earlier.
            // REF_TO symbols keep FirstLocalizedInTree and ignore IndirectionKind.
            if (Located)
            {
                AllowXSYAccessAssignation = false;
                foreach (XmlNode NextAttributeItem in TheSymbolNode.SelectNodes("attribute"))
                {
                    if (NextAttributeItem.Attributes["name"].Value == "AreaBlock")
                    {                        
                        NewSymbol.Address.UnlocatedAddress.Base = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                        AllowXSYAccessAssignation = true;
                    }

                    if (NextAttributeItem.Attributes["name"].Value == "AreaOffset")
                    {
                        NewSymbol.Address.UnlocatedAddress.Offset = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                    }

                    // only usefull for XVM not XSY
                    if (!isIecPointer)
                    {
                        if (NextAttributeItem.Attributes["name"].Value == "IndirectionKind")
                        {
                            switch (NextAttributeItem.Attributes["value"].Value)
                            {
                                case "0":
                                    NewSymbol.Address.Indirect = IndirectAccessMode.DirectAccess;
                                    break;

                                case "1":
                                case "2":
                                case "3":
                                    NewSymbol.Address.Indirect = IndirectAccessMode.IndirectAccess;
                                    NewSymbol.Address.UnlocatedAddress.IndirectOffset = NewSymbol.Address.UnlocatedAddress.Offset;
                                    break;

                                case "4":
                                    IndirectAccess = true;
                                    break;

                                default:
                                    string strMessage = "Unknown IndirectionKind type for " + NewSymbol.FullName;
                                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.UnsupportedAddressing, strMessage);
                                    RaiseError(ErrorCodes.FileIsNotSupported, strMessage);
                                    // unknow tag assume direct access.
                                    NewSymbol.Address.Indirect = IndirectAccessMode.DirectAccess;
                                    break;
                            }
                        }
                    }
         
                }
                if (!AllowXSYAccessAssignation)
                {
                    NewSymbol.Address.UnlocatedAddress.InternalAddressing = false;
                }
            }

            bool ConstVariable = false;

            // Even if IndirectAccess is present in XVM files, when used with alias indirect variable reference
            // the variable must be IN or OUT


            if (!IndirectAccess)
            {
                // Access priority: IsConstant gives Constant and a constant rate, then
                // RequestAccessRight 0 to 3, then the address prefix. The result is combined with
                // the section access by CalculateAccessConbinaison and applied unless it is
                // Unknown. IndirectionKind 4 gives None instead.
                XmlNode RequestAccessRight = TheSymbolNode.SelectSingleNode("attribute[@name=\"RequestAccessRight\"]");
                if (TheSymbolNode.SelectSingleNode("attribute[@name=\"IsConstant\"]") != null)
                {
                    // old style
                    BaseAccess = AccessMode.Constant;
                    ConstVariable = true;
                }
                else if (RequestAccessRight != null)
                {
                    switch (RequestAccessRight.Attributes["value"].Value)
                    {
                        case "0":
                            // None
                            BaseAccess = AccessMode.None;
                            break;

                        case "1":
                            // W
                            BaseAccess = AccessMode.Write;
                            break;

                        case "2":
                            // RW
                            BaseAccess = AccessMode.ReadWrite;
                            break;

                        case "3":
                            // R
                            BaseAccess = AccessMode.Read;
                            break;

                        default:
                            break;
                    }
                }
                else if (!String.IsNullOrWhiteSpace(varAddress))
                {
                    BaseAccess = EvaluateAccessFromAddress(varAddress);
                }
                
                BaseAccess = JaldeMex.SymbolSharing.Utility.Utilities.CalculateAccessConbinaison(ParentAccess, BaseAccess);

                if (BaseAccess != AccessMode.Unknown)
                {
                    NewSymbol.Access = BaseAccess;
                }
            }
            else
            {
                NewSymbol.Access = AccessMode.None;

            }

            if (ConstVariable)
            {
                NewSymbol.ValueModificationRate.RateType = ValueModificationRateType.Constant;
            }
            else
            {
                NewSymbol.ValueModificationRate.CloneFrom(TargetRate);
            }

            if (NewSymbol.ManageSubElements)
            {
                // Only IndirectAccess, from kinds 1 to 3, starts the sub element walk as indirect;
                // FirstLocalizedInTree does not.
                bool ParentAsIndirectAddressing = NewSymbol.Address.Indirect == IndirectAccessMode.IndirectAccess;
                LoadSymbolSubElements(TheSymbolNode, NewSymbol, varAddress, Located, ParentAsIndirectAddressing);
            }
        }

        /// <summary>
        /// Fills in comments and rates for the sub elements, then their addresses. For XVM sources,
        /// the parent's located address and block/offset decide whether sub elements get network
        /// addresses, block offsets or both; arrays are handled through their first element only,
        /// and other types recursively field by field. For other sources, only an array's first sub
        /// symbol gets a copy of the parent's address.
        /// </summary>
        private void LoadSymbolSubElements(XmlNode TheSymbolNode, Symbol TheSymbol, string TopologicalAddress, bool HasToSetUnlocatedAddress, bool ParentAsIndirectAddressing)
        {
            bool IsElementDefined = !string.IsNullOrEmpty(TopologicalAddress);

            bool AddressValueFound = false;

            // first load comment for symbol
            foreach (XmlNode commentElement in TheSymbolNode.SelectNodes("instanceElementDesc"))
            {
                // instanceElementDesc entries give comments to sub symbols by name; names that
                // match no sub symbol are ignored.
                XmlAttribute FieldTitle = commentElement.Attributes["name"];
                if (FieldTitle != null)
                {
                    SubSymbol TheFieldByName = TheSymbol.SubSymbols.GetByName(FieldTitle.Value);
                    if (TheFieldByName != null)
                    {
                        XmlElement CommentNode = commentElement["comment"];
                        if (CommentNode != null)
                        {
                            TheFieldByName.LocalComment.SetMonolanguageString(CommentNode.InnerText, _Language);
                        }
                    }
                }
            }

            // propagate the value modification rate in all sub items
            foreach (SubSymbol TheFieldByName in TheSymbol.SubSymbols)
            {
                // Each sub symbol's rate is set from the parent's rate, which ProcessASymbol has
                // already assigned.
                TheFieldByName.ValueModificationRate.CloneFrom(TheSymbol.ValueModificationRate);
            }



            if (_SourceIsXVM)
            {
                //CAUTION Enterprise 1.4.1 provide false indication when use compiled version of FB type 
                //      we have InstancePart (instanceElementDesc) provided as defining the same type as parent
                //      when use the compiled version so we need to track this.

                bool AddressCalculationInError = !_SourceIsXVM;

                bool IsParentTreeAsIndirectAddressing = ParentAsIndirectAddressing;

                string LocatedAddressPrefix = String.Empty;
                UInt32 LocatedBaseOffset = 0;
                UInt32 TheMainSymbolAreaBlock = 0;
                UInt32 TheCurrentOffsetInBlock = 0;

                LocatingType ParentAddresSymbolType = LocatingType.UnlocatedAddress;
                // A parent that is not Located and whose address prefix does not parse leaves its
                // sub elements without addresses. A parent with no address stays UnlocatedAddress,
                // with block and offset 0 unless it is Located.
                if (IsElementDefined)
                {
                    // The three-argument form is used, so an address that already has a bit
                    // suffix, such as %MW10.0, does not parse. After pure IEC conversion, a
                    // complex %MD address arrives here as %MW with the same number.
                    AddressValueFound = ExtractAddressParts(TopologicalAddress, out LocatedAddressPrefix, out LocatedBaseOffset);
                    if (!HasToSetUnlocatedAddress)
                    {
                        if (!AddressValueFound)
                        {
                            // Nothing to do to obtain absolute register symbol
                            return;
                        }
                        ParentAddresSymbolType = LocatingType.NetworkValueBased;
                    }
                    else
                    {
                        ParentAddresSymbolType = LocatingType.BothAddress;
                    }
                }

                if (HasToSetUnlocatedAddress)
                {
                    TheMainSymbolAreaBlock = TheSymbol.Address.UnlocatedAddress.Base;
                    TheCurrentOffsetInBlock = TheSymbol.Address.UnlocatedAddress.Offset;
                }


                // Arrays address only their first element; the later elements are not touched by
                // these calculations.
                if (TheSymbol.AttachedType.Kind == ComplexDataTypeKind.Array)
                {
                    switch (ParentAddresSymbolType)
                    {
                        case LocatingType.NetworkValueBased:
                            CalculateLocatedSubArrayAddress(TheSymbol, LocatedAddressPrefix, LocatedBaseOffset, ref AddressCalculationInError, 0);
                            break;

                        case LocatingType.UnlocatedAddress:
                            CalculateUnLocatedSubArrayAddress(TheSymbol, TheMainSymbolAreaBlock, TheCurrentOffsetInBlock, ref AddressCalculationInError, IsParentTreeAsIndirectAddressing);
                            break;

                        case LocatingType.BothAddress:
                            if (AddressValueFound)
                            {
                                CalculateBothAddressSubArrayAddress(TheSymbol, LocatedAddressPrefix, LocatedBaseOffset, TheMainSymbolAreaBlock, TheCurrentOffsetInBlock, ref AddressCalculationInError, 0);
                            }
                            else
                            {
                                CalculateUnLocatedSubArrayAddress(TheSymbol, TheMainSymbolAreaBlock, TheCurrentOffsetInBlock, ref AddressCalculationInError, IsParentTreeAsIndirectAddressing);

                            }

                            break;

                        default:
                            break;
                    }


                }
                else
                {
                    // Each top-level field starts from relative offset 0 and from the parent's
                    // block offset. The cast requires the sub symbols of a non-array to be
                    // FieldSubSymbol.
                    foreach (SubSymbol NextElement in TheSymbol.SubSymbols)
                    {
                        switch (ParentAddresSymbolType)
                        {
                            case LocatingType.NetworkValueBased:
                                CalculateLocatedSubElementsAddress((FieldSubSymbol)NextElement, LocatedAddressPrefix, LocatedBaseOffset, ref AddressCalculationInError, 0);
                                break;

                            case LocatingType.UnlocatedAddress:
                                CalculateUnlocatedSubElementAddress((FieldSubSymbol)NextElement, TheMainSymbolAreaBlock, TheCurrentOffsetInBlock, 0, ref AddressCalculationInError, IsParentTreeAsIndirectAddressing);
                                break;

                            case LocatingType.BothAddress:
                                if (AddressValueFound)
                                {
                                    CalculateBothAddressSubElements((FieldSubSymbol)NextElement, LocatedAddressPrefix, LocatedBaseOffset, TheMainSymbolAreaBlock, TheCurrentOffsetInBlock, 0, ref AddressCalculationInError, 0, IsParentTreeAsIndirectAddressing);
                                }
                                else
                                {
                                    CalculateUnlocatedSubElementAddress((FieldSubSymbol)NextElement, TheMainSymbolAreaBlock, TheCurrentOffsetInBlock, 0, ref AddressCalculationInError, IsParentTreeAsIndirectAddressing);
                                }

                                break;
                            default:
                                break;
                        }
                    }
                }

                return;
            }


            // XSY don't provide infomation at all on the localized address of element but type.kind of the type is array
            if (TheSymbol.AttachedType.Kind == ComplexDataTypeKind.Array && TheSymbol.SubSymbols.Count > 0)
            {
                TheSymbol.SubSymbols[0].Address.CloneFrom(TheSymbol.Address);
            }

        }



        
        // Only the first sub element is updated any way the others are described in XSY so without their  full address.
        private void CalculateLocatedSubArrayAddress(Symbol AnArray, string LocatedAddressPrefix, UInt32 LocatedBaseOffset, ref bool SetInError, int RelativeFieldOffsetOfFieldStart)
        {
            // Reset followed by MoveNext puts the enumerator on the first sub symbol; an empty
            // list leaves nothing to set.
            IEnumerator DataEnum = AnArray.SubSymbols.GetEnumerator();
            DataEnum.Reset();
            if (DataEnum.MoveNext())
            {
                (DataEnum.Current as SubSymbol).Address.NetworkAddress = AnArray.Address.NetworkAddress;
            }
        }

        // Only the first sub element is updated
        private void CalculateUnLocatedSubArrayAddress(Symbol AnArray, UInt32 MainSymbolAreaBlock, UInt32 CurrentBlockOffset, ref bool SetInError, bool ParentAsIndirectAddressing)
        {
            // The first element becomes unlocated with internal addressing and takes the array's
            // block, offset and indirect offset.
            IEnumerator DataEnum = AnArray.SubSymbols.GetEnumerator();
            DataEnum.Reset();
            if (DataEnum.MoveNext())
            {
                SubSymbol curSubField = DataEnum.Current as SubSymbol;
                curSubField.Address.LocatedType = LocatingType.UnlocatedAddress;
                curSubField.Address.UnlocatedAddress.InternalAddressing = true;

                curSubField.Address.UnlocatedAddress.Base = AnArray.Address.UnlocatedAddress.Base;
                curSubField.Address.UnlocatedAddress.Offset = AnArray.Address.UnlocatedAddress.Offset;
                curSubField.Address.UnlocatedAddress.IndirectOffset = AnArray.Address.UnlocatedAddress.IndirectOffset;
            }
        }

        // Only the first sub element is updated any way the others are described in XSY so without their  full address.
        private void CalculateBothAddressSubArrayAddress(Symbol AnArray, string LocatedAddressPrefix, UInt32 LocatedBaseOffset, UInt32 MainSymbolAreaBlock, UInt32 CurrentOffsetInBlock, ref bool SetInError, UInt32 RelativeFieldOffsetOfFieldStart)
        {
            // The first element gets both the array's network address and its block, offset and
            // indirect offset.
            IEnumerator DataEnum = AnArray.SubSymbols.GetEnumerator();
            DataEnum.Reset();
            if (DataEnum.MoveNext())
            {
                SubSymbol curSubField = DataEnum.Current as SubSymbol;
            
                curSubField.Address.LocatedType = LocatingType.BothAddress;
                curSubField.Address.NetworkAddress = AnArray.Address.NetworkAddress;

                curSubField.Address.UnlocatedAddress.InternalAddressing = true;
                curSubField.Address.UnlocatedAddress.Base = AnArray.Address.UnlocatedAddress.Base;
                curSubField.Address.UnlocatedAddress.Offset = AnArray.Address.UnlocatedAddress.Offset;
                curSubField.Address.UnlocatedAddress.IndirectOffset = AnArray.Address.UnlocatedAddress.IndirectOffset;
            }
        }



        /// <summary>
        /// Computes a sub element's network address from the parent's prefix and word offset, and
        /// returns the element's offset within the parent symbol. The field's AreaOffset plus the
        /// offset of its enclosing field gives unlocatedOffset; half of that, added to
        /// LocatedBaseOffset, gives the register number, and an odd value marks the upper half of
        /// that register. Example: parent %MW100 and unlocatedOffset 5 give register 102, and
        /// %MW102.8 for a BOOL; offset 4 gives %MW102.0.
        /// </summary>
        private UInt32 CalculateLocatedPartSubElementAddress(FieldSubSymbol TheSubSymbol, string LocatedAddressPrefix, UInt32 LocatedBaseOffset, 
                                                    ref bool SetInError, 
                                                    out UInt32 CalculatedTopologicalOffset ,
                                                    UInt32 RelativeFieldOffsetOfFieldStart)
        {
            UInt32 unlocatedOffset = TheSubSymbol.AttachedToField.Address.UnlocatedAddress.Offset + RelativeFieldOffsetOfFieldStart;
            bool structNotAligned = ((unlocatedOffset % this._StructureAlignSize) != 0);


            CalculatedTopologicalOffset = LocatedBaseOffset + (unlocatedOffset / 2);

            string newtopologicaladdress = string.Empty;

            switch (TheSubSymbol.DataTypeKind)
            {
                case DataTypeKind.Boolean:
                case DataTypeKind.ByteInt:
                case DataTypeKind.ByteUint:
                    // 8-bit kinds get a bit suffix here in every case: .8 for the upper half of
                    // the register, .0 otherwise.
                    newtopologicaladdress = ReformatLocatedAddressFor8BitsData(LocatedAddressPrefix + CalculatedTopologicalOffset.ToString(), structNotAligned);
                    if (_ConvertToPureIECSyntaxAddresses)
                    {
                        newtopologicaladdress = ConvertToPureIECRegisterAddress(newtopologicaladdress, TheSubSymbol.DataTypeKind, 0);
                    }
                    break;

                // Strings at an odd offset become %MB with an extra 8-bit step under pure IEC
                // syntax, the Unaligned Address text when discarding is on, and a .8 suffix
                // otherwise.
                case DataTypeKind.String:

                    if (structNotAligned)
                    {
                        if (_ConvertToPureIECSyntaxAddresses)
                        {
                            newtopologicaladdress = ConvertToPureIECRegisterAddress(LocatedAddressPrefix + CalculatedTopologicalOffset.ToString(), TheSubSymbol.DataTypeKind, 8);
                        }
                        else if (_DiscardWordUnalignedAddresses)
                        {
                            newtopologicaladdress = _UserText_UnAlignedAddressErrorString;
                        }
                        else
                        {
                            newtopologicaladdress = ReformatLocatedAddressFor8BitsData(LocatedAddressPrefix + CalculatedTopologicalOffset.ToString(), structNotAligned);
                        }
                    }
                    else
	                {
                        newtopologicaladdress = LocatedAddressPrefix + CalculatedTopologicalOffset.ToString();   
                        if (_ConvertToPureIECSyntaxAddresses)
                        {
                            newtopologicaladdress = ConvertToPureIECRegisterAddress(newtopologicaladdress, TheSubSymbol.DataTypeKind, 0);
                        }
	                }
                    break;

                // Complex sub elements at an odd offset get the Unaligned Address text whatever
                // the options say.
                case DataTypeKind.Array:
                case DataTypeKind.Structure:
                case DataTypeKind.FunctionBlock:
                    if (structNotAligned)
                    {
                        newtopologicaladdress = _UserText_UnAlignedAddressErrorString;
                    }
                    else
	                {
                        newtopologicaladdress = LocatedAddressPrefix + CalculatedTopologicalOffset.ToString();
                        if (_ConvertToPureIECSyntaxAddresses)
                        {
                            newtopologicaladdress = ConvertToPureIECRegisterAddress(newtopologicaladdress, TheSubSymbol.DataTypeKind, 0);
                        }
	                }
                    break;

                // An Unsupported kind gets an unlocated address type, and its network address is
                // left as the empty string below.
                case DataTypeKind.Unsupported:
                    // this case can happens in have Function Block without access to the type definition (UnityPro15.1)
                    TheSubSymbol.Address.LocatedType = LocatingType.UnlocatedAddress;
                    break;
                                        

                // Other kinds use the plain register. Under pure IEC syntax an odd offset passes 8
                // as BitOffset, which ConvertToPureIECRegisterAddress applies only to strings.
                default:
                    newtopologicaladdress = LocatedAddressPrefix + CalculatedTopologicalOffset.ToString();
                    if (_ConvertToPureIECSyntaxAddresses)
                    {
                        ushort dataOffset = 0;
                        if (structNotAligned)
                        {
                            dataOffset = 8;
                        }
                        newtopologicaladdress = ConvertToPureIECRegisterAddress(newtopologicaladdress, TheSubSymbol.DataTypeKind, dataOffset);
                    }
                    break;
            }

            TheSubSymbol.Address.NetworkAddress = newtopologicaladdress;

            // The returned value is the running offset to which the children of this field add
            // their own AreaOffset.
            return unlocatedOffset;
        }

        /// <summary>
        /// Sets a sub element's network address and recurses into its children with the running
        /// offset. An Unsupported field kind, or an error already raised higher up, gives the
        /// Address Error text to this element and to everything below it, and the error flag is
        /// passed back to the caller.
        /// </summary>
        private void CalculateLocatedSubElementsAddress(FieldSubSymbol TheSubSymbol, string LocatedAddressPrefix, UInt32 LocatedBaseOffset, ref bool SetInError, UInt32 RelativeFieldOffsetOfFieldStart)
        {
            bool SubAddressCalculationInError = SetInError;
            if (TheSubSymbol.AttachedToField.DataTypeKind == DataTypeKind.Unsupported)
            {
                SubAddressCalculationInError = true;                
            }

            // Structure in structure in Array in structure in array .....

            UInt32 calculatedTopologicalOffset = LocatedBaseOffset;

            // Example: a field at offset 4 with a child at offset 3 gives the child 7, which is
            // register base + 3 with the upper-half flag.
            UInt32 subOffset = RelativeFieldOffsetOfFieldStart;
            if (!SubAddressCalculationInError)
            {
                TheSubSymbol.Address.LocatedType = LocatingType.BothAddress;
                subOffset = CalculateLocatedPartSubElementAddress(TheSubSymbol, LocatedAddressPrefix, LocatedBaseOffset, ref SetInError, out calculatedTopologicalOffset, RelativeFieldOffsetOfFieldStart);
            }
            else
            {
                TheSubSymbol.Address.NetworkAddress = this._UserText_AddressErrorString;
            }

            if (TheSubSymbol.ManageSubElements)
            {

                if (TheSubSymbol.AttachedType.Kind != ComplexDataTypeKind.Array)
                {
                    foreach (SubSymbol curSubField in TheSubSymbol.SubSymbols)
                    {
                        CalculateLocatedSubElementsAddress((FieldSubSymbol)curSubField, LocatedAddressPrefix, LocatedBaseOffset, ref SubAddressCalculationInError, subOffset);
                    }
                }
                else
                {
                    // For an array-typed field, only its first element copies the field's address.
                    IEnumerator DataEnum = TheSubSymbol.SubSymbols.GetEnumerator();
                    DataEnum.Reset();
                    if (DataEnum.MoveNext())
                    {
                        (DataEnum.Current as SubSymbol).Address.NetworkAddress = TheSubSymbol.Address.NetworkAddress;
                    }
                    
                }   
            }

            if (SubAddressCalculationInError)
            {
                SetInError = true;
            }
        }


        /// <summary>
        /// Does the located part, as CalculateLocatedSubElementsAddress does, and the block/offset
        /// part in the same walk. Each field's indirection is merged with the parent's through
        /// CombineIndirection. While the merged mode is below IndirectFollowingLocatedAccessInTree,
        /// the field's AreaOffset adds to the block offset and the indirect offset resets to 0;
        /// from that mode on, the block offset is frozen and AreaOffset adds to the indirect offset
        /// instead. Example: block offset 10 and AreaOffset 6 give 16/0 when direct, and 10/6 when
        /// following an indirection.
        /// </summary>
        private void CalculateBothAddressSubElements(FieldSubSymbol TheSubSymbol, string LocatedAddressPrefix, UInt32 LocatedBaseOffset, UInt32 MainSymbolAreaBlock, UInt32 CurrentOffsetInBlock, UInt32 CurrentIndirectOffset, ref bool SetInError, UInt32 RelativeFieldOffsetOfFieldStart,
                                                    bool ParentAsIndirectAddressing)
        {
            bool SubElementsAddressCalculationInError = SetInError;
            bool IsIndirectVariable = ParentAsIndirectAddressing;
            if (TheSubSymbol.AttachedToField.DataTypeKind == DataTypeKind.Unsupported)
            {
                SubElementsAddressCalculationInError = true;
            }

            UInt32 RelativeFieldOffsetOnAttachedType = RelativeFieldOffsetOfFieldStart;
            UInt32 TopologicalOffset = LocatedBaseOffset;

            if (!SubElementsAddressCalculationInError)
            {
                TheSubSymbol.Address.LocatedType = LocatingType.BothAddress;
                RelativeFieldOffsetOnAttachedType = CalculateLocatedPartSubElementAddress(TheSubSymbol, LocatedAddressPrefix, LocatedBaseOffset, ref SetInError, out TopologicalOffset, RelativeFieldOffsetOfFieldStart);
            }
            else
            {
                TheSubSymbol.Address.NetworkAddress = this._UserText_AddressErrorString;
            }

            IndirectAccessMode MergedIndirectionStatus = CombineIndirection(TheSubSymbol.AttachedToField.Address.Indirect, IsIndirectVariable);
            TheSubSymbol.Address.Indirect = MergedIndirectionStatus;

            TheSubSymbol.Address.UnlocatedAddress.InternalAddressing = true;
            TheSubSymbol.Address.UnlocatedAddress.Base = MainSymbolAreaBlock;




            UInt32 RelativeOffsetInBlock;
            UInt32 RelativeOffsetInIndirectionBlock = CurrentIndirectOffset;
            if (TheSubSymbol.Address.Indirect < IndirectAccessMode.IndirectFollowingLocatedAccessInTree)
            {
                RelativeOffsetInBlock = CurrentOffsetInBlock + TheSubSymbol.AttachedToField.Address.UnlocatedAddress.Offset;
                RelativeOffsetInIndirectionBlock = 0;

            }
            else
            {
                RelativeOffsetInBlock = CurrentOffsetInBlock;
                RelativeOffsetInIndirectionBlock = CurrentIndirectOffset + TheSubSymbol.AttachedToField.Address.UnlocatedAddress.Offset;
            }

            TheSubSymbol.Address.UnlocatedAddress.Offset = RelativeOffsetInBlock;
            TheSubSymbol.Address.UnlocatedAddress.IndirectOffset = RelativeOffsetInIndirectionBlock;

            // Once a field's mode is above FirstLocalizedInTree, all its descendants are treated
            // as lying under an indirection.
            if (TheSubSymbol.Address.Indirect > IndirectAccessMode.FirstLocalizedInTree)
            {
                IsIndirectVariable = true;
            }



            if (TheSubSymbol.ManageSubElements)
            {
                //CAUTION Special Code Due to Array with Unity Enterprise multi generation export made
                if (TheSubSymbol.AttachedType.Kind != ComplexDataTypeKind.Array)
                {
                    foreach (SubSymbol NextField in TheSubSymbol.SubSymbols)
                    {
                        // Children receive IsIndirectVariable, as in the unlocated walk below.
                        CalculateBothAddressSubElements((FieldSubSymbol)NextField, LocatedAddressPrefix, LocatedBaseOffset, MainSymbolAreaBlock, RelativeOffsetInBlock, RelativeOffsetInIndirectionBlock, ref SubElementsAddressCalculationInError, RelativeFieldOffsetOnAttachedType, IsIndirectVariable);
                    }
                }
                else
                {
                    IEnumerator DataEnum = TheSubSymbol.SubSymbols.GetEnumerator();
                    DataEnum.Reset();
                    if (DataEnum.MoveNext())
                    {
                        SubSymbol Data = DataEnum.Current as SubSymbol;
                        Data.Address.LocatedType = LocatingType.BothAddress;
                        // The first array element merges its own indirection with the tree's, and
                        // keeps the indirect offset only when the tree is indirect.
                        Data.Address.Indirect = CombineIndirection(Data.Address.Indirect, IsIndirectVariable);
                        Data.Address.NetworkAddress = TheSubSymbol.Address.NetworkAddress;

                        Data.Address.UnlocatedAddress.InternalAddressing = true;
                        Data.Address.UnlocatedAddress.Base = MainSymbolAreaBlock;
                        Data.Address.UnlocatedAddress.Offset = RelativeOffsetInBlock;
                        if (IsIndirectVariable)
                        {
                            Data.Address.UnlocatedAddress.IndirectOffset = RelativeOffsetInIndirectionBlock;
                        }
                        else
                        {
                            Data.Address.UnlocatedAddress.IndirectOffset = 0;
                        }
                    }
                }
            }

            // Errors from the children are OR-ed into the caller's flag.
            SetInError = SetInError | SubElementsAddressCalculationInError;

        }


        /// <summary>
        /// Block/offset-only counterpart of CalculateBothAddressSubElements: the same indirection
        /// merge and the same offset rule, without any network address. The children share
        /// SetInError directly.
        /// </summary>
        private void CalculateUnlocatedSubElementAddress(FieldSubSymbol TheSubSymbol, UInt32 MainSymbolAreaBlock, UInt32 CurrentBlockOffset, UInt32 CurrentIndirectOffset, ref bool SetInError,
                                                        bool ParentAsIndirectAddressing)
        {
            bool IsIndirectVariable = ParentAsIndirectAddressing;

            IndirectAccessMode MergedIndirectionStatus = CombineIndirection(TheSubSymbol.AttachedToField.Address.Indirect, IsIndirectVariable);
            TheSubSymbol.Address.Indirect = MergedIndirectionStatus;

            TheSubSymbol.Address.UnlocatedAddress.InternalAddressing = true;
            TheSubSymbol.Address.UnlocatedAddress.Base = MainSymbolAreaBlock;

            UInt32 SubElementRelativeOffsetInBlock;
            UInt32 SubElementRelativeOffsetInIndirectionBlock = CurrentIndirectOffset;

            if (TheSubSymbol.Address.Indirect < IndirectAccessMode.IndirectFollowingLocatedAccessInTree)
            {
                SubElementRelativeOffsetInBlock = CurrentBlockOffset + TheSubSymbol.AttachedToField.Address.UnlocatedAddress.Offset;
                SubElementRelativeOffsetInIndirectionBlock = 0;

            }
            else
            {
                SubElementRelativeOffsetInBlock = CurrentBlockOffset;
                SubElementRelativeOffsetInIndirectionBlock = CurrentIndirectOffset + TheSubSymbol.AttachedToField.Address.UnlocatedAddress.Offset;
            }

            TheSubSymbol.Address.UnlocatedAddress.Offset = SubElementRelativeOffsetInBlock;
            TheSubSymbol.Address.UnlocatedAddress.IndirectOffset = SubElementRelativeOffsetInIndirectionBlock;

            // now for the element we base our calculus on the attached type
            if (TheSubSymbol.Address.Indirect > IndirectAccessMode.FirstLocalizedInTree)
            {
                IsIndirectVariable = true;
            }

            if (TheSubSymbol.ManageSubElements)
            {
                if (TheSubSymbol.AttachedType.Kind != ComplexDataTypeKind.Array)
                {
                    foreach (SubSymbol NextField in TheSubSymbol.SubSymbols)
                    {
                        CalculateUnlocatedSubElementAddress((FieldSubSymbol)NextField, MainSymbolAreaBlock, SubElementRelativeOffsetInBlock, SubElementRelativeOffsetInIndirectionBlock, ref SetInError, IsIndirectVariable);
                    }
                }
                else
                {
                    IEnumerator DataEnum = TheSubSymbol.SubSymbols.GetEnumerator();
                    DataEnum.Reset();
                    if (DataEnum.MoveNext())
                    {
                        SubSymbol Data = DataEnum.Current as SubSymbol;
                        Data.Address.LocatedType = LocatingType.UnlocatedAddress;
                        Data.Address.Indirect = CombineIndirection(Data.Address.Indirect, IsIndirectVariable);
                        Data.Address.UnlocatedAddress.InternalAddressing = true;

                        Data.Address.UnlocatedAddress.Base = MainSymbolAreaBlock;
                        Data.Address.UnlocatedAddress.Offset = SubElementRelativeOffsetInBlock;
                        if (IsIndirectVariable)
                        {
                            Data.Address.UnlocatedAddress.IndirectOffset = SubElementRelativeOffsetInIndirectionBlock;
                        }
                        else
                        {
                            Data.Address.UnlocatedAddress.IndirectOffset = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges a field's own indirection with whether the path above it is indirect. Under an
        /// indirect parent, a Direct or FirstLocalizedInTree field becomes
        /// IndirectFollowingLocatedAccessInTree, and an IndirectAccess field becomes
        /// IndirectAccessLackLocalizedAccess. IndirectFollowingLocatedAccessInTree and any other
        /// mode are returned unchanged, and so is every mode under a direct parent.
        /// </summary>
        private IndirectAccessMode CombineIndirection(IndirectAccessMode AttachedFieldIndirection, bool ParentTreeAsIndirectAddressing)
        {
            // Until the field is based on Literal Address, a reference is continuing
            // the indirect access path but the data itself begin to be construction is big packet of data
            if (AttachedFieldIndirection == IndirectAccessMode.DirectAccess || AttachedFieldIndirection == IndirectAccessMode.FirstLocalizedInTree )
            {
                if (ParentTreeAsIndirectAddressing)
                {
                    // Actually a subelement can't become the reference of an indirect access alone
                    return IndirectAccessMode.IndirectFollowingLocatedAccessInTree;
                }
                return AttachedFieldIndirection;

            }

            if (AttachedFieldIndirection == IndirectAccessMode.IndirectFollowingLocatedAccessInTree)
            {
                return IndirectAccessMode.IndirectFollowingLocatedAccessInTree;
            }

            if (AttachedFieldIndirection == IndirectAccessMode.IndirectAccess || AttachedFieldIndirection == IndirectAccessMode.IndirectAccess)
            {
                if (ParentTreeAsIndirectAddressing)
                {
                    return IndirectAccessMode.IndirectAccessLackLocalizedAccess;
                }
                else
                {
                    return AttachedFieldIndirection;
                }
            }

            return AttachedFieldIndirection;
        }

        #endregion

        #endregion

        #region Update support

        /// <summary>
        /// Nothing is written back to the export; this reports false.
        /// </summary>
        protected override bool OnPublish(Stream DestinationContent)
        {
            return false;
        }

        /// <summary>
        /// An update reruns the same header parse, which in update mode keeps the stored creation
        /// version and checks ID support again.
        /// </summary>
        protected override bool UpdateLinkInformation(object TheSourceDocument)
        {
            return OnFillLinkInformationInfoFromSource(TheSourceDocument);
        }

        #region Data Types update Support

        /// <summary>
        /// Updates or creates each collected type. _ProcessingUpdate is raised for the duration, so
        /// types reached recursively through ConvertAsDataTypeKind also go through UpdateADataType.
        /// The values are copied first because on-the-fly arrays may be added to the dictionary. A
        /// failing type does not stop the others, but it makes the result false.
        /// </summary>
        protected override bool UpdateDataTypes(object SourceContent)
        {
            _ProcessingUpdate = true;

            bool Ok = true;

            // Construct the Datatypes
            List<SourceDataTypeElement> ElementsToProcess = new List<SourceDataTypeElement>(_DataTypesToProcess.Values);

            foreach (SourceDataTypeElement NextDataType in ElementsToProcess)
            {
                Ok &= UpdateADataType(NextDataType);
            }

            ElementsToProcess.Clear();
            _ProcessingUpdate = false;
            return Ok;
        }

        /// <summary>
        /// Looks up the existing type in _ExistingDataTypes by InvariantID (ID-driven) or by name
        /// (name-driven). A match is marked HasBeenUpdated and reused: with an unchanged signature
        /// only its name and its on-the-fly array references are refreshed, and otherwise its
        /// signature and content are rewritten by kind. With no match, the type is created through
        /// ReadADataType, and a duplicate-ID or other exception is reported and returns false.
        /// </summary>
        private bool UpdateADataType(SourceDataTypeElement TheSource)
        {
            if (TheSource.Done)
            {
                return true;
            }

            XmlElement CommentNode;


            TheSource.Done = true;
            TheSource.InProgress = true;



            string NameOfDataType = "";
            bool IsAStructure = false;
            bool IsAnArray = false;
            if (TheSource.SourceLocation.Name == "DDTSource")
            {
                IsAStructure = (TheSource.SourceLocation["structure"] != null);
                // A DDTSource without a structure child is treated here as an array, without
                // checking for an array child.
                IsAnArray = !IsAStructure;

                NameOfDataType = TheSource.SourceLocation.Attributes["DDTName"].Value;
            }
            else
            {
                NameOfDataType = TheSource.SourceLocation.Attributes["nameOfFBType"].Value;
            }

            string NewSignature = GetAttributeValue(TheSource.SourceLocation, "TypeSignatureCheckSumString");


            ExistingDataType foundExistingDataType;
            string keyName;
            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                keyName = TheSource.ID;
            }
            else
            {
                keyName = NameOfDataType;
            }

            if (_ExistingDataTypes.TryGetValue(keyName, out foundExistingDataType))
            {
                foundExistingDataType.HasBeenUpdated = true;
                TheSource.CreatedType = foundExistingDataType.TheDataType;
                // Equal signature text means no content change; CheckForAutomaticCreatedType then
                // keeps the on-the-fly arrays that the type refers to.
                if (foundExistingDataType.TheDataType.Signature.ToString() == NewSignature)
                {
                    CheckForAutomaticCreatedType(foundExistingDataType);
                    TheSource.InProgress = false;

                    // we must keep synchronization between name and id for names things
                    if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                    {
                        // In ID-driven mode the type may have been renamed in the source, so its
                        // name follows the new one even when nothing else changed.
                        UpdateDataTypeName(foundExistingDataType.TheDataType, NameOfDataType);
                    }


                    return true;
                }

                // Type modified
                if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                {
                    UpdateDataTypeName(foundExistingDataType.TheDataType, NameOfDataType);
                }


                foundExistingDataType.TheDataType.Signature = NewSignature;

                if (IsAStructure)
                {
                    UpdateStructure(TheSource.SourceLocation, foundExistingDataType);
                }
                else if (IsAnArray)
                {
                    UpdateArray(TheSource.SourceLocation, foundExistingDataType);
                }
                else
                {
                    // A node that is neither a structure nor an array DDT is an FBSource here.
                    UpdateFunctionBlock(TheSource, foundExistingDataType);
                }
            }
            else
            {
                // We must create the type
                try
                {
                    // Done was set above; it is cleared so that ReadADataType does not return at
                    // once.
                    TheSource.Done = false;
                    ReadADataType(TheSource);
                    TheSource.InProgress = false;
                    return true;
                }
                catch (ItemIDException exception)
                {
                    string message = _ModuleName + " Some data types have duplicate IDs : Update not completed. "; 
                    // Duplicate IDs in ID-driven mode while parameter 1 is "false" get a hint
                    // about that option, quoting the parameter's label in the message.
                    if (this._ResolutionDrivenType == ResolutionDrivenType.IdDriven && ((XVMYesNoParameter)_ConnectionInfo.Parameters[1]).Value == "false")
                    {
                        message = message + "Application has probably been uploaded from PLC! Option '" + _ConnectionInfo.Parameters[1].Label + "' might be turned on.";
                    }

                    LogHelper.Error(message, exception);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.DataTypeAlreadyExists, message);
                    RaiseError(ErrorCodes.ErrorOnFile, message);

                    return false;
                }
                catch (Exception exception)
                {
                    string message = _ModuleName + " Exception in Application : Update not completed -" + exception.Message;
                    LogHelper.Error(message, exception);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConvertionUnsupported, message);
                    RaiseError(ErrorCodes.ErrorOnFile, message);

                    return false;
                }
            }


            if (_SourceIsXVM)
            {
                string extSize = GetAttributeValue(TheSource.SourceLocation, "TypeSize");

                Int32 ExternalSize = -1;
                // A missing or non-numeric TypeSize sets -1, whereas the first load leaves the
                // size as it was.
                if (Int32.TryParse(extSize, out ExternalSize))
                {
                    TheSource.CreatedType.ExternDataSize = ExternalSize;
                }
                else
                {
                    TheSource.CreatedType.ExternDataSize = -1;
                }
            }


            if (!string.IsNullOrEmpty(GetAttributeValue(TheSource.SourceLocation, "IsTypeLocked")))
            {
                TheSource.CreatedType.Origin = OriginType.OriginatedFromAFrozenDataType;
            }

            // A comment removed from the source also clears the type's comment.
            CommentNode = TheSource.SourceLocation["comment"];
            if (CommentNode != null)
            {
                    TheSource.CreatedType.Comment.SetMonolanguageString(CommentNode.InnerText, _Language);     
            }
            else
            {
                TheSource.CreatedType.Comment.DeleteAll();
            }
            TheSource.InProgress = false;

            return true;
        }


        /// <summary>
        /// Gives TheDataType the name WithName. Another type that holds that name under a different
        /// ID is first renamed by appending a GUID string, so names stay unique.
        /// </summary>
        void UpdateDataTypeName(DataTypeBase TheDataType, string WithName)
        {
            DataTypeListItem conflictingType = _ListOfDataTypes.GetByName(WithName);
            if (conflictingType != null && conflictingType.ID != TheDataType.ID)
            {
                // The conflicting type have it's name updated with the fact it's obsolete
                Guid FreeChars = Guid.NewGuid();
                string s = FreeChars.ToString();
                conflictingType.Name = conflictingType.Name + s;
            }

            TheDataType.Name = WithName;
        }

        /// <summary>
        /// Keeps the on-the-fly array types used by an unchanged type. Such arrays have no
        /// DDTSource, so nothing else in this pass marks them updated or indexes them.
        /// </summary>
        private void CheckForAutomaticCreatedType(ExistingDataType FoundDataType)
        {
            // if data type is not kind of those listet below it may subscript some created array
            switch (FoundDataType.TheDataType.Kind)
            {
                case (ComplexDataTypeKind.Structure):
                    CheckForAutomaticCreatedByStructure(FoundDataType);
                    break;

                case (ComplexDataTypeKind.FunctionBlock):
                    CheckForAutomaticCreatedByFunctionBlock(FoundDataType);
                    break;

                case (ComplexDataTypeKind.Array):
                    CheckForAutomaticCreatedByArray(FoundDataType);
                    break;
            }
        }

        private void CheckForAutomaticCreatedByStructure(ExistingDataType FoundDataType)
        {
            CheckForAutomaticCreatedinFieldList((FoundDataType.TheDataType as StructureDataType).Fields);
        }

        /// <summary>
        /// Only the input, in/out and output lists are checked; public locals are not.
        /// </summary>
        private void CheckForAutomaticCreatedByFunctionBlock(ExistingDataType FoundDataType)
        {
            FunctionBlockDataType DootedData = (FoundDataType.TheDataType as FunctionBlockDataType);
            CheckForAutomaticCreatedinFieldList(DootedData.InputFields);
            CheckForAutomaticCreatedinFieldList(DootedData.InOutFields);
            CheckForAutomaticCreatedinFieldList(DootedData.OutputFields);
        }

        /// <summary>
        /// For each field whose type is an array found by name among the existing types, an
        /// on-the-fly one is marked updated and added to _DataTypesToProcess as Done, so later
        /// references resolve to it. An array type missing from the existing types is reported.
        /// </summary>
        private void CheckForAutomaticCreatedinFieldList(FieldList Fields)
        {
            foreach (Field CheckedField in Fields)
            {
                if (CheckedField.AttachedType != null && (CheckedField.AttachedType.Kind == ComplexDataTypeKind.Array)) // Array
                {
                    ExistingDataType existing;
                    if (_ExistingDataTypesByName.TryGetValue(CheckedField.AttachedType.Name, out existing))
                    {
                        if (existing.TheDataType.Origin == OriginType.CreatedOnTheFly)
                        {
                            existing.HasBeenUpdated = true;
                            SourceDataTypeElement DTElement;

                            if (!_DataTypesToProcess.TryGetValue(CheckedField.AttachedType.Name, out DTElement))
                            {
                                DTElement = new SourceDataTypeElement();
                                DTElement.TypeName = existing.TheDataType.Name;
                                DTElement.Done = true;
                                DTElement.CreatedType = existing.TheDataType;

                                _DataTypesToProcess.Add(existing.TheDataType.Name, DTElement);
                            }
                        }
                    }
                    else
                    {
                        string strMessage = "Field " + CheckedField.FullName + " DataType " + CheckedField.AttachedType.Name + " not found";
                        LogHelper.Info(strMessage);
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConvertionUnsupported, strMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same check to an array whose element type is itself an array.
        /// </summary>
        private void CheckForAutomaticCreatedByArray(ExistingDataType FoundDataType)
        {
            ArrayDataType TheArray = (FoundDataType.TheDataType as ArrayDataType); // Array

            if (TheArray.AttachedType != null && TheArray.AttachedType.Kind == ComplexDataTypeKind.Array)
            {
                ExistingDataType existing;
                if (_ExistingDataTypesByName.TryGetValue(TheArray.AttachedType.Name, out existing))
                {
                    if (existing.TheDataType.Origin == OriginType.CreatedOnTheFly)
                    {
                        existing.HasBeenUpdated = true;
                        SourceDataTypeElement DTElement;

                        if (!_DataTypesToProcess.TryGetValue(TheArray.AttachedType.Name, out DTElement))
                        {
                            // Add The Element to created with the good name
                            DTElement = new SourceDataTypeElement();
                            DTElement.TypeName = existing.TheDataType.Name;
                            DTElement.Done = true;
                            DTElement.CreatedType = existing.TheDataType;
                            _DataTypesToProcess.Add(existing.TheDataType.Name, DTElement);
                        }
                    }
                }
                else
                {
                    string strMessage = "Field " + TheArray.AttachedType.FullName + " DataType " + TheArray.AttachedType.Name + " not found";
                    LogHelper.Info(strMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConvertionUnsupported, strMessage);
                }
            }
        }

        #region Item Update

        /// <summary>
        /// Rewrites an existing type as a structure. If it was of another kind,
        /// ReplaceThisTypeByNewKind produces the replacement, which is stored back into the
        /// ExistingDataType so later code sees the new object.
        /// </summary>
        private void UpdateStructure(XmlNode TheNode, ExistingDataType ForExistingDataType)
        {
            StructureDataType DootedStructure = null;
            if (ForExistingDataType.TheDataType.Kind == ComplexDataTypeKind.Structure)
            {
                DootedStructure = ForExistingDataType.TheDataType as StructureDataType;
            }
            else
            {
                DootedStructure = ForExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Structure) as StructureDataType;
                ForExistingDataType.TheDataType = DootedStructure;
            }
            DootedStructure.IsBlockMode = true;

            // Read the fields
            UpdateFieldList(TheNode, "structure/variables", DootedStructure.Fields, AccessMode.Unknown, DootedStructure);
        }

        /// <summary>
        /// Same pattern for arrays; the returned array is the object in use after a possible
        /// replacement.
        /// </summary>
        private ArrayDataType UpdateArray(XmlNode TheNode, ExistingDataType ForExistingDataType)
        {
            ArrayDataType TheArray = null;

            if (ForExistingDataType.TheDataType.Kind == ComplexDataTypeKind.Array)
            {
                TheArray = ForExistingDataType.TheDataType as ArrayDataType;
            }
            else
            {
                TheArray = ForExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.Array) as ArrayDataType;
                ForExistingDataType.TheDataType = TheArray;
            }
            TheArray.IsBlockMode = true;

            UpdateArraySizeAndType(TheArray, TheNode["array"].InnerText);
            return TheArray;
        }


        /// <summary>
        /// Update form of SetArraySizeAndType: it resolves the element through ResolveDataType,
        /// rejects Unknown as well as Unsupported, and reuses dimensions by position. Example: an
        /// array with two dimensions updated to ARRAY[0..4] OF INT has its first dimension set to
        /// start 0 and size 5, and its second removed.
        /// </summary>
        public bool UpdateArraySizeAndType(ArrayDataType TheArray, string TheFormalName)
        {
            //ARRAY[1..200, 3..5] OF string[100]  for string[100]
            //ARRAY[1..200, 3..5] OF LD_CONSTANTE for DDT LD_CONSTANTE
            //ARRAY[1..200, 3..5] OF MV_CONSTANTE for DDT MV_CONSTANTE
            //ARRAY[1..200, 3..5] OF MV_CONSTANTE (IS COMMENT)  for type MV_CONSTANTE
            //ARRAY[1..4] OF INT for INT
            //ARRAY[0..2] OF MAV_CONSTANTE
            //ARRAY[0..2] OF BOOL
            string Dimensions = TheFormalName.Substring(6, TheFormalName.IndexOf("]") - 6);
            string ElementDataTypeName = TheFormalName.Substring(TheFormalName.IndexOf(" OF ") + 4);
            string[] Bounds = Dimensions.Split(',');

            DataTypeBase AttachedType;
            int ExtractedStringLength;
            bool isIecPointer;


            DataTypeKind ForKind = ResolveDataType(ElementDataTypeName, null, out AttachedType,
                                                                     out ExtractedStringLength, out isIecPointer);

            if (ForKind == DataTypeKind.Unknown || ForKind == DataTypeKind.Unsupported)
            {
                string strMessage = "Type Kind " + ElementDataTypeName + " not found for array type " + TheFormalName + " or is not defined ";

                LogHelper.Info(strMessage);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                return false;
            }

            if ((int)ForKind <= (int)DataTypeKind.Unsupported)
            {
                TheArray.DataTypeKind = ForKind;
                TheArray.ElementUserVisibleTypeName = ElementDataTypeName;
                if (ForKind == DataTypeKind.String || ForKind == DataTypeKind.IsoString)
                {
                    TheArray.StringLength = ExtractedStringLength;
                }
            }
            else
            {
                TheArray.AttachedType = AttachedType;
            }

            TheArray.UserVisibleTypeName = TheFormalName;

            for (int i = 0; i < Bounds.Length; i++)
            {
                Match currentMatch = Regex.Match(Bounds[i], @"(-?\d+)\.\.(-?\d+)");

                // Existing dimensions are rewritten in place; extra bounds append new dimensions.
                if (TheArray.Dimensions.Count > i)
                {
                    TheArray.Dimensions[i].StartIndex = System.Int32.Parse(currentMatch.Groups[1].Value);
                    TheArray.Dimensions[i].Size = System.Int32.Parse(currentMatch.Groups[2].Value) - TheArray.Dimensions[i].StartIndex + 1;
                }
                else
                {
                    ArrayDimension addedDimension = new ArrayDimension(TheArray);

                    addedDimension.StartIndex = System.Int32.Parse(currentMatch.Groups[1].Value);
                    addedDimension.Size = System.Int32.Parse(currentMatch.Groups[2].Value) - addedDimension.StartIndex + 1;
                }
            }

            // Remove the dimensions that are no more defined
            while (TheArray.Dimensions.Count > Bounds.Length)
            {
                // Dimensions beyond the new count are removed from the end.
                TheArray.Dimensions.RemoveAt(TheArray.Dimensions.Count - 1);
            }

            return true;
        }

        /// <summary>
        /// Rewrites an existing type as a function block, replacing it if it was of another kind,
        /// and updates its four field lists from ExternalToolsOnly, the decrypted part or the
        /// FBSource node. The access computation here also counts public locals, so any public
        /// local makes the block ReadWrite.
        /// </summary>
        private void UpdateFunctionBlock(SourceDataTypeElement TheSource, ExistingDataType ForExistingDataType)
        {
            FunctionBlockDataType TheFB = null;

            if (ForExistingDataType.TheDataType.Kind == ComplexDataTypeKind.FunctionBlock)
            {
                TheFB = ForExistingDataType.TheDataType as FunctionBlockDataType;
            }
            else
            {
                TheFB = ForExistingDataType.TheDataType.ReplaceThisTypeByNewKind(ComplexDataTypeKind.FunctionBlock) as FunctionBlockDataType;
                ForExistingDataType.TheDataType = TheFB;
            }

            TheFB.Synchronous = false;


            XmlNode FBInformationPart;
            XmlDocument DecryptedPart = null;
            
            if (TheSource.SourceLocation.SelectSingleNode("ExternalToolsOnly") != null)
            {
                    // new XVM FCT is available
                    FBInformationPart = TheSource.SourceLocation.SelectSingleNode("ExternalToolsOnly");
            }
            else
            {
                // Detect vouted Function Block (crypted)
                FBInformationPart = DecryptFuntionBlockContent(TheSource.SourceLocation, ref DecryptedPart);
            }


            // Read the fields
            UpdateFieldList(FBInformationPart, "inputParameters/variables", TheFB.InputFields, AccessMode.ReadWrite, TheFB);
            UpdateFieldList(FBInformationPart, "inOutParameters/variables", TheFB.InOutFields, AccessMode.ReadWrite, TheFB);
            UpdateFieldList(FBInformationPart, "outputParameters/variables", TheFB.OutputFields, AccessMode.Write, TheFB);
            UpdateFieldList(FBInformationPart, "publicLocalVariables/variables", TheFB.Parameters, AccessMode.Unknown, TheFB);
            DecryptedPart = null;

            // Compute Access
            if ((TheFB.InOutFields.Count > 0) || (TheFB.Parameters.Count > 0) || ((TheFB.InputFields.Count > 0) && (TheFB.OutputFields.Count > 0)))
            {
                // Theses are Read Write
                TheFB.Access = AccessMode.ReadWrite;
            }
            else if (TheFB.InputFields.Count > 0 || TheFB.Parameters.Count > 0)
            {
                TheFB.Access = AccessMode.ReadWrite;
            }
            else if (TheFB.OutputFields.Count > 0)
            {
                TheFB.Access = AccessMode.Write;
            }
            else
            {
                TheFB.Access = AccessMode.Unknown;
            }
        }

        /// <summary>
        /// Brings an existing field list in line with the variables nodes under TheXpath. Each
        /// visible node becomes a FieldSetting keyed by name (name-driven) or by InvariantID
        /// (ID-driven), with its order and any matching existing field. Fields whose key is absent
        /// are removed, the settings are sorted and checked, and each is then applied in order:
        /// matched fields are renamed and reordered, the others are created, and type, comment,
        /// addressing and access are rewritten.
        /// </summary>
        private void UpdateFieldList(XmlNode TheNode, string TheXpath, FieldList Fields, AccessMode TheAccess, DataTypeBase TheParent)
        {
            XmlAttribute AttributeData;

            FieldSettingList Converter = new FieldSettingList();
            uint FieldOrder = 0;

            foreach (XmlNode SourceItem in TheNode.SelectNodes(TheXpath))
            {
                if (SourceItem.SelectSingleNode("attribute[@name='IsVariableHidden']") != null)
                {
                    continue;
                }

                FieldSetting NewSetting = new FieldSetting();

                NewSetting.FutureFieldInfo = SourceItem;

                if (_ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                {
                    NewSetting.ID = SourceItem.Attributes["name"].Value;
                    NewSetting.Name = NewSetting.ID;
                }
                else
                {
                    // In ID-driven mode every visible variable must carry InvariantID, because its
                    // value is read without a null check.
                    XmlNode id = SourceItem.SelectSingleNode("attribute[@name='InvariantID']");
                    NewSetting.ID = id.Attributes["value"].Value;
                    NewSetting.Name = SourceItem.Attributes["name"].Value;
                }



                // Hidden variables take no order number, so the orders stay contiguous over the
                // visible ones.
                NewSetting.Order = FieldOrder;
                FieldOrder++;

                if (_ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                {
                    NewSetting.ExistingField = Fields.FindFieldByName(NewSetting.Name);
                }
                else
                {
                    NewSetting.ExistingField = Fields.GetByID(NewSetting.ID);
                }

                Converter.Add(NewSetting);
            }

            // Now we remove the missing items
            ArrayList Missings = new ArrayList();
            // Missing fields are collected first and removed afterwards, so Fields is not changed
            // while it is enumerated.
            foreach (Field NextField in Fields )
            {
                string Key;
                if (_ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                {
                    Key = NextField.Name;
                }
                else
                {
                    Key = NextField.ID;
                }

                // In name-driven mode the key is the name, which matches the ID that was set equal
                // to the name above.
                if (!Converter.AFieldExistWithID(Key))
                {
                    Missings.Add(NextField);
                }
            }

            foreach (Field NextMissingField in Missings)
            {
                Fields.Remove(NextMissingField);
            }

            // When SortAndCheck fails, the whole list is emptied and nothing is rebuilt.
            if (!Converter.SortAndCheck()) 
            {
                Fields.Clear();
                return;
            }

            // now we can update the elements in the right order
            foreach (FieldSetting NextSetting in Converter)
            {
                Field ThefutureField = NextSetting.ExistingField;
                if (ThefutureField == null)
                {
                    //  Create It
                    string freeID = null;
                    if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                    {
                        freeID = NextSetting.ID;

                        // Before an ID-driven field is created, a field that already has the name
                        // is renamed with a GUID suffix.
                        Field conflictingName = Fields.FindFieldByName(NextSetting.Name);
                        if (conflictingName != null)
                        {
                            // The conflicting type have it's name updated with the fact it's obsolete
                            Guid FreeChars = Guid.NewGuid();
                            string s = FreeChars.ToString();
                            conflictingName.Name = conflictingName.Name + s;
                        }

                    }

                    ThefutureField = new Field(Fields, NextSetting.Order, freeID, NextSetting.Name);

                }
                else
                {

                    if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
                    {
                        //update the name - we are in ID mode we may update the name
                        UpdateFieldName(Fields, ThefutureField, (NextSetting.Name));

                    }
                    ThefutureField.FieldOrder = NextSetting.Order;
                }


                AttributeData = NextSetting.FutureFieldInfo.Attributes["typeName"];
                if (AttributeData != null)
                {
                    int ExtractedStringLength;
                    bool isIecPointer;
                    DataTypeBase attachedType;
                    DataTypeKind FutureFieldKind = ResolveDataType(AttributeData.Value, "", out attachedType, out ExtractedStringLength, out isIecPointer);

                    // An Unknown type kind skips the rest of this field's update, leaving its
                    // earlier comment and addressing as they were.
                    if (FutureFieldKind == DataTypeKind.Unknown)
                    {
                        LogHelper.Info("Skipping field " + ThefutureField.FullName + " because Kind could not be determined");

                        string strMessage = "Field " + ThefutureField.FullName + " kind of Data Type not found";
                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                        continue;
                    }

                    if ((int)FutureFieldKind <= (int)DataTypeKind.Unsupported)
                    {
                        ThefutureField.DataTypeKind = FutureFieldKind;

                        AttributeData = NextSetting.FutureFieldInfo.Attributes["typeName"];
                        if (AttributeData != null)
                        {
                            ThefutureField.UserVisibleTypeName = AttributeData.Value;
                        }

                        if (FutureFieldKind == DataTypeKind.String || FutureFieldKind == DataTypeKind.IsoString)
                        {
                            ThefutureField.StringLength = ExtractedStringLength;
                        }
                    }
                    else
                    {
                        // Complex fields clear the visible name and take the attached type.
                        ThefutureField.UserVisibleTypeName = "";
                        ThefutureField.AttachedType = attachedType;
                    }
                }
                else
                {
                    ThefutureField.DataTypeKind = DataTypeKind.Unsupported;
                    string strMessage = "Failed to load Field " + ThefutureField.Name + " At " + XmlUtiliies.GetXPathOfNode(NextSetting.FutureFieldInfo) + ", Field typeName missing";
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConvertionUnsupported, strMessage);
                    // A variable without typeName marks this field Unsupported and ends the loop,
                    // so the later settings are not applied.
                    return;
                }

                XmlElement CommentNode = NextSetting.FutureFieldInfo["comment"];
                if (CommentNode != null)
                {
                    ThefutureField.Comment.SetMonolanguageString(CommentNode.InnerText, _Language);
                }
                else
	            {
                    ThefutureField.Comment.DeleteAll();
	            }

                bool HasIndirectAccess = false;
                UInt32 Base = 0;
                UInt32 Offset = 0;
                if (_SourceIsXVM)
                {
                    // Same attribute handling as in ReadAField, including its reliance on
                    // attribute order.
                    foreach (XmlNode NextAttributeItem in NextSetting.FutureFieldInfo.SelectNodes("attribute"))
                    {
                        string AttributeName = NextAttributeItem.Attributes["name"].Value;

                        switch (AttributeName)
                        {
                            case "AreaBlock":
                                Base = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                                break;

                            case "AreaOffset":
                                Offset = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                                break;

                            case "IndirectionKind":
                                switch (NextAttributeItem.Attributes["value"].Value)
                                {
                                    case "0":
                                        // NONE
                                        ThefutureField.Address.Indirect = IndirectAccessMode.DirectAccess;
                                        break;

                                    case "1":
                                    case "2":
                                    case "3":
                                        ThefutureField.Address.Indirect = IndirectAccessMode.IndirectAccess;
                                        break;

                                    case "4":
                                        HasIndirectAccess = true;
                                        break;

                                    default:
                                        string strMessage = "Unknown IndirectionKind type for " + ThefutureField.FullName;
                                        _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.UnsupportedAddressing, strMessage);
                                        RaiseError(ErrorCodes.FileIsNotSupported, strMessage);
                                        // unknow tag assume direct access.
                                        ThefutureField.Address.Indirect = IndirectAccessMode.DirectAccess;
                                        break;
                                }
                                break;

                            case "RequestAccessRight":
                                if (!HasIndirectAccess && TheAccess == AccessMode.Unknown)
                                {
                                    switch (NextAttributeItem.Attributes["value"].Value)
                                    {
                                        case "0":
                                            // None
                                            ThefutureField.Access = AccessMode.None;
                                            break;

                                        case "1":
                                            // W
                                            ThefutureField.Access = AccessMode.Write;
                                            break;

                                        case "2":
                                            // RW
                                            ThefutureField.Access = AccessMode.ReadWrite;
                                            break;

                                        case "3":
                                            // R
                                            ThefutureField.Access = AccessMode.Read;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                break;
                            default:
                                break;

                        }
                    }

                    // No Indirect access mode can only be set if the field has not its own value 
                    if (HasIndirectAccess)
                    {
                        ThefutureField.Address.Indirect = IndirectAccessMode.DirectAccess;
                        ThefutureField.Access = AccessMode.None;




                        ThefutureField.Address.UnlocatedAddress.InternalAddressing = false;
                    }
                    else
                    {
                        ThefutureField.Address.UnlocatedAddress.Base = Base;
                        ThefutureField.Address.UnlocatedAddress.Offset = Offset;

                        if (TheAccess != AccessMode.Unknown)
                        {
                            ThefutureField.Access = TheAccess;
                        }
                    }
                    
                }
                else
                {
                    // For non-XVM sources the field's access is set to Unknown, whatever TheAccess
                    // is.
                    ThefutureField.Access = AccessMode.Unknown;
                }

            }
        }


        /// <summary>
        /// Same rename-on-conflict rule as UpdateDataTypeName, within a single field list.
        /// </summary>
        private void UpdateFieldName(FieldList FromFieldList, Field ForField, string WithName)
        {
            Field conflictingField = FromFieldList.FindFieldByName(WithName);
            if (conflictingField != null && conflictingField.ID != ForField.ID)
            {
                // The conflicting field have it's name updated with the fact it's obsolete
                Guid FreeChars = Guid.NewGuid();
                string s = FreeChars.ToString();
                conflictingField.Name = conflictingField.Name + s;
            }

            ForField.Name = WithName;
        }
        #endregion


        #region Common Support

        /// <summary>
        /// Update counterpart of ConvertAsDataTypeKind. Collected types that are not yet done go
        /// through UpdateADataType.
        /// </summary>
        private DataTypeKind ResolveDataType(string TheName, string TheAddress, out DataTypeBase AttachedType, out int WithStringLength, out bool IsIECPOinter)
        {
            SourceDataTypeElement SourceElement = null;

            AttachedType = null;
            WithStringLength = 0;

            string TypeNameWithoutRef = TheName;

            DataTypeKind LocalKind = ConvertAsBasicKind(ref TypeNameWithoutRef, TheAddress, out WithStringLength, out IsIECPOinter);

            if (LocalKind != DataTypeKind.Unknown)
            {
                return LocalKind;
            }

            // Is an array ?
            if (TypeNameWithoutRef.StartsWith("ARRAY["))
            {
                // Arrays of >= 2 dimensions are treated as being of arrays of 1 dimension internally.
                // So their identifiers contain "#1": "ARRAY#1[0..1, 3..5] OF xyz".
                // So in order to find them by their type name in the list of data types,
                // we need to create the HashName in the same manner (MakeItemNameIECCompatibleName())
                // to get the same identifier.
                string constructedName = JaldeMex.SymbolSharing.Utility.Utilities.MakeItemNameIECCompatibleName(TypeNameWithoutRef);

                // An inline array is looked up first among the collected types, then among the
                // existing types by name, where an on-the-fly one is marked updated, and only then
                // created.
                if (!_DataTypesToProcess.TryGetValue(constructedName, out SourceElement))
                {
                    ExistingDataType existing;
                    if (_ExistingDataTypesByName.TryGetValue(constructedName, out existing))
                    {
                        AttachedType = existing.TheDataType;
                        if (existing.TheDataType.Origin == OriginType.CreatedOnTheFly)
                        {
                            existing.HasBeenUpdated = true;
                        }
                    }
                    else
                    {
                        AttachedType = CreatesNonDDTArray(TypeNameWithoutRef);
                    }
                }
                else
                {
                    AttachedType = SourceElement.CreatedType;
                }
                return DataTypeKind.Array;
            }

            // modifier are  not supported 
            if (TypeNameWithoutRef.IndexOf(" ") >= 0)
            {
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, "Unsupported modifier for type :" + TypeNameWithoutRef);
                return DataTypeKind.Unsupported;
            }

            if (_DataTypesToProcess.TryGetValue(TypeNameWithoutRef, out SourceElement))
            {
                if (SourceElement.InProgress)
                {
                    // Loop definition error
                    string strMessage = "Definition in loop for " + TypeNameWithoutRef;
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConvertionUnsupported, strMessage);
                    RaiseError(ErrorCodes.FileIsNotSupported, strMessage + " : " + _ConnectionInfo.IdentifierName);

                    return DataTypeKind.Unknown;
                }

                if (!SourceElement.Done)
                {
                    // Sometimes referenced types are not defined on the container side
                    UpdateADataType(SourceElement);
                }

                AttachedType = SourceElement.CreatedType;
                if (AttachedType == null)
                {
                    // We failed to convert it (can be due to being in loop)
                    SourceElement.Done = false;
                    return DataTypeKind.Unsupported;
                }

                // Standard result to preserved compatibility in EDIT
                return DataTypeBase.ConvertAsDataTypeKind(AttachedType.Kind);
            }

            return DataTypeKind.Unsupported;
        }

        #endregion


        #region Symbol update Support

        /// <summary>
        /// Gathers the update's symbol definitions into _FutureSymbols without changing symbols
        /// yet; the exception is that missing resource and program groups are created and found
        /// ones are marked updated. It uses the same three passes as LoadSourceSymbols, and
        /// UpdateSymbols later matches the collected entries against the existing symbols.
        /// </summary>
        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            XmlNode rootNode = ((TheSourceDocument as XmlDocument).DocumentElement) as XmlNode;

            if (_CanUsePouUsageDescription)
            {
                CollectsProcessAndSafetySymbols(rootNode);
            }
            CollectsPOUSymbols(rootNode);

            ValueModificationRate AssignedRate = ValueModificationRate.GetNonAssociatedValueModificationRate();
            AssignedRate.RateType = ValueModificationRateType.ReadOnAccess;
            CollectsGlobalVariables(rootNode, AssignedRate);

            return true;
        }

        private void CollectsProcessAndSafetySymbols(XmlNode TheRootNode)
        {
            // 2 Solutions :
            // 1 - to use the resource
            // 2 - to use the taskDesc

            //  taskDesc[@task='MAST']
            XmlNode processAndSafetyDefinition = TheRootNode.SelectSingleNode("logicConf");

            if (processAndSafetyDefinition != null)
            {
                ValueModificationRate AssignedRate;
                foreach (XmlNode NextResource in processAndSafetyDefinition.SelectNodes("resource"))
                {
                    AssignedRate = ValueModificationRate.GetNonAssociatedValueModificationRate();

                    string ResourceName = NextResource.Attributes["resName"].Value;

                    string ResourceInvariantGUID = "$SAFETY$" + ResourceName;
                    // Resource groups are matched by their "$SAFETY$" ID, and a match is marked
                    // updated when it is listed among the existing symbols.
                    SymbolsGroup ParentResourceGroup = _AssociatedLink.Symbols.GetSymbolsGroupByID(ResourceInvariantGUID);
                    if (ParentResourceGroup != null)
                    {
                        ExistingSymbolListItem existing;
                        if (_ExistingSymbols.TryGetValue(ResourceInvariantGUID, out existing))
                        {
                            existing.HasBeenUpdated = true;
                        }
                    }
                    else
                    {
                        ParentResourceGroup = new SymbolsGroup(_AssociatedLink, null, "$SAFETY$" + ResourceName, ResourceName);
                        ParentResourceGroup.Origin = OriginType.OriginatedFromAFrozenDataType;
                    }

                    if (ResourceName == "safe")
                    {
                        AssignedRate.RateType = ValueModificationRateType.Cyclical;
                        AssignedRate.TimeBase = 20;
                    }
                    else
                    {
                        // UnityPro1.4 Not Works
                        // Nor with the FBs Instances
                        XmlNode RateDef = NextResource.SelectSingleNode("taskDesc[@task='MAST']");
                        if (RateDef == null)
                        {
                            RateDef = NextResource.SelectNodes("taskDesc")[0];
                        }

                        if (RateDef == null)
                        {
                            AssignedRate.RateType = ValueModificationRateType.ReadOnAccess;
                        }
                        else
                        {
                            GetModificationRateDefinition(RateDef, ref AssignedRate);
                        }
                    }

                    // Process IN OUT and Temp
                    foreach (XmlNode NextVariable in NextResource.SelectNodes("inputParameters/variables"))
                    {
                        AddCollectedResourceElement(NextVariable, ParentResourceGroup, AssignedRate, AccessMode.ReadWrite);
                    }
                    foreach (XmlNode NextVariable in NextResource.SelectNodes("outputParameters/variables"))
                    {
                        AddCollectedResourceElement(NextVariable, ParentResourceGroup, AssignedRate, AccessMode.ReadWrite);
                    }
                    foreach (XmlNode NextVariable in NextResource.SelectNodes("privateLocalVariables/variables"))
                    {
                        AddCollectedResourceElement(NextVariable, ParentResourceGroup, AssignedRate, AccessMode.Write);
                    }
                }
            }

        }

        private void CollectsPOUSymbols(XmlNode TheRootNode)
        {
            // Load The Information from the Program part
            foreach (XmlNode NextPou in TheRootNode.SelectNodes("programUnit"))
            {
                string ProgramName = NextPou.Attributes["name"].Value;
                string InstanceInvariantGUID = null;

                SymbolsGroup ParentResourceGroup = null;
                ValueModificationRate AssignedRate = ValueModificationRate.GetNonAssociatedValueModificationRate();
                if (_CanUsePouUsageDescription)
                {
                    XmlNodeList taskVariables = TheRootNode.SelectNodes("logicConf/resource/taskDesc/programUnitDesc[@name='" + ProgramName + "']");

                    if (taskVariables.Count > 0)
                    {
                        XmlNode progDesc = taskVariables[0];
                        string resHolderName = progDesc.ParentNode.ParentNode.Attributes["resName"].Value;
                        ParentResourceGroup = _AssociatedLink.GetSymbolsGroupByName(resHolderName);
                        InstanceInvariantGUID = ProgramName;

                        GetModificationRateDefinition(progDesc.ParentNode, ref AssignedRate);

                    }

                    XmlNodeList privateVariables = TheRootNode.SelectNodes("logicConf/resource/privateLocalVariables/variables[@typeName='$" + ProgramName + "']");

                    if (privateVariables.Count > 0)
                    {
                        InstanceInvariantGUID = privateVariables[0].SelectSingleNode("attribute[@name='InvariantID']").Attributes["value"].Value;

                        InstanceInvariantGUID = InstanceInvariantGUID.Substring(0, InstanceInvariantGUID.Length - 2);
                    }
                }
                else
                {
                    XmlNodeList dataBlockVariables = TheRootNode.SelectNodes("dataBlock/variables[@typeName='$" + ProgramName + "']");

                    if (dataBlockVariables.Count > 0)
                    {
                        InstanceInvariantGUID = dataBlockVariables[0].SelectSingleNode("attribute[@name='InvariantID']").Attributes["value"].Value;

                        InstanceInvariantGUID = InstanceInvariantGUID.Substring(0, InstanceInvariantGUID.Length - 2);
                    }
                }

                
                // Program groups are matched by the ID computed above, then reused and marked
                // updated, or created.
                SymbolsGroup theNewPousGroup = _AssociatedLink.Symbols.GetSymbolsGroupByID(InstanceInvariantGUID);
                if (theNewPousGroup != null)
                {
                    ExistingSymbolListItem existing;
                    if (_ExistingSymbols.TryGetValue(InstanceInvariantGUID, out existing))
                    {
                        existing.HasBeenUpdated = true;
                    }
                }
                else
                {
                    theNewPousGroup = new SymbolsGroup(_AssociatedLink, ParentResourceGroup, InstanceInvariantGUID, ProgramName);
                    theNewPousGroup.Origin = OriginType.Normal;
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("inputParameters/variables"))
                {
                    AddCollectedResourceElement(NextVariable, theNewPousGroup, AssignedRate, AccessMode.ReadWrite);
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("inOutParameters/variables"))
                {
                    AddCollectedResourceElement(NextVariable, theNewPousGroup, AssignedRate, AccessMode.ReadWrite);
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("outputParameters/variables"))
                {
                    AddCollectedResourceElement(NextVariable, theNewPousGroup, AssignedRate, AccessMode.Write);
                }

                foreach (XmlNode NextVariable in NextPou.SelectNodes("publicLocalVariables/variables"))
                {
                    AddCollectedResourceElement(NextVariable, theNewPousGroup, AssignedRate, AccessMode.ReadWrite);
                }
            }
        }

        /// <summary>
        /// Adds each dataBlock variable that has no typeCategory and no internal "$" type as a
        /// future top-level symbol keyed by name or InvariantID, with no forced access and a new
        /// rate object set from GroupRate through CloneFrom.
        /// </summary>
        private void CollectsGlobalVariables(XmlNode TheRootNode, ValueModificationRate GroupRate)
        {
            // Load The Information from the Program part
            foreach (XmlNode NextVariable in TheRootNode.SelectNodes("dataBlock/variables"))
            {
                if (NextVariable.Attributes["typeCategory"] == null)
                {
                    if (NextVariable.Attributes["typeName"].Value.StartsWith("$"))
                    {
                        continue;
                    }

                    FutureSymbol NextItem = new FutureSymbol();


                    if (_ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                    {
                        NextItem.ResolvingKey = NextVariable.Attributes["name"].Value;
                    }
                    else
                    {
                        string Invariant = null;
                        XmlNode ID = NextVariable.SelectSingleNode("attribute[@name='InvariantID']");
                        if (ID != null)
                        {
                            Invariant = ID.Attributes["value"].Value;
                        }
                        NextItem.ResolvingKey = Invariant;
                    }

                    NextItem.TheSymbolDefinition = NextVariable;
                    NextItem.TargetRate = ValueModificationRate.GetNonAssociatedValueModificationRate();
                    NextItem.TargetRate.CloneFrom(GroupRate);
                    NextItem.TargetAccess = AccessMode.Unknown;

                    // In name-driven mode a global's key is its bare name, while group members use
                    // the group's full name and a dot, so the existing symbols must be keyed the
                    // same way for matching to work.
                    _FutureSymbols.Add(NextItem.ResolvingKey, NextItem);
                }
            }
        }

        /// <summary>
        /// Records one group member for the update. Its key is the group's full name, a dot and the
        /// variable name in name-driven mode, or its InvariantID otherwise; example: a group whose
        /// FullName is Prog1 and a variable Speed give "Prog1.Speed". It keeps the group, the node,
        /// a rate set from TargetRate and the section access. Internal "$" types are skipped, as in
        /// ProcessASymbol.
        /// </summary>
        private void AddCollectedResourceElement(XmlNode AVariableNode, SymbolsGroup ResourceGroup, ValueModificationRate TargetRate, AccessMode TargetAccess)
        {
            // XVM export some variable that do not have their type included and prefixed as internal
            if (AVariableNode.Attributes["typeName"].Value.StartsWith("$"))
            {
                return;
            }


            FutureSymbol NextItem = new FutureSymbol();

            if (_ResolutionDrivenType == ResolutionDrivenType.NameDriven)
            {
                NextItem.ResolvingKey = ResourceGroup.FullName + "." + AVariableNode.Attributes["name"].Value;
            }
            else
            {
                string Invariant = null;
                XmlNode ID = AVariableNode.SelectSingleNode("attribute[@name='InvariantID']");
                if (ID != null)
                {
                    Invariant = ID.Attributes["value"].Value;
                }
                NextItem.ResolvingKey = Invariant;
            }
            NextItem.GroupOwner = ResourceGroup;
            NextItem.TheSymbolDefinition = AVariableNode;

            NextItem.TargetRate = ValueModificationRate.GetNonAssociatedValueModificationRate();
            NextItem.TargetRate.CloneFrom(TargetRate);
            NextItem.TargetAccess = TargetAccess;


            _FutureSymbols.Add(NextItem.ResolvingKey, NextItem);
        }


        /// <summary>
        /// Applies the collected entries: an existing symbol with the same key is updated unless it
        /// is already marked updated, and an entry with no existing symbol is created through
        /// ProcessASymbol. The result is true.
        /// </summary>
        protected override bool UpdateSymbols(object SourceContent)
        {
            ExistingSymbolListItem existing;

            foreach (FutureSymbol NextItem in _FutureSymbols.Values)
            {
                if (_ExistingSymbols.TryGetValue(NextItem.ResolvingKey, out existing))
                {
                    if (!existing.HasBeenUpdated)
                    {
                        UpdateASymbol(NextItem, existing);
                    }
                }
                else
                {
                    ProcessASymbol(NextItem.TheSymbolDefinition, NextItem.GroupOwner, NextItem.TargetRate, NextItem.TargetAccess);
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites an existing symbol from its new definition with the same filters and rules as
        /// ProcessASymbol. In ID-driven mode the name is refreshed first, renaming a conflicting
        /// symbol in the same group. HasBeenUpdated is set only after the HMI, address and MODBUS
        /// filters pass, so a symbol that is filtered out stays unmarked. Here a missing comment
        /// clears the old one, a missing address sets UnlocatedAddress, and the combined access is
        /// applied even when it is Unknown.
        /// </summary>
        private void UpdateASymbol(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol)
        {

            XmlNode VariableNode = TheFutureSymbol.TheSymbolDefinition;

            AccessMode BaseAccess = AccessMode.Unknown;
            bool IndirectAccess = false;
            int ExtractedStringLength = 0;

            if (_UseOnlyHMIVariables && (VariableNode.SelectSingleNode("attribute[@name='IsVariableHMI']") == null))
            {
                return;
            }

            bool Located = true;

            string varName = VariableNode.Attributes["name"].Value;
            string typeName = VariableNode.Attributes["typeName"].Value;
            string varAddress = "";

          
            Symbol UpdatingSymbol = TheExistingSymbol.TheSymbol as Symbol;
            if (_ResolutionDrivenType == ResolutionDrivenType.IdDriven)
            {
                // update name because used by ID
                SymbolsListItem conflictingSymbol = null;
                if (UpdatingSymbol.GroupOwner != null)
                {
                    conflictingSymbol = UpdatingSymbol.GroupOwner.Symbols.GetByName(varName);
                }
                else
                {
                    conflictingSymbol = _ListOfSymbols.GetByName(varName);
                }
                if (conflictingSymbol != null && conflictingSymbol.ID != UpdatingSymbol.ID)
                {
                    // The conflicting symbol have it's name updated with the fact it's obsolete
                    Guid FreeChars = Guid.NewGuid();
                    string s = FreeChars.ToString();
                    conflictingSymbol.Name = conflictingSymbol.Name + s;
                } 
                

                UpdatingSymbol.Name = varName;
            }


            if (VariableNode.Attributes["topologicalAddress"] != null)
            {
                varAddress = VariableNode.Attributes["topologicalAddress"].Value;
            }


            if (!_AllowUnlocatedSymbols && string.IsNullOrEmpty(varAddress))
            {
                return;
            }

            if (_OnlyMODBUSAccessibleSymbols && !IsAddressIsSupportedByMODBUS(varAddress))
            {
                return;
            }



            TheExistingSymbol.HasBeenUpdated = true;
            DataTypeBase AttachedType;
            bool isIecPointer;
            DataTypeKind LocalKind = ResolveDataType(typeName, varAddress, out AttachedType, out ExtractedStringLength, out isIecPointer);

            if (LocalKind == DataTypeKind.Unknown)
            {
                LogHelper.Info("Skipping symbol/field " + varName + " because kind could not be determined");

                string strMessage = "Symbol/Field " + varName + " kind of Data Type not found";
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.MiscellaneousFailure, strMessage);
                return;
            }

            // Basic kinds rewrite the kind, visible name and string length; complex kinds only
            // replace the attached type and leave the previous visible name.
            if ((int)LocalKind <= (int)DataTypeKind.Unsupported)
            {
                UpdatingSymbol.DataTypeKind = LocalKind;

                // Custom data type names are handled by the AttachedType property
                UpdatingSymbol.UserVisibleTypeName = typeName;

                if (LocalKind == DataTypeKind.String || LocalKind == DataTypeKind.IsoString)
                {
                    UpdatingSymbol.StringLength = ExtractedStringLength;
                }
            }
            else
            {
                UpdatingSymbol.AttachedType = AttachedType;
            }

            Located = _SourceIsXVM && !_OnlyMODBUSAccessibleSymbols;
            if (isIecPointer)
            {
                UpdatingSymbol.Address.Indirect = IndirectAccessMode.FirstLocalizedInTree;
            }
            else if (!Located)
            {
                UpdatingSymbol.Address.Indirect = IndirectAccessMode.DirectAccess;
            }

            XmlElement CommentNode = VariableNode["comment"];
            if (CommentNode != null)
            {
                UpdatingSymbol.Comment.SetMonolanguageString(CommentNode.InnerText, _Language);
            }
            else
	        {
                UpdatingSymbol.Comment.DeleteAll();
	        }

            if (!String.IsNullOrEmpty(varAddress))
            {
                if (Located)
                {
                    UpdatingSymbol.Address.LocatedType = LocatingType.BothAddress;
                }
                else
                {
                    UpdatingSymbol.Address.LocatedType = LocatingType.NetworkValueBased;
                }

                if (UpdatingSymbol.DataTypeKind == DataTypeKind.Boolean || UpdatingSymbol.DataTypeKind == DataTypeKind.ByteUint || UpdatingSymbol.DataTypeKind == DataTypeKind.ByteInt)
                {
                    varAddress = ReformatLocatedAddressFor8BitsData(varAddress, false);
                }

                if (_ConvertToPureIECSyntaxAddresses)
                {
                    varAddress = ConvertToPureIECRegisterAddress(varAddress, UpdatingSymbol.DataTypeKind, 0);
                }

                UpdatingSymbol.Address.NetworkAddress = varAddress;


            }
            else
            {
                // A symbol that lost its address becomes unlocated, so a stale network type is not
                // kept.
                UpdatingSymbol.Address.LocatedType = LocatingType.UnlocatedAddress;
            }

            bool AllowXSYAccessAssignation;
            if (Located)
            {
                AllowXSYAccessAssignation = false;
                // Same attribute pass as in ProcessASymbol: AreaBlock turns on internal
                // addressing, and IndirectionKind 1 to 3 copy the offset read so far into
                // IndirectOffset.
                foreach (XmlNode NextAttributeItem in VariableNode.SelectNodes("attribute"))
                {
                    switch (NextAttributeItem.Attributes["name"].Value)
                    {
                        case "AreaBlock":
                            UpdatingSymbol.Address.UnlocatedAddress.Base = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                            AllowXSYAccessAssignation = true;
                            break;

                        case "AreaOffset":
                            UpdatingSymbol.Address.UnlocatedAddress.Offset = UInt32.Parse(NextAttributeItem.Attributes["value"].Value);
                            break;

                        default:
                            break;

                    }

                    if (!isIecPointer)
                    {
                        if (NextAttributeItem.Attributes["name"].Value == "IndirectionKind")
                        {
                            switch (NextAttributeItem.Attributes["value"].Value)
                            {
                                case "0":
                                    UpdatingSymbol.Address.Indirect = IndirectAccessMode.DirectAccess;
                                    break;

                                case "1":
                                case "2":
                                case "3":
                                    UpdatingSymbol.Address.Indirect = IndirectAccessMode.IndirectAccess;
                                    UpdatingSymbol.Address.UnlocatedAddress.IndirectOffset = UpdatingSymbol.Address.UnlocatedAddress.Offset;
                                    break;

                                case "4":
                                    IndirectAccess = true;
                                    break;

                                default:
                                    string strMessage = "Unknown IndirectionKind type for " + UpdatingSymbol.FullName;
                                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.UnsupportedAddressing, strMessage);
                                    RaiseError(ErrorCodes.FileIsNotSupported, strMessage);
                                    // unknow tag assume direct access.
                                    UpdatingSymbol.Address.Indirect = IndirectAccessMode.DirectAccess;
                                    break;
                            }
                        }

                    }

                }
                if (!AllowXSYAccessAssignation)
                {
                    UpdatingSymbol.Address.UnlocatedAddress.InternalAddressing = false;
                }
              
            }

            bool ConstVariable = false;

            // Even if IndirectAccess is present in XVM files, when used with alias indirect variable reference
            // the variable must be IN or OUT


            if (!IndirectAccess)
            {
                XmlNode RequestAccessRight = VariableNode.SelectSingleNode("attribute[@name=\"RequestAccessRight\"]");
                if (VariableNode.SelectSingleNode("attribute[@name=\"IsConstant\"]") != null)
                {
                    // old style
                    BaseAccess = AccessMode.Constant;
                    ConstVariable = true;
                }
                else if (RequestAccessRight != null)
                {
                    switch (RequestAccessRight.Attributes["value"].Value)
                    {
                        case "0":
                            // None
                            BaseAccess = AccessMode.None;
                            break;

                        case "1":
                            // W
                            BaseAccess = AccessMode.Write;
                            break;

                        case "2":
                            // RW
                            BaseAccess = AccessMode.ReadWrite;
                            break;

                        case "3":
                            // R
                            BaseAccess = AccessMode.Read;
                            break;

                        default:
                            break;
                    }

                }
                else if (!string.IsNullOrEmpty(varAddress))
                {
                    BaseAccess = EvaluateAccessFromAddress(varAddress);                    
                }

                // The combination with the section access is assigned even when it is Unknown,
                // replacing the previous access.
                UpdatingSymbol.Access = JaldeMex.SymbolSharing.Utility.Utilities.CalculateAccessConbinaison(TheFutureSymbol.TargetAccess, BaseAccess);                    
            }
            else
            {
                UpdatingSymbol.Access = AccessMode.None;

            }


            if (ConstVariable)
            {
                UpdatingSymbol.ValueModificationRate.RateType = ValueModificationRateType.Constant;
            }
            else
            {
                // The rate is made equal to the target rate collected for this entry.
                UpdatingSymbol.ValueModificationRate.MakesEqualTo(TheFutureSymbol.TargetRate);
            }

            if (UpdatingSymbol.ManageSubElements)
            {
                bool ParentAsIndirectAddressing = UpdatingSymbol.Address.Indirect == IndirectAccessMode.IndirectAccess;
                LoadSymbolSubElements(VariableNode, UpdatingSymbol, varAddress, Located, ParentAsIndirectAddressing);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Nothing is done after an update, whether or not it succeeded.
        /// </summary>
        protected override void WhenUpdateCompleted(bool UpdateCompletedSuccessfully)
        {
        }

        #endregion

    }
}
