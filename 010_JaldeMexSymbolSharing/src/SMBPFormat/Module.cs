/*
 * Turns a controller project stored as XML, optionally wrapped in an encrypted envelope, into
 * symbols and function block data types. OnOpenDocument loads the document and decrypts it when
 * needed. OnFillLinkInformationInfoFromSource then reads the version, naming and communication
 * settings. On a first import, LoadSourceDataTypes builds the standard and user block types before
 * LoadSourceSymbols reads I/O, memory, counters, timers, constants, system variables, block
 * instances and custom entries. On an update, CollectSourceDataTypes, UpdateDataTypes and
 * CollectFutureSymbols gather FutureSymbol entries keyed by name or address, and UpdateSymbols
 * refreshes each matching existing symbol or creates it through the same Read* methods.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using JaldeMex.SymbolSharing.Logging;
using JaldeMex.SymbolSharing.Utility;

namespace JaldeMex.SymbolSharing.SMBPFormat
{
    /// <summary>
    /// Supplies the format-specific steps of ModuleCommonBase through its overrides. It relies on
    /// state it does not declare itself, such as _AssociatedLink, _DataTypesToProcess,
    /// _FutureSymbols, _ExistingSymbols, _ExistingDataTypes, _CreatesGroups, _ResolutionDrivenType
    /// and _Language. Its own fields are filled in two stages: OnGetSpecificModulesettings and
    /// GetModuleSettings set the feature flags, and OnFillLinkInformationInfoFromSource sets the
    /// version level, counter presence and refresh rates. The Load*, Collect* and Update* methods
    /// only read these fields, so until both stages have run they see the defaults.
    /// </summary>
    public class Module : ModuleCommonBase
    {
        /// <summary>
        /// When true, only memory and custom symbols are produced. I/O, constants, counters,
        /// timers, system bits and words, and user function blocks are all skipped. In that mode
        /// ResolveSymbolTypeFromAddress returns Undefined for every address family except M. The
        /// value comes from the OnlyMODBUSAccessibleSymbols attribute of the ChangeResolution
        /// element in the module settings.
        /// </summary>
        private bool _SupportOnlyModusSymbols;
        /// <summary>
        /// Enables the HSC, FC and C function block families. When building types and symbols it is
        /// always tested together with _CountersDefined, so both must be true. In
        /// GetFunctionBlockFromAddress this flag alone gates the three families. It is only ever
        /// set to true, by a SupportType element.
        /// </summary>
        private bool _SupportCounters;
        /// <summary>
        /// True when the project has at least one Symbol element under high speed counters, fast
        /// counters or counters. It is computed in OnFillLinkInformationInfoFromSource, so a
        /// project whose counters are all unnamed gets neither counter data types nor counter
        /// symbols.
        /// </summary>
        private bool _CountersDefined;
        /// <summary>
        /// Enables the TM timer family. GenerateTimerDataType, the timer readers and the TM branch
        /// of GetFunctionBlockFromAddress all check it. Unlike the counters, no presence test on
        /// the project is combined with it.
        /// </summary>
        private bool _SupportTimers;
        /// <summary>
        /// Enables user function blocks. Their definitions are collected into _DataTypesToProcess,
        /// loaded as FunctionBlockDataType entries, and their instances are read from
        /// UserDefineFunctionBlocks. The lookup at the end of GetFunctionBlockFromAddress does not
        /// test this flag and searches whatever was collected.
        /// </summary>
        private bool _SupportUserFunctionBlocks;
        /// <summary>
        /// Enables the ConstantWords, ConstantDoubleWords and ConstantMemoryFloats lists. Their
        /// entries become Constant-access symbols with a Static rate.
        /// </summary>
        private bool _SupportConstants;
        /// <summary>
        /// Enables the SystemBits list. Its entries are read as SystemGenerated, read-only Booleans
        /// with the MediumTermNormal rate.
        /// </summary>
        private bool _SupportSystemBits;
        /// <summary>
        /// Enables the SystemWords list. Its entries are read as SystemGenerated, read-only Words
        /// with the MediumTermNormal rate.
        /// </summary>
        private bool _SupportSystemWords;
        private int _XMLProjectContentVersionLevel;
        /// <summary>
        /// When true, an analog I/O without a Symbol element is dropped instead of getting a
        /// generated name. The value comes from the SkipAnalogIO element of the format's module
        /// parameters; only ReadAnalogIO tests it.
        /// </summary>
        private bool _SkipAnalogIO;
        /// <summary>
        /// When true, a digital I/O without a Symbol element is dropped instead of getting a
        /// generated name. The value comes from the SkipDigitalIO element of the module parameters;
        /// only ReadDigitalIO tests it.
        /// </summary>
        private bool _SkipDigitalIO;
        /// <summary>
        /// When true, which is the default, addresses stored on memory, custom and function block
        /// symbols and address-driven keys go through ConvertToIECStandardAddress. The
        /// StandardIECAddressNotation attribute of the Compatibility element can switch it off. I/O
        /// addresses are stored exactly as read, whatever this flag says.
        /// </summary>
        private bool _EnsureIECAddressCompatible = true;
        /// <summary>
        /// Time base given to ShortTermFastest symbols such as memory, counters, timers and user
        /// block instances. It defaults to 100 and is replaced by the project's MastTask/PeriodScan
        /// text when that element exists.
        /// </summary>
        private uint _MasterTaskRefreshRate = 100u;
        /// <summary>
        /// Fixed identifier of the generated high speed counter type. Generation registers the type
        /// under it, symbol readers fetch the type back with GetByID, and UpdateDataTypes looks it
        /// up in _ExistingDataTypes to choose between reuse and generation. A different value would
        /// therefore no longer match a type stored by an earlier import.
        /// </summary>
        private string _HighSpeedCounterID = "DD3189AE-2E0C-4E99-B40D-C6654AB75249";
        /// <summary>
        /// Fixed identifier of the generated fast counter type, used exactly like the high speed
        /// counter ID: for registration, for GetByID lookups and for matching in
        /// _ExistingDataTypes.
        /// </summary>
        private string _FastCounterID = "0EB6446B-56CC-43FB-BB37-BE41F390A2DF";
        /// <summary>
        /// Fixed identifier of the generated counter type; it plays the same registration and
        /// lookup role as the other counter IDs.
        /// </summary>
        private string _CounterID = "CFD3E23E-BD8E-43B3-904B-8BAFEA3CF6CC";
        /// <summary>
        /// Fixed identifier of the generated timer type; it plays the same registration and lookup
        /// role as the counter IDs.
        /// </summary>
        private string _TimerID = "B68EF8FC-0B02-4596-A514-A14E5A57F140";
        /// <summary>
        /// Time base for ShortTermNormal symbols such as all I/O.
        /// OnFillLinkInformationInfoFromSource resets it to 50 on every fill. High speed counters
        /// also start from it when their TimeWindow element is absent.
        /// </summary>
        private uint _IOScanDefaultTime = 50u;

        /// <summary>
        /// Constructor
        /// </summary>
        //*****************************************************
        public Module()
        {
            // Sets three base-class flags: keep all intermediate versions, keep symbol names
            // unique, and keep data type names unique. They are set once at construction and never
            // changed again in this class.
            _NeedAllIntermediateVersions = true;
            _EnsureUniqueSymbolNames = true;
            _EnsureUniqueDataTypeNames = true;
        }
        /// <summary>
        /// Release all ressources
        /// </summary>
        //*****************************************************
        protected override void OnDispose()
        {
        }

        //*****************************************************
        protected override void OnClose()
        {
        }
        //*****************************************************
        /// <summary>
        /// Open the module with the opener
        /// </summary>
        /// <param name="FromStream">The Stream where the input file is located</param>
        /// <param name="TheSourceDocument">The opened XML document</param>
        /// <returns>The result of the open</returns>
        protected override SubscribeResult OnOpenDocument(Stream FromStream, out object TheSourceDocument)
        {
            // Stays Undefined when the decrypt routine returns a value the switch below does not
            // list. The caller gets that value back together with the document.
            SubscribeResult LocalResult = SubscribeResult.Undefined;
            XmlDocument LocalSettingsDocument = null;

            try
            {
                // A fresh document is created before loading, so the out parameter is non-null on
                // every path that gets past this point, including the catch blocks.
                LocalSettingsDocument = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities that the
                // file refers to; only the stream's own content is parsed.
                LocalSettingsDocument.XmlResolver = null;

                // Load throws XmlException on malformed content and IOException on stream errors.
                // Both are caught below; any other exception propagates to the caller.
                LocalSettingsDocument.Load(FromStream);

                // The root element name picks the branch: "CryptedProject" is an encrypted
                // envelope, "ProjectDescriptor" is a plain project, and anything else is reported
                // as UnManagedFormat.
                XmlNode TestingNode = LocalSettingsDocument.DocumentElement;

                if (TestingNode.Name == "CryptedProject")
                {
                    // Defaults to the first decrypt routine. That default is kept when
                    // ProjectVersion is missing or does not have exactly four dot-separated parts.
                    bool UseFirstMethod = true;
                    (_ConnectionInfo as ConnectionBase).ConnectionWithAuthentication = true;
                    //========================================================================
                    // Logic to distangle with wich decyption method the message should be decrypted.
                    // For SM basic :
                    // First detect if the ProjectVersion exist in the file and if it is earlier than SoMachine Basic 1.9
                    // If so, user method one
                    // Elsewhere, use method two
                    //========================================================================
                    XmlNode LocalProjectVersion = LocalSettingsDocument.DocumentElement.SelectSingleNode("ProjectVersion");
                    if (LocalProjectVersion != null)
                    {
                        // The version text is split on dots. Only the first two parts influence
                        // the choice, and only when there are exactly four parts.
                        string[] LocallookedForVersion = LocalProjectVersion.InnerXml.Split('.');
                        if (LocallookedForVersion.Length == 4)
                        {
                            if (LocallookedForVersion[0] == "1")
                            {
                                UseFirstMethod = (LocallookedForVersion[1].CompareTo("9") < 0);
                            }
                            else
                                UseFirstMethod = false;
                        }
                    }
                    LocalSettingsDocument.DocumentElement.SelectSingleNode("Crypted");

                    ModuleCommonBase.DecryptResult WishedResult;
                    // The first connection parameter's value goes to the chosen routine. The
                    // document is passed by ref so the routine can replace it with the decrypted
                    // content, and the last argument is false for both routines.
                    if (UseFirstMethod)
                        WishedResult = Decript_FirstVersion((_ConnectionInfo as ConnectionBase).Parameters[0].Value, ref LocalSettingsDocument, false);
                    else
                        WishedResult = Decript_Version_1_5_SP1((_ConnectionInfo as ConnectionBase).Parameters[0].Value, ref LocalSettingsDocument, false);

                    switch (WishedResult)
                    {
                        // On success the connection is told authentication passed, and the caller
                        // continues with the document the routine left in LocalSettingsDocument.
                        case DecryptResult.AccessGranted:
                            (_ConnectionInfo as ConnectionBase).AuthenticationSuccess();
                            LocalResult = SubscribeResult.Ok;
                            break;
                        case DecryptResult.WrongPassword:
                            // A wrong key is recorded three ways: as a link data error, as a
                            // raised WrongPassWord module error, and as an authentication failure
                            // on the connection. The open result is ConnectionFailed rather than a
                            // format error.
                            string LocalErrorMessage = "Wrong Password - Project protected";
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ParameterError, LocalErrorMessage);
                            RaiseError(ErrorCodes.WrongPassWord, LocalErrorMessage);
                            (_ConnectionInfo as ConnectionBase).AuthenticationFailed();
                            LocalResult = SubscribeResult.ConnectionFailed;
                            break;
                        case DecryptResult.BadFormat:
                            // A decrypted payload that cannot be used counts as both a format
                            // error and an authentication failure, and the open result is
                            // UnManagedFormat.
                            LocalErrorMessage = "Bad Project format";
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ParameterError, LocalErrorMessage);
                            RaiseError(ErrorCodes.BadFileFormat, LocalErrorMessage);
                            (_ConnectionInfo as ConnectionBase).AuthenticationFailed();
                            LocalResult = SubscribeResult.UnManagedFormat;
                            break;
                    }
                }
                else
                {
                    (_ConnectionInfo as ConnectionBase).ConnectionWithAuthentication = false;
                    // For an unencrypted file, only the root name "ProjectDescriptor" is accepted;
                    // no decryption is attempted and authentication is marked as not required.
                    if (TestingNode.Name == "ProjectDescriptor")
                        LocalResult = SubscribeResult.Ok;
                    else
                        LocalResult = SubscribeResult.UnManagedFormat;
                }
            }
            catch (IOException LocalException)
            {
                // A stream failure is logged with its exception, recorded as a connection data
                // error, and raised as BadFileFormat, so callers see it as an unmanaged format.
                string LocalErrorMessage = "IO error wile reading the file";
                LogHelper.Error(LocalErrorMessage, LocalException);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ConnectionError, LocalErrorMessage);
                RaiseError(ErrorCodes.BadFileFormat, LocalErrorMessage);
                LocalResult = SubscribeResult.UnManagedFormat;
            }
            catch (XmlException LocalException)
            {
                // Malformed XML is logged, recorded as a parameter data error, and raised as
                // BadFileFormat.
                string LocalErrorMessage = "The file is not correctly formated";
                LogHelper.Error(LocalErrorMessage, LocalException);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ParameterError, LocalErrorMessage);
                RaiseError(ErrorCodes.BadFileFormat, LocalErrorMessage);
                LocalResult = SubscribeResult.UnManagedFormat;
            }
            // The document is handed back on every path, failures included. After a failed Load it
            // is the nearly empty document created above, so callers must check the result before
            // using it.
            TheSourceDocument = LocalSettingsDocument;
            return LocalResult;
        }
        /// <summary>
        /// Get the module specific settings of a Module from the EDE file .
        /// </summary>
        /// <param name="TheSettings">The EDEFile setting node</param>
        //*****************************************************
        protected override void OnGetSpecificModulesettings(XmlDocument TheSettings)
        {
            XmlAttribute LocalAttribute;
            // Each SupportType element turns on one feature by its Type attribute. Unknown types
            // and elements without the attribute are ignored. No flag is ever reset to false here,
            // so a second call can only add features.
            foreach (XmlNode LocalConsideredNode in TheSettings.DocumentElement.SelectNodes("SupportType"))
            {
                LocalAttribute = LocalConsideredNode.Attributes["Type"];
                if (LocalAttribute != null)
                {
                    switch (LocalAttribute.Value)
                    {
                        case "SystemBits":
                            _SupportSystemBits = true;
                            break;
                        case "SystemWords":
                            _SupportSystemWords = true;
                            break;
                        case "Counters":
                            _SupportCounters = true;
                            break;
                        case "Timers":
                            _SupportTimers = true;
                            break;
                        case "UserFunctionBlock":
                            _SupportUserFunctionBlocks = true;
                            break;
                        case "Constants":
                            _SupportConstants = true;
                            break;
                    }
                }
            }
            // ChangeResolution is optional; when it or its attribute is missing, Modbus-only mode
            // keeps its current value.
            XmlNode LocalNode = TheSettings.DocumentElement.SelectSingleNode("ChangeResolution");
            if (LocalNode != null)
            {
                LocalAttribute = LocalNode.Attributes["OnlyMODBUSAccessibleSymbols"];
                if (LocalAttribute != null)
                {
                    // Only the exact lowercase text "true" enables Modbus-only mode; any other
                    // value present, including "True", sets it to false.
                    _SupportOnlyModusSymbols = (LocalAttribute.Value == "true");
                }
            }

            LocalNode = TheSettings.DocumentElement.SelectSingleNode("Compatibility");
            if (LocalNode != null)
            {
                // Compatibility/StandardIECAddressNotation overrides the default true. As above,
                // only the exact text "true" keeps conversion on.
                LocalAttribute = LocalNode.Attributes["StandardIECAddressNotation"];
                if (LocalAttribute != null)
                {
                    _EnsureIECAddressCompatible = (LocalAttribute.Value == "true");
                }
            }

        }
        /// <summary>
        /// Generate the HighSpeedCounter 
        /// </summary>
        private void GenerateHighSpeedCounterDataType()
        {
            // HighSpeedCounter
            FunctionBlockDataType LocalFunctionBlockDataType = new FunctionBlockDataType(_AssociatedLink, null, _HighSpeedCounterID, "HSC");
            // The type built on the line above gets the short name "HSC", the family that
            // ResolveSymbolTypeFromAddress extracts from addresses such as "%HSC0". Because it is
            // constructed with _AssociatedLink, it can later be fetched by _HighSpeedCounterID.
            // Every text below is stored for the same eight culture names.
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "en");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "fr-FR");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "de-DE");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "es-ES");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "it-IT");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "zh-CHS");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "pt-BR");
            LocalFunctionBlockDataType.Comment.AddString("High Speed Counter 1123", "tr-TR");
            // Access and origin describe the type as a whole. The access of a member address such
            // as "%HSC0.F" is decided by GetFunctionBlockFromAddress, not by these fields.
            LocalFunctionBlockDataType.Access = AccessMode.ReadWrite;
            LocalFunctionBlockDataType.Origin = OriginType.SystemGenerated;

            // Start defining the 4 input variables in the FB type
            // Enable
            Field LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".IN", "IN");
            // Passing InputFields to the Field constructor is what places the field in that list.
            // Field IDs are the type ID plus "." plus the short name, so "IN" in the HSC, FC and
            // TM types never collide.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            // The unlocated name is the suffix that the symbol readers append to an instance's
            // network address for its sub-symbols. For example "%HSC0" plus ".IN" gives
            // "%HSC0.IN", a member GetFunctionBlockFromAddress accepts as a writable Boolean.
            LocalField.Address.UnlocatedAddress.Name = ".IN";
            LocalField.Comment.AddString("Enable\rAt state 1, the counting function or frequency measurement is enabled. \r At state 0, the present value is held at its last value.", "en");
            LocalField.Comment.AddString("Activer\rA l'état 1, la fonction de comptage ou la mesure de fréquence est activée.\r A l'état 0, la valeur en cours reste inchangée.", "fr-FR");
            LocalField.Comment.AddString("Freigabe\rIm Zustand 1 sind die Zählfunktion bzw. die Frequenzmessung aktiviert.\rIm Zustand 0 verbleibt der aktuelle Wert auf dem letzten Wert.", "de-DE");
            LocalField.Comment.AddString("Habilitar\rEn el estado 1, la función de conteo o las mediciones de frecuencia están habilitadas.\rEn el estado 0, el valor actual se mantiene en su último valor.", "es-ES");
            LocalField.Comment.AddString("Attiva\rAllo stato 1, la funzione di conteggio o la misura di frequenza è attivata.\rAllo stato 0, il valore corrente resta invariato.", "it-IT");
            LocalField.Comment.AddString("启用\r处于状态 1 时，将启用计数功能或频率测量。\r处于状态 0 时，当前值将保持为其上次的值。", "zh-CHS");
            LocalField.Comment.AddString("Habilitar\rNo estado 1, a função de contagem ou medição de frequência está habilitada.\rNo estado 0, o valor atual é mantido em seu último valor.", "pt-BR");
            LocalField.Comment.AddString("Etkinleştir\r1 durumunda sayma fonksiyonu veya frekans ölçümü etkinleştirilir.\r0 durumunda, geçerli değer son değerinde tutulur.", "tr-TR");
            // Enable Reflex 0
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".R", "R");
            // R is a writable Boolean in the HSC member table of GetFunctionBlockFromAddress. The
            // short name and the unlocated suffix are kept equal so a sub-symbol address resolves
            // back to this member.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".R";
            LocalField.Comment.AddString("Enable reflex output 0. At state 1 enables the reflex output 0.", "en");
            LocalField.Comment.AddString("Activation de la sortie réflexe 0. A l'état 1, active la sortie réflexe 0.", "fr-FR");
            LocalField.Comment.AddString("Reflexausgang 0 freigeben. Im Zustand 1 wird Reflexausgang 0 aktiviert.", "de-DE");
            LocalField.Comment.AddString("Habilitar salida refleja 0. En el estado 1, habilita la salida refleja 0.", "es-ES");
            LocalField.Comment.AddString("Attivazione uscita riflessa 0. Allo stato 1 attiva l'uscita riflessa 0.", "it-IT");
            LocalField.Comment.AddString("启用反射输出 0。处于状态 1 时，将启用反射输出 0。", "zh-CHS");
            LocalField.Comment.AddString("Habilitar a saída reflexa 0. No estado 1, habilita a saída reflexa 0.", "pt-BR");
            LocalField.Comment.AddString("Refleks çıkışı 0'ı etkinleştir. Durum 1'de refleks çıkışı 0'ı etkinleştirir. ", "tr-TR");
            // Enable Reflex 1
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".S", "S");
            // S is the second reflex enable, with the same Boolean input layout as R and its own
            // ".S" suffix.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".S";
            LocalField.Comment.AddString("Enable reflex output 1. \rAt state 1: enables the reflex output 1.", "en");
            LocalField.Comment.AddString("Activation de la sortie réflexe 1 \rA l'état 1, active la sortie réflexe 1.", "fr-FR");
            LocalField.Comment.AddString("Reflexausgang 1 freigeben \rIm Zustand 1 wird Reflexausgang 1 aktiviert.", "de-DE");
            LocalField.Comment.AddString("Habilitar salida refleja 1.En el estado 1, habilita la salida refleja 1.", "es-ES");
            LocalField.Comment.AddString("Attivazione uscita riflessa 1. Allo stato 1 attiva l'uscita riflessa 1.", "it-IT");
            LocalField.Comment.AddString("启用反射输出 1。处于状态 1 时，将启用反射输出 1。", "zh-CHS");
            LocalField.Comment.AddString("Habilitar a saída reflexa 1. No estado 1, habilita a saída reflexa 1.", "pt-BR");
            LocalField.Comment.AddString("Refleks çıkışı 1'i etkinleştir. Durum 1'de refleks çıkışı 1'i etkinleştirir.", "tr-TR");
            // Time Base
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".T", "T");
            // T is a Word input; the resolver gives "%HSCi.T" writable Word access.
            LocalField.DataTypeKind = DataTypeKind.Word;
            // The unit is "s" with scaling −3, the same scaling ReadIOUnit applies to current
            // inputs. This is the only generated field in the standard types that carries a unit.
            LocalField.Unit = new Unit("s", -3);
            LocalField.Address.UnlocatedAddress.Name = ".T";
            LocalField.Comment.AddString("Time base.", "en");
            LocalField.Comment.AddString("Base de temps.", "fr-FR");
            LocalField.Comment.AddString("Zeitbasis.", "de-DE");
            LocalField.Comment.AddString("Referencia de tiempo.", "es-ES");
            LocalField.Comment.AddString("Base tempo.", "it-IT");
            LocalField.Comment.AddString("时基", "zh-CHS");
            LocalField.Comment.AddString("Base de tempo.", "pt-BR");
            LocalField.Comment.AddString("Zaman tabanı.", "tr-TR");

            // Start defining the input/output variables in the FB type
            // Preset
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".P", "P");
            // Presets and thresholds go into InOutFields, the parameter list, not the inputs.
            // GetFunctionBlockFromAddress treats P, PD, S0, S1, S0D and S1D as writable.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".P";
            LocalField.Comment.AddString("Preset value as WORD to initialize the HSC present value. Not valid for the Frequency Meter", "en");
            LocalField.Comment.AddString("Valeur de présélection sur un WORD", "fr-FR");
            LocalField.Comment.AddString("Preset-Wert WORD", "de-DE");
            LocalField.Comment.AddString("Valor preestablecido WORD", "es-ES");
            LocalField.Comment.AddString("Valore di preimpostazione WORD", "it-IT");
            LocalField.Comment.AddString("预设值为WORD", "zh-CHS");
            LocalField.Comment.AddString("Valor predefinido WORD", "pt-BR");
            LocalField.Comment.AddString("Ön ayar değeri bir WORD olarak", "tr-TR");
            // Preset Double Word
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".PD", "PD");
            // Each word member has a double-word twin with a "D" suffix so both widths can be
            // addressed. The resolver maps PD, S0D, S1D, CD and VD to DoubleWord.
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".PD";
            LocalField.Comment.AddString("Preset value as Double WORD to initialize the HSC present value. Not valid for the Frequency Meter", "en");
            LocalField.Comment.AddString("Valeur de présélection sur un Double WORD", "fr-FR");
            LocalField.Comment.AddString("Preset-Wert Double WORD", "de-DE");
            LocalField.Comment.AddString("Valor preestablecido Double WORD", "es-ES");
            LocalField.Comment.AddString("Valore di preimpostazione Double WORD", "it-IT");
            LocalField.Comment.AddString("预设值为Double WORD", "zh-CHS");
            LocalField.Comment.AddString("Valor predefinido Double WORD", "pt-BR");
            LocalField.Comment.AddString("Ön ayar değeri bir Double WORD olarak", "tr-TR");
            // Threshold 0
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".S0", "S0");
            // S0 and S1 are Word parameters. The ordering their texts describe is not checked in
            // this class; values pass through as stored in the project.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".S0";
            LocalField.Comment.AddString("Threshold 0 value as WORD is used as a comparator with the present value. he value of S0 must be less than S1 (%HSCi.S1).", "en");
            LocalField.Comment.AddString("La valeur de seuil 0 sur un WORD est utilisée pour comparaison avec la valeur en cours. La valeur de S0 doit être inférieure à S1 (%HSCi.S1).", "fr-FR");
            LocalField.Comment.AddString("Der Schwellenwert 0 WORD wird zum Vergleich mit dem Istwert verwendet. Der Wert von S0 muss kleiner sein als S1 (%HSCi.S1).", "de-DE");
            LocalField.Comment.AddString("El valor de umbral 0 WORD se utiliza como comparador con el valor actual. El valor de S0 debe ser inferior a S1 (%HSCi.S1). ", "es-ES");
            LocalField.Comment.AddString("Il valore di soglia 0 WORD è utilizzato come elemento di confronto con il valore corrente. Il valore di S0 deve essere inferiore a S1 (%HSCi.S1).", "it-IT");
            LocalField.Comment.AddString("阈值 0为WORD 用作当前值的比较器。S0 的值必须小于 S1 (%HSCi.S1)。", "zh-CHS");
            LocalField.Comment.AddString("O valor limite 0 WORD é usado como comparador com o valor atual.\rO valor de S0 tem que ser menor do que S1 (%HSCi.S1).", "pt-BR");
            LocalField.Comment.AddString("Eşik 0 bir WORD olarak değeri mevcut değer ile karşılaştırıcı olarak kullanılır.\rS0 değeri, S1'den düşük olmalıdır (%HSCi.S1).", "tr-TR");
            // Threshold Double Word 0
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".S0D", "S0D");
            // S0D is the double-word form of threshold 0, reached as "%HSCi.S0D".
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".S0D";
            LocalField.Comment.AddString("Threshold 0 value as Double WORD is used as a comparator with the present value.The value of S0D must be less than S1D (%HSCi.S1D).", "en");
            LocalField.Comment.AddString("La valeur de seuil 0 sur un Double WORD est utilisée pour comparaison avec la valeur en cours. La valeur de S0D doit être inférieure à S1D (%HSCi.S1D).", "fr-FR");
            LocalField.Comment.AddString("Der Schwellenwert 0 Double WORD wird zum Vergleich mit dem Istwert verwendet. Der Wert von S0D muss kleiner sein als S1D (%HSCi.S1D).", "de-DE");
            LocalField.Comment.AddString("El valor de umbral 0 Double WORD se utiliza como comparador con el valor actual. El valor de S0D debe ser inferior a S1D (%HSCi.S1D).", "es-ES");
            LocalField.Comment.AddString("Il valore di soglia 0 Double WORD è utilizzato come elemento di confronto con il valore corrente. Il valore di S0D deve essere inferiore a S1D (%HSCi.S1D).", "it-IT");
            LocalField.Comment.AddString("阈值 0为Double WORD 用作当前值的比较器。S0D 的值必须小于 S1D (%HSCi.S1D)。", "zh-CHS");
            LocalField.Comment.AddString("O valor limite 0 Double WORD é usado como comparador com o valor atual.\rO valor de S0D tem que ser menor do que S1D (%HSCi.S1D).", "pt-BR");
            LocalField.Comment.AddString("Eşik 0 bir Double WORD olarak değeri mevcut değer ile karşılaştırıcı olarak kullanılır.\rS0D değeri, S1D'den düşük olmalıdır (%HSCi.S1D).", "tr-TR");
            // Threshold 1
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".S1", "S1");
            // S1 is the word form of threshold 1, reached through the ".S1" suffix.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".S1";
            LocalField.Comment.AddString("Threshold 1 value as WORD is used as a comparator with the present value. The value of S1 must be greater than S0 (%HSCi.S0).", "en");
            LocalField.Comment.AddString("La valeur de seuil 1 sur un WORD est utilisée pour comparaison avec la valeur en cours. La valeur de S1 doit être supérieure à S0 (%HSCi.S0).", "fr-FR");
            LocalField.Comment.AddString("Der Schwellenwert 1 WORD wird zum Vergleich mit dem Istwert verwendet. Der Wert von S1 muss größer sein als S0 (%HSCi.S0).", "de-DE");
            LocalField.Comment.AddString("El valor de umbral 1 WORD se utiliza como comparador con el valor actual.El valor de S1 debe ser superior a S0 (%HSCi.S0).", "es-ES");
            LocalField.Comment.AddString("Il valore di soglia 1 WORD è utilizzato come elemento di confronto con il valore corrente. Il valore di S1 deve essere maggiore di S0 (%HSCi.S0).", "it-IT");
            LocalField.Comment.AddString("阈值 1为WORD 用作当前值的比较器。S1 的值必须大于 S0 (%HSCi.S0)。", "zh-CHS");
            LocalField.Comment.AddString("O valor limite 1 WORD é usado como comparador com o valor atual.\rO valor de S1 tem que ser maior do que S0 (%HSCi.S0). ", "pt-BR");
            LocalField.Comment.AddString("Eşik 1 bir WORD olarak değeri mevcut değer ile karşılaştırıcı olarak kullanılır.\rS1 değeri, S0'den düşük olmalıdır (%HSCi.S0).", "tr-TR");
            // Threshold Double Word 1
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".S1D", "S1D");
            // S1D is the double-word form of threshold 1 and the last entry of the parameter list.
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".S1D";
            LocalField.Comment.AddString("Threshold 1 value as Double WORD is used as a comparator with the present value. The value of S1D must be greater than S0D (%HSCi.S0D).", "en");
            LocalField.Comment.AddString("La valeur de seuil 1 sur un Double WORD est utilisée pour comparaison avec la valeur en cours. La valeur de S1D doit être supérieure à S0D (%HSCi.S0D).", "fr-FR");
            LocalField.Comment.AddString("Der Schwellenwert 1 Double WORD wird zum Vergleich mit dem Istwert verwendet. Der Wert von S1D muss größer sein als S0D (%HSCi.S0D).", "de-DE");
            LocalField.Comment.AddString("El valor de umbral 1 Double WORD se utiliza como comparador con el valor actual.El valor de S1D debe ser superior a S0D (%HSCi.S0D).", "es-ES");
            LocalField.Comment.AddString("Il valore di soglia 1 Double WORD è utilizzato come elemento di confronto con il valore corrente. Il valore di S1D deve essere maggiore di S0D (%HSCi.S0D).", "it-IT");
            LocalField.Comment.AddString("阈值 1为0为Double WORD 用作当前值的比较器。S1D 的值必须大于 S0D (%HSCi.S0D)。", "zh-CHS");
            LocalField.Comment.AddString("O valor limite 1 Double WORD é usado como comparador com o valor atual.\rO valor de S1D tem que ser maior do que S0D (%HSCi.S0D). ", "pt-BR");
            LocalField.Comment.AddString("Eşik 1 bir Double WORD olarak değeri mevcut değer ile karşılaştırıcı olarak kullanılır.\rS1D değeri, S0D'den düşük olmalıdır (%HSCi.S0D).", "tr-TR");

            // Start definition of output fields
            // Capture
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".C", "C");
            // C opens the output list. The resolver marks C and CD read-only, matching their place
            // among the outputs.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".C";
            LocalField.Comment.AddString("Capture value as WORD.", "en");
            LocalField.Comment.AddString("Valeur de capture sur un WORD.", "fr-FR");
            LocalField.Comment.AddString("Erfassungswert WORD.", "de-DE");
            LocalField.Comment.AddString("Valor de captura WORD", "es-ES");
            LocalField.Comment.AddString("Direzione conteggio WORD", "it-IT");
            LocalField.Comment.AddString("捕捉值为WORD", "zh-CHS");
            LocalField.Comment.AddString("Capturar valor WORD", "pt-BR");
            LocalField.Comment.AddString("Yakalama değeri bir WORD olarak", "tr-TR");
            // Capture Double Word
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".CD", "CD");
            // Here CD is a double-word output, while in the counter type CD is a Boolean input.
            // Resolution keys on the family first, so "%HSC0.CD" and "%C0.CD" get different kinds.
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".CD";
            LocalField.Comment.AddString("Capture Value as Double WORD.", "en");
            LocalField.Comment.AddString("Valeur de capture sur un Double WORD.", "fr-FR");
            LocalField.Comment.AddString("Erfassungswert Double WORD.", "de-DE");
            LocalField.Comment.AddString("Valor de captura Double WORD", "es-ES");
            LocalField.Comment.AddString("Direzione conteggio Double WORD", "it-IT");
            LocalField.Comment.AddString("捕捉值为Double WORD", "zh-CHS");
            LocalField.Comment.AddString("Capturar valor Double WORD", "pt-BR");
            LocalField.Comment.AddString("Yakalama değeri bir Double WORD olarak", "tr-TR");
            // OverFlow
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".F", "F");
            // F is a read-only Boolean for high speed counters. In the counter type the same short
            // name is the up-count overflow output, so a member's meaning always depends on its
            // owning type.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".F";
            LocalField.Comment.AddString("Overflow\rSet to 1 if an arithmetic overflow occurs.", "en");
            LocalField.Comment.AddString("Débordement\rA 1, débordement de compteur.", "fr-FR");
            LocalField.Comment.AddString("Überlauf\rWird auf 1 gesetzt, falls ein arithmetischer Überlauf auftritt.", "de-DE");
            LocalField.Comment.AddString("Desborde\r1: desborde del contador.", "es-ES");
            LocalField.Comment.AddString("Overflow\r1: overflow contatore", "it-IT");
            LocalField.Comment.AddString("溢出\r如果发生算术溢出，则设置为 1。", "zh-CHS");
            LocalField.Comment.AddString("Transbordamento\rDefina como 1 se ocorrer um transbordamento aritmético.", "pt-BR");
            LocalField.Comment.AddString("Taşan\rAritmetik bir taşma meydana gelirse 1'e ayarlayın", "tr-TR");
            // Down/Up  Counting
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".U", "U");
            // U is set by the controller, so the resolver gives it Read access only.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".U";
            LocalField.Comment.AddString("Counting direction\rSet by the system, this bit is used by the Dual Phase counting functions to indicate the direction of counting.", "en");
            LocalField.Comment.AddString("Sens de comptage\rRéglé par le système, ce bit est utilisé par la fonction de comptage Dual Phase pour indiquer le sens de comptage.", "fr-FR");
            LocalField.Comment.AddString("Zählrichtung\rWird vom System gesetzt. Dieses Bit wird von den Dual Phase-Funktionen zum Auf-/Abwärtszählen verwendet, um die Zählrichtung anzuzeigen.", "de-DE");
            LocalField.Comment.AddString("Dirección de conteo\rEste bit, establecido por el sistema, lo utiliza la función de conteo Dual Phase para indicar al usuario la dirección de conteo.", "es-ES");
            LocalField.Comment.AddString("Direzione conteggio\rImpostato dal sistema, questo bit viene utilizzato dalle funzioni di conteggio Dual Phase per indicare la direzione del conteggio.", "it-IT");
            LocalField.Comment.AddString("计数方向\r由系统设置，Dual Phase计数功能将使用该位来指示计数方向。", "zh-CHS");
            LocalField.Comment.AddString("Direção de contagem\rDefinido pelo sistema, este bit é usado pelas funções de contagem Dual Phasepara indicar a direção de contagem.", "pt-BR");
            LocalField.Comment.AddString("Sayma yönü\rSistem tarafından ayarlanan bu bit, sayma yönünü göstermek için Dual Phase sayma fonksiyonları tarafından kullanılır.", "tr-TR");
            // threshold 0 bit
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".TH0", "TH0");
            // TH0 is a read-only Boolean in the resolver.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".TH0";
            LocalField.Comment.AddString("Threshold bit 0 \rSet to 1 when the present value is greater than or equal to the threshold value S0 (%HSCi.S0).", "en");
            LocalField.Comment.AddString("Bit du seuil 0 \rMis à 1 lorsque la valeur en cours est supérieure ou égale à la valeur du seuil S0 (%HSCi.S0).", "fr-FR");
            LocalField.Comment.AddString("Schwellenwert-Bit 0 \rWird auf 1 gesetzt, wenn der aktuelle Wert größer ist als der Schwellenwert S0 bzw. diesem entspricht (%HSCi.S0).", "de-DE");
            LocalField.Comment.AddString("Bit del umbral 0\rSe establece en 1 cuando el valor actual es mayor o igual que el valor del umbral S0 (%HSCi.S0).", "es-ES");
            LocalField.Comment.AddString("Soglia bit 0\rImpostato a 1 quando il valore corrente è maggiore o uguale al valore di soglia S0 (%HSCi.S0).", "it-IT");
            LocalField.Comment.AddString("阈值位 0\r当前值大于或等于阈值 S0 (%HSCi.S0) 时设置为 1。", "zh-CHS");
            LocalField.Comment.AddString("Bit de limite 0\rDefinido como 1 quando o valor atual for maior ou igual ao valor de limite S0 (%HSCi.S0).", "pt-BR");
            LocalField.Comment.AddString("Eşik biti 0\rMevcut değer eşik değeri S0'a büyük eşit (%HSCi.S0) olduğunda 1'e ayarlayın.", "tr-TR");
            // threshold 1 bit
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".TH1", "TH1");
            // TH1 follows the same read-only Boolean rule as TH0.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".TH1";
            LocalField.Comment.AddString("Threshold bit 1\rSet to 1 when the present value is greater than or equal to the threshold value S1 (%HSCi.S1).", "en");
            LocalField.Comment.AddString("Bit de seuil 1\rMis à 1 lorsque la valeur en cours est supérieure ou égale à la valeur de seuil S1 (%HSCi.S1).", "fr-FR");
            LocalField.Comment.AddString("Schwellenwert-Bit 1\rWird auf 1 gesetzt, wenn der aktuelle Wert größer ist als der Schwellenwert S1 bzw. diesem entspricht (%HSCi.S1).", "de-DE");
            LocalField.Comment.AddString("Bit del umbral 1\rSe establece en 1 cuando el valor actual es mayor o igual que el valor del umbral S1 (%HSCi.S1).", "es-ES");
            LocalField.Comment.AddString("Soglia bit 1\rImpostato a 1 quando il valore corrente è maggiore o uguale al valore di soglia S1 (%HSCi.S1).", "it-IT");
            LocalField.Comment.AddString("阈值位 1\r当前值大于或等于阈值 S1 (%HSCi.S1) 时设置为 1。", "zh-CHS");
            LocalField.Comment.AddString("Bit de limite 1\rDefinido como 1 quando o valor atual for maior ou igual ao valor de limite S1 (%HSCi.S1).", "pt-BR");
            LocalField.Comment.AddString("Eşik biti 1\rMevcut değer eşik değeri S1'e büyük eşit (%HSCi.S1) olduğunda 1'e ayarlayın.", "tr-TR");
            // Present Value
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".V", "V");
            // V is the present value in word width; the resolver maps the HSC "V" member to a
            // Word.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".V";
            LocalField.Comment.AddString("Present Value as WORD.", "en");
            LocalField.Comment.AddString("Valeur en cours sur un WORD.", "fr-FR");
            LocalField.Comment.AddString("Istwert WORD.", "de-DE");
            LocalField.Comment.AddString("Valor actual WORD.", "es-ES");
            LocalField.Comment.AddString("Valore corrente WORD", "it-IT");
            LocalField.Comment.AddString("当前值为WORD", "zh-CHS");
            LocalField.Comment.AddString("Valor atual WORD", "pt-BR");
            LocalField.Comment.AddString("Mevcut değer bir WORD olarak", "tr-TR");
            // Present Value Double Word
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".VD", "VD");
            // VD closes the output list. The HSC type ends with four inputs (IN, R, S, T), six
            // parameters and eight outputs.
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".VD";
            LocalField.Comment.AddString("Present Value as Double WORD.", "en");
            LocalField.Comment.AddString("Valeur en cours sur un Double WORD.", "fr-FR");
            LocalField.Comment.AddString("Istwert Double WORD.", "de-DE");
            LocalField.Comment.AddString("Valor actual Double WORD.", "es-ES");
            LocalField.Comment.AddString("Valore corrente Double WORD", "it-IT");
            LocalField.Comment.AddString("当前值为Double WORD", "zh-CHS");
            LocalField.Comment.AddString("Valor atual Double WORD", "pt-BR");
            LocalField.Comment.AddString("Mevcut değer bir Double WORD olarak", "tr-TR");

        }

        /// <summary>
        /// Generate the FastCounter standard type to be showed In the Dictionary
        /// </summary>
        private void GenerateFastCounterDataType()
        {
            FunctionBlockDataType LocalFunctionBlockDataType = new FunctionBlockDataType(_AssociatedLink, null, _FastCounterID, "FC");
            // Registered under _FastCounterID as "FC", built the same way as the high speed
            // counter type. Its members are inputs IN and R, parameters P and PD, and outputs D, V
            // and VD.
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "en");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "fr-FR");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "de-DE");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "es-ES");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "it-IT");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "zh-CHS");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "pt-BR");
            LocalFunctionBlockDataType.Comment.AddString("Fast Counter 1123", "tr-TR");
            // Uses the same whole-type access and origin as the other generated blocks.
            LocalFunctionBlockDataType.Access = AccessMode.ReadWrite;
            LocalFunctionBlockDataType.Origin = OriginType.SystemGenerated;

            // Start defining the 2 input variables in the FB type
            // Enable
            Field LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".IN", "IN");
            // IN is the enable input; the resolver gives "%FCi.IN" writable Boolean access.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".IN";
            LocalField.Comment.AddString("Enable\rAt state 1, the value is updated according to the pulses applied to the physical input.\rAt state 0, the value is held at its last value.", "en");
            LocalField.Comment.AddString("Activer\rA l'état 1, la valeur est mise à jour selon les impulsions appliquées à l'entrée physique.\rA l'état 0, la valeur reste inchangée.", "fr-FR");
            LocalField.Comment.AddString("Freigabe\rIm Zustand 1 wird der Wert entsprechend den Impulsen am physischen Eingang aktualisiert.\rIm Zustand 0 verbleibt der Wert auf dem letzten Wert.", "de-DE");
            LocalField.Comment.AddString("Habilitar\rEn el estado 1, el valor se actualiza de acuerdo con los pulsos aplicados a la entrada física.\rEn el estado 0, el valor se mantiene en su último valor.", "es-ES");
            LocalField.Comment.AddString("Attiva\rAllo stato 1, il valore viene aggiornato in base agli impulsi applicati all'ingresso fisico.\rAllo stato 0, il valore rimane invariato.", "it-IT");
            LocalField.Comment.AddString("启用\r在状态 1，根据应用到物理输入的脉冲更新值。\r在状态 0，值将保持为其上次的值。", "zh-CHS");
            LocalField.Comment.AddString("Habilitar\rNo estado 1, o valor é atualizado de acordo com os impulsos aplicados na entrada física.\rNo estado 0, o valor é mantido em seu último valor. ", "pt-BR");
            LocalField.Comment.AddString("Etkinleştir\r1 durumunda, değer fiziki girişe uygulanan darbelere göre güncellenir.\r0 durumunda, değer son değerinde tutulur.", "tr-TR");
            // Reset
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".R", "R");
            // R is the reset input, a writable Boolean in the resolver's FC table.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".R";
            LocalField.Comment.AddString("Reset\rAt state 1:\r%FC.P or %FC.PD values are taken into account.\rThe value is reset to 0 if configured as an up-counter, or set to %FC.P or %FC.PD if configured as a down-counter.\rThe Done bit %FC.D is set back to its default value.", "en");
            LocalField.Comment.AddString("Réinitialiser\rA l'état 1 : les valeurs %FC.P ou %FC.PD sont prises en compte.\r La valeur est remise à 0 lorsque le bloc est configuré en tant que compteur croissant ou définie sur %FC.P ou %FC.PD lorsqu'il est configuré en tant que compteur décroissant.\rLe bit Done (Terminé) %FC.D reprend sa valeur par défaut.", "fr-FR");
            LocalField.Comment.AddString("Reset\rDient der Initialisierung des Bausteins.Im Zustand 1:\rDie Werte %FC.P und %FC.PD werden berücksichtigt.\rDer Wert wird auf 0 zurückgesetzt, wenn ein Aufwärtszähler konfiguriert ist, oder er wird auf %FC.P oder %FC.PD gesetzt, wenn ein Abwärtszähler konfiguriert ist.\rDas Fertig-Bit %FC.D wird auf den voreingestellten Wert zurückgesetzt.", "de-DE");
            LocalField.Comment.AddString("Restablecer\rEn el estado 1:\rSe tienen en cuenta los valores %FC.P o %FC.PD.\rEl valor actual se restablece en 0 si está configurado como contador progresivo, o bien se establece en %FC.P o %FC.PD si está configurado como regresivo.\rEl bit de finalización %FC.D se restablece a su valor predeterminado.", "es-ES");
            LocalField.Comment.AddString("Reset\rAllo stato 1:\rVengono considerati i valori %FC.P o %FC.PD.\rIl valore viene azzerato se configurato come contatore avanti o impostato a %FC.P o %FC.PD se configurato come contatore indietro.\rIl bit di conferma %FC.D viene reimpostato al valore predefinito.", "it-IT");
            LocalField.Comment.AddString("复位\r在状态 1：\r会考虑 %FC.P 或 %FC.PD 值。\r如果配置为加计数器，则当前值复位为 0，如果配置为减计数器，则值设置为 %FC.P 或 %FC.PD。\r“完成”位 %FC.D 将被设置回其缺省值。", "zh-CHS");
            LocalField.Comment.AddString("Redefinir\rNo estado 1:\rOs valores %FC.P ou %FC.PD são levados em consideração.\rO valor atual é reposto para 0 se estiver configurado como um contador crescente ou definido como %FC.P ou %FC.PD se estiver configurado como um contador decrescente.\rO bit Concluído %FC.D é definido novamente com seu valor padrão.", "pt-BR");
            LocalField.Comment.AddString("Sıfırla\r1 durumunda, değer fiziki girişe uygulanan darbelere göre güncellenir.\r0 durumunda, değer son değerinde tutulur.", "tr-TR");
            // Preset
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".P", "P");
            // P is the Word preset, placed in the parameter list.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".P";
            LocalField.Comment.AddString("Preset value as WORD to initialize the FC present value.", "en");
            LocalField.Comment.AddString("Valeur de présélection sur un WORD", "fr-FR");
            LocalField.Comment.AddString("Preset-Wert WORD", "de-DE");
            LocalField.Comment.AddString("Valor preestablecido WORD", "es-ES");
            LocalField.Comment.AddString("Valore di preimpostazione WORD", "it-IT");
            LocalField.Comment.AddString("预设值为WORD", "zh-CHS");
            LocalField.Comment.AddString("Valor predefinido WORD", "pt-BR");
            LocalField.Comment.AddString("Ön ayar değeri bir WORD olarak", "tr-TR");
            // Preset Double Word
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".PD", "PD");
            // PD is the double-word preset, resolved as a writable DoubleWord.
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".PD";
            LocalField.Comment.AddString("Preset value as Double WORD to initialize the FC present value.", "en");
            LocalField.Comment.AddString("Valeur de présélection sur un Double WORD", "fr-FR");
            LocalField.Comment.AddString("Preset-Wert Double WORD", "de-DE");
            LocalField.Comment.AddString("Valor preestablecido Double WORD", "es-ES");
            LocalField.Comment.AddString("Valore di preimpostazione Double WORD", "it-IT");
            LocalField.Comment.AddString("预设值为Double WORD", "zh-CHS");
            LocalField.Comment.AddString("Valor predefinido Double WORD", "pt-BR");
            LocalField.Comment.AddString("Ön ayar değeri bir Double WORD olarak", "tr-TR");

            // Start defining the three output variables in the FB type
            // Done bit
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".D", "D");
            // D is the only Boolean output and is read-only in the resolver.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".D";
            LocalField.Comment.AddString("Done.", "en");
            LocalField.Comment.AddString("Terminé.", "fr-FR");
            LocalField.Comment.AddString("Fertig.", "de-DE");
            LocalField.Comment.AddString("Terminado", "es-ES");
            LocalField.Comment.AddString("Eseguito", "it-IT");
            LocalField.Comment.AddString("完成。", "zh-CHS");
            LocalField.Comment.AddString("Concluído", "pt-BR");
            LocalField.Comment.AddString("Bitti", "tr-TR");
            // Present Value
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".V", "V");
            // V is the word-width current value, read-only in the FC table.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".V";
            LocalField.Comment.AddString("Curent Value as WORD.", "en");
            LocalField.Comment.AddString("Valeur en cours sur un WORD.", "fr-FR");
            LocalField.Comment.AddString("Istwert WORD.", "de-DE");
            LocalField.Comment.AddString("Valor actual WORD.", "es-ES");
            LocalField.Comment.AddString("Valore corrente WORD", "it-IT");
            LocalField.Comment.AddString("当前值为WORD。", "zh-CHS");
            LocalField.Comment.AddString("Valor atual WORD", "pt-BR");
            LocalField.Comment.AddString("Mevcut değer bir WORD olarak", "tr-TR");
            // Present Value Double Word
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".VD", "VD");
            // VD is the double-word current value, also read-only.
            LocalField.DataTypeKind = DataTypeKind.DoubleWord;
            LocalField.Address.UnlocatedAddress.Name = ".VD";
            LocalField.Comment.AddString("Curent Value as Double WORD.", "en");
            LocalField.Comment.AddString("Valeur en cours sur un Double WORD.", "fr-FR");
            LocalField.Comment.AddString("Istwert Double WORD.", "de-DE");
            LocalField.Comment.AddString("Valor actual Double WORD.", "es-ES");
            LocalField.Comment.AddString("Valore corrente Double WORD", "it-IT");
            LocalField.Comment.AddString("当前值为Double WORD。", "zh-CHS");
            LocalField.Comment.AddString("Valor atual Double WORD", "pt-BR");
            LocalField.Comment.AddString("Mevcut değer bir Double WORD olarak", "tr-TR");

        }
        /// <summary>
        /// Generate the Counter standard type to be showed In the Dictionary 
        /// </summary>
        private void GenerateCounterDataType()
        {
            // Start defining the FB Fields
            FunctionBlockDataType LocalFunctionBlockDataType = new FunctionBlockDataType(_AssociatedLink, null, _CounterID, "C");
            // Registered under _CounterID as "C". It has Boolean inputs CU, CD, R and S, the Word
            // parameter P, and outputs D, E, F and V; no member of this type is a double word.
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "en");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "fr-FR");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "de-DE");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "es-ES");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "it-IT");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "zh-CHS");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "pt-BR");
            LocalFunctionBlockDataType.Comment.AddString("Counter 123", "tr-TR");
            // Uses the same whole-type access and origin as the other generated blocks.
            LocalFunctionBlockDataType.Access = AccessMode.ReadWrite;
            LocalFunctionBlockDataType.Origin = OriginType.SystemGenerated;

            // Start defining the 4 input variables in the FB type
            // Count Up
            Field LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".CU", "CU");
            // CU is the count-up input, a writable Boolean in the resolver's C table.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".CU";
            LocalField.Comment.AddString("Count up", "en");
            LocalField.Comment.AddString("Comptage croissant", "fr-FR");
            LocalField.Comment.AddString("Aufwärtszählen", "de-DE");
            LocalField.Comment.AddString("Conteo progresivo", "es-ES");
            LocalField.Comment.AddString("Conta avanti", "it-IT");
            LocalField.Comment.AddString("加计数", "zh-CHS");
            LocalField.Comment.AddString("Contagem crescente", "pt-BR");
            LocalField.Comment.AddString("İleri say", "tr-TR");
            // Count down
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".CD", "CD");
            // In this type CD is a Boolean count-down input, and the "C" table gives it writable
            // Boolean access.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".CD";
            LocalField.Comment.AddString("Count down", "en");
            LocalField.Comment.AddString("Comptage décroissant ", "fr-FR");
            LocalField.Comment.AddString("Abwärtszählen", "de-DE");
            LocalField.Comment.AddString("Conteo regresivo", "es-ES");
            LocalField.Comment.AddString("Conteggio indietro", "it-IT");
            LocalField.Comment.AddString("减计数", "zh-CHS");
            LocalField.Comment.AddString("Contagem decrescente", "pt-BR");
            LocalField.Comment.AddString("Geri say", "tr-TR");
            // Reset
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".R", "R");
            // R is a writable Boolean input with ".R" as its sub-symbol suffix.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".R";
            LocalField.Comment.AddString("Reset input (or instruction)", "en");
            LocalField.Comment.AddString("Entrée (ou instruction) de configuration (Set).", "fr-FR");
            LocalField.Comment.AddString("Eingang setzen (oder Anweisung)", "de-DE");
            LocalField.Comment.AddString("Establecer entrada (o instrucción)", "es-ES");
            LocalField.Comment.AddString("Imposta ingresso (o istruzione)", "it-IT");
            LocalField.Comment.AddString("设置输入（或指令）", "zh-CHS");
            LocalField.Comment.AddString("Consulte entrada.", "pt-BR");
            LocalField.Comment.AddString("Girişi (veya komut) ayarla.", "tr-TR");
            // Set
            LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".S", "S");
            // S is a writable Boolean input with ".S" as its sub-symbol suffix.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".S";
            LocalField.Comment.AddString("Set input (or instruction)", "en");
            LocalField.Comment.AddString("Entrée (ou instruction) de configuration (Set).", "fr-FR");
            LocalField.Comment.AddString("Eingang setzen (oder Anweisung)", "de-DE");
            LocalField.Comment.AddString("Establecer entrada (o instrucción)", "es-ES");
            LocalField.Comment.AddString("Imposta ingresso (o istruzione)", "it-IT");
            LocalField.Comment.AddString("设置输入（或指令）", "zh-CHS");
            LocalField.Comment.AddString("Consulte entrada.", "pt-BR");
            LocalField.Comment.AddString("Girişi (veya komut) ayarla.", "tr-TR");
            // Preset
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".P", "P");
            // P is the only parameter, a writable Word.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".P";
            LocalField.Comment.AddString("Preset value to initialize the FC present value.", "en");
            LocalField.Comment.AddString("Valeur de présélection", "fr-FR");
            LocalField.Comment.AddString("Preset-Wert", "de-DE");
            LocalField.Comment.AddString("Valor preestablecido", "es-ES");
            LocalField.Comment.AddString("Valore di preimpostazione", "it-IT");
            LocalField.Comment.AddString("预设值", "zh-CHS");
            LocalField.Comment.AddString("Valor predefinido", "pt-BR");
            LocalField.Comment.AddString("Ön ayar değeri", "tr-TR");
            // Start defining the four output variables in the FB type
            // Done bit
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".D", "D");
            // D is a read-only Boolean output.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".D";
            LocalField.Comment.AddString("Preset output reached.", "en");
            LocalField.Comment.AddString("Sortie prédéfinie atteinte", "fr-FR");
            LocalField.Comment.AddString("Preset-Ausgang erreicht", "de-DE");
            LocalField.Comment.AddString("Salida predeterminada alcanzada", "es-ES");
            LocalField.Comment.AddString("Preimpostazione uscita raggiunta", "it-IT");
            LocalField.Comment.AddString("已达到预设输出", "zh-CHS");
            LocalField.Comment.AddString("Saída predefinida alcançada.", "pt-BR");
            LocalField.Comment.AddString("Ön ayara çıkışına erişildi.", "tr-TR");
            // End
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".E", "E");
            // E is the down-count overflow, read-only.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".E";
            LocalField.Comment.AddString("Down count overflow.", "en");
            LocalField.Comment.AddString("Dépassement du comptage décroissant", "fr-FR");
            LocalField.Comment.AddString("Überlauf beim Abwärtszählen", "de-DE");
            LocalField.Comment.AddString("Desborde de conteo regresivo", "es-ES");
            LocalField.Comment.AddString("Overflow conteggio indietro", "it-IT");
            LocalField.Comment.AddString("减计数溢出", "zh-CHS");
            LocalField.Comment.AddString("Transbordamento de contagem regressiva", "pt-BR");
            LocalField.Comment.AddString("Geri sayma taşması.", "tr-TR");
            // Fault
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".F", "F");
            // F is the up-count overflow, read-only.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".F";
            LocalField.Comment.AddString("Up count overflow.", "en");
            LocalField.Comment.AddString("Dépassement du comptage croissant.", "fr-FR");
            LocalField.Comment.AddString("Überlauf beim Aufwärtszählen", "de-DE");
            LocalField.Comment.AddString("Desborde de conteo progresivo", "es-ES");
            LocalField.Comment.AddString("Overflow conteggio avanti", "it-IT");
            LocalField.Comment.AddString("加计数溢出", "zh-CHS");
            LocalField.Comment.AddString("Transbordamento de contagem progressiva.", "pt-BR");
            LocalField.Comment.AddString("İleri sayma taşması.", "tr-TR");
            // Present Value
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".V", "V");
            // V is the read-only Word present value and the last field of the type.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".V";
            LocalField.Comment.AddString("Curent Value.", "en");
            LocalField.Comment.AddString("Valeur en cours.", "fr-FR");
            LocalField.Comment.AddString("Istwert.", "de-DE");
            LocalField.Comment.AddString("Valor actual.", "es-ES");
            LocalField.Comment.AddString("Valore corrente", "it-IT");
            LocalField.Comment.AddString("当前值", "zh-CHS");
            LocalField.Comment.AddString("Valor atual", "pt-BR");
            LocalField.Comment.AddString("Mevcut değer bir WORD olarak", "tr-TR");
        }
        /// <summary>
        /// Generate the Timer standard type to be showed In the Dictionary 
        /// </summary>
        private void GenerateTimerDataType()
        {
            // Start defining the FB Fields
            FunctionBlockDataType LocalFunctionBlockDataType = new FunctionBlockDataType(_AssociatedLink, null, _TimerID, "TM");
            // Registered under _TimerID as "TM". LoadSourceDataTypes and UpdateDataTypes generate
            // it whenever _SupportTimers is set, whether or not the project defines timers.
            LocalFunctionBlockDataType.Comment.AddString("Timer", "en");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "fr-FR");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "de-DE");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "es-ES");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "it-IT");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "zh-CHS");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "pt-BR");
            LocalFunctionBlockDataType.Comment.AddString("Timer", "tr-TR");
            // Uses the same whole-type access and origin as the other generated blocks.
            LocalFunctionBlockDataType.Access = AccessMode.ReadWrite;
            LocalFunctionBlockDataType.Origin = OriginType.SystemGenerated;

            // Start defining the input variable in the FB type
            // Enable
            Field LocalField = new Field(LocalFunctionBlockDataType.InputFields, LocalFunctionBlockDataType.ID + ".IN", "IN");
            // IN is the only input, a writable Boolean in the resolver's TM table.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".IN";
            LocalField.Comment.AddString("Starts the Timer when a rising edge (TON or TP types) or falling edge (TOF type) is detected.", "en");
            LocalField.Comment.AddString("Démarre le bloc fonction Timer lors de la détection d'un front montant (type TON ou TP) ou descendant (type TOF).", "fr-FR");
            LocalField.Comment.AddString("Startet den Timer bei Erkennung einer steigenden Flanke (Typen TON oder TP) oder einer fallenden Flanke (Typ TOF). ", "de-DE");
            LocalField.Comment.AddString("Inicia el Timer cuando se detecta un flanco ascendente (tipos TON o TP) o un flanco descendente (tipo TOF).", "es-ES");
            LocalField.Comment.AddString("Avvia il Timer quando viene rilevato un fronte di salita (tipi TON o TP) o un fronte di discesa (tipo TOF).", "it-IT");
            LocalField.Comment.AddString("检测到 上升沿（TON 或 TP 类型）或下降沿（TOF 类型）时，启动 Timer。", "zh-CHS");
            LocalField.Comment.AddString("Inicia o Timer quando uma borda de subida (tipos TON ou TP) ou borda de descida (tipo TOF) for detectada.", "pt-BR");
            LocalField.Comment.AddString("Yükselen kenar (TON veya TP tipleri) veya alçalan kenar (TOF tipi) algılandığında Timer başlatılır.", "tr-TR");
            // Preset
            LocalField = new Field(LocalFunctionBlockDataType.InOutFields, LocalFunctionBlockDataType.ID + ".P", "P");
            // P is the writable Word preset.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".P";
            LocalField.Comment.AddString("Preset value to initialize the TM present value.", "en");
            LocalField.Comment.AddString("Valeur de présélection", "fr-FR");
            LocalField.Comment.AddString("Preset-Wert", "de-DE");
            LocalField.Comment.AddString("Valor preestablecido", "es-ES");
            LocalField.Comment.AddString("Valore di preimpostazione", "it-IT");
            LocalField.Comment.AddString("预设值", "zh-CHS");
            LocalField.Comment.AddString("Valor predefinido", "pt-BR");
            LocalField.Comment.AddString("Ön ayar değeri", "tr-TR");

            // Start defining the two output variables in the FB type
            // Done
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".Q", "Q");
            // Q is a read-only Boolean output.
            LocalField.DataTypeKind = DataTypeKind.Boolean;
            LocalField.Address.UnlocatedAddress.Name = ".Q";
            LocalField.Comment.AddString("Associated bit %TMi.Q is set to 1 (depending on the Timer type) when the Timer expires.", "en");
            LocalField.Comment.AddString("Le bit associé %TMi.Q est défini sur 1 (en fonction du type Timer) à l'expiration du Timer.", "fr-FR");
            LocalField.Comment.AddString("Der entsprechende Bit %TMi.Qwird auf 1 gesetzt (je nach Timer-Typ), sobald der Timer abgelaufen ist.", "de-DE");
            LocalField.Comment.AddString("El bit asociado %TMi.Q se establece en 1 (en función del tipo de Timer) cuando el Timer se agota.", "es-ES");
            LocalField.Comment.AddString("Il bit associato %TMi.Q è impostato a 1 (a seconda del tipo di Timer) quando scade il Timer.", "it-IT");
            LocalField.Comment.AddString("当 Timer 到期时，关联位 %TMi.Q 置 1（取决于 Timer 类型）。", "zh-CHS");
            LocalField.Comment.AddString("O bit %TMi.Q associado é definido como 1 (dependendo do tipo de Timer) quando o Timer expira.", "pt-BR");
            LocalField.Comment.AddString("Timer süresi dolduğunda ilişkili bit %TMi.Q 1'e ayarlanır (Timer tipine bağlı olarak).", "tr-TR");
            // Present Value
            LocalField = new Field(LocalFunctionBlockDataType.OutputFields, LocalFunctionBlockDataType.ID + ".V", "V");
            // V is the read-only Word current value; with it the timer type has four fields in
            // all.
            LocalField.DataTypeKind = DataTypeKind.Word;
            LocalField.Address.UnlocatedAddress.Name = ".V";
            LocalField.Comment.AddString("Curent Value.", "en");
            LocalField.Comment.AddString("Valeur en cours.", "fr-FR");
            LocalField.Comment.AddString("Istwert.", "de-DE");
            LocalField.Comment.AddString("Valor actual.", "es-ES");
            LocalField.Comment.AddString("Valore corrente", "it-IT");
            LocalField.Comment.AddString("当前值", "zh-CHS");
            LocalField.Comment.AddString("Valor atual", "pt-BR");
            LocalField.Comment.AddString("Mevcut değer bir WORD olarak", "tr-TR");
        }
        /// <summary>
        /// Resolve the type of an object in WordName format
        /// </summary>
        /// <param name="Address">The Address to retreive the type</param>
        /// <returns>The DataTypeKind corresponding to the type</returns>
        private DataTypeKind ResolveSymbolTypeFromAddress(string Address, out AccessMode Access, out string AddressOffset, out DataTypeBase AssociatedDataType, out ValueModificationRateType RateType)
        {
            // Parses an address such as "%MW12" into a family and an offset, and reports the
            // element kind, access, offset, attached type and rate. Every output starts Undefined,
            // null or empty, so an unrecognised address yields Undefined, which every caller
            // treats as "skip this symbol".
            DataTypeKind LocalDataTypeKind = DataTypeKind.Undefined;
            AssociatedDataType = null;
            Access = AccessMode.Undefined;
            RateType = ValueModificationRateType.Undefined;
            AddressOffset = "";
            // Number of leading characters ('%' plus the family letters) cut off to get the
            // offset: 2 covers "%M", and 3 covers "%MW", "%MD" and "%MF".
            int ParsingLength = 2;

            // Upper-casing makes the family names and the ":X" test case-insensitive; the caller's
            // string is not changed.
            string LocalAddress = Address.ToUpper();
            string LocalAddressType = null;
            int LocalIntPosition = -1;
            // Scans for the first digit. Everything between the first character and that digit is
            // the family; for example "%HSC0.V" has its first digit at index 4, giving family
            // "HSC".
            for (int LocalScanPositionIndex = 0; LocalScanPositionIndex < LocalAddress.Length && LocalIntPosition < 0; LocalScanPositionIndex++)
            {
                char LocalTestedChar = LocalAddress[LocalScanPositionIndex];
                if (LocalTestedChar >= '0' && LocalTestedChar <= '9')
                {
                    // This is the beginning of the address
                    LocalIntPosition = LocalScanPositionIndex;
                }

            }
            // A digit at index 0, or no digit at all, leaves the family null. A null family
            // matches no case and falls to the default branch.
            if (LocalIntPosition > 0)
            {
                LocalAddressType = LocalAddress.Substring(1, LocalIntPosition - 1);
            }

            // IEC Address Parsing :
            // First search in the old format to maintains ascendant compatibility
            // 
            int LocalStopPosition = LocalAddress.IndexOf(":X");
            if (LocalStopPosition < 0)
                LocalStopPosition = LocalAddress.Length;

            // Addresses of one character or less are returned as Undefined without parsing.
            if (LocalAddress.Length > 1)
            {
                switch (LocalAddressType)
                {
                    case "MW":
                    case "MD":
                    case "MF":
                    case "M":
                        // The M family picks its width from the third character: "%MD4" is
                        // DoubleWord, "%MF4" is Float, "%MW4" is Word, and "%M4" is Boolean,
                        // because there the third character is the digit.
                        switch (LocalAddress[2])
                        {
                            case 'D':
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                ParsingLength = 3;
                                break;
                            case 'F':
                                LocalDataTypeKind = DataTypeKind.Float;
                                ParsingLength = 3;
                                break;
                            default:
                                if (LocalAddress[2] == 'W')
                                {
                                    LocalDataTypeKind = DataTypeKind.Word;
                                    ParsingLength = 3;
                                }
                                else
                                {
                                    // Any other third character means a bit address with a
                                    // two-character prefix, so the offset starts right after "%M".
                                    LocalDataTypeKind = DataTypeKind.Boolean;
                                    ParsingLength = 2;
                                }
                                break;
                        }
                        // The offset is kept for Tag sub-symbols, which replace "$" in their field
                        // address with it. Only this family sets AddressOffset; every other family
                        // leaves it empty.
                        AddressOffset = LocalAddress.Substring(ParsingLength, LocalStopPosition - ParsingLength);
                        // A ":X" bit selector overrides the width: "%MW12:X3" becomes a Boolean
                        // even though it was parsed as a word.
                        if (LocalAddress.Contains(":X"))
                        {
                            LocalDataTypeKind = DataTypeKind.Boolean;
                        }
                        Access = AccessMode.ReadWrite;
                        // Memory is the only family resolved in Modbus-only mode. It is writable
                        // and refreshed at the master task rate.
                        RateType = ValueModificationRateType.ShortTermFastest;
                        break;
                    case "IW":
                    case "I":
                        // Inputs are dropped in Modbus-only mode by leaving the kind Undefined.
                        if (_SupportOnlyModusSymbols)
                            break;      // No %Ix found IN Modbus Contiguous Map
                        // For inputs, a ":X" selector or a non-W third character gives Boolean,
                        // and "%IW…" gives Word. No offset is computed for this family.
                        if (LocalAddress.Contains(":X"))
                            LocalDataTypeKind = DataTypeKind.Boolean;
                        else
                            if (LocalAddress[2] == 'W')
                            LocalDataTypeKind = DataTypeKind.Word;
                        else
                            LocalDataTypeKind = DataTypeKind.Boolean;

                        // Inputs are always read-only, at the fastest rate.
                        Access = AccessMode.Read;
                        RateType = ValueModificationRateType.ShortTermFastest;
                        break;
                    case "QW":
                    case "Q":
                        // Outputs follow the same Modbus-only rule as inputs.
                        if (_SupportOnlyModusSymbols)
                            break;      // No %Qx found IN Modbus Contiguous Map
                        if (LocalAddress.Contains(":X"))
                            LocalDataTypeKind = DataTypeKind.Boolean;
                        else
                            if (LocalAddress[2] == 'W')
                            LocalDataTypeKind = DataTypeKind.Word;
                        else
                            LocalDataTypeKind = DataTypeKind.Boolean;
                        // Outputs are resolved like inputs but are writable.
                        Access = AccessMode.ReadWrite;
                        RateType = ValueModificationRateType.ShortTermFastest;
                        break;
                    case "KW":
                    case "KD":
                    case "KF":
                        // Constants are not resolved in Modbus-only mode.
                        if (_SupportOnlyModusSymbols)
                            break;      //  Not supported in the Modbus Contiguous Map
                        // The family names KW, KD and KF guarantee the third character is W, D or
                        // F; a ":X" selector then turns any of them into a Boolean.
                        switch (LocalAddress[2])
                        {
                            case 'D':
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case 'F':
                                LocalDataTypeKind = DataTypeKind.Float;
                                break;
                            default:
                                if (LocalAddress[2] == 'W')
                                {
                                    LocalDataTypeKind = DataTypeKind.Word;
                                }
                                break;
                        }
                        if (LocalAddress.Contains(":X"))
                        {
                            LocalDataTypeKind = DataTypeKind.Boolean;
                        }
                        // Constants are read-only with a Static rate, which later gets no time
                        // base.
                        Access = AccessMode.Read;
                        RateType = ValueModificationRateType.Static;
                        break;
                    case "SW":
                    case "S":
                        if (_SupportOnlyModusSymbols)
                            break;      //  Not supported in the Modbus Contiguous Map
                        // The system family gives Word for "%SW…" and Boolean for "%S…", and a
                        // ":X" selector forces Boolean.
                        if (LocalAddress[2] == 'W')
                            LocalDataTypeKind = DataTypeKind.Word;
                        else
                            LocalDataTypeKind = DataTypeKind.Boolean;

                        if (LocalAddress.Contains(":X"))
                        {
                            LocalDataTypeKind = DataTypeKind.Boolean;
                        }
                        // System addresses are read-only with the MediumTermNormal rate.
                        Access = AccessMode.Read;
                        RateType = ValueModificationRateType.MediumTermNormal;
                        break;
                    // The X family is a writable Word outside Modbus-only mode. In that mode the
                    // kind stays Undefined and only the rate is set, so callers still skip it.
                    case "X":
                        if (!_SupportOnlyModusSymbols)
                        {
                            LocalDataTypeKind = DataTypeKind.Word;
                            Access = AccessMode.ReadWrite;
                        }
                        RateType = ValueModificationRateType.ShortTermFastest;
                        break;
                    default:
                        // Function block addresses
                        if (!_SupportOnlyModusSymbols)
                            LocalDataTypeKind = GetFunctionBlockFromAddress(LocalAddress, LocalAddressType, out AssociatedDataType, out Access, out RateType);
                        break;
                }
            }
            return LocalDataTypeKind;
        }
        /// <summary>
        /// Resolve the public address for system function block address
        /// </summary>
        /// <param name="Address">The Address to retreive the type</param>
        /// <returns>The DataTypeKind corresponding to the type</returns>
        private DataTypeKind GetFunctionBlockFromAddress(string Address, string AddressType, out DataTypeBase AssociatedDataType, out AccessMode Access, out ValueModificationRateType RateType)
        {
            // Resolves function block addresses. A bare instance such as "%TM3" yields
            // FunctionBlock with the registered type, and a member such as "%TM3.Q" yields that
            // member's element kind and access.
            DataTypeKind LocalDataTypeKind = DataTypeKind.Undefined;
            AssociatedDataType = null;
            Access = AccessMode.Undefined;
            RateType = ValueModificationRateType.Undefined;

            // Makes exactly one family branch apply. A known family whose feature is disabled
            // therefore returns Undefined rather than falling through to the user block search.
            bool AlreadyResolved = false;
            if (AddressType == "HSC")
            {
                if (_SupportCounters)
                {
                    // An address without a dot names the whole instance.
                    int LocalPointPosition = Address.IndexOf(".");
                    if (LocalPointPosition < 0)
                    {
                        LocalDataTypeKind = DataTypeKind.FunctionBlock;
                        // The instance gets the type registered under the fixed ID, so the HSC
                        // type must already be generated for this lookup to find it.
                        AssociatedDataType = _AssociatedLink.DataTypes.GetByID(_HighSpeedCounterID);
                    }
                    else
                    {
                        // The member is everything after the first dot, compared against the
                        // upper-case names listed below; for example "%HSC0.TH1" gives "TH1".
                        string LocalStructurePart = Address.Substring(LocalPointPosition + 1);
                        switch (LocalStructurePart)
                        {
                            case "IN":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "F":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "U":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "R":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "S":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "TH0":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "TH1":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "P":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "S0":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "S1":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "C":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "T":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "V":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "PD":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case "CD":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case "S0D":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case "S1D":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case "VD":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            default:
                                // An unknown member name gives Unknown with NoAccess rather than
                                // Undefined. ReadCustomSymbol still creates a symbol for it.
                                Access = AccessMode.NoAccess;
                                LocalDataTypeKind = DataTypeKind.Unknown;
                                break;
                        }
                    }
                    // High speed counter addresses use ShortTermNormal, which gets
                    // _IOScanDefaultTime; the other families use ShortTermFastest.
                    RateType = ValueModificationRateType.ShortTermNormal;
                }
                // Marked resolved even when _SupportCounters is false, so an "HSC" family never
                // reaches the user block search.
                AlreadyResolved = true;
            }
            if (AddressType == "FC" && AlreadyResolved == false)
            {
                if (_SupportCounters)
                {
                    // FC members: D, V and VD are read-only; IN, R, P and PD are writable.
                    int LocalPointPosition = Address.IndexOf(".");
                    if (LocalPointPosition < 0)
                    {
                        LocalDataTypeKind = DataTypeKind.FunctionBlock;
                        AssociatedDataType = _AssociatedLink.DataTypes.GetByID(_FastCounterID);
                    }
                    else
                    {
                        String LocalStructurePart = Address.Substring(LocalPointPosition + 1);
                        switch (LocalStructurePart)
                        {
                            case "D":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "IN":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "R":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "P":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "V":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "PD":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case "VD":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            default:
                                Access = AccessMode.NoAccess;
                                LocalDataTypeKind = DataTypeKind.Unknown;
                                break;
                        }
                    }
                    RateType = ValueModificationRateType.ShortTermFastest;
                }
                // FC is likewise final once matched, whatever the feature flag says.
                AlreadyResolved = true;
            }

            if (AddressType == "C" && AlreadyResolved == false)
            {
                if (_SupportCounters)
                {
                    // C members: D, E, F and V are read-only; CU, CD, R, S and P are writable.
                    int LocalPointPosition = Address.IndexOf(".");
                    if (LocalPointPosition < 0)
                    {
                        LocalDataTypeKind = DataTypeKind.FunctionBlock;
                        AssociatedDataType = _AssociatedLink.DataTypes.GetByID(_CounterID);
                    }
                    else
                    {
                        string LocalStructurePart = Address.Substring(LocalPointPosition + 1);
                        switch (LocalStructurePart)
                        {
                            case "CU":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "CD":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "D":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "E":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "F":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "R":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "S":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "P":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "V":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            default:
                                Access = AccessMode.NoAccess;
                                LocalDataTypeKind = DataTypeKind.Unknown;
                                break;
                        }
                    }
                    RateType = ValueModificationRateType.ShortTermFastest;
                }
                // C is likewise final once matched.
                AlreadyResolved = true;
            }
            if (AddressType == "TM" && AlreadyResolved == false)
            {
                if (_SupportTimers)
                {
                    // TM members: IN and P are writable, Q and V read-only, and an unknown member
                    // gives Unknown.
                    int LocalPointPosition = Address.IndexOf(".");
                    if (LocalPointPosition < 0)
                    {
                        LocalDataTypeKind = DataTypeKind.FunctionBlock;
                        AssociatedDataType = _AssociatedLink.DataTypes.GetByID(_TimerID);
                    }
                    else
                    {
                        string LocalStructurePart = Address.Substring(LocalPointPosition + 1);
                        switch (LocalStructurePart)
                        {
                            case "IN":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "Q":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Boolean;
                                break;
                            case "P":
                                Access = AccessMode.ReadWrite;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            case "V":
                                Access = AccessMode.Read;
                                LocalDataTypeKind = DataTypeKind.Word;
                                break;
                            default:
                                LocalDataTypeKind = DataTypeKind.Unknown;
                                break;
                        }
                    }
                    RateType = ValueModificationRateType.ShortTermFastest;
                }
                // TM is gated by _SupportTimers and, like the others, is final once matched.
                AlreadyResolved = true;
            }
            if (AlreadyResolved == false)
            {
                // This will concerns :
                //		User Function blocks
                SourceDataTypeElement TheDataToTest = null;
                // Only families not matched above reach this search. It compares the upper-cased
                // family exactly with each collected block name, so only block names already
                // written in upper case can match. Names come from CollectUserFunctionBlock, so
                // nothing is found before CollectSourceDataTypes has run.
                foreach (SourceDataTypeElement LoopElement in _DataTypesToProcess.Values)
                {
                    if (LoopElement.Name == AddressType)
                    {
                        TheDataToTest = LoopElement;
                        break;
                    }
                }
                // The block must already be loaded before its instances are resolved.
                // LoadUserDataType or UpdateUserDataType sets CorrespondingLoadedType, whose
                // access is read here.
                if (TheDataToTest != null)
                {
                    int LocalPointPosition = Address.IndexOf(".");
                    if (LocalPointPosition < 0)
                    {
                        LocalDataTypeKind = DataTypeKind.FunctionBlock;
                        AssociatedDataType = TheDataToTest.CorrespondingLoadedType;
                        Access = TheDataToTest.CorrespondingLoadedType.Access;
                    }
                    else
                    {
                        string LocalStructurePart = Address.Substring(LocalPointPosition + 1);
                        Field LocalField;
                        FunctionBlockDataType TestedFB = TheDataToTest.CorrespondingLoadedType as FunctionBlockDataType;
                        // Members are looked up in inputs, then parameters, then outputs, so a
                        // name present in several lists resolves to the first one. A name found
                        // nowhere leaves the kind Undefined while the rate is still set.
                        LocalField = TestedFB.InputFields.FindFieldByName(LocalStructurePart);
                        if (LocalField == null)
                        {
                            LocalField = TestedFB.InOutFields.FindFieldByName(LocalStructurePart);
                            if (LocalField == null)
                            {
                                LocalField = TestedFB.OutputFields.FindFieldByName(LocalStructurePart);
                            }
                        }
                        if (LocalField != null)
                        {
                            LocalDataTypeKind = LocalField.DataTypeKind;
                            AssociatedDataType = TheDataToTest.CorrespondingLoadedType;
                            Access = LocalField.Access;
                        }
                        RateType = ValueModificationRateType.ShortTermFastest;
                    }
                }
            }
            return LocalDataTypeKind;
        }


        /// <summary>
        /// Resolve the type of an object in WordName format
        /// </summary>
        /// <param name="Address">The Address to retreive the type</param>
        /// <returns>The DataTypeKind corresponding to the type</returns>
        private DataTypeKind GetSymbolTypeFromAddress(string Address)
        {
            // A coarser check than ResolveSymbolTypeFromAddress: only Boolean or Undefined can
            // come out, decided by substrings of the upper-cased address.
            DataTypeKind LocalDataTypeKind = DataTypeKind.Undefined;
            string LocalAddress = Address.ToUpper();
            // A ":X" bit selector anywhere in the address makes it a Boolean.
            if (LocalAddress.Contains(":X"))
            {
                LocalDataTypeKind = DataTypeKind.Boolean;
            }
            else
            {
                // Any address containing a .Q, .D, .R or .IN member, for example "%TM0.Q", counts
                // as a bit.
                if (LocalAddress.Contains(".Q") || LocalAddress.Contains(".D") || 
                    LocalAddress.Contains(".R")  || LocalAddress.Contains(".IN") )

                    LocalDataTypeKind = DataTypeKind.Boolean;
                if (LocalAddress.Contains(".V"))
                    LocalDataTypeKind = DataTypeKind.Boolean;
            }
            return LocalDataTypeKind;
        }
        private AccessMode GetAccessModeFromAddress(string Address)
        {
            // Only the prefix matters: "%I…" and "%K…" are read-only, and every other prefix is
            // ReadWrite.
            AccessMode LocalResult = AccessMode.ReadWrite;
            string LocalAddress = Address.ToUpper();
            if (LocalAddress.StartsWith("%I") || LocalAddress.StartsWith("%K"))
            {
                LocalResult = AccessMode.Read;
            }
            return LocalResult;
        }
        /// <summary>
        /// Convert a WordNameAddress to an IECAddress
        /// </summary>
        /// <param name="Address">The WordName Address</param>
        /// <returns>The IEC Converted Address</returns>
        private string ConvertToIECStandardAddress(string Address)
        {
            // Upper-cases the address and rewrites each ":X" as ",". For example "%mw10:x3"
            // becomes "%MW10,3"; an address without ":X" is only upper-cased.
            return Address.ToUpper().Replace(":X", ",");
        }

        /// <summary>
        /// Use the New format to explore the configuration file and get all the necessary information
        /// </summary>
        /// <param name="SourceContent">The input file content in the EDE format</param>
        /// <returns>True if the exploration has been succesfull</returns>
        protected override bool OnFillLinkInformationInfoFromSource(object SourceContent)
        {
            // Reads SkipAnalogIO and SkipDigitalIO first so the I/O readers called later see them.
            GetModuleSettings();
            XmlDocument LocalSettingsDocument = null;
            // The cast assumes the source is the XmlDocument returned by OnOpenDocument, possibly
            // already decrypted.
            LocalSettingsDocument = (XmlDocument)SourceContent;

            XmlNode LocalNode = LocalSettingsDocument.DocumentElement;
            XmlNode LocalCandidateNode = LocalNode.SelectSingleNode("ProjectVersion");

            // Get the XML applicative project format
            if (LocalCandidateNode != null)
            {
                string CurrentSMBPFormatVersion = LocalCandidateNode.InnerText;
                if (string.IsNullOrWhiteSpace(CurrentSMBPFormatVersion) == false)
                {
                    string[] ExtractedVersion = CurrentSMBPFormatVersion.Split('.');
                    int LocalIntValue;
                    if (Int32.TryParse(ExtractedVersion[0], out LocalIntValue) == true)
                    {
                        _XMLProjectContentVersionLevel = 100 * LocalIntValue;
                        if (Int32.TryParse(ExtractedVersion[1], out LocalIntValue) == true)
                        {
                            _XMLProjectContentVersionLevel += LocalIntValue;
                        }
                    }
                    else
                    {
                        _XMLProjectContentVersionLevel = 1;
                    }
                }
                else
                {
                    // Blank version text is treated like an unreadable one, giving level 1.
                    _XMLProjectContentVersionLevel = 1;
                }
            }


            // Get the project culture Code
            LocalCandidateNode = LocalNode.SelectSingleNode("CurrentCultureName");
            // The culture name becomes the language key for every comment this class writes from
            // project text.
            if (LocalCandidateNode != null)
                _Language = LocalCandidateNode.InnerText;

            // The project's own name wins; without it, the connection's link name is used.
            LocalCandidateNode = LocalNode.SelectSingleNode("GlobalProperties/ProjectInformations/Name");
            if (LocalCandidateNode != null)
                _AssociatedLink.Name = LocalCandidateNode.InnerText;
            else
                _AssociatedLink.Name = (this._ConnectionInfo as SMBPFileConnection).ConnectionLinkName;

            // The manufacturer comes from the link format, and the engineering tool is recorded as
            // a fixed string rather than read from the file.
            _AssociatedLink.Manufacturer = this._AssociatedLinkFormat.Manufacturer;
            _AssociatedLink.EngineeringTool = "SoMachine Basic";
            // find the UUID containing the versionning reflecting the Applicative contents
            LocalCandidateNode = LocalNode.SelectSingleNode("GlobalProperties/Signature");
            // The Signature text becomes the applicative ID; when the element is absent the
            // previous ID is left unchanged.
            if (LocalCandidateNode != null)
                _AssociatedLink.ApplicativeID = LocalCandidateNode.InnerText;


            LocalCandidateNode = LocalNode.SelectSingleNode("SoftwareConfiguration");
            // Without SoftwareConfiguration the fill fails. The link name, version and other
            // settings already read are kept.
            if (LocalCandidateNode == null)
            {
                return false;
            }

            XmlNodeList LocalHSCList = LocalNode.SelectNodes("HardwareConfiguration/Plc/Cpu/HighSpeedCounters/HighSpeedCounter/Symbol");
            XmlNodeList LocalFCList = LocalNode.SelectNodes("SoftwareConfiguration/FastCounters/FastCounter/Symbol");
            XmlNodeList LocalCList = LocalNode.SelectNodes("SoftwareConfiguration/Counters/Counter/Symbol");
            // Only counters with a Symbol child count. A project whose counters are all unnamed
            // leaves this false, and then no counter data types or symbols are produced.
            _CountersDefined = (LocalHSCList.Count > 0 || LocalFCList.Count > 0 || LocalCList.Count > 0);

            // Serial interfaces are numbered from 1, primary line first, then the additional line.
            int SerialLineInterfaceNumber = 1;
            // Looks for a first serial line
            XmlNode LocalSerialLineNode = LocalNode.SelectSingleNode("HardwareConfiguration/Plc/SerialLineConfiguration");
            XmlNode LocalAdditionalSerialLineNode = LocalNode.SelectSingleNode("HardwareConfiguration/Plc/Cpu/AdditionalSerialLineConfiguration");
            if (LocalSerialLineNode != null)
            {
                FillSerialLineInformationInfoFromSource(LocalSerialLineNode, SerialLineInterfaceNumber);
                SerialLineInterfaceNumber++;
            }
            // Worked cases: with both lines present, interfaces 1 and 2 are filled. With only the
            // primary, 1 is filled and 2 is set with null properties. With only the additional
            // line, it becomes 1. With neither, interface 1 is set with null.
            if (LocalAdditionalSerialLineNode != null)
            {
                FillSerialLineInformationInfoFromSource(LocalAdditionalSerialLineNode, SerialLineInterfaceNumber);
                SerialLineInterfaceNumber++;
            }
            else
                _AssociatedLink.SpecificLinkProperties.SetCommunicationPropotolProperties("SerialLine", SerialLineInterfaceNumber, null);

            // Looks for a Ethernet line
            string LocalProtocolProperties = String.Empty;
            LocalSerialLineNode = LocalNode.SelectSingleNode("HardwareConfiguration/Plc/Cpu/EthernetConfiguration");
            // The Ethernet entry is written only when the element exists. It holds Property
            // elements, in fixed order, for whichever of the four children are present.
            if (LocalSerialLineNode != null)
            {
                XmlNode FoundNode = LocalSerialLineNode.SelectSingleNode("IpAllocationMode");
                if (FoundNode != null)
                {
                    // Values are inserted into the attribute text exactly as read from the file.
                    LocalProtocolProperties += "<Property Name=\"IpAllocationMode\" Value=\"" + FoundNode.InnerText + "\" />";
                }
                FoundNode = LocalSerialLineNode.SelectSingleNode("IpAddress");
                if (FoundNode != null)
                {
                    LocalProtocolProperties += "<Property Name=\"IpAddress\" Value=\"" + FoundNode.InnerText + "\" />";
                }
                FoundNode = LocalSerialLineNode.SelectSingleNode("SubnetMask");
                if (FoundNode != null)
                {
                    LocalProtocolProperties += "<Property Name=\"SubnetMask\" Value=\"" + FoundNode.InnerText + "\" />";
                }
                FoundNode = LocalSerialLineNode.SelectSingleNode("GatewayAddress");
                if (FoundNode != null)
                {
                    LocalProtocolProperties += "<Property Name=\"GatewayAddress\" Value=\"" + FoundNode.InnerText + "\" />";
                }

                // Ethernet always uses interface index 0, while serial lines start at 1.
                _AssociatedLink.SpecificLinkProperties.SetCommunicationPropotolProperties("Ethernet", 0, LocalProtocolProperties);
            }

            LocalSerialLineNode = LocalNode.SelectSingleNode("SoftwareConfiguration/MastTask/PeriodScan");
            if (LocalSerialLineNode != null)
            {
                // The master task period replaces the default 100 only when the PeriodScan element
                // exists.
                UInt32.TryParse(LocalSerialLineNode.InnerText, out _MasterTaskRefreshRate);
            }

            // The I/O scan time is reset to 50 on every fill, so an update starts from the same
            // value.
            _IOScanDefaultTime = 50;

            return true;
        }
        private void GetModuleSettings()
        {
            // Load the Module settings from the product settings
            XmlDocument LocalAssociatedFormatModule = new XmlDocument();
            // Parses the format's ModuleParameters string as XML. It must be a well-formed
            // document with a root element, or InnerXml throws XmlException.
            LocalAssociatedFormatModule.InnerXml = this._AssociatedLinkFormat.ModuleParameters;

            // Skip I/O control
            XmlAttribute TestedAttribute;
            XmlElement LocalFormatElement;
            // The XmlElement indexer returns the first child element with that name, or null when
            // there is none.
            LocalFormatElement = LocalAssociatedFormatModule.DocumentElement["SkipAnalogIO"];
            if (LocalFormatElement != null)
            {
                TestedAttribute = LocalFormatElement.Attributes["Value"];
                if (TestedAttribute != null)
                {
                    // Only the exact text "true" enables skipping; any other Value present
                    // disables it.
                    _SkipAnalogIO = TestedAttribute.Value == "true";
                }
            }
            LocalFormatElement = LocalAssociatedFormatModule.DocumentElement["SkipDigitalIO"];
            if (LocalFormatElement != null)
            {
                TestedAttribute = LocalFormatElement.Attributes["Value"];
                if (TestedAttribute != null)
                {
                    // Same rule for unnamed digital I/O.
                    _SkipDigitalIO = TestedAttribute.Value == "true";
                }
            }
        }

        private void FillSerialLineInformationInfoFromSource(XmlNode SerialLineNode, int SerialLineInterfaceNumber)
        {
            // Builds Property elements for one serial interface. Each value is the node text with
            // a fixed number of leading characters removed and then upper-cased, so each text must
            // be at least as long as its cut or Substring throws.
            string SerialLineProtocolProperties = string.Empty;
            string LocalSerialLineValueString = string.Empty;

            // Looks for a first serial line
            XmlNode FoundNode = SerialLineNode.SelectSingleNode("PhysicalMedium"); // rs232/rs485
            if (FoundNode != null)
            {
                // PhysicalMedium loses its first 14 characters.
                LocalSerialLineValueString = FoundNode.InnerText.Substring(14).ToUpper();
                SerialLineProtocolProperties += "<Property Name=\"PhysicalMedium\" Value=\"" + LocalSerialLineValueString + "\" />";
            }
            FoundNode = SerialLineNode.SelectSingleNode("Baud");
            if (FoundNode != null)
            {
                // Baud loses its first 4 characters and is stored under the name BaudRate.
                LocalSerialLineValueString = FoundNode.InnerText.Substring(4).ToUpper();
                SerialLineProtocolProperties += "<Property Name=\"BaudRate\" Value=\"" + LocalSerialLineValueString + "\" />";
            }
            FoundNode = SerialLineNode.SelectSingleNode("Parity");
            if (FoundNode != null)
            {
                // Parity loses its first 6 characters.
                LocalSerialLineValueString = FoundNode.InnerText.Substring(6).ToUpper();
                SerialLineProtocolProperties += "<Property Name=\"Parity\" Value=\"" + LocalSerialLineValueString + "\" />";
            }
            FoundNode = SerialLineNode.SelectSingleNode("DataBits");
            if (FoundNode != null)
            {
                // DataBits loses its first 8 characters.
                LocalSerialLineValueString = FoundNode.InnerText.Substring(8).ToUpper();
                SerialLineProtocolProperties += "<Property Name=\"DataBits\" Value=\"" + LocalSerialLineValueString + "\" />";
            }
            FoundNode = SerialLineNode.SelectSingleNode("StopBits");
            if (FoundNode != null)
            {
                // StopBits also loses its first 8 characters.
                LocalSerialLineValueString = FoundNode.InnerText.Substring(8).ToUpper();
                SerialLineProtocolProperties += "<Property Name=\"StopBits\" Value=\"" + LocalSerialLineValueString + "\" />";
            }
            FoundNode = SerialLineNode.SelectSingleNode("TransmissionMode");
            if (FoundNode != null)
            {
                // TransmissionMode loses its first 16 characters. A remainder starting with
                // "Modbus" then loses those six characters too, and the result is upper-cased.
                LocalSerialLineValueString = FoundNode.InnerText.Substring(16);
                if (LocalSerialLineValueString.StartsWith("Modbus"))
                    LocalSerialLineValueString = LocalSerialLineValueString.Substring(6);
                LocalSerialLineValueString = LocalSerialLineValueString.ToUpper();
                SerialLineProtocolProperties += "<Property Name=\"TransmissionMode\" Value=\"" + LocalSerialLineValueString + "\" />";
            }
            FoundNode = SerialLineNode.SelectSingleNode("SlaveId");
            if (FoundNode != null)
            {
                // SlaveId is copied unchanged and stored as SlaveNumber.
                SerialLineProtocolProperties += "<Property Name=\"SlaveNumber\" Value=\"" + FoundNode.InnerText + "\" />";
            }
            // A missing child just omits its Property. The interface number decides which serial
            // entry is written, and an existing entry under that number is replaced by this call.
            _AssociatedLink.SpecificLinkProperties.SetCommunicationPropotolProperties("SerialLine", SerialLineInterfaceNumber, SerialLineProtocolProperties);
        }

        /// <summary>
        /// Collecting the User Data types to be checked in the association phase
        /// </summary>
        /// <param name="SourceContent">The file content previously opened as an XML At updating mode</param>
        /// <returns>True if the Collection id OK</returns>
        protected override bool CollectSourceDataTypes(object SourceContent)
        {
            // Gathers user block definitions into _DataTypesToProcess before any type is loaded.
            // Nothing is gathered in Modbus-only mode or without _SupportUserFunctionBlocks, and
            // the result is always true.
            if (_SupportOnlyModusSymbols == false)
            {
                XmlDocument LocalSourceDocument = (XmlDocument)SourceContent;
                // SoftwareConfiguration must exist here; OnFillLinkInformationInfoFromSource
                // returns false without it.
                XmlNode LocalApplicationScopeNode = LocalSourceDocument.DocumentElement["SoftwareConfiguration"];
                if (_SupportUserFunctionBlocks)
                {
                    XmlNode UserFunctionBlockPous = LocalApplicationScopeNode.SelectSingleNode("UserFunctionBlockPous");
                    if (UserFunctionBlockPous != null)
                    {
                        // Every child node of UserFunctionBlockPous is treated as a block
                        // definition, so each child needs a Name element.
                        foreach (XmlNode LocalUserFunctionBlockPou in UserFunctionBlockPous)
                        {
                            CollectUserFunctionBlock(LocalUserFunctionBlockPou);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Collect a User Function Block
        /// </summary>
        /// <param name="SourceFunctionBlockNode">The output UFB count node</param>
        /// <returns></returns>
        protected bool CollectUserFunctionBlock(XmlNode SourceFunctionBlockNode)
        {
            // The Name text serves as both ID and Name. Lookups by ID (UpdateUserDataType), by
            // name (GetFunctionBlockFromAddress) and by key (CollectUserFunctionBlockSymbol)
            // therefore all use this one string.
            string LocalDataTypeID = SourceFunctionBlockNode["Name"].InnerText;
            SourceDataTypeElement LocalElement = new SourceDataTypeElement();
            LocalElement.ID = LocalDataTypeID;
            LocalElement.Name = LocalDataTypeID;
            // The source node is kept so that LoadUserDataType or UpdateUserDataType can later
            // read its inputs, parameters and outputs.
            LocalElement.SourceLocation = SourceFunctionBlockNode;
            _DataTypesToProcess.Add(LocalElement.ID, LocalElement);

            return true;
        }


        /// <summary>
        /// Load the Data Types 
        /// </summary>
        /// <param name="SourceContent">The input file content in the EDE format</param>
        /// <returns>True if the exploration has been succesfull</returns>
        protected override bool LoadSourceDataTypes(object SourceContent)
        {
            // Order matters: the standard types must exist before LoadSourceSymbols looks them up
            // by ID, and user types must exist before their instances are read.
            bool LocalResult = true;
            // No data type change in Modbus contiguous mode
            if (_SupportOnlyModusSymbols)
                return true;

            // Counter types are generated only when the feature is on and the project names at
            // least one counter; all three are generated together.
            if (_SupportCounters && _CountersDefined)
            {
                // #####################################
                // Step 2 :Create standard blocks
                // #####################################
                GenerateHighSpeedCounterDataType();
                GenerateFastCounterDataType();
                GenerateCounterDataType();
            }
            if (_SupportTimers)
            {
                // The timer type depends only on the feature flag.
                GenerateTimerDataType();
            }
            if (_SupportUserFunctionBlocks)
            {
                foreach (SourceDataTypeElement WantedFB in _DataTypesToProcess.Values)
                {
                    // &= keeps going after a failed block so every block is tried, while the
                    // overall result becomes false if any of them fails.
                    LocalResult &= LoadUserDataType(WantedFB);
                }
            }
            return LocalResult;
        }
        private bool LoadUserDataType(SourceDataTypeElement TheDataType)
        {
            try
            {
                // Creates the block through the DataTypeBase factory with the collected ID and
                // name, then links it to the collected entry.
                FunctionBlockDataType LocalControllerFB = DataTypeBase.Creates(ComplexDataTypeKind.FunctionBlock, _AssociatedLink, null, TheDataType.ID, TheDataType.Name);
                TheDataType.CorrespondingLoadedType = LocalControllerFB;
                // Marked processed immediately, so UpdateUserDataType skips this entry even if
                // reading its fields throws below.
                TheDataType.Processed = true;
                // A Description element must exist; empty text leaves the comment unset.
                string Str = TheDataType.SourceLocation["Description"].InnerText;
                if (Str.Length > 0)
                {
                    LocalControllerFB.Comment.SetMonolanguageString(Str, _Language);
                }

                // Inputs become Boolean fields ordered by Index. Convert.ToUInt16 throws for
                // non-numeric text or values outside 0–65535, and the catch below turns that into
                // a load error.
                foreach (XmlNode ListElement in TheDataType.SourceLocation.SelectNodes("Inputs/UserDefineFunctionBlockInput"))
                {
                    string Name = ListElement["Name"].InnerText;
                    int value = Convert.ToUInt16(ListElement["Index"].InnerText);
                    UInt16 OrderValue = (UInt16)value;
                    Field LocalField = new Field(LocalControllerFB.InputFields, OrderValue, null, Name);
                    LocalField.DataTypeKind = DataTypeKind.Boolean;
                    LocalField.Address.UnlocatedAddress.Name = "." + Name;
                }
                // Only UserFunctionObject entries of Type "Parameter" become parameters. Each is
                // named by its DisplayedAddress without the first character and addressed by
                // CompiledAddress.
                foreach (XmlNode ListElement in TheDataType.SourceLocation.SelectNodes("UserFunctionObjects/UserFunctionObject"))
                {
                    if (ListElement["Type"].InnerText == "Parameter")
                    {
                        string Name = ListElement["DisplayedAddress"].InnerText;
                        Name = Name.Substring(1);
                        int value = Convert.ToUInt16(ListElement["Index"].InnerText);
                        UInt16 OrderValue = (UInt16)value;
                        Field LocalField = new Field(LocalControllerFB.InOutFields, OrderValue, null, Name);
                        // A CompiledType other than Word, Double or Float leaves the field with
                        // its default kind.
                        switch (ListElement["CompiledType"].InnerText)
                        {
                            case "Word":
                                LocalField.DataTypeKind = DataTypeKind.Word;
                                break;
                            case "Double":
                                LocalField.DataTypeKind = DataTypeKind.DoubleWord;
                                break;
                            case "Float":
                                LocalField.DataTypeKind = DataTypeKind.Float;
                                break;
                        }
                        LocalField.Address.UnlocatedAddress.Name = ListElement["CompiledAddress"].InnerText;
                    }
                }
                // Outputs mirror the inputs: Boolean fields addressed as "." plus the name.
                foreach (XmlNode ListElement in TheDataType.SourceLocation.SelectNodes("Outputs/UserDefineFunctionBlockOutput"))
                {
                    string Name = ListElement["Name"].InnerText;
                    int value = Convert.ToUInt16(ListElement["Index"].InnerText);
                    UInt16 OrderValue = (UInt16)value;
                    Field LocalField = new Field(LocalControllerFB.OutputFields, OrderValue, null, Name);
                    LocalField.DataTypeKind = DataTypeKind.Boolean;
                    LocalField.Address.UnlocatedAddress.Name = "." + Name;
                }
            }
            catch (Exception LocalException)
            {
                // Any failure is logged, recorded as a list-item creation error, and raised as
                // DataTypeLoadError. The type created above and any fields added before the
                // failure stay in place.
                string LocalErrorMessage = "Error Loading User Function Block:" + TheDataType.Name;
                LogHelper.Error(LocalErrorMessage, LocalException);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ListItemCreationError, LocalErrorMessage);
                RaiseError(ErrorCodes.DataTypeLoadError, LocalErrorMessage);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Load Symbols from an SMBP format
        /// </summary>
        /// <param name="SourceContent">The input file content in the SMBP format</param>
        /// <returns>True if the Read has been succesfull</returns>
        protected override bool LoadSourceSymbols(object SourceContent)
        {
            // Creates symbols for a first import in fixed order: I/O, memory bits, words, double
            // words and floats, then counters, timers, constants, system bits and words, user
            // block instances, and finally custom symbols.
            XmlNode LocalNode;
            XmlNode LocalApplicationScopeNode;
            SymbolsGroup LocalSymbolsGroup = null;
            XmlDocument LocalDocument = (XmlDocument)SourceContent;
            XmlNode LocalRootNode = LocalDocument.DocumentElement;

            // SoftwareConfiguration and its four memory lists are read without null checks, so
            // they must exist.
            LocalApplicationScopeNode = LocalRootNode["SoftwareConfiguration"];
            if (_SupportOnlyModusSymbols == false)
            {
                ReadInputIO(LocalRootNode);
                ReadOutputIO(LocalRootNode);
            }
            LocalNode = LocalApplicationScopeNode["MemoryBits"];
            // Groups are created only when _CreatesGroups is set; otherwise symbols get a null
            // parent. The IDs SG1 to SG13 are fixed so CollectFutureSymbols can find the same
            // groups on an update.
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG5", "Memory_Bits");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }
            // Memory symbols are SystemProposed, which makes them writable in ReadSimpleSymbols,
            // and they take the master task time base.
            ReadSimpleSymbols(LocalNode, LocalSymbolsGroup, "MemoryBit", DataTypeKind.Boolean, OriginType.SystemProposed, ValueModificationRateType.ShortTermFastest);

            LocalNode = LocalApplicationScopeNode["MemoryWords"];
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG6", "Memory_Words");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }
            ReadSimpleSymbols(LocalNode, LocalSymbolsGroup, "MemoryWord", DataTypeKind.Word, OriginType.SystemProposed, ValueModificationRateType.ShortTermFastest);

            LocalNode = LocalApplicationScopeNode["MemoryDoubleWords"];
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG7", "Memory_Double_Words");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }
            ReadSimpleSymbols(LocalNode, LocalSymbolsGroup, "MemoryDoubleWord", DataTypeKind.DoubleWord, OriginType.SystemProposed, ValueModificationRateType.ShortTermFastest);

            LocalNode = LocalApplicationScopeNode["MemoryFloats"];
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG8", "Memory_Floats");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }
            ReadSimpleSymbols(LocalNode, LocalSymbolsGroup, "MemoryFloat", DataTypeKind.Float, OriginType.SystemProposed, ValueModificationRateType.ShortTermFastest);
            // No information for functions blocks are supported in Modus contiguous mode
            if (_SupportOnlyModusSymbols == false)
            {
                // All three counter families share the SG11 group and need both the feature and at
                // least one named counter.
                if (_SupportCounters && _CountersDefined)
                {
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG11", "Counters");
                        LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                    }
                    // HighSpeedCounter
                    ReadHighSpeedCounterSymbols(LocalRootNode, LocalSymbolsGroup);
                    // FastCounters
                    LocalNode = LocalApplicationScopeNode["FastCounters"];
                    // FastCounters and Counters must exist under SoftwareConfiguration once
                    // counters are enabled and defined.
                    ReadFastCounterSymbols(LocalNode, LocalSymbolsGroup);
                    // Counters
                    LocalNode = LocalApplicationScopeNode["Counters"];
                    ReadCounterSymbols(LocalNode, LocalSymbolsGroup);
                }
                if (_SupportTimers)
                {
                    // Timers
                    LocalNode = LocalApplicationScopeNode["Timers"];
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG12", "Timers");
                        LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                    }
                    // Timers are read from TimerTM elements into group SG12.
                    ReadTimerSymbols(LocalNode, LocalSymbolsGroup);
                }
                if (_SupportConstants)
                {
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG13", "Constants");
                        LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                    }
                    // ConstantWords
                    LocalNode = LocalApplicationScopeNode["ConstantWords"];
                    // The three constant lists share group SG13; each element name is passed as
                    // the XPath for its own list.
                    ReadConstantSymbols(LocalNode, LocalSymbolsGroup, DataTypeKind.Word, "ConstantWord");
                    // ConstantDoubleWord
                    LocalNode = LocalApplicationScopeNode["ConstantDoubleWords"];
                    ReadConstantSymbols(LocalNode, LocalSymbolsGroup, DataTypeKind.DoubleWord, "ConstantDoubleWord");
                    // ConstantMemoryFloat
                    LocalNode = LocalApplicationScopeNode["ConstantMemoryFloats"];
                    ReadConstantSymbols(LocalNode, LocalSymbolsGroup, DataTypeKind.Float, "ConstantMemoryFloat");
                }

                // Optionnals parts
                if (_SupportSystemBits)
                {
                    LocalNode = LocalApplicationScopeNode["SystemBits"];
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG9", "System_Bits");
                        LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                    }
                    // System bits reuse the MemoryBit element name inside the SystemBits list.
                    // Their SystemGenerated origin makes them read-only.
                    ReadSimpleSymbols(LocalNode, LocalSymbolsGroup, "MemoryBit", DataTypeKind.Boolean, OriginType.SystemGenerated, ValueModificationRateType.MediumTermNormal);
                }
                if (_SupportSystemWords)
                {
                    LocalNode = LocalApplicationScopeNode["SystemWords"];
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG10", "System_Words");
                        LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                    }
                    // System words reuse the MemoryWord element name inside SystemWords.
                    ReadSimpleSymbols(LocalNode, LocalSymbolsGroup, "MemoryWord", DataTypeKind.Word, OriginType.SystemGenerated, ValueModificationRateType.MediumTermNormal);
                }
                if (_SupportUserFunctionBlocks)
                {
                    LocalNode = LocalApplicationScopeNode["UserDefineFunctionBlocks"];
                    if (LocalNode != null)
                    {
                        // User block instances are created without a group.
                        ReadUserFunctionBlockSymbols(LocalNode, null);
                    }
                }
            }
            // Read the destinies
            ReadCustomSymbols(LocalApplicationScopeNode, null);
            // Returns true unconditionally; problems with individual entries are reported by the
            // readers themselves.
            return true;
        }
        private void ReadInputIO(XmlNode RootNode)
        {
            UInt32 LocalDiscreteIndex;
            SymbolsGroup LocalSymbolsGroup = null;
            XmlNodeList LocalNodeList;
            string XPathString;

            // The running index restarts at 0 for each list. It feeds generated names and comments
            // whenever an I/O lacks its own Index element.
            LocalDiscreteIndex = 0;
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG1", "Discrete_Inputs");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }

            // CPU digital inputs come first, then those of extension modules, all in the same
            // group.
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/DigitalInputs/DiscretInput");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadDigitalIO(LocalIONode, LocalSymbolsGroup, true, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }

            // Format levels below 104 keep extension modules under DeviceObject and later levels
            // under ModuleExtensionObject; level 104 itself reads ModuleExtensionObject.
            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/DigitalInputs/DiscretInput";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/DigitalInputs/DiscretInput";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadDigitalIO(LocalIONode, LocalSymbolsGroup, true, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }

            if (_CreatesGroups)
            {
                // Analog inputs get their own group. Their kind starts as SignedWord, and
                // ReadAnalogIO may switch it to Word from the range.
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG2", "Analogue_Inputs");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/AnalogInputs/AnalogIO");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }

            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/AnalogInputs/AnalogIO";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/AnalogInputs/AnalogIO";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
        }
        private void ReadOutputIO(XmlNode RootNode)
        {
            UInt32 LocalDiscreteIndex;
            SymbolsGroup LocalSymbolsGroup = null;
            XmlNodeList LocalNodeList;
            string XPathString;

            // Same structure as ReadInputIO for outputs: CPU lists first, then extension lists
            // chosen by format level, with the index restarting for each list.
            LocalDiscreteIndex = 0;
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG3", "Discrete_Outputs");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }

            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/DigitalOutputs/DiscretOutput");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                // Passing false as IsInput makes digital outputs writable.
                ReadDigitalIO(LocalIONode, LocalSymbolsGroup, false, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }

            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/DigitalOutputs/DiscretOutput";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/DigitalOutputs/DiscretOutput";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadDigitalIO(LocalIONode, LocalSymbolsGroup, false, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }

            if (_CreatesGroups)
            {
                // Analog outputs go to SG4; the analog node's own IsInput child still decides
                // direction inside ReadAnalogIO.
                LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG4", "Analogue_Outputs");
                LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
            }
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/AnalogOutputs/AnalogIO");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }

            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/AnalogOutputs/AnalogIO";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/AnalogOutputs/AnalogIO";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                ReadAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
        }
        private void ReadAnalogIO(XmlNode CurrentIO, SymbolsGroup Parent, DataTypeKind WithDataTypeKind, UInt32 IOIndex)
        {
            XmlNode LocalNode;
            string AnalogIOName = "";
            string AnalogIOAdress = "";
            string AnalogIOComment = "";
            bool IsInput = false;
            Symbol LocalSymbol;
            Boolean Lookforrange = false;
            int MinimumRange = 0;
            int MaximumRange = 0;
            DataTypeKind LocalDataTypeKind = WithDataTypeKind;
            bool AnalogIOWithNameGenerated = false;

            // IsInput is required; without it the I/O is reported as a bad format and skipped.
            LocalNode = CurrentIO["IsInput"];
            if (LocalNode == null)
            {
                string LocalErrorMessage = "AnalogIO Input Mode Not defined for" + AnalogIOAdress;
                LogHelper.Error(LocalErrorMessage);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                RaiseError(ErrorCodes.BadFileFormat, LocalErrorMessage);
                return;
            }

            // Only the exact text "true" marks an input.
            IsInput = LocalNode.InnerText == "true";

            // The I/O belongs to the CPU when the parent of its list is named Cpu. Otherwise it
            // belongs to an extension module whose Reference and Index children feed the generated
            // names.
            bool LocalCpuGeneratedIO = (CurrentIO.ParentNode.ParentNode.Name == "Cpu");
            string IdString = "";
            XmlNode RackIndexNode = CurrentIO["Index"];

            // The running index is the fallback id; an Index child of the I/O replaces it once a
            // name has to be generated.
            IdString = IOIndex.ToString();

            XmlNode RefNode = CurrentIO.ParentNode.ParentNode["Reference"];
            LocalNode = CurrentIO["Symbol"];
            if (LocalNode != null)
            {
                // The I/O has a name
                AnalogIOName = LocalNode.InnerText;
            }
            else
            {
                // Unnamed analog I/O are dropped here when _SkipAnalogIO is set.
                if (_SkipAnalogIO)
                    return;
                if (RackIndexNode != null)
                    IdString = RackIndexNode.InnerText;
                // Example: an unnamed CPU input with Index 2 becomes "Cpu_Analog_Input_2".
                if (LocalCpuGeneratedIO)
                {
                    if (IsInput)
                        AnalogIOName = "Cpu_Analog_Input_" + IdString;
                    else
                        AnalogIOName = "Cpu_Analog_Output_" + IdString;
                }
                else
                {
                    string LocalBusIndex = IOIndex.ToString();
                    XmlNode LocalBusIndexNode = CurrentIO.ParentNode.ParentNode["Index"];
                    // Module I/O use the module's own Index (its bus position) when present. For
                    // example Reference "MOD", bus index 1 and I/O id 0 give
                    // "MOD_1_Analog_Input_0" before IEC cleaning.
                    if (LocalBusIndexNode != null)
                    {
                        LocalBusIndex = LocalBusIndexNode.InnerText;
                    }
                    if (RefNode != null)
                    {
                        if (IsInput)
                            AnalogIOName = RefNode.InnerText + "_" + LocalBusIndex + "_Analog_Input_" + IdString;
                        else
                            AnalogIOName = RefNode.InnerText + "_" + LocalBusIndex + "_Analog_Output_" + IdString;
                        // IEC cleaning is applied only to module-based names; CPU names are built
                        // from fixed text and digits.
                        AnalogIOName = Utilities.MakeItemNameIECCompatibleName(AnalogIOName);

                    }
                }
                // Marks the name as generated, even for a module I/O without Reference whose name
                // is still empty. The flag later makes outputs read-only, gives origin
                // SystemGenerated and prefixes default comments with "Unnamed ".
                AnalogIOWithNameGenerated = true;
            }

            LocalNode = CurrentIO["Address"];
            // A missing address stops this I/O after reporting through
            // ManageReadInteruptedOnReadError.
            if (LocalNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + AnalogIOName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                return;
            }
            AnalogIOAdress = LocalNode.InnerText;
            if (AnalogIOName == "")
            {
                // A still-empty name falls back to the address without its first character; for
                // example "%IW1.0" gives "AnalogIO_IW1.0".
                AnalogIOName = "AnalogIO_" + AnalogIOAdress.Substring(1);
            }

            LocalNode = CurrentIO["Comment"];
            // A Comment element in the file always wins over the generated texts below.
            if (LocalNode != null)
                AnalogIOComment = LocalNode.InnerText;
            else
            {
                // Generate a default Comment
                string LocalGeneratedIONameMessage = "";
                {
                    // Example: an unnamed CPU input with id 2 gets "Unnamed Cpu Analog Input- 2".
                    // A module I/O without Reference gets no default comment.
                    if (AnalogIOWithNameGenerated)
                    {
                        LocalGeneratedIONameMessage = "Unnamed ";
                    }
                    if (LocalCpuGeneratedIO)
                    {
                        if (IsInput)
                            AnalogIOComment = LocalGeneratedIONameMessage + "Cpu Analog Input- " + IdString;
                        else
                            AnalogIOComment = LocalGeneratedIONameMessage + "Cpu Analog Output- " + IdString;
                    }
                    else
                    {
                        if (RefNode != null)
                        {
                            if (IsInput)
                                AnalogIOComment = LocalGeneratedIONameMessage + "Analog Input " + IdString + "- " + RefNode.InnerText;
                            else
                                AnalogIOComment = LocalGeneratedIONameMessage + "Analog Output " + IdString + "- " + RefNode.InnerText;
                        }
                    }
                }
            }

            LocalNode = CurrentIO.SelectSingleNode("Scope/Value");
            // A range is looked for only when the I/O has a Scope/Value element at all.
            if (LocalNode != null)
            {
                // Exact mapping should give :
                //   32  : -32768      -  32767         512
                //   128 : -1024       -  1024         2048
                //   240 :   -2         -     2           16
                if (LocalNode.InnerText != "240" && LocalNode.InnerText != "128" && LocalNode.InnerText != "32")
                {
                    // Determine interval
                    LocalNode = CurrentIO["Minimum"];
                    // For scope values other than 240, 128 and 32, the range comes from Minimum
                    // and Maximum. Those three scope values skip the range entirely.
                    if (LocalNode != null)
                    {
                        if (Int32.TryParse(LocalNode.InnerText, out MinimumRange))
                        {
                            if (MinimumRange < 0)
                            {
                                // A negative minimum switches the kind from SignedWord to Word,
                                // which below selects signed 16-bit bounds; for example
                                // −10000…10000 becomes Int16 −10000 and 10000.
                                LocalDataTypeKind = DataTypeKind.Word;
                            }
                            LocalNode = CurrentIO["Maximum"];
                            if (LocalNode != null)
                            {
                                if (Int32.TryParse(LocalNode.InnerText, out MaximumRange))
                                {
                                    // A range is added only when both bounds parse as integers.
                                    Lookforrange = true;
                                }
                                else
                                {
                                    // An unreadable maximum is logged and recorded; the symbol is
                                    // still created, without a range.
                                    string LocalErrorMessage = "AnalogIO Maximum value not recognized" + AnalogIOAdress;
                                    LogHelper.Error(LocalErrorMessage);
                                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                                }
                            }
                        }
                        else
                        {
                            // An unreadable minimum is handled the same way, and Maximum is not
                            // read at all.
                            string LocalErrorMessage = "AnalogIO Minimum value not recognized " + AnalogIOAdress;
                            LogHelper.Error(LocalErrorMessage);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                        }

                    }
                }
            }

            // The symbol is created with the possibly changed kind, under the given parent group.
            LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalDataTypeKind);
            // UserVisibleTypeName is "WORD" for every non-Boolean kind, SignedWord included.
            if (LocalDataTypeKind == DataTypeKind.Boolean)
                LocalSymbol.UserVisibleTypeName = "Bit";
            else
                LocalSymbol.UserVisibleTypeName = "WORD";
            LocalSymbol.Name = AnalogIOName;
            // Inputs are read-only. Outputs are writable only when their name came from the file;
            // generated-name outputs stay read-only.
            if (IsInput)
                LocalSymbol.Access = AccessMode.Read;
            else
                if (AnalogIOWithNameGenerated)
                LocalSymbol.Access = AccessMode.Read;
            else
                LocalSymbol.Access = AccessMode.ReadWrite;

            if (AnalogIOWithNameGenerated)
                LocalSymbol.Origin = OriginType.SystemGenerated;
            if (AnalogIOAdress != "")
            {
                // Only a non-empty address is marked as derived from the parent group; the address
                // text is stored either way.
                LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
            }
            LocalSymbol.Address.NetworkAddress = AnalogIOAdress;
            // The comment is added under the project language only when not empty.
            if (AnalogIOComment != "")
                LocalSymbol.Comment.AddString(AnalogIOComment, _Language);

            if (Lookforrange == true)
            {
                try
                {
                    SimpleRange NewRange = new SimpleRange(LocalSymbol.RangeDefinition);
                    NewRange.RangeType = RangeSetType.Bounded;
                    // Word kinds use signed 16-bit bounds, and the remaining kinds use unsigned
                    // 16-bit bounds. For example min 0 and max 10000 stay SignedWord and give
                    // UInt16 0…10000.
                    if (LocalDataTypeKind == DataTypeKind.Word)
                    {
                        NewRange.LowerValue = (Int16)MinimumRange;
                        NewRange.UpperValue = (Int16)MaximumRange;

                    }
                    else
                    {
                        NewRange.LowerValue = (UInt16)MinimumRange;
                        NewRange.UpperValue = (UInt16)MaximumRange;
                    }
                    NewRange.Step = 1;
                    LocalSymbol.RangeDefinition.Add(NewRange);
                }
                catch
                {
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                }
            }
            // The unit is set from the I/O type code after the symbol exists.
            ReadIOUnit(CurrentIO, LocalSymbol, AnalogIOAdress);
            // Analog I/O refresh at the I/O scan time, 50 unless changed.
            LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermNormal;
            LocalSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
        }
        private void ReadDigitalIO(XmlNode CurrentIO, SymbolsGroup Parent, bool IsInput, UInt32 IOIndex)
        {
            XmlNode LocalNode;
            string LocalDigitalIOName = "";
            string LocalDigitalIOAdress = "";
            string LocalDigitalIOComment = "";
            // The list's parent element supplies the module Reference for names and comments of
            // extension I/O.
            XmlNode LocalReferenceNode = CurrentIO.ParentNode.ParentNode["Reference"];

            bool DigitalIOWithNameGenerated = false;
            bool LocalCpuGeneratedIO = (CurrentIO.ParentNode.ParentNode.Name == "Cpu");

            string IdString = "";
            XmlNode RackIndexNode = CurrentIO["Index"];
            // The running index is the fallback id, replaced by an Index child when a name has to
            // be generated.
            IdString = IOIndex.ToString();

            LocalNode = CurrentIO["Symbol"];
            if (LocalNode == null)
            {
                // The I/O has not name, we've to generate one
                if (_SkipDigitalIO)
                    return;
                // The I/O's own Index wins over the running index for generated names.
                if (RackIndexNode != null)
                    IdString = RackIndexNode.InnerText;
                if (LocalCpuGeneratedIO)
                {
                    if (IsInput)
                    {
                        LocalDigitalIOName = "Cpu_Digital_Input_" + IdString;
                    }
                    else
                    {
                        LocalDigitalIOName = "Cpu_Digital_Output_" + IdString;
                    }
                    // DigitalIOWithNameGenerated records that the name was generated. It drives the
                    // "Unnamed " comment prefix and the SystemGenerated origin.
                    DigitalIOWithNameGenerated = true;
                }
                else
                {
                    // Module I/O use the module Index (bus position) when present. For example
                    // Reference "MOD", bus index "2" and I/O id "5" give "MOD_2_Digital_Input_5"
                    // before IEC cleaning.
                    string LocalBusIndex = IOIndex.ToString();
                    XmlNode LocalBusIndexNode = CurrentIO.ParentNode.ParentNode["Index"];
                    if (LocalBusIndexNode != null)
                    {
                        LocalBusIndex = LocalBusIndexNode.InnerText;
                    }
                    // Without a Reference the name stays empty and is not flagged as generated.
                    if (LocalReferenceNode != null)
                    {
                        if (IsInput)
                            LocalDigitalIOName = LocalReferenceNode.InnerText + "_" + LocalBusIndex + "_Digital_Input_" + IdString;
                        else
                            LocalDigitalIOName = LocalReferenceNode.InnerText + "_" + LocalBusIndex + "_Digital_Output_" + IdString;
                        LocalDigitalIOName = Utilities.MakeItemNameIECCompatibleName(LocalDigitalIOName);
                        DigitalIOWithNameGenerated = true;
                    }
                }
            }
            else
            {
                // A Symbol element in the file is used as the name unchanged.
                LocalDigitalIOName = LocalNode.InnerText;
            }

            LocalNode = CurrentIO["Address"];
            // A missing address stops this I/O after reporting.
            if (LocalNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + LocalDigitalIOName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                return;
            }
            LocalDigitalIOAdress = LocalNode.InnerText;
            LocalNode = CurrentIO["Comment"];
            if (LocalNode != null)
                LocalDigitalIOComment = LocalNode.InnerText;
            else
            {
                // Generate a default Comment
                string LocalGeneratedIONameMessage = "";
                {
                    // Example: input 5 of module "MOD" with a generated name gets "Unnamed Digital
                    // Input 5 for module MOD".
                    if (DigitalIOWithNameGenerated)
                    {
                        LocalGeneratedIONameMessage = "Unnamed ";
                    }
                    if (LocalCpuGeneratedIO)
                    {
                        if (IsInput)
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Cpu Digital Input- " + IdString;
                        else
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Cpu Digital Output- " + IdString;
                    }
                    else
                        if (LocalReferenceNode != null)
                    {
                        if (IsInput)
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Digital Input " + IdString + " for module " + LocalReferenceNode.InnerText;
                        else
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Digital Output " + IdString + "for module  " + LocalReferenceNode.InnerText;
                    }
                }
            }

            // Digital I/O are always Booleans shown as "Digital".
            Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, DataTypeKind.Boolean);
            LocalSymbol.UserVisibleTypeName = "Digital";
            LocalSymbol.Name = LocalDigitalIOName;
            // Inputs are read-only and outputs writable, whether the name was generated or not.
            if (IsInput)
                LocalSymbol.Access = AccessMode.Read;
            else
                LocalSymbol.Access = AccessMode.ReadWrite;
            // Every digital I/O is marked derived from its parent group, and its address is stored
            // as read.
            LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
            LocalSymbol.Address.NetworkAddress = LocalDigitalIOAdress;
            if (LocalDigitalIOComment != "")
                LocalSymbol.Comment.AddString(LocalDigitalIOComment, _Language);
            // Generated names mark the symbol SystemGenerated; other symbols keep the default
            // origin.
            if (DigitalIOWithNameGenerated)
                LocalSymbol.Origin = OriginType.SystemGenerated;
            // Digital I/O use the I/O scan time, like analog ones.
            LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermNormal;
            LocalSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
        }

        private void ReadHighSpeedCounterSymbols(XmlNode RootNode, SymbolsGroup Parent)
        {
            // Expects HighSpeedCounters to exist under the CPU; every HighSpeedCounter child is
            // passed on.
            XmlNodeList LocalCounterList = RootNode.SelectSingleNode("HardwareConfiguration/Plc/Cpu/HighSpeedCounters").SelectNodes("HighSpeedCounter");
            foreach (XmlNode LocalSystemFunctionBlockNode in LocalCounterList)
            {
                ReadHighSpeedCounterSymbol(LocalSystemFunctionBlockNode, Parent);
            }
        }
        private void ReadHighSpeedCounterSymbol(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            XmlNode LocalNode;
            string LocalCounterName = "";
            string LocalCounterAdress = "";
            string LocalCounterComment = "";
            // Starts from the I/O scan time; a recognised TimeWindow replaces it.
            UInt32 LocalScanningTime = _IOScanDefaultTime;
            XmlNodeList LocalDedicatedInputs;
            bool ManageVariable = false;
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode != null)
            {
                LocalCounterName = LocalNode.InnerText;
                ManageVariable = true;
            }
            // Needs both a Symbol and at least one activated dedicated input. The test is the
            // presence of Activated elements, not their values.
            LocalDedicatedInputs = CurrentNode.SelectNodes("DedicatedInputs/DedicatedInput/Activated");
            if (LocalDedicatedInputs.Count == 0)
                ManageVariable = false;
            if (ManageVariable == true)
            {
                // The Address element must exist, otherwise InnerText is read from a null node.
                LocalCounterAdress = CurrentNode.SelectSingleNode("Address").InnerText;
                // _ListOfDataTypes must already hold the type generated under _HighSpeedCounterID.
                DataTypeBase LocalDataType = _ListOfDataTypes.GetByID(_HighSpeedCounterID);
                Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalDataType, LocalCounterName);
                LocalSymbol.Access = AccessMode.ReadWrite;
                {
                    // The instance address is stored as read, without IEC conversion.
                    LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSymbol.Address.NetworkAddress = LocalCounterAdress;
                }

                LocalNode = CurrentNode["Comment"];
                if (LocalNode != null)
                {
                    LocalCounterComment = LocalNode.InnerText;
                    // An empty comment text leaves the comment untouched; SetMonolanguageString
                    // stores only the project language.
                    if (string.IsNullOrEmpty(LocalCounterComment) == false)
                    {
                        LocalSymbol.Comment.SetMonolanguageString(LocalCounterComment, _Language);
                    }
                }

                LocalNode = CurrentNode.SelectSingleNode("TimeWindow");
                if (LocalNode != null)
                {
                    // "OneHundredMilliSeconds" gives 100 and "OneSecond" gives 1000. Any other
                    // text is reported through ManageReadInteruptedOnReadError, and a missing
                    // element keeps the default.
                    switch (LocalNode.InnerText)
                    {
                        case "OneHundredMilliSeconds":
                            LocalScanningTime = 100;
                            break;
                        case "OneSecond":
                            LocalScanningTime = 1000;
                            break;
                        default:
                            ManageReadInteruptedOnReadError("TimeWindow not recognized " + LocalCounterName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                            break;
                    }
                }
                LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermNormal;
                LocalSymbol.ValueModificationRate.TimeBase = LocalScanningTime;
                // Each field sub-symbol gets the instance address plus the field suffix, for
                // example "%HSC0" plus ".TH0" gives "%HSC0.TH0", and copies the instance's rate
                // and time base.
                if (LocalSymbol.ManageSubElements)
                {
                    foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                    {
                        string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                        LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                        LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                        LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                    }
                }
            }
        }

        private void ReadFastCounterSymbols(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            // Every FastCounter child of the given node is passed on; the node must not be null.
            XmlNodeList LocalCounterList = CurrentNode.SelectNodes("FastCounter");
            foreach (XmlNode LocalSystemFunctionBlockNode in LocalCounterList)
            {
                ReadFastCounterSymbol(LocalSystemFunctionBlockNode, Parent);
            }
        }
        private void ReadFastCounterSymbol(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            XmlNode LocalNode;
            string LocalCounterName = "";
            string LocalCounterAdress = "";
            string LocalCounterComment = "";
            bool ManageVariable = false;

            // Only a Symbol child is required; there is no activation check as for high speed
            // counters.
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode != null)
            {
                LocalCounterName = LocalNode.InnerText;
                ManageVariable = true;
            }
            if (ManageVariable == true)
            {
                LocalCounterAdress = CurrentNode.SelectSingleNode("Address").InnerText;
                // The fast counter type must already be registered under its fixed ID.
                DataTypeBase LocalDataType = _ListOfDataTypes.GetByID(_FastCounterID);
                Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalDataType, LocalCounterName);
                LocalSymbol.Access = AccessMode.ReadWrite;
                {
                    LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSymbol.Address.NetworkAddress = LocalCounterAdress;
                }

                LocalNode = CurrentNode["Comment"];
                if (LocalNode != null)
                {
                    LocalCounterComment = LocalNode.InnerText;
                    if (string.IsNullOrEmpty(LocalCounterComment) == false)
                    {
                        LocalSymbol.Comment.SetMonolanguageString(LocalCounterComment, _Language);
                    }
                }

                // Fast counters refresh at the master task rate.
                LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermFastest;
                LocalSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                if (LocalSymbol.ManageSubElements)
                {
                    // Sub-symbol addresses are the instance address plus suffixes such as ".V" or
                    // ".PD".
                    foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                    {
                        string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                        LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                        LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                        LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                    }
                }
            }
        }
        private void ReadCounterSymbols(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            // Every Counter child of the given node is passed on.
            XmlNodeList LocalCounterList = CurrentNode.SelectNodes("Counter");
            foreach (XmlNode LocalSystemFunctionBlockNode in LocalCounterList)
            {
                ReadCounterSymbol(LocalSystemFunctionBlockNode, Parent);
            }
        }
        private void ReadCounterSymbol(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            XmlNode LocalNode;
            string LocalCounterName = "";
            string LocalCounterAdress = "";
            string LocalCounterComment = "";
            bool ManageVariable = false;

            // Only named counters become symbols; unnamed ones are skipped without a message.
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode != null)
            {
                LocalCounterName = LocalNode.InnerText;
                ManageVariable = true;
            }
            if (ManageVariable == true)
            {
                LocalCounterAdress = CurrentNode.SelectSingleNode("Address").InnerText;
                // The counter type must already be registered under _CounterID.
                DataTypeBase LocalDataType = _ListOfDataTypes.GetByID(_CounterID);
                Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalDataType, LocalCounterName);
                LocalSymbol.Access = AccessMode.ReadWrite;
                {
                    LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSymbol.Address.NetworkAddress = LocalCounterAdress;
                }

                LocalNode = CurrentNode["Comment"];
                if (LocalNode != null)
                {
                    LocalCounterComment = LocalNode.InnerText;
                    if (string.IsNullOrEmpty(LocalCounterComment) == false)
                    {
                        LocalSymbol.Comment.SetMonolanguageString(LocalCounterComment, _Language);
                    }
                }

                LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermFastest;
                // Counters refresh at the master task rate, and their sub-symbols copy it below.
                LocalSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                if (LocalSymbol.ManageSubElements)
                {
                    foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                    {
                        string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                        LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                        LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                        LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                    }
                }
            }
        }
        private void ReadTimerSymbols(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            // Timers are read from TimerTM elements.
            XmlNodeList LocalCounterList = CurrentNode.SelectNodes("TimerTM");
            foreach (XmlNode LocalSystemFunctionBlockNode in LocalCounterList)
            {
                ReadTimerSymbol(LocalSystemFunctionBlockNode, Parent);
            }
        }
        private void ReadTimerSymbol(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            XmlNode LocalNode;
            string LocalCounterName = "";
            string LocalCounterAdress = "";
            string LocalCounterComment = "";

            // Only named timers become symbols; the Address element must then exist.
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode != null)
            {
                LocalCounterName = LocalNode.InnerText;
                LocalCounterAdress = CurrentNode.SelectSingleNode("Address").InnerText;
                // The timer type is fetched by its fixed ID.
                DataTypeBase LocalDataType = _ListOfDataTypes.GetByID(_TimerID);
                Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalDataType, LocalCounterName);
                LocalSymbol.Access = AccessMode.ReadWrite;
                {
                    LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSymbol.Address.NetworkAddress = LocalCounterAdress;
                }

                LocalNode = CurrentNode["Comment"];
                if (LocalNode != null)
                {
                    LocalCounterComment = LocalNode.InnerText;
                    if (string.IsNullOrEmpty(LocalCounterComment) == false)
                    {
                        LocalSymbol.Comment.SetMonolanguageString(LocalCounterComment, _Language);
                    }
                }

                LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermFastest;
                // Timers use the master task rate, copied to every member sub-symbol.
                LocalSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                if (LocalSymbol.ManageSubElements)
                {
                    foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                    {
                        string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                        LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                        LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                        LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                    }
                }
            }
        }
        private void ReadConstantSymbols(XmlNode CurrentNode, SymbolsGroup Parent, DataTypeKind WithDataTypeKind, string XPath)
        {
            // The XPath is the element name of each entry in the constant list.
            XmlNodeList LocalCounterList = CurrentNode.SelectNodes(XPath);
            foreach (XmlNode LocalListNode in LocalCounterList)
            {
                ReadConstantSymbol(LocalListNode, Parent, WithDataTypeKind);
            }
        }
        private void ReadConstantSymbol(XmlNode CurrentNode, SymbolsGroup Parent, DataTypeKind WithDataTypeKind)
        {
            XmlNode LocalNode;
            string LocalCounterName = "";
            string LocalCounterAdress = "";
            string LocalCounterComment = "";

            // Unnamed constants are skipped; named ones must have an Address.
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode != null)
            {
                LocalCounterName = LocalNode.InnerText;
                LocalCounterAdress = CurrentNode.SelectSingleNode("Address").InnerText;

                Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, WithDataTypeKind, LocalCounterName);
                // Constants get Constant access, whatever the address family would give.
                LocalSymbol.Access = AccessMode.Constant;
                {
                    LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSymbol.Address.NetworkAddress = LocalCounterAdress;
                }

                // The user type name follows the list's kind, for example "Double Word" for
                // ConstantDoubleWords.
                LocalSymbol.UserVisibleTypeName = SymbolTypeKindToUserType(WithDataTypeKind);

                LocalNode = CurrentNode["Comment"];
                if (LocalNode != null)
                {
                    LocalCounterComment = LocalNode.InnerText;
                    if (string.IsNullOrEmpty(LocalCounterComment) == false)
                    {
                        LocalSymbol.Comment.SetMonolanguageString(LocalCounterComment, _Language);
                    }
                }

                // The Static rate gets no time base.
                LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.Static;
            }
        }

        private void ReadUserFunctionBlockSymbols(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            // Every UserDefineFunctionBlock child becomes an instance if it is named.
            XmlNodeList LocalBlockList = CurrentNode.SelectNodes("UserDefineFunctionBlock");
            foreach (XmlNode LocalSymbolNode in LocalBlockList)
            {
                ReadUserFunctionBlockSymbol(LocalSymbolNode, Parent);
            }
        }
        private void ReadUserFunctionBlockSymbol(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            XmlNode LocalNode;
            string LocalSymbolName = "";
            string LocalSymbolAdress = "";
            string LocalSymbolComment = "";

            LocalNode = CurrentNode["Symbol"];
            if (LocalNode != null)
            {
                LocalSymbolName = LocalNode.InnerText;
                LocalSymbolAdress = CurrentNode.SelectSingleNode("Address").InnerText;
                // UserDefineFunctionPouName must exist and name a type already loaded; the type is
                // found by name through GetLocalDataTypeByName.
                string LocalDataTypeName = CurrentNode["UserDefineFunctionPouName"].InnerText;
                DataTypeBase LocalDataType = _ListOfDataTypes.GetLocalDataTypeByName(LocalDataTypeName);
                Symbol LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalDataType, LocalSymbolName);
                // Instances are writable as a whole; member access comes from the block's fields.
                LocalSymbol.Access = AccessMode.ReadWrite;
                {
                    LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSymbol.Address.NetworkAddress = LocalSymbolAdress;
                }

                LocalNode = CurrentNode["Comment"];
                if (LocalNode != null)
                {
                    LocalSymbolComment = LocalNode.InnerText;
                    if (string.IsNullOrEmpty(LocalSymbolComment) == false)
                    {
                        LocalSymbol.Comment.SetMonolanguageString(LocalSymbolComment, _Language);
                    }
                }

                LocalSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermFastest;
                LocalSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                // Sub-symbols get the instance address plus each field's unlocated name, which is
                // "." plus the pin name for inputs and outputs and the CompiledAddress text for
                // parameters.
                if (LocalSymbol.ManageSubElements)
                {
                    foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                    {
                        string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                        LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                        LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                        LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                    }
                }
            }
        }
        /// <summary>
        /// Read the informations of one symbols
        /// </summary>
        /// <param name="CurrentNode"></param>
        /// <param name="Parent"></param>
        /// <param name="PaternString"></param>
        /// <param name="SymbolTypeKind"></param>
        private void ReadSimpleSymbols(XmlNode CurrentNode, SymbolsGroup Parent, string PaternString, DataTypeKind SymbolTypeKind, OriginType WishedOrigin, ValueModificationRateType TargetRateType)
        {
            // Proposed symbols (memory) are writable; any other origin, such as the
            // SystemGenerated system bits and words, is read-only.
            AccessMode LocalWishedAccess = AccessMode.ReadWrite;
            if (WishedOrigin != OriginType.SystemProposed)
            {
                LocalWishedAccess = AccessMode.Read;
            }
            // SelectNodes is called on the list node directly, so the list element must exist.
            foreach (XmlNode LocalListNode in CurrentNode.SelectNodes(PaternString))
            {
                ReadSimpleSymbol(LocalListNode, Parent, SymbolTypeKind, WishedOrigin, LocalWishedAccess, TargetRateType);
            }
        }
        private void ReadSimpleSymbol(XmlNode TheNode, SymbolsGroup Parent, DataTypeKind SymbolTypeKind, OriginType WishedOrigin, AccessMode WishedAccess, ValueModificationRateType TargetRateType)
        {
            XmlNode CurrentNode;
            string LocalCounterName;
            string LocalSymbolAdress = "";
            string LocalSymbolComment = "";
            CurrentNode = TheNode["Symbol"];
            // An entry without a name, or with an empty one, is skipped silently.
            if (CurrentNode == null || string.IsNullOrEmpty(CurrentNode.InnerText))
                return;
            LocalCounterName = CurrentNode.InnerText;
            CurrentNode = TheNode["Address"];
            // A named entry without an address is reported and skipped.
            if (CurrentNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + LocalCounterName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                return;
            }
            LocalSymbolAdress = CurrentNode.InnerText;

            Symbol LocalSymbol = null;
            DataTypeBase AttachedDataType = null;
            string AddressOffset = null;
            // Unknown asks for the kind to be resolved from the address. That also replaces the
            // caller's access with the resolved one, and an Undefined result drops the symbol.
            if (SymbolTypeKind == DataTypeKind.Unknown)
            {
                ValueModificationRateType LocalRateType;
                SymbolTypeKind = ResolveSymbolTypeFromAddress(LocalSymbolAdress, out WishedAccess, out AddressOffset, out AttachedDataType, out LocalRateType);
                if (SymbolTypeKind == DataTypeKind.Undefined)
                    return;
                // A resolved function block instance is created with its attached type; every
                // other kind is created as a plain typed symbol.
                if (AttachedDataType == null)
                    LocalSymbol = new Symbol(_AssociatedLink, Parent, SymbolTypeKind);
                else
                    LocalSymbol = new Symbol(_AssociatedLink, Parent, AttachedDataType);
            }
            else
                LocalSymbol = new Symbol(_AssociatedLink, Parent, SymbolTypeKind);
            LocalSymbol.UserVisibleTypeName = SymbolTypeKindToUserType(SymbolTypeKind);
            LocalSymbol.Name = LocalCounterName;
            LocalSymbol.Access = WishedAccess;
            LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
            // With conversion on, "%MW10:X3" is stored as "%MW10,3".
            if (this._EnsureIECAddressCompatible)
                LocalSymbolAdress = ConvertToIECStandardAddress(LocalSymbolAdress);
            LocalSymbol.Address.NetworkAddress = LocalSymbolAdress;

            CurrentNode = TheNode["Comment"];
            if (CurrentNode != null)
            {
                LocalSymbolComment = CurrentNode.InnerText;
                if (string.IsNullOrEmpty(LocalSymbolComment) == false)
                {
                    LocalSymbol.Comment.SetMonolanguageString(LocalSymbolComment, _Language);
                }
            }
            LocalSymbol.Origin = WishedOrigin;
            LocalSymbol.ValueModificationRate.RateType = TargetRateType;
            // ShortTermFastest and Undefined get the master task time base, and ShortTermNormal
            // the I/O scan time. Other rates, such as MediumTermNormal for system variables, leave
            // the time base unchanged.
            switch (TargetRateType)
            {
                case ValueModificationRateType.Undefined:
                case ValueModificationRateType.ShortTermFastest:
                    LocalSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                    break;
                case ValueModificationRateType.ShortTermNormal:
                    LocalSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
                    break;
            }            
            if (LocalSymbol.ManageSubElements)
            {
                foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                {
                    // For a Tag field, "$" in the field's network address is replaced with the
                    // offset parsed from the parent address, for example "12" from "%MW12". When
                    // no offset was resolved it is null, and Replace then removes the "$".
                    if (LocalSub.AttachedToField.DataTypeKind == DataTypeKind.Tag)
                    {
                        string LocalTagFullAdress = LocalSub.AttachedToField.Address.NetworkAddress;
                        LocalTagFullAdress = LocalTagFullAdress.Replace("$", AddressOffset);
                        LocalSub.Address.NetworkAddress = LocalTagFullAdress;
                    }
                    else
                    {
                        // Other fields get the parent address plus the field's network address.
                        string FieldName = LocalSub.AttachedToField.Address.NetworkAddress;
                        LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                        LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                    }
                    // Every sub-symbol copies the parent's rate and time base.
                    LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                }
            }
        }

        /// <summary>
        /// Read Custom destinies symbols
        /// </summary>
        /// <param name="CurrentNode"></param>
        /// <param name="Parent"></param>
        /// <returns></returns>
        private void ReadCustomSymbols(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            // A missing CustomSymbols element is not an error. Custom symbols are read even in
            // Modbus-only mode.
            XmlNode CustomNode = CurrentNode.SelectSingleNode("CustomSymbols");
            if (CustomNode == null)
            {
                return;
            }
            foreach (XmlNode CurrentDestiny in CustomNode.SelectNodes("CustomSymbol"))
            {
                ReadCustomSymbol(CurrentDestiny, Parent);
            }
        }
        /// <summary>
        /// Read a custom symbol
        /// </summary>
        /// <param name="CurrentNode"></param>
        /// <param name="Parent"></param>
        /// <returns></returns>
        private void ReadCustomSymbol(XmlNode CurrentNode, SymbolsGroup Parent)
        {
            // Creates one custom symbol whose type comes entirely from its address. All failures
            // inside are caught, so one bad entry does not stop the others.
            Symbol LocalSymbol = null;
            string LocalCounterName = "";
            string LocalSymbolName = "";
            string LocalAddress = "";
            try
            {
                LocalSymbolName = "";
                LocalAddress = "";
                string Str = "";
                LocalSymbol = null;
                XmlNode LocalSymbolNode;
                LocalSymbolNode = CurrentNode.SelectSingleNode("Symbol");
                if (LocalSymbolNode == null)
                    return;
                // The raw name is kept for error messages, while the symbol gets the IEC-cleaned
                // form.
                LocalCounterName = LocalSymbolNode.InnerText;
                LocalSymbolName = Utilities.MakeItemNameIECCompatibleName(LocalCounterName);
                LocalSymbolNode = CurrentNode.SelectSingleNode("Address");
                // A missing address is reported and the entry skipped.
                if (LocalSymbolNode == null)
                {
                    //  The address is not present               
                    ManageReadInteruptedOnReadError("Address missing for " + LocalSymbolName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                    return;
                }
                LocalAddress = LocalSymbolNode.InnerText;
                AccessMode TheAccess;
                string AddressOffset;
                DataTypeBase AttachedDataType;
                ValueModificationRateType RateType;
                // The type comes from the raw address before any IEC conversion; an Undefined
                // result skips the entry quietly.
                DataTypeKind LocalTypeKind = ResolveSymbolTypeFromAddress(LocalAddress, out TheAccess, out AddressOffset, out AttachedDataType, out RateType);
                if (LocalTypeKind == DataTypeKind.Undefined)
                    return;
                // Only a FunctionBlock result carries an attached type. Member addresses such as
                // "%TM0.Q" become plain symbols of the member's kind.
                if (LocalTypeKind == DataTypeKind.FunctionBlock)
                {
                    if (AttachedDataType == null)
                        LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalTypeKind);
                    else
                        LocalSymbol = new Symbol(_AssociatedLink, Parent, AttachedDataType);
                }
                else
                    LocalSymbol = new Symbol(_AssociatedLink, Parent, LocalTypeKind);
                LocalSymbol.UserVisibleTypeName = SymbolTypeKindToUserType(LocalTypeKind);
                LocalSymbol.Name = LocalSymbolName;
                // Access comes from the resolver; for example an unknown block member gets
                // NoAccess.
                LocalSymbol.Access = TheAccess;
                LocalSymbol.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                // The address is converted only after the type has been resolved.
                if (this._EnsureIECAddressCompatible)
                    LocalAddress = ConvertToIECStandardAddress(LocalAddress);
                LocalSymbol.Address.NetworkAddress = LocalAddress;

                LocalSymbol.ValueModificationRate.RateType = RateType;
                // ShortTermNormal (high speed counters) gets the I/O scan time and
                // ShortTermFastest the master task rate; Static and MediumTermNormal leave the
                // time base unchanged.
                switch (RateType)
                {
                    case ValueModificationRateType.ShortTermNormal:
                        LocalSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
                        break;
                    case ValueModificationRateType.ShortTermFastest:
                        LocalSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                        break;
                }

                LocalSymbolNode = CurrentNode["Comment"];
                if (LocalSymbolNode != null)
                {
                    Str = LocalSymbolNode.InnerText;
                    // A non-empty comment is added under the project language.
                    if (string.IsNullOrEmpty(Str) == false)
                    {
                        LocalSymbol.Comment.AddString(Str, _Language);
                    }
                }
                // Custom symbols are always marked SystemProposed.
                LocalSymbol.Origin = OriginType.SystemProposed;
                if (LocalSymbol.ManageSubElements)
                {
                    foreach (FieldSubSymbol LocalSub in LocalSymbol.SubSymbols)
                    {
                        // For function block addresses AddressOffset is empty, so "$" in a Tag
                        // field's address is simply removed.
                        if (LocalSub.AttachedToField.DataTypeKind == DataTypeKind.Tag)
                        {
                            string LocalTagFullAdress = LocalSub.AttachedToField.Address.NetworkAddress;
                            LocalTagFullAdress = LocalTagFullAdress.Replace("$", AddressOffset);
                            LocalSub.Address.NetworkAddress = LocalTagFullAdress;
                        }
                        else
                        {
                            // Other fields get the instance address plus the field's network
                            // address.
                            string FieldName = LocalSub.AttachedToField.Address.NetworkAddress;
                            LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                            LocalSub.Address.NetworkAddress = LocalSymbol.Address.NetworkAddress + FieldName;
                        }
                        LocalSub.ValueModificationRate.CloneFrom(LocalSymbol.ValueModificationRate);
                    }
                }
            }
            catch (Exception LocalException)
            {
                string ErrorMessage = "";
                // A symbol created before the failure is removed only if it still has no name,
                // meaning the failure came before Name was assigned; otherwise it stays as far as
                // it was filled.
                if (LocalSymbol != null)
                {
                    ErrorMessage = "Load of Symbol " + LocalSymbol.ID + " has failed with expected name :" + LocalCounterName;
                    if (string.IsNullOrEmpty(LocalSymbol.Name))
                    {
                        LocalSymbol.Remove();
                    }
                }
                else
                {
                    ErrorMessage = "Impossible to load a Symbol definition for " + LocalAddress + " with namename :" + LocalCounterName;
                }
                // The failure is logged and recorded as a parameter error; nothing is raised, so
                // the load continues.
                LogHelper.Error(ErrorMessage, LocalException);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ParameterError, ErrorMessage);
            }
        }

        private void ReadIOUnit(XmlNode CurrentIO, Symbol TheItem, string Address)
        {
            // Sets or clears the unit of an analog symbol from the I/O's Type/Value code, using
            // Scope/Value to choose between temperature units.
            XmlNode TypeNode;
            XmlNode LocalNode;
            string RawMeasure = "";
            TypeNode = CurrentIO["Type"];
            if (TypeNode != null)
            {
                // Type is expected to wrap a Value child. Scope/Value is optional and matters only
                // for the temperature codes.
                TypeNode = TypeNode["Value"];
                LocalNode = CurrentIO["Scope"];
                if (LocalNode != null)
                {
                    LocalNode = LocalNode["Value"];
                    if (LocalNode != null)
                    {
                        RawMeasure = LocalNode.InnerText;
                    }
                }
                // A Type element without Value is logged, and the unit is left as it was.
                if (TypeNode == null)
                {
                    string LocalErrorMessage = "AnalogIO Type Not defined correctly for" + Address;
                    LogHelper.Error(LocalErrorMessage);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                    return;
                }
                switch (TypeNode.InnerText)
                {
                    // Codes 0 and 2 give unit "V" with scaling 0, reusing an existing unit object
                    // when there is one.
                    case "0":
                    case "2":
                        if (TheItem.Unit == null)
                        {
                            TheItem.Unit = new Unit();
                        }
                        TheItem.Unit.Value = "V";
                        TheItem.Unit.UnitScaling = 0;
                        break;
                    // Codes 1 and 3 give unit "A" with scaling −3.
                    case "1":
                    case "3":
                        if (TheItem.Unit == null)
                        {
                            TheItem.Unit = new Unit();
                        }
                        TheItem.Unit.Value = "A";
                        TheItem.Unit.UnitScaling = -3;
                        break;
                    case "4":
                    case "5":
                    case "16":
                    case "17":
                        if (TheItem.Unit == null)
                        {
                            TheItem.Unit = new Unit();
                        }
                        // For codes 4, 5, 16 and 17 the scope decides: 32 or 64 give "C" with
                        // scaling −1, and 96 gives "F" with scaling −1. Any other scope leaves
                        // value and scaling as they were.
                        switch (RawMeasure)
                        {
                            case "32":
                            case "64":
                                TheItem.Unit.Value = "C";
                                TheItem.Unit.UnitScaling = -1;
                                break;
                            case "96":
                                TheItem.Unit.Value = "F";
                                TheItem.Unit.UnitScaling = -1;
                                break;
                        }
                        break;
                    // Code 84 gives "Ohm" and leaves the scaling unchanged.
                    case "84":
                        if (TheItem.Unit == null)
                        {
                            TheItem.Unit = new Unit();
                        }
                        TheItem.Unit.Value = "Ohm";
                        break;
                    // Codes 15, 18 and 31 remove any unit.
                    case "15":
                    case "18":
                    case "31":
                        if (TheItem.Unit != null)
                        {
                            TheItem.Unit = null;
                        }
                        break;
                    default:
                        // Any other code also removes the unit, and breaks into an attached
                        // debugger.
                        if (TheItem.Unit != null)
                            TheItem.Unit = null;
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                        break;
                }
            }
            else
            {
                // Without a Type element the symbol has no unit.
                if (TheItem.Unit != null)
                    TheItem.Unit = null;
            }
        }
        /// <summary>
        /// Export in a SMBP project format is not implemented
        /// For exporting SMBP needs to be transform into a full xml model
        /// </summary>
        /// <param name="DestinationContent">the output Stream where tha xml should be saved</param>
        /// <returns>false, as this function is not implemented, or couldn't work</returns>
        protected override bool OnPublish(Stream DestinationContent)
        {
            // Always false: publishing back to this format is not supported, and nothing is
            // written to the stream.
            return false;
        }

        private string SymbolTypeKindToUserType(DataTypeKind SymbolTypeKind)
        {
            // Kinds not listed, such as FunctionBlock, Unknown or Undefined, give an empty name.
            // Duration and Date are shown as "Float".
            string LocalSymbolTypeKind = "";
            switch (SymbolTypeKind)
            {
                case DataTypeKind.Boolean:
                    LocalSymbolTypeKind = "Bit";
                    break;
                case DataTypeKind.Word:
                case DataTypeKind.SignedWord:
                    LocalSymbolTypeKind = "Word";
                    break;
                case DataTypeKind.DoubleWord:
                case DataTypeKind.SignedDoubleWord:
                    LocalSymbolTypeKind = "Double Word";
                    break;
                case DataTypeKind.Float:
                case DataTypeKind.Duration:
                case DataTypeKind.Date:
                    LocalSymbolTypeKind = "Float";
                    break;
            }
            return LocalSymbolTypeKind;
        }

        /// <summary>
        /// Collect all the production needed informations:
        ///  - from given projet (file, db......) 
        ///  - an explicit mapping defined in XML
        ///  - Additional default parametrs specified at the module settings
        /// Exploded functionnality are  called by Novariable module parts: must be overloaded to allow incremental symbols sharing
        /// </summary>
        /// <param name="TheSourceDocument">The input file content in the EDE format</param>
        /// <returns>True if the exploration has been succesfull</returns>
        protected override bool UpdateLinkInformation(object TheSourceDocument)
        {
            // An update rereads the same information as a first fill, so _CountersDefined, the
            // version level and the refresh rates reflect the new file.
            return (OnFillLinkInformationInfoFromSource(TheSourceDocument) == true);
        }
        /// <summary>
        /// Incremetal Add information on Needed Datatypes from Input containher
        /// Exploded functionnality are  called by Novariable module parts: must be overloaded to allow incremental symbols sharing
        /// </summary>
        /// <param name="SourceContent">The input file content in the SMBP format</param>
        /// <returns></returns>
        protected override bool UpdateDataTypes(object SourceContent)
        {
            // Update counterpart of LoadSourceDataTypes. Types already in _ExistingDataTypes are
            // kept and flagged as updated, and only missing ones are generated, so no second type
            // is created under the same fixed ID.
            bool LocalResult = true;
            // No data type change in Modbus contiguous mode
            if (_SupportOnlyModusSymbols)
                return true;

            // Same gate as the first import: counter types are handled only when the feature is on
            // and the new file names a counter.
            if (this._SupportCounters && this._CountersDefined)
            {
                // #####################################
                // Step 2 :Create standard blocks
                // #####################################
                ExistingDataType LocalDataType;
                if (_ExistingDataTypes.TryGetValue(_HighSpeedCounterID, out LocalDataType) == true)
                {
                    // HasBeenUpdated receives the feature flag, which is true inside this branch,
                    // marking the existing type as used by this update.
                    LocalDataType.HasBeenUpdated = this._SupportCounters;
                }
                else
                    GenerateHighSpeedCounterDataType();

                // Fast counter type: kept when already present, generated otherwise.
                if (_ExistingDataTypes.TryGetValue(_FastCounterID, out LocalDataType) == true)
                {
                    LocalDataType.HasBeenUpdated = this._SupportCounters;
                }
                else
                    GenerateFastCounterDataType();

                // Counter type: same handling.
                if (_ExistingDataTypes.TryGetValue(_CounterID, out LocalDataType) == true)
                {
                    LocalDataType.HasBeenUpdated = this._SupportCounters;
                }
                else
                    GenerateCounterDataType();
            }
            if (_SupportTimers)
            {
                ExistingDataType LocalDataType;
                // The timer type is treated the same way, gated only by _SupportTimers.
                if (_ExistingDataTypes.TryGetValue(_TimerID, out LocalDataType) == true)
                {
                    LocalDataType.HasBeenUpdated = this._SupportTimers;
                }
                else
                    GenerateTimerDataType();
            }
            if (_SupportUserFunctionBlocks)
            {
                // Each collected user block goes through UpdateUserDataType, which reuses a stored
                // type or loads a new one.
                foreach (SourceDataTypeElement WantedFB in _DataTypesToProcess.Values)
                {
                    LocalResult &= UpdateUserDataType(WantedFB);
                }
            }

            return true;
        }
        private bool UpdateUserDataType(SourceDataTypeElement TheFutureDataType)
        {
            // Entries already processed in this run, for example loaded earlier, are left alone.
            if (TheFutureDataType.Processed == true)
                return true;

            bool LocalResult = false;
            ExistingDataType LocalCandidate;
            // A type with the same ID (the block name) from an earlier import is reused. It is
            // linked to the collected entry, marked processed and updated, and its fields are
            // aligned with the file.
            if (_ExistingDataTypes.TryGetValue(TheFutureDataType.ID, out LocalCandidate))
            {
                TheFutureDataType.CorrespondingLoadedType = LocalCandidate.TheDataType;
                TheFutureDataType.Processed = true;
                LocalCandidate.HasBeenUpdated = true;
                FunctionBlockDataType LocalControllerFB = LocalCandidate.TheDataType as FunctionBlockDataType;
                // A Description element must exist; an empty one keeps the previous comment.
                string Str = TheFutureDataType.SourceLocation["Description"].InnerText;
                if (Str.Length > 0)
                {
                    LocalControllerFB.Comment.SetMonolanguageString(Str, _Language);
                }
                try
                {
                    // Update the user function block input list                    
                    UpdateFieldList(LocalControllerFB.InputFields, TheFutureDataType.SourceLocation, "Inputs/UserDefineFunctionBlockInput");
                    UpdateParamList(LocalControllerFB.InOutFields, TheFutureDataType.SourceLocation, "UserFunctionObjects/UserFunctionObject");
                    UpdateFieldList(LocalControllerFB.OutputFields, TheFutureDataType.SourceLocation, "Outputs/UserDefineFunctionBlockOutput");
                }
                catch (Exception LocalException)
                {
                    // Failures are logged, recorded and raised as DataTypeLoadError, leaving the
                    // fields as far as they were reconciled.
                    string ErrorMessage = "Error Loading User Function Block:" + TheFutureDataType.Name;
                    LogHelper.Error(ErrorMessage, LocalException);
                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.ListItemCreationError, ErrorMessage);
                    RaiseError(ErrorCodes.DataTypeLoadError, ErrorMessage);
                    return false;
                }
            }
            else
                LocalResult &= LoadUserDataType(TheFutureDataType);
            return LocalResult;
        }
        private void UpdateFieldList(FieldList Fields, XmlNode SourceNode, string LookupKey)
        {
            // Reconciles an existing field list with the file. Fields absent from the file are
            // removed, fields still present are reordered, and new ones are created; every field
            // ends up Boolean with address "." plus its name.
            FieldSettingList FoundFields = new FieldSettingList();
            UInt32 Ordercount = 0;

            foreach (XmlNode FilteredField in SourceNode.SelectNodes(LookupKey))
            {
                FieldSetting LocalField = new FieldSetting();
                LocalField.FutureFieldInfo = FilteredField;
                // The pin Name is the ID and Index the order. Convert.ToUInt16 throws for
                // non-numeric text or values outside 0–65535.
                LocalField.ID = FilteredField["Name"].InnerText;
                int value = Convert.ToUInt16(FilteredField["Index"].InnerText);
                LocalField.Order = (UInt16)value;
                Ordercount++;
                // Matching is by name, so a renamed pin is handled as a removal plus a new field.
                LocalField.ExistingField = Fields.FindFieldByName(LocalField.ID);
                FoundFields.Add(LocalField);
            }

            // Remove fields in excess
            ArrayList LocalRemoved = new ArrayList();
            // Create a list to avoid looping in the Collection; we could use the FieldSettinglist to do that
            foreach (Field LocalCollectField in Fields)
            {
                // Removals are gathered first and applied in a second loop, because removing from
                // a collection while enumerating it breaks the enumeration.
                if (FoundFields.AFieldExistWithID(LocalCollectField.Name) == false)
                {
                    LocalRemoved.Add(LocalCollectField);
                }
            }
            foreach (Field LocalCollectField in LocalRemoved)
            {
                Fields.Remove(LocalCollectField);
            }

            // Maintain Order
            if (FoundFields.SortAndCheck() == false)
            {
                // When SortAndCheck rejects the collected order, the whole list is emptied and
                // nothing is recreated.
                Fields.Clear();
                return;
            }

            // Reset index
            foreach (FieldSetting Setting in FoundFields)
            {
                Field TheField = Setting.ExistingField;
                string Name = Setting.ID;
                if (TheField == null)
                {
                    // New pins are created at their file order; existing ones only get their order
                    // updated.
                    TheField = new Field(Fields, Setting.Order, null, Name);
                }
                else
                    TheField.FieldOrder = Setting.Order;
                // Kind and address are rewritten for every pin, new or kept.
                TheField.DataTypeKind = DataTypeKind.Boolean;
                TheField.Address.UnlocatedAddress.Name = "." + Name;
            }
        }

        private void UpdateParamList(FieldList Fields, XmlNode SourceNode, string LookupKey)
        {
            // Same reconcile as UpdateFieldList, but for parameters: only "Parameter" objects
            // count, and their kind and address come from the file.
            FieldSettingList FoundFields = new FieldSettingList();
            UInt32 Ordercount = 0;

            foreach (XmlNode FilteredField in SourceNode.SelectNodes(LookupKey))
            {
                // Every UserFunctionObject needs a Type child; other types are ignored.
                if(FilteredField["Type"].InnerText == "Parameter")
                {
                    FieldSetting LocalField = new FieldSetting();
                    LocalField.FutureFieldInfo = FilteredField;
                    LocalField.ID = FilteredField["DisplayedAddress"].InnerText;
                    // The ID is DisplayedAddress without its first character, the same naming
                    // LoadUserDataType uses, so stored and new parameters match.
                    LocalField.ID = LocalField.ID.Substring(1);
                    int value = Convert.ToUInt16(FilteredField["Index"].InnerText);
                    LocalField.Order = (UInt16)value;
                    Ordercount++;
                    LocalField.ExistingField = Fields.FindFieldByName(LocalField.ID);
                    FoundFields.Add(LocalField);
                }
            }

            // Remove fields in excess
            ArrayList LocalRemoved = new ArrayList();
            // Create a list to avoid looping in the Collection; we could use the FieldSettinglist to do that
            foreach (Field LocalCollectField in Fields)
            {
                // Existing parameters whose name no longer appears are removed after the scan.
                if (FoundFields.AFieldExistWithID(LocalCollectField.Name) == false)
                {
                    LocalRemoved.Add(LocalCollectField);
                }
            }
            foreach (Field LocalCollectField in LocalRemoved)
            {
                Fields.Remove(LocalCollectField);
            }

            // Maintain Order
            if (FoundFields.SortAndCheck() == false)
            {
                // A rejected order empties the parameter list, as for pins.
                Fields.Clear();
                return;
            }

            // Reset index
            foreach (FieldSetting Setting in FoundFields)
            {
                Field TheField = Setting.ExistingField;
                string Name = Setting.ID;
                if (TheField == null)
                    TheField = new Field(Fields, Setting.Order, null, Name);
                else
                    TheField.FieldOrder = Setting.Order;
                
                // A CompiledType other than Word, Double or Float keeps the field's current kind.
                switch (Setting.FutureFieldInfo["CompiledType"].InnerText)
                {
                    case "Word":
                        TheField.DataTypeKind = DataTypeKind.Word;
                        break;
                    case "Double":
                        TheField.DataTypeKind = DataTypeKind.DoubleWord;
                        break;
                    case "Float":
                        TheField.DataTypeKind = DataTypeKind.Float;
                        break;
                }

                // The parameter address is replaced by the CompiledAddress text on every update.
                TheField.Address.UnlocatedAddress.Name = Setting.FutureFieldInfo["CompiledAddress"].InnerText;
            }
        }

        /// <summary>
        /// Collection phase previously determining all wished symbols by explorong the input file
        /// </summary>
        /// <param name="TheSourceDocument">the input file opened as an XML</param>
        /// <returns>True if the Collection was ok, of connexion problem otherwise</returns>
        protected override bool CollectFutureSymbols(object TheSourceDocument)
        {
            // Update counterpart of LoadSourceSymbols. It walks the same lists under the same
            // feature gates but records FutureSymbol entries in _FutureSymbols instead of creating
            // symbols; UpdateSymbols later matches them against existing symbols.
            XmlNode LocalNode;
            XmlNode LocalApplicationScopeNode;
            SymbolsGroup LocalSymbolsGroup = null;
            XmlDocument LocalDocument = (XmlDocument)TheSourceDocument;
            XmlNode LocalRootNode = LocalDocument.DocumentElement;


            // No data type change in Modbus contiguous mode
            if (_SupportOnlyModusSymbols == false)
            {
                // I/O are skipped in Modbus-only mode, as in the first import.
                CollectFutureInputIO(LocalRootNode);
                CollectFutureOutputIO(LocalRootNode);
            }
            // SoftwareConfiguration and the memory lists below must exist.
            LocalApplicationScopeNode = LocalRootNode["SoftwareConfiguration"];

            //
            // Remaining information does not depend of the controleur
            //
            DataTypeBase LocalDataType;
            // - Memory Bit
            if (_CreatesGroups)
            {
                // Memory and system groups are looked up by the IDs used at first import and are
                // not created here; counter, timer and constant groups are created when missing.
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG5");
            }
            LocalNode = LocalApplicationScopeNode["MemoryBits"];
            foreach (XmlNode LocalMemoryBitNode in LocalNode.SelectNodes("MemoryBit"))
            {
                // Memory entries pass explicit access and rate, so no address resolution is needed
                // when they are collected.
                CollectSimpleSymbol(LocalMemoryBitNode, LocalSymbolsGroup, false, DataTypeKind.Boolean, OriginType.SystemProposed, AccessMode.ReadWrite, ValueModificationRateType.ShortTermFastest);
            }
            // - Memory Words
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG6");
            }
            LocalNode = LocalApplicationScopeNode["MemoryWords"];
            foreach (XmlNode LocalMemoryWordNode in LocalNode.SelectNodes("MemoryWord"))
            {
                CollectSimpleSymbol(LocalMemoryWordNode, LocalSymbolsGroup, false, DataTypeKind.Word, OriginType.SystemProposed, AccessMode.ReadWrite, ValueModificationRateType.ShortTermFastest);
            }
            // - MemoryDoubleWords
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG7");
            }
            LocalNode = LocalApplicationScopeNode["MemoryDoubleWords"];
            foreach (XmlNode LocalMemoryDoubleWordNode in LocalNode.SelectNodes("MemoryDoubleWord"))
            {
                CollectSimpleSymbol(LocalMemoryDoubleWordNode, LocalSymbolsGroup, false, DataTypeKind.DoubleWord, OriginType.SystemProposed, AccessMode.ReadWrite, ValueModificationRateType.ShortTermFastest);
            }
            // - Memory Floats
            if (_CreatesGroups)
            {
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG8");
            }
            LocalNode = LocalApplicationScopeNode["MemoryFloats"];
            foreach (XmlNode LocalMemoryFloatNode in LocalNode.SelectNodes("MemoryFloat"))
            {
                CollectSimpleSymbol(LocalMemoryFloatNode, LocalSymbolsGroup, false, DataTypeKind.Float, OriginType.SystemProposed, AccessMode.ReadWrite, ValueModificationRateType.ShortTermFastest);
            }
            // No information for functions blocks are supported in Modus contiguous mode
            if (_SupportOnlyModusSymbols == false)
            {
                if (_SupportCounters && this._CountersDefined)
                {
                    if (_CreatesGroups)
                    {
                        // Counters share SG11, which is created if an earlier import did not make
                        // it.
                        LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG11");
                        if (LocalSymbolsGroup == null)
                        {
                            LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG11", "Fast_Counters");
                            LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                        }
                    }

                    // HighSpeedCounter
                    LocalNode = LocalRootNode.SelectSingleNode("HardwareConfiguration/Plc/Cpu/HighSpeedCounters");
                    // Each block family attaches the data type fetched once here. It must already
                    // exist, which UpdateDataTypes ensures by generating missing standard types.
                    LocalDataType = _ListOfDataTypes.GetByID(_HighSpeedCounterID);
                    // HighSpeedCounters must exist under the CPU when counters are enabled and
                    // defined.
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("HighSpeedCounter"))
                    {
                        CollectHighSpeedCounterSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, LocalDataType);
                    }

                    // Fast Counters
                    LocalNode = LocalApplicationScopeNode["FastCounters"];
                    LocalDataType = _ListOfDataTypes.GetByID(_FastCounterID);
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("FastCounter"))
                    {
                        // Fast counters and counters go through the same collector, told apart
                        // only by their symbol type.
                        CollectSystemFunctionBlockSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, false, FutureSymbol.SymbolType.FastCounter, LocalDataType);
                    }
                    // Counters
                    LocalNode = LocalApplicationScopeNode["Counters"];
                    LocalDataType = _ListOfDataTypes.GetByID(_CounterID);
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("Counter"))
                    {
                        CollectSystemFunctionBlockSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, false, FutureSymbol.SymbolType.Counter, LocalDataType);
                    }
                }
                if (_SupportTimers)
                {
                    // Timers
                    LocalNode = LocalApplicationScopeNode["Timers"];
                    if (_CreatesGroups)
                    {
                        // Timers use SG12, created when missing.
                        LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG12");
                        if (LocalSymbolsGroup == null)
                        {
                            LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG12", "Timers");
                            LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                        }
                    }
                    // Timer entries are TimerTM elements, as at first import.
                    LocalDataType = _ListOfDataTypes.GetByID(_TimerID);
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("TimerTM"))
                    {
                        CollectSystemFunctionBlockSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, false, FutureSymbol.SymbolType.Timer, LocalDataType);
                    }
                }
                if (_SupportConstants)
                {
                    if (_CreatesGroups)
                    {
                        // Constants use SG13, created when missing.
                        LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG13");
                        if (LocalSymbolsGroup == null)
                        {
                            LocalSymbolsGroup = new SymbolsGroup(_AssociatedLink, null, "SG13", "Constants");
                            LocalSymbolsGroup.Origin = OriginType.ModuleGenerated;
                        }
                    }
                    // ConstantWords
                    LocalNode = LocalApplicationScopeNode["ConstantWords"];
                    // Each constant list passes its own kind; the access is always Constant.
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("ConstantWord"))
                    {
                        CollectConstantSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, DataTypeKind.Word);
                    }
                    // ConstantDoubleWord
                    LocalNode = LocalApplicationScopeNode["ConstantDoubleWords"];
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("ConstantDoubleWord"))
                    {
                        CollectConstantSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, DataTypeKind.DoubleWord);
                    }
                    // ConstantMemoryFloat
                    LocalNode = LocalApplicationScopeNode["ConstantMemoryFloats"];
                    foreach (XmlNode LocalSystemFunctionBlockNode in LocalNode.SelectNodes("ConstantMemoryFloat"))
                    {
                        CollectConstantSymbol(LocalSystemFunctionBlockNode, LocalSymbolsGroup, DataTypeKind.Float);
                    }

                }
                // Optionnals parts
                if (_SupportSystemBits)
                {
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG9");
                    }
                    LocalNode = LocalApplicationScopeNode["SystemBits"];
                    // System bits are read-only, SystemGenerated Booleans with the
                    // MediumTermNormal rate.
                    foreach (XmlNode WantedNode in LocalNode.SelectNodes("MemoryBit"))
                    {
                        CollectSimpleSymbol(WantedNode, LocalSymbolsGroup, false, DataTypeKind.Boolean, OriginType.SystemGenerated, AccessMode.Read, ValueModificationRateType.MediumTermNormal);
                    }
                }
                if (_SupportSystemWords)
                {
                    if (_CreatesGroups)
                    {
                        LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG10");
                    }
                    LocalNode = LocalApplicationScopeNode["SystemWords"];
                    // System words follow the same rule as Words.
                    foreach (XmlNode WantedNode in LocalNode.SelectNodes("MemoryWord"))
                    {
                        CollectSimpleSymbol(WantedNode, LocalSymbolsGroup, false, DataTypeKind.Word, OriginType.SystemGenerated, AccessMode.Read, ValueModificationRateType.MediumTermNormal);
                    }
                }

                if (_SupportUserFunctionBlocks)
                {
                    // User block instances are collected without a group.
                    LocalSymbolsGroup = null;
                    LocalNode = LocalApplicationScopeNode["UserDefineFunctionBlocks"];
                    if (LocalNode != null)
                    {
                        foreach (XmlNode WantedNode in LocalNode.SelectNodes("UserDefineFunctionBlock"))
                        {
                            CollectUserFunctionBlockSymbol(WantedNode, LocalSymbolsGroup);
                        }
                    }
                }

            }

            // Always search from here
            //
            // Custom destinies have to be updated
            //
            LocalNode = LocalApplicationScopeNode["CustomSymbols"];
            // Custom symbols are collected in every mode, including Modbus-only.
            if (LocalNode != null)
            {
                foreach (XmlNode WantedNode in LocalNode.SelectNodes("CustomSymbol"))
                {
                    CollectCustomSymbol(WantedNode, null, false);
                }
            }
            // Always true; individual entries report their own problems.
            return true;
        }

        private void CollectFutureInputIO(XmlNode RootNode)
        {
            UInt32 LocalDiscreteIndex;
            SymbolsGroup LocalSymbolsGroup = null;
            XmlNodeList LocalNodeList;
            string XPathString;

            if (_CreatesGroups)
            {
                // Groups are looked up by the IDs ReadInputIO created, not created here.
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG1");
            }

            // The running index restarts for each list, exactly as in ReadInputIO, so generated
            // names match those of the first import.
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/DigitalInputs/DiscretInput");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturDigitalIO(LocalIONode, LocalSymbolsGroup, true, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
            // The same format-level switch as ReadInputIO picks the extension path.
            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/DigitalInputs/DiscretInput";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/DigitalInputs/DiscretInput";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturDigitalIO(LocalIONode, LocalSymbolsGroup, true, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
            if (_CreatesGroups)
            {
                // Analog inputs use the SG2 group.
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG2");
            }
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/AnalogInputs/AnalogIO");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/AnalogInputs/AnalogIO";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/AnalogInputs/AnalogIO";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
        }
        private void CollectFutureOutputIO(XmlNode RootNode)
        {
            UInt32 LocalDiscreteIndex;
            SymbolsGroup LocalSymbolsGroup = null;
            XmlNodeList LocalNodeList;
            string XPathString;

            if (_CreatesGroups)
            {
                // Same structure as CollectFutureInputIO, for outputs and groups SG3 and SG4.
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG3");
            }

            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/DigitalOutputs/DiscretOutput");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturDigitalIO(LocalIONode, LocalSymbolsGroup, false, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
            // Extension outputs use the same format-level switch.
            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/DigitalOutputs/DiscretOutput";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/DigitalOutputs/DiscretOutput";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturDigitalIO(LocalIONode, LocalSymbolsGroup, false, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
            if (_CreatesGroups)
            {
                // Analog outputs use the SG4 group.
                LocalSymbolsGroup = _AssociatedLink.GetSymbolsGroupByID("SG4");
            }
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes("HardwareConfiguration/Plc/Cpu/AnalogOutputs/AnalogIO");
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
            if (_XMLProjectContentVersionLevel < 104)
                XPathString = "HardwareConfiguration/Plc/Extensions/DeviceObject/AnalogOutputs/AnalogIO";
            else
                XPathString = "HardwareConfiguration/Plc/Extensions/ModuleExtensionObject/AnalogOutputs/AnalogIO";
            LocalDiscreteIndex = 0;
            LocalNodeList = RootNode.SelectNodes(XPathString);
            foreach (XmlNode LocalIONode in LocalNodeList)
            {
                CollectFuturAnalogIO(LocalIONode, LocalSymbolsGroup, DataTypeKind.SignedWord, LocalDiscreteIndex);
                LocalDiscreteIndex++;
            }
        }
        private void CollectFuturAnalogIO(XmlNode CurrentIO, SymbolsGroup Group, DataTypeKind WithDataTypeKind, UInt32 IOIndex)
        {
            // Follows the naming and default-comment rules of ReadAnalogIO but only records a
            // FutureSymbol. Unit, range and access are worked out later by ReadAnalogIO or
            // UpdateAnalogIO from the stored node.
            XmlNode LocalNode;
            string AnalogIOName = "";
            string AnalogIOAdress = "";
            // The comment starts null rather than empty, so UpdateAnalogIO can tell "no comment"
            // and remove the language entry.
            string AnalogIOComment = null;
            bool AnalogIOWithNameGenerated = false;
            bool IsInput = false;
            DataTypeKind LocalDataTypeKind = WithDataTypeKind;

            LocalNode = CurrentIO["IsInput"];
            // IsInput is required here as well; without it the entry is reported and skipped.
            if (LocalNode == null)
            {
                string LocalErrorMessage = "AnalogIO Input Mode Not defined for" + AnalogIOAdress;
                LogHelper.Error(LocalErrorMessage);
                _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                RaiseError(ErrorCodes.BadFileFormat, LocalErrorMessage);
                return;
            }

            IsInput = LocalNode.InnerText == "true";

            bool LocalCpuGeneratedIO = (CurrentIO.ParentNode.ParentNode.Name == "Cpu");

            string IdString = "";
            XmlNode RackIndexNode = CurrentIO["Index"];
            IdString = IOIndex.ToString();

            XmlNode RefNode = CurrentIO.ParentNode.ParentNode["Reference"];
            LocalNode = CurrentIO["Symbol"];
            if (LocalNode != null)
            {
                AnalogIOName = LocalNode.InnerText;
            }
            else
            {
                // The I/O's Index, when present, replaces the running index in generated names.
                if (RackIndexNode != null)
                    IdString = RackIndexNode.InnerText;

                if (LocalCpuGeneratedIO)
                {
                    if (IsInput)
                        AnalogIOName = "Cpu_Analog_Input_" + IdString;
                    else
                        AnalogIOName = "Cpu_Analog_Output_" + IdString;
                }
                else
                {
                    string LocalBusIndex = IOIndex.ToString();
                    XmlNode LocalBusIndexNode = CurrentIO.ParentNode.ParentNode["Index"];
                    if (LocalBusIndexNode != null)
                    {
                        LocalBusIndex = LocalBusIndexNode.InnerText;
                    }
                    if (RefNode != null)
                    {
                        if (IsInput)
                            AnalogIOName = RefNode.InnerText + "_" + LocalBusIndex + "_Analog_Input_" + IdString;
                        else
                            AnalogIOName = RefNode.InnerText + "_" + LocalBusIndex + "_Analog_Output_" + IdString;
                        // Module names are IEC-cleaned exactly as in ReadAnalogIO, so names from
                        // both paths match.
                        AnalogIOName = Utilities.MakeItemNameIECCompatibleName(AnalogIOName);
                    }
                }
                // Set for every unnamed analog I/O; UpdateAnalogIO uses it for access and origin.
                AnalogIOWithNameGenerated = true;
            }
            LocalNode = CurrentIO["Address"];
            if (LocalNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + AnalogIOName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                return;
            }
            AnalogIOAdress = LocalNode.InnerText;
            if (AnalogIOName == "")
            {
                // Same address-based fallback name as ReadAnalogIO.
                AnalogIOName = "AnalogIO_" + AnalogIOAdress.Substring(1);
            }

            LocalNode = CurrentIO["Comment"];
            if (LocalNode != null)
                AnalogIOComment = LocalNode.InnerText;
            else
            {
                // Generate a default Comment
                string LocalGeneratedIONameMessage = "";
                {
                    if (AnalogIOWithNameGenerated)
                    {
                        LocalGeneratedIONameMessage = "Unnamed ";
                    }
                    if (LocalCpuGeneratedIO)
                    {
                        if (IsInput)
                            AnalogIOComment = LocalGeneratedIONameMessage + "Cpu Analog Input- " + IdString;
                        else
                            AnalogIOComment = LocalGeneratedIONameMessage + "Cpu Analog Output- " + IdString;
                    }
                    else
                    {
                        if (RefNode != null)
                        {
                            if (IsInput)
                                AnalogIOComment = LocalGeneratedIONameMessage + "Analog Input " + IdString + "- " + RefNode.InnerText;
                            else
                                AnalogIOComment = LocalGeneratedIONameMessage + "Analog Output " + IdString + "- " + RefNode.InnerText;
                        }
                    }
                }
            }

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.SymbolName = AnalogIOName;
            NewFutureSymbol.SymbolKind = LocalDataTypeKind;
            NewFutureSymbol.NameGenerated = AnalogIOWithNameGenerated;
            NewFutureSymbol.Comment = AnalogIOComment;
            NewFutureSymbol.FutureOwnerGroup = Group;
            NewFutureSymbol.TheSymbolDefinition = CurrentIO;
            NewFutureSymbol.IOIndex = IOIndex;
            NewFutureSymbol.IsInput = IsInput;
            NewFutureSymbol.TypeOfSymbol = FutureSymbol.SymbolType.Analog;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
            {
                // The key is the name when resolution is name-driven, otherwise the raw address
                // text without IEC conversion, matching how analog symbols store their address.
                NewFutureSymbol.ResolvingKey = AnalogIOName;
            }
            else
            {
                NewFutureSymbol.ResolvingKey = AnalogIOAdress;
            }
            // The key is both the dictionary key and the value UpdateSymbols looks up in
            // _ExistingSymbols.
            _FutureSymbols.Add(NewFutureSymbol.ResolvingKey, NewFutureSymbol);
        }
        private void CollectFuturDigitalIO(XmlNode CurrentIO, SymbolsGroup Group, bool IsInput, UInt32 IOIndex)
        {
            XmlNode LocalNode;
            string LocalDigitalIOName = "";
            string LocalDigitalIOAdress = "";
            // Null comment means "none", which UpdateDigitalIO turns into removing the language
            // entry.
            string LocalDigitalIOComment = null;
            XmlNode LocalReferenceNode = CurrentIO.ParentNode.ParentNode["Reference"];
            bool DigitalIOWithNameGenerated = false;
            bool LocalCpuGeneratedIO = (CurrentIO.ParentNode.ParentNode.Name == "Cpu");

            string IdString = "";
            XmlNode RackIndexNode = CurrentIO["Index"];
            IdString = IOIndex.ToString();

            LocalNode = CurrentIO["Symbol"];
            if (LocalNode == null)
            {
                // The I/O has not name, we've to generate one
                {
                    // We consider the symbol to be part of a family list of symbols
                    if (RackIndexNode != null)
                        IdString = RackIndexNode.InnerText;
                    if (LocalCpuGeneratedIO)
                    {
                        if (IsInput)
                            LocalDigitalIOName = "Cpu_Digital_Input_" + IdString;
                        else
                            LocalDigitalIOName = "Cpu_Digital_Output_" + IdString;
                    }
                    else
                    {
                        string LocalBusIndex = IOIndex.ToString();
                        XmlNode LocalBusIndexNode = CurrentIO.ParentNode.ParentNode["Index"];
                        if (LocalBusIndexNode != null)
                        {
                            LocalBusIndex = LocalBusIndexNode.InnerText;
                        }
                        if (LocalReferenceNode != null)
                        {
                            if (IsInput)
                                LocalDigitalIOName = LocalReferenceNode.InnerText + "_" + LocalBusIndex + "_Digital_Input_" + IdString;
                            else
                                LocalDigitalIOName = LocalReferenceNode.InnerText + "_" + LocalBusIndex + "_Digital_Output_" + IdString;
                            LocalDigitalIOName = Utilities.MakeItemNameIECCompatibleName(LocalDigitalIOName);
                        }
                    }
                    // Set for every I/O without a Symbol element, whether or not a name could be
                    // built.
                    DigitalIOWithNameGenerated = true;
                }
            }
            else
            {
                LocalDigitalIOName = LocalNode.InnerText;
            }

            LocalNode = CurrentIO["Address"];
            // A missing address is reported and the entry skipped.
            if (LocalNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + LocalDigitalIOName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                return;
            }
            LocalDigitalIOAdress = LocalNode.InnerText;
            LocalNode = CurrentIO["Comment"];
            if (LocalNode != null)
                LocalDigitalIOComment = LocalNode.InnerText;
            else
            {
                // Generate a default Comment
                string LocalGeneratedIONameMessage = "";
                {
                    if (DigitalIOWithNameGenerated)
                    {
                        LocalGeneratedIONameMessage = "Unnamed ";
                    }
                    if (LocalCpuGeneratedIO)
                    {
                        if (IsInput)
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Cpu Digital Input- " + IdString;
                        else
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Cpu Digital Output- " + IdString;
                    }
                    else
                        if (LocalReferenceNode != null)
                    {
                        if (IsInput)
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Digital Input " + IdString + " for module " + LocalReferenceNode.InnerText;
                        else
                            LocalDigitalIOComment = LocalGeneratedIONameMessage + "Digital Output " + IdString + "for module  " + LocalReferenceNode.InnerText;
                    }
                }
            }

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.SymbolName = LocalDigitalIOName;
            NewFutureSymbol.NameGenerated = DigitalIOWithNameGenerated;
            NewFutureSymbol.Comment = LocalDigitalIOComment;
            NewFutureSymbol.SymbolKind = DataTypeKind.Boolean;
            NewFutureSymbol.FutureOwnerGroup = Group;
            NewFutureSymbol.TheSymbolDefinition = CurrentIO;
            NewFutureSymbol.IOIndex = IOIndex;
            NewFutureSymbol.IsInput = IsInput;
            NewFutureSymbol.TypeOfSymbol = FutureSymbol.SymbolType.Digital;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
            {
                // Name-driven keys use the name; otherwise the raw address is the key.
                NewFutureSymbol.ResolvingKey = LocalDigitalIOName;
            }
            else
            {
                NewFutureSymbol.ResolvingKey = LocalDigitalIOAdress;
            }
            // The future keeps the node, index and direction so ReadDigitalIO can rebuild the
            // symbol if no existing one matches.
            _FutureSymbols.Add(NewFutureSymbol.ResolvingKey, NewFutureSymbol);
        }
        private void CollectSimpleSymbol(XmlNode CurrentNode, SymbolsGroup GroupOwner, bool LookForAccess, DataTypeKind WithKind, OriginType WishedOrigin, AccessMode WishedAccess, ValueModificationRateType WithValueModificationRateType)
        {
            // Records a memory or system entry by key. Entries without a non-empty Symbol are
            // skipped.
            XmlNode LocalNode;
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode == null || string.IsNullOrEmpty(LocalNode.InnerText))
                return;
            string LookUpString;
            // Name-driven mode keys on the Symbol element, which exists at this point;
            // address-driven mode keys on Address.
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                LookUpString = "Symbol";
            else
                LookUpString = "Address";
            XmlElement AddressNode = CurrentNode[LookUpString];
            if (AddressNode == null)
            {
                // A missing key element is reported through ManageReadInteruptedOnReadError.
                ManageReadInteruptedOnReadError(LookUpString + " resolution Key missing for " + LocalNode.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            LookUpString = AddressNode.InnerText;
            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.FutureOwnerGroup = GroupOwner;
            // Address-driven keys are IEC-converted when _EnsureIECAddressCompatible is set,
            // matching the addresses ReadSimpleSymbol stores; for example "%MW10:X3" is keyed as
            // "%MW10,3".
            if (_EnsureIECAddressCompatible && this._ResolutionDrivenType == ResolutionDrivenType.AddressDriven)
                LookUpString = ConvertToIECStandardAddress(LookUpString);
            NewFutureSymbol.ResolvingKey = LookUpString;
            NewFutureSymbol.SymbolName = LocalNode.InnerText;
            NewFutureSymbol.TheSymbolDefinition = CurrentNode;
            NewFutureSymbol.SymbolKind = WithKind;
            NewFutureSymbol.LookForAccess = LookForAccess;
            NewFutureSymbol.WishedOrigin = WishedOrigin;
            NewFutureSymbol.WishedAccess = WishedAccess;
            NewFutureSymbol.TargetRateType = WithValueModificationRateType;
            // Kind, origin, access and rate are stored as given, so UpdateStandardizedSymbol or
            // ReadSimpleSymbol can apply them later.
            _FutureSymbols.Add(LookUpString, NewFutureSymbol);
        }

        private void CollectCustomSymbol(XmlNode CurrentNode, SymbolsGroup GroupOwner, bool LookForAccess)
        {
            // Records a custom symbol whose type is resolved from its address now, so unusable
            // addresses are dropped before UpdateSymbols runs.
            XmlNode LocalNode;
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode == null || string.IsNullOrEmpty(LocalNode.InnerText))
                return;
            string LookUpString;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                LookUpString = "Symbol";
            else
                LookUpString = "Address";
            XmlElement AddressNode = CurrentNode[LookUpString];
            if (AddressNode == null)
            {
                ManageReadInteruptedOnReadError(LookUpString + " resolution Key missing for " + LocalNode.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            LookUpString = AddressNode.InnerText;

            string Adressestring;
            // In name-driven mode the address is read separately and must exist; in address-driven
            // mode the key already is the address.
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                Adressestring = CurrentNode["Address"].InnerText;
            else
                Adressestring = LookUpString;

            DataTypeKind LocalSymbolDataType;
            DataTypeBase LocalAttachedDataType = null;
            string AddressOffset = null;
            AccessMode TheAccess;
            ValueModificationRateType RateType;
            // Resolution uses the raw address. An Undefined result, such as any I/O address in
            // Modbus-only mode, drops the entry.
            LocalSymbolDataType = ResolveSymbolTypeFromAddress(Adressestring, out TheAccess, out AddressOffset, out LocalAttachedDataType, out RateType);
            if (LocalSymbolDataType == DataTypeKind.Undefined)
                return;

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.FutureOwnerGroup = GroupOwner;
            NewFutureSymbol.TypeOfSymbol = FutureSymbol.SymbolType.Custom;
            NewFutureSymbol.ResolvingKey = LookUpString;
            // The name is IEC-cleaned, the same way ReadCustomSymbol cleans it.
            NewFutureSymbol.SymbolName = Utilities.MakeItemNameIECCompatibleName(LocalNode.InnerText);
            NewFutureSymbol.TheSymbolDefinition = CurrentNode;
            // Kinds at or below Unknown in the enum are kept as the simple kind; anything beyond,
            // such as FunctionBlock, keeps the attached type instead.
            if (LocalSymbolDataType <= DataTypeKind.Unknown)
            {
                NewFutureSymbol.SymbolKind = LocalSymbolDataType;
            }
            else
            {
                NewFutureSymbol.AssociatedDataType = LocalAttachedDataType;
            }
            // The full address is kept as the offset string for later use.
            NewFutureSymbol.OffsetString = Adressestring;
            NewFutureSymbol.LookForAccess = LookForAccess;
            NewFutureSymbol.WishedOrigin = OriginType.SystemProposed;
            // Access and rate come from the resolver, for example Read and ShortTermFastest for
            // "%IW0.1".
            NewFutureSymbol.WishedAccess = TheAccess;
            NewFutureSymbol.TargetRateType = RateType;
            _FutureSymbols.Add(LookUpString, NewFutureSymbol);
        }
        private void CollectHighSpeedCounterSymbol(XmlNode CurrentNode, SymbolsGroup GroupOwner, DataTypeBase AttachedType)
        {
            // Instances without any activated dedicated input are not collected, the same rule as
            // ReadHighSpeedCounterSymbol.
            XmlNodeList LocalNodeList = CurrentNode.SelectNodes("DedicatedInputs/DedicatedInput/Activated");
            if (LocalNodeList.Count == 0)
                return;

            XmlNode LocalNode;
            LocalNode = CurrentNode["Symbol"];
            // Current version do not support autogenerated name
            if (LocalNode == null || string.IsNullOrEmpty(LocalNode.InnerText))
                return;

            string LookUpString;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                LookUpString = "Symbol";
            else
                LookUpString = "Address";
            XmlElement AddressNode = CurrentNode[LookUpString];
            if (AddressNode == null)
            {
                // A missing key element is reported; the key is still read below.
                ManageReadInteruptedOnReadError(LookUpString + " resolution Key missing for " + LocalNode.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            LookUpString = AddressNode.InnerText;

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.FutureOwnerGroup = GroupOwner;
            // Address-driven keys are converted like the addresses UpdateHighSpeedCounter stores.
            if (_EnsureIECAddressCompatible && this._ResolutionDrivenType == ResolutionDrivenType.AddressDriven)
                LookUpString = ConvertToIECStandardAddress(LookUpString);
            NewFutureSymbol.ResolvingKey = LookUpString;
            NewFutureSymbol.TypeOfSymbol = FutureSymbol.SymbolType.HighSpeedCounter;
            NewFutureSymbol.SymbolName = LocalNode.InnerText;
            NewFutureSymbol.TheSymbolDefinition = CurrentNode;
            // Recorded as a function block instance with the HSC type fetched by
            // CollectFutureSymbols; the rate is set during the update from TimeWindow.
            NewFutureSymbol.SymbolKind = DataTypeKind.FunctionBlock;
            NewFutureSymbol.AssociatedDataType = AttachedType;
            NewFutureSymbol.WishedOrigin = OriginType.SystemProposed;
            NewFutureSymbol.WishedAccess = AccessMode.ReadWrite;
            _FutureSymbols.Add(LookUpString, NewFutureSymbol);
        }
        private void CollectSystemFunctionBlockSymbol(XmlNode CurrentNode, SymbolsGroup GroupOwner, bool LookForAccess, FutureSymbol.SymbolType WithSymbolType, DataTypeBase AttachedType)
        {
            // Shared collector for fast counters, counters and timers; the caller supplies the
            // symbol type and the already fetched block type.
            XmlNode LocalNode;
            LocalNode = CurrentNode["Symbol"];
            // Current version do not support autogenerated name
            if (LocalNode == null || string.IsNullOrEmpty(LocalNode.InnerText))
                return;

            string LookUpString;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                LookUpString = "Symbol";
            else
                LookUpString = "Address";
            XmlElement AddressNode = CurrentNode[LookUpString];
            if (AddressNode == null)
            {
                ManageReadInteruptedOnReadError(LookUpString + " resolution Key missing for " + LocalNode.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            LookUpString = AddressNode.InnerText;

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.FutureOwnerGroup = GroupOwner;
            // Address-driven keys are converted when IEC compatibility is on.
            if (_EnsureIECAddressCompatible && this._ResolutionDrivenType == ResolutionDrivenType.AddressDriven)
                LookUpString = ConvertToIECStandardAddress(LookUpString);
            NewFutureSymbol.ResolvingKey = LookUpString;
            NewFutureSymbol.TypeOfSymbol = WithSymbolType;
            NewFutureSymbol.SymbolName = LocalNode.InnerText;
            NewFutureSymbol.TheSymbolDefinition = CurrentNode;
            NewFutureSymbol.SymbolKind = DataTypeKind.FunctionBlock;
            NewFutureSymbol.AssociatedDataType = AttachedType;
            NewFutureSymbol.LookForAccess = LookForAccess;
            NewFutureSymbol.WishedOrigin = OriginType.SystemProposed;
            NewFutureSymbol.WishedAccess = AccessMode.ReadWrite;
            // All three families refresh at the fastest rate, matching their Read* counterparts.
            NewFutureSymbol.TargetRateType = ValueModificationRateType.ShortTermFastest;
            _FutureSymbols.Add(LookUpString, NewFutureSymbol);
        }

        private void CollectUserFunctionBlockSymbol(XmlNode CurrentNode, SymbolsGroup GroupOwner)
        {
            // Only named instances are collected.
            XmlNode LocalNode;
            LocalNode = CurrentNode["Symbol"];
            // Current version do not support autogenerated name
            if (LocalNode == null || string.IsNullOrEmpty(LocalNode.InnerText))
                return;
            string LookUpString;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                LookUpString = "Symbol";
            else
                LookUpString = "Address";
            XmlElement AddressNode = CurrentNode[LookUpString];
            if (AddressNode == null)
            {
                ManageReadInteruptedOnReadError(LookUpString + " resolution Key missing for " + LocalNode.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            LookUpString = AddressNode.InnerText;
            string Adressestring;
            // In name-driven mode the address is read separately and must exist.
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                Adressestring = CurrentNode["Address"].InnerText;
            else
                Adressestring = LookUpString;
            DataTypeBase LocalAttachedDataType = null;
            SourceDataTypeElement LocalDataType;
            string LocalDataTypeName = CurrentNode["UserDefineFunctionPouName"].InnerText;
            // The block type is found by the instance's UserDefineFunctionPouName in
            // _DataTypesToProcess, which is keyed by block name. It must already be loaded or
            // reused by UpdateDataTypes; instances of unloaded blocks are dropped.
            if (_DataTypesToProcess.TryGetValue(LocalDataTypeName, out LocalDataType))
            {
                LocalAttachedDataType = LocalDataType.CorrespondingLoadedType;
            }
            if (LocalAttachedDataType == null)
            {
                // No data type no symbol
                return;
            }

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.FutureOwnerGroup = GroupOwner;
            NewFutureSymbol.TypeOfSymbol = FutureSymbol.SymbolType.UserFunctionBlock;
            // The key is not IEC-converted here, unlike the keys of system blocks.
            NewFutureSymbol.ResolvingKey = LookUpString;
            // The name is IEC-cleaned for both matching and later renaming.
            NewFutureSymbol.SymbolName = Utilities.MakeItemNameIECCompatibleName(LocalNode.InnerText);
            NewFutureSymbol.TheSymbolDefinition = CurrentNode;
            NewFutureSymbol.AssociatedDataType = LocalAttachedDataType;
            NewFutureSymbol.OffsetString = Adressestring;
            NewFutureSymbol.LookForAccess = false;
            NewFutureSymbol.WishedOrigin = OriginType.SystemProposed;
            NewFutureSymbol.WishedAccess = AccessMode.ReadWrite;
            NewFutureSymbol.TargetRateType = ValueModificationRateType.ShortTermFastest;
            _FutureSymbols.Add(LookUpString, NewFutureSymbol);
        }
        private void CollectConstantSymbol(XmlNode CurrentNode, SymbolsGroup GroupOwner, DataTypeKind WithDataTypeKind)
        {
            // Records a constant; unnamed entries are skipped.
            XmlNode LocalNode;
            LocalNode = CurrentNode["Symbol"];
            if (LocalNode == null || string.IsNullOrEmpty(LocalNode.InnerText))
                return;

            string LookUpString;
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                LookUpString = "Symbol";
            else
                LookUpString = "Address";
            XmlElement AddressNode = CurrentNode[LookUpString];
            if (AddressNode == null)
            {
                ManageReadInteruptedOnReadError(LookUpString + " resolution Key missing for " + LocalNode.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            LookUpString = AddressNode.InnerText;

            string Adressestring;
            // The address used for resolution is read separately in name-driven mode.
            if (this._ResolutionDrivenType == ResolutionDrivenType.NameDriven)
                Adressestring = CurrentNode["Address"].InnerText;
            else
                Adressestring = LookUpString;

            DataTypeKind LocalSymbolDataType;
            DataTypeBase LocalAttachedDataType = null;
            string AddressOffset = null;
            AccessMode TheAccess;
            ValueModificationRateType RateType;
            // Resolution is used only to drop Undefined addresses and to obtain the rate, which is
            // Static for "%K…" addresses.
            LocalSymbolDataType = ResolveSymbolTypeFromAddress(Adressestring, out TheAccess, out AddressOffset, out LocalAttachedDataType, out RateType);
            if (LocalSymbolDataType == DataTypeKind.Undefined)
                return;

            FutureSymbol NewFutureSymbol = new FutureSymbol();
            NewFutureSymbol.FutureOwnerGroup = GroupOwner;
            NewFutureSymbol.TypeOfSymbol = FutureSymbol.SymbolType.Constant;
            NewFutureSymbol.ResolvingKey = LookUpString;
            NewFutureSymbol.SymbolName = Utilities.MakeItemNameIECCompatibleName(LocalNode.InnerText);
            NewFutureSymbol.TheSymbolDefinition = CurrentNode;
            {
                // The list's kind overrides the resolved one, so the kind follows the list the
                // entry came from.
                NewFutureSymbol.SymbolKind = LocalSymbolDataType = WithDataTypeKind;
            }
            NewFutureSymbol.OffsetString = Adressestring;
            NewFutureSymbol.LookForAccess = false;
            NewFutureSymbol.WishedOrigin = OriginType.SystemProposed;
            // Constants are always recorded with Constant access.
            NewFutureSymbol.WishedAccess = AccessMode.Constant;
            NewFutureSymbol.TargetRateType = RateType;
            _FutureSymbols.Add(LookUpString, NewFutureSymbol);
        }

        /// <summary>
        /// Create or Update symbol list using precolleceted workload
        /// </summary>
        /// <param name="SourceContent">The input file opened as an XML file</param>
        /// <returns>True if aLl was updated Correctly</returns>
        protected override bool UpdateSymbols(object SourceContent)
        {
            // Updating of symbols
            ExistingSymbolListItem LocalExisting;
            // For each collected entry, an existing symbol with the same key is updated in place;
            // otherwise a new symbol is built from the stored node.
            foreach (FutureSymbol LocalFuture in _FutureSymbols.Values)
            {
                // Keys match the style used at collection, name or address, which must also be how
                // _ExistingSymbols is keyed.
                if (!_ExistingSymbols.TryGetValue(LocalFuture.ResolvingKey, out LocalExisting))
                {
                    // Not existing
                    if (_ResolutionDrivenType != ResolutionDrivenType.NameDriven)
                    {
                        // In address-driven mode another symbol may already hold the wanted name.
                        // It is renamed to its ID plus "_Duplicated_" plus its old name, for
                        // example ID "S7" named "Pump" becomes "S7_Duplicated_Pump", freeing the
                        // name for the new symbol.
                        Symbol NameHolder = _AssociatedLink.Symbols.GetByName(LocalFuture.SymbolName) as Symbol;
                        if (NameHolder != null)
                        {
                            NameHolder.Name = NameHolder.ID + "_Duplicated_" + NameHolder.Name;
                        }
                    }
                    // new symbol AddAsFutureSymbol
                    switch (LocalFuture.TypeOfSymbol)
                    {
                        // New symbols go through the same Read* methods as a first import, using
                        // the stored node and group.
                        case FutureSymbol.SymbolType.Standard:
                            ReadSimpleSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup, LocalFuture.SymbolKind, LocalFuture.WishedOrigin, LocalFuture.WishedAccess, LocalFuture.TargetRateType);
                            break;
                        case FutureSymbol.SymbolType.Analog:
                            ReadAnalogIO(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup, LocalFuture.SymbolKind, LocalFuture.IOIndex);
                            break;
                        case FutureSymbol.SymbolType.Digital:
                            ReadDigitalIO(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup, LocalFuture.IsInput, LocalFuture.IOIndex);
                            break;
                        case FutureSymbol.SymbolType.HighSpeedCounter:
                            ReadHighSpeedCounterSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup);
                            break;
                        case FutureSymbol.SymbolType.FastCounter:
                            ReadFastCounterSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup);
                            break;
                        case FutureSymbol.SymbolType.Counter:
                            ReadCounterSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup);
                            break;
                        case FutureSymbol.SymbolType.Timer:
                            ReadTimerSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup);
                            break;
                        case FutureSymbol.SymbolType.Custom:
                            ReadCustomSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup);
                            break;
                        case FutureSymbol.SymbolType.Constant:
                            ReadConstantSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup, LocalFuture.SymbolKind);
                            break;
                        case FutureSymbol.SymbolType.UserFunctionBlock:
                            ReadUserFunctionBlockSymbol(LocalFuture.TheSymbolDefinition, LocalFuture.FutureOwnerGroup);
                            break;
                        default:
                            // A symbol type without a branch here throws, so every new
                            // FutureSymbol.SymbolType needs a case in both switches.
                            throw new NotImplementedException("Missing new case");
                    }
                }
                else
                {
                    // Existing a priori
                    if (_ResolutionDrivenType != ResolutionDrivenType.NameDriven)
                    {
                        Symbol NameHolder = _AssociatedLink.Symbols.GetByName(LocalFuture.SymbolName) as Symbol;
                        // For an existing match, the current name holder is renamed only if it is
                        // a different symbol.
                        if (NameHolder != null && NameHolder.ID != LocalExisting.TheSymbol.ID)
                        {
                            NameHolder.Name = NameHolder.ID + "_Duplicated_" + NameHolder.Name;
                        }
                    }
                    switch (LocalFuture.TypeOfSymbol)
                    {
                        // Memory, constants, custom entries, fast counters, counters and timers
                        // share one update path.
                        case FutureSymbol.SymbolType.Standard:
                        case FutureSymbol.SymbolType.FastCounter:
                        case FutureSymbol.SymbolType.Counter:
                        case FutureSymbol.SymbolType.Timer:
                        case FutureSymbol.SymbolType.Constant:
                        case FutureSymbol.SymbolType.Custom:
                            UpdateStandardizedSymbol(LocalFuture, LocalExisting);
                            break;
                        case FutureSymbol.SymbolType.Analog:
                            UpdateAnalogIO(LocalFuture, LocalExisting);
                            break;
                        case FutureSymbol.SymbolType.Digital:
                            UpdateDigitalIO(LocalFuture, LocalExisting);
                            break;
                        case FutureSymbol.SymbolType.HighSpeedCounter:
                            UpdateHighSpeedCounter(LocalFuture, LocalExisting);
                            break;
                        case FutureSymbol.SymbolType.UserFunctionBlock:
                            UpdateUserFunctionBlock(LocalFuture, LocalExisting);
                            break;
                        default:
                            // Same rule as above: an unlisted symbol type throws.
                            throw new NotImplementedException("Missing new case");
                    }
                }
            }
            // Always true; errors inside the update methods are reported by those methods.
            return true;
        }
        private void UpdateStandardizedSymbol(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol)
        {
            // Rewrites an existing symbol from its future entry: group, kind or type, name,
            // address, comment, origin, access, rate and sub-symbol addresses.
            XmlNode CurrentNode;
            string LocalSymbolAdress = "";
            // The symbol moves to the group the future entry was collected with.
            TheExistingSymbol.TheSymbol.GroupOwner = TheFutureSymbol.FutureOwnerGroup;
            // Kinds at or below Unknown are simple and reset the type name; beyond that, such as
            // FunctionBlock, the future's attached type is set instead.
            if (TheFutureSymbol.SymbolKind <= DataTypeKind.Unknown)
            {
                TheExistingSymbol.TheSymbol.DataTypeKind = TheFutureSymbol.SymbolKind;
                TheExistingSymbol.TheSymbol.UserVisibleTypeName = SymbolTypeKindToUserType(TheFutureSymbol.SymbolKind);
            }
            else
            {
                TheExistingSymbol.TheSymbol.AttachedType = TheFutureSymbol.AssociatedDataType;
            }
            TheExistingSymbol.TheSymbol.Name = TheFutureSymbol.SymbolName;
            // The address is reported when missing, and then read from the same node.
            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Address"];
            if (CurrentNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + TheExistingSymbol.TheSymbol.FullName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            // Conversion matches the addresses ReadSimpleSymbol stores, so a reimport produces the
            // same text.
            if (_EnsureIECAddressCompatible)
                LocalSymbolAdress = ConvertToIECStandardAddress(CurrentNode.InnerText);
            else
                LocalSymbolAdress = CurrentNode.InnerText;
            TheExistingSymbol.TheSymbol.Address.NetworkAddress = LocalSymbolAdress;

            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Comment"];
            if (CurrentNode != null)
            {
                TheExistingSymbol.TheSymbol.Comment.SetMonolanguageString(CurrentNode.InnerText, _Language);
            }
            else
            {
                // A missing Comment element erases every language of the comment, not only the
                // project language.
                TheExistingSymbol.TheSymbol.Comment.DeleteAll();
            }
            // Marks the existing entry as matched by this update.
            TheExistingSymbol.HasBeenUpdated = true;
            TheExistingSymbol.TheSymbol.Origin = TheFutureSymbol.WishedOrigin;
            TheExistingSymbol.TheSymbol.Access = TheFutureSymbol.WishedAccess;
            TheExistingSymbol.TheSymbol.ValueModificationRate.RateType = TheFutureSymbol.TargetRateType;
            // ShortTermFastest gets the master task rate and ShortTermNormal the I/O scan time;
            // Undefined and MediumTermNormal get 0, and Static keeps its value.
            switch (TheFutureSymbol.TargetRateType)
            {
                case ValueModificationRateType.ShortTermFastest:
                    TheExistingSymbol.TheSymbol.ValueModificationRate.TimeBase = _MasterTaskRefreshRate;
                    break;
                case ValueModificationRateType.ShortTermNormal:
                    TheExistingSymbol.TheSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
                    break;
                case ValueModificationRateType.Undefined:
                case ValueModificationRateType.MediumTermNormal:
                    TheExistingSymbol.TheSymbol.ValueModificationRate.TimeBase = 0;
                    break;
            }
            if (TheExistingSymbol.TheSymbol.ManageSubElements)
            {
                // Sub-symbols get the instance address plus each field's unlocated name and copy
                // the instance's rate.
                foreach (FieldSubSymbol LocalSub in TheExistingSymbol.TheSymbol.SubSymbols)
                {
                    string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                    LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSub.Address.NetworkAddress = TheExistingSymbol.TheSymbol.Address.NetworkAddress + FieldName;
                    LocalSub.ValueModificationRate.CloneFrom(TheExistingSymbol.TheSymbol.ValueModificationRate);
                }
            }
        }

        private void UpdateAnalogIO(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol)
        {
            // Rewrites an existing analog symbol from the stored node, recomputing kind, access,
            // address, comment, range, unit and origin.
            XmlNode CurrentNode;
            string LocalSymbolAdress = "";
            Boolean Lookforrange = false;
            int MinimumRange = 0;
            int MaximumRange = 0;
            DataTypeKind LocalDataTypeKind = TheFutureSymbol.SymbolKind;

            TheExistingSymbol.TheSymbol.GroupOwner = TheFutureSymbol.FutureOwnerGroup;
            // This first type name is replaced below once the kind is final.
            if (LocalDataTypeKind == DataTypeKind.Boolean)
                TheExistingSymbol.TheSymbol.UserVisibleTypeName = "Bit";
            else
                TheExistingSymbol.TheSymbol.UserVisibleTypeName = "WORD";
            TheExistingSymbol.TheSymbol.Name = TheFutureSymbol.SymbolName;
            // Inputs and generated-name outputs are read-only; named outputs are writable.
            if (TheFutureSymbol.IsInput)
                TheExistingSymbol.TheSymbol.Access = AccessMode.Read;
            else
                if (TheFutureSymbol.NameGenerated)
                TheExistingSymbol.TheSymbol.Access = AccessMode.Read;
            else
                TheExistingSymbol.TheSymbol.Access = AccessMode.ReadWrite;

            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Address"];
            if (CurrentNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + TheExistingSymbol.TheSymbol.FullName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                // A missing address is reported, the symbol becomes NotLocated, and its address is
                // set to empty text.
                TheExistingSymbol.TheSymbol.Address.LocatedType = LocatingType.NotLocated;
            }
            else
            {
                LocalSymbolAdress = CurrentNode.InnerText;
            }
            TheExistingSymbol.TheSymbol.Address.NetworkAddress = LocalSymbolAdress;

            // A null comment removes only the project language; any other text replaces it.
            if (TheFutureSymbol.Comment != null)
                TheExistingSymbol.TheSymbol.Comment.SetString(TheFutureSymbol.Comment, _Language);
            else
            {
                TheExistingSymbol.TheSymbol.Comment.RemoveLanguage(_Language);
            }

            CurrentNode = TheFutureSymbol.TheSymbolDefinition.SelectSingleNode("Scope/Value");
            if (CurrentNode != null)
            {
                // Here only scope value 240 suppresses the range; any other scope reads Minimum
                // and Maximum.
                if (CurrentNode.InnerText != "240")
                {
                    // Determine interval
                    CurrentNode = TheFutureSymbol.TheSymbolDefinition["Minimum"];
                    if (CurrentNode != null)
                    {
                        if (Int32.TryParse(CurrentNode.InnerText, out MinimumRange))
                        {
                            if (MinimumRange < 0)
                            {
                                // A negative minimum makes the kind Word, selecting signed bounds
                                // below.
                                LocalDataTypeKind = DataTypeKind.Word;
                            }
                            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Maximum"];
                            if (CurrentNode != null)
                            {
                                if (Int32.TryParse(CurrentNode.InnerText, out MaximumRange))
                                {
                                    Lookforrange = true;
                                }
                                else
                                {
                                    // An unreadable maximum is logged and recorded, and the range
                                    // is cleared further down.
                                    string LocalErrorMessage = "AnalogIO Maximum value not recognized " + LocalSymbolAdress;
                                    LogHelper.Error(LocalErrorMessage);
                                    _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                                }
                            }
                        }
                        else
                        {
                            string LocalErrorMessage = "AnalogIO Minimum value not recognized" + LocalSymbolAdress;
                            LogHelper.Error(LocalErrorMessage);
                            _AssociatedLink.AddDataErrorInfo(DataExchangeErrorCode.FileReadWriteError, LocalErrorMessage);
                        }
                    }
                    else
                    {
                        // Without a Minimum element any old range is dropped.
                        if (TheExistingSymbol.TheSymbol.RangeDefinition.Count > 0)
                            TheExistingSymbol.TheSymbol.RangeDefinition.Clear();
                    }
                }
                else
                {
                    if (TheExistingSymbol.TheSymbol.RangeDefinition.Count > 0)
                        TheExistingSymbol.TheSymbol.RangeDefinition.Clear();
                }
            }
            else
            {
                if (TheExistingSymbol.TheSymbol.RangeDefinition.Count > 0)
                    TheExistingSymbol.TheSymbol.RangeDefinition.Clear();
            }

            // The final kind is written back; for example an input with minimum −10 becomes Word.
            TheExistingSymbol.TheSymbol.DataTypeKind = LocalDataTypeKind;
            // Booleans now show "BOOL" and every other kind "WORD".
            if (LocalDataTypeKind == DataTypeKind.Boolean)
                TheExistingSymbol.TheSymbol.UserVisibleTypeName = "BOOL";
            else
                TheExistingSymbol.TheSymbol.UserVisibleTypeName = "WORD";
            if (Lookforrange == true)
            {
                SimpleRange LocalRange;
                bool Created = false;
                if (TheExistingSymbol.TheSymbol.RangeDefinition.Count > 0)
                {
                    // The first existing range is reused and modified in place; a new one is added
                    // only when the symbol had none.
                    LocalRange = TheExistingSymbol.TheSymbol.RangeDefinition[0] as SimpleRange;
                }
                else
                {
                    LocalRange = new SimpleRange(TheExistingSymbol.TheSymbol.RangeDefinition);
                    Created = true;
                }
                LocalRange.RangeType = RangeSetType.Bounded;
                if (LocalDataTypeKind == DataTypeKind.Word)
                {
                    // Word kinds store Int16 bounds; other kinds store UInt16 bounds, as in
                    // ReadAnalogIO.
                    LocalRange.LowerValue = (Int16)MinimumRange;
                    LocalRange.UpperValue = (Int16)MaximumRange;

                }
                else
                {
                    LocalRange.LowerValue = (UInt16)MinimumRange;
                    LocalRange.UpperValue = (UInt16)MaximumRange;
                }
                LocalRange.Step = 1;
                if (Created == true)
                {
                    TheExistingSymbol.TheSymbol.RangeDefinition.Add(LocalRange);
                }

            }
            else
            {
                // With no usable bounds, any previous range is cleared.
                if (TheExistingSymbol.TheSymbol.RangeDefinition.Count > 0)
                    TheExistingSymbol.TheSymbol.RangeDefinition.Clear();
            }
            // The unit is recomputed from the node, which can also remove it.
            ReadIOUnit(TheFutureSymbol.TheSymbolDefinition, TheExistingSymbol.TheSymbol, LocalSymbolAdress);
            // A generated name gives SystemGenerated and a file name SystemProposed, so the origin
            // can change between imports.
            if (TheFutureSymbol.NameGenerated)
                TheExistingSymbol.TheSymbol.Origin = OriginType.SystemGenerated;
            else
                TheExistingSymbol.TheSymbol.Origin = OriginType.SystemProposed;

            // Analog I/O keep the I/O scan rate.
            TheExistingSymbol.TheSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermNormal;
            TheExistingSymbol.TheSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
            TheExistingSymbol.HasBeenUpdated = true;
        }
        private void UpdateDigitalIO(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol)
        {
            XmlNode CurrentNode;
            Boolean DigitalIOWithNameGenerated = false;

            // Generated-name state decides the origin below.
            DigitalIOWithNameGenerated = TheFutureSymbol.NameGenerated;

            TheExistingSymbol.TheSymbol.GroupOwner = TheFutureSymbol.FutureOwnerGroup;
            // The kind comes from the future entry, which is always Boolean for digital I/O.
            TheExistingSymbol.TheSymbol.DataTypeKind = TheFutureSymbol.SymbolKind;
            TheExistingSymbol.TheSymbol.UserVisibleTypeName = "Digital";
            TheExistingSymbol.TheSymbol.Name = TheFutureSymbol.SymbolName;
            // Inputs are read-only; outputs are writable whether named or not.
            if (TheFutureSymbol.IsInput)
                TheExistingSymbol.TheSymbol.Access = AccessMode.Read;
            else
                TheExistingSymbol.TheSymbol.Access = AccessMode.ReadWrite;
            // A missing address is reported before the address is read from the same node.
            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Address"];
            if (CurrentNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + TheExistingSymbol.TheSymbol.FullName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            TheExistingSymbol.TheSymbol.Address.NetworkAddress = CurrentNode.InnerText;
            // A null comment removes only the project language entry.
            if (TheFutureSymbol.Comment != null)
                TheExistingSymbol.TheSymbol.Comment.SetString(TheFutureSymbol.Comment, _Language);
            else
            {
                TheExistingSymbol.TheSymbol.Comment.RemoveLanguage(_Language);
            }
            TheExistingSymbol.HasBeenUpdated = true;
            // Origin follows whether the name was generated.
            if (DigitalIOWithNameGenerated)
                TheExistingSymbol.TheSymbol.Origin = OriginType.SystemGenerated;
            else
                TheExistingSymbol.TheSymbol.Origin = OriginType.SystemProposed;

            // Digital I/O keep the I/O scan rate.
            TheExistingSymbol.TheSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermNormal;
            TheExistingSymbol.TheSymbol.ValueModificationRate.TimeBase = _IOScanDefaultTime;
        }

        private void UpdateHighSpeedCounter(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol)
        {
            XmlNode CurrentNode;
            string LocalSymbolAdress = "";
            // Starts from the I/O scan time; TimeWindow may replace it.
            UInt32 LocalScanningTime = _IOScanDefaultTime;

            TheExistingSymbol.TheSymbol.GroupOwner = TheFutureSymbol.FutureOwnerGroup;
            // The type is refetched by its fixed ID rather than taken from the future entry.
            DataTypeBase LocalDataType = _ListOfDataTypes.GetByID(_HighSpeedCounterID);
            TheExistingSymbol.TheSymbol.AttachedType = LocalDataType;
            TheExistingSymbol.TheSymbol.Name = TheFutureSymbol.SymbolName;
            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Address"];
            if (CurrentNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + TheExistingSymbol.TheSymbol.FullName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            // The address is converted when IEC compatibility is on.
            if (_EnsureIECAddressCompatible)
                LocalSymbolAdress = ConvertToIECStandardAddress(CurrentNode.InnerText);
            else
                LocalSymbolAdress = CurrentNode.InnerText;
            TheExistingSymbol.TheSymbol.Address.NetworkAddress = LocalSymbolAdress;

            CurrentNode = TheFutureSymbol.TheSymbolDefinition.SelectSingleNode("TimeWindow");
            if (CurrentNode != null)
            {
                // TimeWindow maps to 100 or 1000 as in ReadHighSpeedCounterSymbol; other texts are
                // reported.
                switch (CurrentNode.InnerText)
                {
                    case "OneHundredMilliSeconds":
                        LocalScanningTime = 100;
                        break;
                    case "OneSecond":
                        LocalScanningTime = 1000;
                        break;
                    default:
                        ManageReadInteruptedOnReadError("TimeWindow not recognized " + TheExistingSymbol.TheSymbol.Name, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
                        break;
                }
            }
            // High speed counters use ShortTermNormal with the chosen window.
            TheExistingSymbol.TheSymbol.ValueModificationRate.RateType = ValueModificationRateType.ShortTermNormal;
            TheExistingSymbol.TheSymbol.ValueModificationRate.TimeBase = LocalScanningTime;

            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Comment"];
            if (CurrentNode != null)
            {
                TheExistingSymbol.TheSymbol.Comment.SetMonolanguageString(CurrentNode.InnerText, _Language);
            }
            else
            {
                // A missing Comment element erases every language of the comment.
                TheExistingSymbol.TheSymbol.Comment.DeleteAll();
            }
            TheExistingSymbol.HasBeenUpdated = true;
            // Origin and access come from the collected entry, SystemProposed and ReadWrite.
            TheExistingSymbol.TheSymbol.Origin = TheFutureSymbol.WishedOrigin;
            TheExistingSymbol.TheSymbol.Access = TheFutureSymbol.WishedAccess;
            // Sub-symbol addresses are rebuilt from the instance address, for example "%HSC0" plus
            // ".V".
            if (TheExistingSymbol.TheSymbol.ManageSubElements)
            {
                foreach (FieldSubSymbol LocalSub in TheExistingSymbol.TheSymbol.SubSymbols)
                {
                    string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                    LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSub.Address.NetworkAddress = TheExistingSymbol.TheSymbol.Address.NetworkAddress + FieldName;
                }
            }
        }

        private void UpdateUserFunctionBlock(FutureSymbol TheFutureSymbol, ExistingSymbolListItem TheExistingSymbol)
        {
            // Rewrites an existing user block instance from its collected entry.
            XmlNode CurrentNode;
            string LocalSymbolAdress = "";

            TheExistingSymbol.TheSymbol.GroupOwner = TheFutureSymbol.FutureOwnerGroup;
            // The attached type is the block type resolved during collection, so a block changed
            // by UpdateDataTypes is picked up here.
            TheExistingSymbol.TheSymbol.AttachedType = TheFutureSymbol.AssociatedDataType;
            TheExistingSymbol.TheSymbol.Name = TheFutureSymbol.SymbolName;
            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Address"];
            if (CurrentNode == null)
            {
                //  The address is not present               
                ManageReadInteruptedOnReadError("Address missing for " + TheExistingSymbol.TheSymbol.FullName, ErrorCodes.BadFileFormat, DataExchangeErrorCode.FileReadWriteError);
            }
            // The address is converted when IEC compatibility is on.
            if (_EnsureIECAddressCompatible)
                LocalSymbolAdress = ConvertToIECStandardAddress(CurrentNode.InnerText);
            else
                LocalSymbolAdress = CurrentNode.InnerText;
            TheExistingSymbol.TheSymbol.Address.NetworkAddress = LocalSymbolAdress;

            CurrentNode = TheFutureSymbol.TheSymbolDefinition["Comment"];
            if (CurrentNode != null)
            {
                TheExistingSymbol.TheSymbol.Comment.SetMonolanguageString(CurrentNode.InnerText, _Language);
            }
            else
            {
                // A missing Comment element erases every language of the comment.
                TheExistingSymbol.TheSymbol.Comment.DeleteAll();
            }
            TheExistingSymbol.HasBeenUpdated = true;
            // Origin and access come from the collected entry, SystemProposed and ReadWrite.
            TheExistingSymbol.TheSymbol.Origin = TheFutureSymbol.WishedOrigin;
            TheExistingSymbol.TheSymbol.Access = TheFutureSymbol.WishedAccess;
            if (TheExistingSymbol.TheSymbol.ManageSubElements)
            {
                // Member sub-symbols get the instance address plus each field's unlocated name:
                // "." plus the pin name for pins, the CompiledAddress text for parameters.
                foreach (FieldSubSymbol LocalSub in TheExistingSymbol.TheSymbol.SubSymbols)
                {
                    string FieldName = LocalSub.AttachedToField.Address.UnlocatedAddress.Name;
                    LocalSub.Address.LocatedType = LocatingType.DerivedFromParentGroup;
                    LocalSub.Address.NetworkAddress = TheExistingSymbol.TheSymbol.Address.NetworkAddress + FieldName;
                }
            }
        }
    }
}
