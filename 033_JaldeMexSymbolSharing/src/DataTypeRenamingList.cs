using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    /// <summary>
    /// Groups all source data types that asked for the same name.
    /// </summary>
    internal class RenamingDataTypeItem
    {
        public string CandidateName;
        public List<SourceDataTypeElement> RenamedItems;
    }

    internal class DataTypeRenamingList
    {
        private Dictionary<string, RenamingDataTypeItem> _RenamingList;

        public DataTypeRenamingList()
        {
            _RenamingList = new Dictionary<string, RenamingDataTypeItem>();
        }

        /// <summary>
        /// Key is Parent.FullName + "." + IECName when there is a parent, else just IECName, so
        /// equal names in different groups never collide.
        /// </summary>
        public void AddNew(SourceDataTypeElement AFutureDataType)
        {
            RenamingDataTypeItem AnItem;
            string inMapName = AFutureDataType.IECName;
            if (AFutureDataType.Parent != null)
                inMapName = AFutureDataType.Parent.FullName + "." + inMapName; // Candidate will be added later, if requested

            if (!_RenamingList.TryGetValue(inMapName, out AnItem))
            {
                AnItem = new RenamingDataTypeItem();
                AnItem.CandidateName = AFutureDataType.IECName;
                AnItem.RenamedItems = new List<SourceDataTypeElement>();
                _RenamingList.Add(inMapName, AnItem);
            }
            AnItem.RenamedItems.Add(AFutureDataType);
        }

        /// <summary>
        /// Iterates a copy because ArbitrateNames and RenameCandidate add entries to the dictionary
        /// during the loop.
        /// </summary>
        public void ValidateRenamedDataTypesNames()
        {
            foreach (RenamingDataTypeItem AnItem in new List <RenamingDataTypeItem> (_RenamingList.Values))
            {
                // Only names claimed more than once need arbitration.
                if (AnItem.RenamedItems.Count > 1)
                {
                    ArbitrateNames(AnItem);
                }
            }
        }

        /// <summary>
        /// Leaves one type with its name: first one whose name was never changed, else one whose
        /// TIAName contains a space, and renames the rest.
        /// </summary>
        private void ArbitrateNames(RenamingDataTypeItem ARenamingItem)
        {
            // 1. Look for a correct candidate, which has not been previously renamed, so no modification of the original name
            SourceDataTypeElement LeadingSymbol = null;
            foreach (SourceDataTypeElement RenamedCandidate in ARenamingItem.RenamedItems)
            {
                if (!RenamedCandidate.OriginalNameChanged)
                {
                    LeadingSymbol = RenamedCandidate;
                    break;
                }
            }
            if (LeadingSymbol != null)
                ARenamingItem.RenamedItems.Remove(LeadingSymbol);

            // Shared counter for the whole group, so suffixes run _1, _2, ... without repeats.
            uint RenamingCpt = 0;

            // 2. Then check for candidates with a name with blank spaces, this is probably because of a previous choice
            foreach (SourceDataTypeElement RenamedCandidate in ARenamingItem.RenamedItems)
            {
                if (LeadingSymbol == null && RenamedCandidate.TIAName.Contains(" "))
                {
                    // This candidate keeps the name; it is only taken out of the remaining
                    // list so step 3 does not rename it.
                    LeadingSymbol = RenamedCandidate;
                    break;
                }
            }
            // If step 2 found nothing, LeadingSymbol still points at the step 1 element, already
            // removed, so Remove is a no-op.
            if (LeadingSymbol != null)
                ARenamingItem.RenamedItems.Remove(LeadingSymbol);

            // 3. Then rename all the left symbols
            foreach (SourceDataTypeElement RenamedCandidate in ARenamingItem.RenamedItems)
            {
                RenameCandidate(RenamedCandidate, ref RenamingCpt);
            }
        }

        /// <summary>
        /// Appends the next counter value: IECName "Motor" with counter at 0 becomes "Motor_1",
        /// then the key is recorded so later renames see it as taken.
        /// </summary>
        public void RenameCandidate(SourceDataTypeElement AFutureDataType, ref uint RenamingCpt)
        {
            string name = AFutureDataType.IECName + "_" + (++RenamingCpt).ToString(); // RenamingCpt ensures no name conflict will occur
            string inMapName = name;
            if (AFutureDataType.Parent != null)
                inMapName = AFutureDataType.Parent.FullName + "." + inMapName; // Candidate will be added later, if requested
            RenamingDataTypeItem AnItem = null;
            // When "Motor_1" is already a key, takes "Motor_2" instead and marks Renamed; the
            // second name is not checked again or recorded.
            if (_RenamingList.TryGetValue(inMapName, out AnItem))
            {
                // Please Note: this case should happen very rarely, since the renaming list is always checked for conflict, because old names may be used by previously rename candidate
                // The second check there is purely for security reason. 
                name = AFutureDataType.IECName + "_" + (++RenamingCpt).ToString();
                AFutureDataType.Renamed = true;
            }
            else
            {
                AnItem = new RenamingDataTypeItem();
                AnItem.CandidateName = inMapName;
                AnItem.RenamedItems = new List<SourceDataTypeElement>();
                _RenamingList.Add(inMapName, AnItem);
            }
            AFutureDataType.Renamed = true;
            // Overwrites IECName, so TIAName follows unless one was set explicitly.
            AFutureDataType.IECName = name;
        }

        public void Clear()
        {
            _RenamingList.Clear();
        }
    }
}
