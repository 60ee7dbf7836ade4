/*
 * Gives the engine and format modules write access to a link that ISymbolsLink shows read-only.
 * IModuleExtension holds its link through this type as AssociatedLink, so a module can set dates,
 * connection and source container, look up items by ID, clear modified flags, report data errors
 * and run code on the thread that created the link.
 */
using System;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Implemented internal link access as fully access to publish from Connections elements
    /// </summary>
    public interface IInternalSymbolsLink : ISymbolsLink
    {
        // Publish only properties
        string Manufacturer { get; set; }
        /// <summary>
        /// ISymbolsLink exposes these four only as getters; the setters here let the module fill
        /// them in.
        /// </summary>
        DateTime SourceFileDate { get; set; }
        DateTime LastUpdateDate { get; set; }
        IConnectionTo Connection { get; set; }
        SymbolsContainerIdentifier SourceSymbolContainer { get; set;}
        bool IsPublisher { get; }
        bool AreEventsThreadSafe { get; }
        /// <summary>
        /// IntensiveLogLevel is a flags enum, so levels combine bitwise; Standard is zero and so is
        /// part of every value.
        /// </summary>
        IntensiveLogLevel ModuleLogLevel { get; }
        // Behaviour modification
        DataTypesGroup GetDataTypesGroupByID(string WithTheID);
        DataTypeBase GetDataTypeByID(string WithTheID);
        FieldListItem GetDataTypeSubItemByID(string WithTheID);
        ArrayDimension GetArrayDimensionByID(string WithTheID);
        SymbolsGroup GetSymbolsGroupByID(string WithTheID);
        Symbol GetSymbolByID(string WithTheID);
        SymbolsGroup GetSymbolsGroupByName(string WithGroupName);
        void ResetAllModifiedFlag();
        void ResetSymbolsListItemModifiedFlag(IItemCommonProperties TheItem);
        void ResetDataTypeListItemModifiedFlag(IItemCommonProperties TheItem);
        void InvalidateModule();
        // Update process support 
        void LinkRestoreStart();
        void LinkRestoreCompleted();
        void LinkRestoreBeforeAddingLink();
        // For error handling
        void AddDataErrorInfo(DataExchangeErrorCode WithErrorCode, string Message);
        // For serial information resolve
        void RetriveSymbolsContainersAndSelectFromSerial(string SerialInfo);

        // To access the module extension    
        object InvokeCodeInLinkCreatorThread(Delegate MethodToCall, params object[] MethodArguments);
    }
}
