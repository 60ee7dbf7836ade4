using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldeMex.SymbolSharing
{
    class RenamingSymbolItem
    {
        public string CandidateName;
        public List<FutureSymbol> RenamedItems;
    }

    /// <summary>
    /// Groups symbols that asked for the same name within one container.
    /// </summary>
    internal class SymbolRenamingList
    {
        private Dictionary<string, RenamingSymbolItem> _RenamingList;

        public SymbolRenamingList()
        {
            _RenamingList = new Dictionary<string, RenamingSymbolItem>();
        }

        /// <summary>
        /// Parent must not be null: the key always starts with Parent.FullName.
        /// </summary>
        public void AddNew(FutureSymbol AFutureSymbol)
        {
            RenamingSymbolItem AnItem;
            // There's no point to check two symbols in different containers can take the same name
            // Then don't check for renamed name in new container, when renaming is required
            string inMapName = AFutureSymbol.Parent.FullName + "." + AFutureSymbol.IECName; // Candidate will be added later, if requested
            if (!_RenamingList.TryGetValue(inMapName, out AnItem))
            {
                AnItem = new RenamingSymbolItem();
                AnItem.CandidateName = AFutureSymbol.IECName;
                AnItem.RenamedItems = new List<FutureSymbol>();
                _RenamingList.Add(inMapName, AnItem);
            }
            AnItem.RenamedItems.Add(AFutureSymbol);
        }

        /// <summary>
        /// Iterates a copy because renaming adds dictionary entries during the loop.
        /// </summary>
        public void ValidateRenamedSymbolsNames()
        {
            foreach (RenamingSymbolItem AnItem in new List<RenamingSymbolItem>(_RenamingList.Values))
            {
                if (AnItem.RenamedItems.Count > 1)
                {
                    ArbitrateNames(AnItem);
                }
            }
        }

        /// <summary>
        /// Same arbitration as for data types: keep one unchanged name, then one name with a space,
        /// number the rest.
        /// </summary>
        private void ArbitrateNames(RenamingSymbolItem ARenamingItem)
        {
            // 1. Look for a correct candidate, which has not been previously renamed, so no modification of the original name
            FutureSymbol LeadingSymbol = null;
            foreach (FutureSymbol RenamedCandidate in ARenamingItem.RenamedItems)
            {
                if (!RenamedCandidate.OriginalNameChanged)
                {
                    LeadingSymbol = RenamedCandidate;
                    break;
                }
            }
            if (LeadingSymbol != null)
                ARenamingItem.RenamedItems.Remove(LeadingSymbol);

            uint RenamingCpt = 0;

            // 2. Then check for candidates with a name with blank spaces, this is probably because of a previous choice
            foreach (FutureSymbol RenamedCandidate in ARenamingItem.RenamedItems)
            {
                // TIAName falls back to IECName, so a source name with a space also matches here.
                if (LeadingSymbol == null && RenamedCandidate.TIAName.Contains(" "))
                {
                    LeadingSymbol = RenamedCandidate;
                    break;
                }
            }
            if (LeadingSymbol != null)
                ARenamingItem.RenamedItems.Remove(LeadingSymbol);

            // 3. Then rename all the left symbols
            foreach (FutureSymbol RenamedCandidate in ARenamingItem.RenamedItems)
            {
                RenameCandidate(RenamedCandidate, ref RenamingCpt);
            }
        }

        /// <summary>
        /// Name gets the next counter suffix; e.g. "Valve" becomes "Valve_1", recorded under
        /// Parent.FullName + ".Valve_1".
        /// </summary>
        public void RenameCandidate(FutureSymbol AFutureSymbol, ref uint RenamingCpt)
        {
            string name = AFutureSymbol.IECName + "_" + (++RenamingCpt).ToString(); // RenamingCpt ensures no name conflict will occur
            string inMapName = AFutureSymbol.Parent.FullName + "." + name; // Candidate will be added later, if requested
            RenamingSymbolItem AnItem = null;
            // On a key clash the counter advances once more and Renamed is set; the new name is
            // not recorded.
            if (_RenamingList.TryGetValue(inMapName, out AnItem))
            {
                // Please Note: this case should happen very rarely, since the renaming list is always checked for conflict, because old names may be used by previously rename candidate
                // The second check there is purely for security reason. 
                name = AFutureSymbol.IECName + "_" + (++RenamingCpt).ToString();
                AFutureSymbol.Renamed = true;
            }
            else
            {
                AnItem = new RenamingSymbolItem();
                AnItem.CandidateName = inMapName;
                AnItem.RenamedItems = new List<FutureSymbol>();
                _RenamingList.Add(inMapName, AnItem);
            }
            AFutureSymbol.Renamed = true;
            AFutureSymbol.IECName = name;
        }

        public void Clear()
        {
            _RenamingList.Clear();
        }
    }
}
