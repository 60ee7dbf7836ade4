/*
 * Keeps a most-recent-first list of strings in memory and mirrors it to a text file, one item per
 * line, in a folder under the user's application data directory. The constructor builds the file
 * path, creating the folder if needed, and loads any existing lines. AddRecentItem and RemoveItem
 * both go through UpdateCache, which edits the list and then rewrites the whole file.
 * GetRecentItems returns the live list itself, not a copy.
 */
using MELSALIO.Swf.Infrastructure.Contracts;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;

namespace MELSALIO.Swf.Infrastructure.Services.Caching
{
    [Export(typeof(ICachingService))]
    public class CachingService : ICachingService, IInfrastructureService
    {
        #region Fields
        private const string recentSources = "RecentSources.txt";
        private const string toolName = "T2T";
        private string fileName;
        private List<string> keyItems;
        #endregion Fields

        #region Constructor
        public CachingService()
        {
            keyItems = new List<string>();
            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            var path = Path.Combine(appDataDir, toolName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            fileName = Path.Combine(path, recentSources);
            ReadItems();
        }
        #endregion Constructor
        #region Methods
        /// <summary>
        /// Any exception is swallowed, so a missing or unreadable file leaves the list empty.
        /// </summary>
        private void ReadItems()
        {
            try
            {
                keyItems?.Clear();
                using (StreamReader sr = new StreamReader(fileName))
                {
                    string recordLine;
                    while ((recordLine = sr.ReadLine()) != null)
                    {
                        keyItems?.Add(recordLine);
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        public bool AddRecentItem(string element)
        {
            try
            {
                return UpdateCache(element, false);
                
            }
            catch
            {
                return false;
            }
        }

        public bool RemoveItem(string element)
        {
            try
            {
                return UpdateCache(element, true);

            }
            catch
            {
                return false;
            }
        }

        private bool UpdateCache(string element, bool isRemoveItem)
        {
            // Removing before inserting keeps each string at most once, so adding an existing item
            // moves it to the front: [b, a] plus a gives [a, b].
            if(keyItems.Contains(element))
            {
                keyItems.Remove(element);
            }
            if (!isRemoveItem)
            {
                keyItems.Insert(0, element);
            }

            // The file is overwritten with the full list. A write failure reaches the callers'
            // catch blocks, which return false, but the in-memory list has already been changed by
            // then.
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                foreach (var item in keyItems)
                {
                    sw.WriteLine(item);
                }                
                sw.Flush();
            }
            return true;
        }
        public IEnumerable<string> GetRecentItems()
        {
            return keyItems;
        }

        #endregion Methods
    }
}
