/*
 * Builds a lookup of screen, content and folder metadata keyed by Guid from a folder tree on disk.
 * The tree shape comes from Hierarchy.dat in the root folder. Each node's data comes from
 * Metadata.dat in a subfolder named after its ObjectId, and the presence of Folder.dat marks the
 * node as a folder. The recursive walk links parents and children, adds a generated master screen
 * to each screen folder and stops at a depth limit for each root type. EnumerateAllChildren later
 * flattens a loaded folder depth-first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bellero.Shared;
using Bellero.Shared.Serialization;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign {
    /// <summary>
    /// Loads the screen objects info from the metadata files.
    /// </summary>
    public static class ScreenObjectInfoLoader {
        /// <summary>
        /// Screen folders are created only at depths 0 and 1, and content folders only at depth 0,
        /// because the switch in LoadItems compares with "&lt;".
        /// </summary>
        private const int FolderMaxDepth = 2;
        private const int ContentFolderMaxDepth = 1;
        internal const string DefaultFolderDatFileName = "Folder.dat";
        internal const string DefaultMetaDataFileName = "Metadata.dat";
        internal const string MasterScreen = "MasterScreen";

        /// <summary>
        /// Loads the screen objects as objects.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        /// <param name="rootFolderType">The root folder type.</param>
        /// <returns></returns>
        public static Dictionary<Guid, UniqueObjectInfoBase> LoadItemsFromMetaData(string rootFolder, NavigationRootFolderType rootFolderType) {
            if (rootFolder == null) {
                throw Exceptions.ArgumentNull(nameof(rootFolder));
            }

            var allNavigationItems = new Dictionary<Guid, UniqueObjectInfoBase>();
            // Hierarchy.dat holds only the tree of object ids; the metadata of each item is read
            // separately.
            string filePath = Path.Combine(rootFolder, "Hierarchy.dat");

            if (!File.Exists(filePath)) {
                return allNavigationItems; // Returning empty dictionary to avoid further null checks.
            }

            var hierarchies = Serializer.DeserializeFromFile<List<Hierarchy>>(filePath);
            // The walk starts at depth 0 with no parent folder, so top-level items get a null
            // parent.
            LoadItems(rootFolder, 0, null, rootFolderType, allNavigationItems, hierarchies);

            return allNavigationItems;
        }

        /// <summary>
        /// Recursive method to load screen objects - (Folder/Screen/Content).
        /// </summary>
        /// <param name="parentPath">The parent path.</param>
        /// <param name="currentDepth">The current folder depth.</param>
        /// <param name="parentFolder">The parent folder.</param>
        /// <param name="rootFolderType">The root folder type.</param>
        /// <param name="allNavigationItems">All navigation items.</param>
        /// <param name="hierarchies">The Hierarchy instances.</param>
        private static void LoadItems(string parentPath, int currentDepth, INavigationFolderObjectInfo parentFolder, NavigationRootFolderType rootFolderType, Dictionary<Guid, UniqueObjectInfoBase> allNavigationItems, IList<Hierarchy> hierarchies) {
            // Recursion is only entered for folders that were created, so the depth limits in the
            // switch usually stop the walk before this check does.
            if (!CanLoad(currentDepth, rootFolderType)) {
                return;
            }

            foreach (var navigationItem in hierarchies) {
                int depthLevel = currentDepth; // Store the current depth before folder check to avoid more depth nesting after master screen.
                // Recursion passes the same parentPath, so every item folder, nested or not, is
                // looked up directly under the root folder.
                var navigationItemPath = Path.Combine(parentPath, navigationItem.ObjectId.ToString());
                var navigationMetaDataFilePath = Path.Combine(navigationItemPath, DefaultMetaDataFileName);
                var navigationFolderDatFilePath = Path.Combine(navigationItemPath, DefaultFolderDatFileName);

                // Folder.dat only marks the node as a folder; the folder's data is still read from
                // Metadata.dat.
                if (File.Exists(navigationFolderDatFilePath)) {
                    UniqueObjectInfoBase navigationFolderInfo = null;
                    switch (rootFolderType) {
                        // A folder past its depth limit matches no case, leaving
                        // navigationFolderInfo null. The folder and all its children are then left
                        // out, for example a screen folder at depth 2.
                        case NavigationRootFolderType.Content when depthLevel < ContentFolderMaxDepth:
                            // Content folders are added to the lookup but are not linked to a
                            // parent folder.
                            navigationFolderInfo = Serializer.DeserializeFromFile<ContentFolderInfo>(navigationMetaDataFilePath);
                            navigationFolderInfo.UniqueId = navigationItem.ObjectId;
                            // Dictionary.Add throws ArgumentException if the same Guid appears
                            // twice in the tree.
                            allNavigationItems.Add(navigationFolderInfo.UniqueId, navigationFolderInfo);
                            break;
                        case NavigationRootFolderType.Screen when depthLevel < FolderMaxDepth:
                            var screnFolderInfo = Serializer.DeserializeFromFile<ScreenFolderInfo>(navigationMetaDataFilePath);
                            screnFolderInfo.UniqueId = navigationItem.ObjectId;

                            screnFolderInfo.SetParentFolder(parentFolder);
                            parentFolder?.Add(screnFolderInfo);

                            allNavigationItems.Add(screnFolderInfo.UniqueId, screnFolderInfo);

                            // Each screen folder gets a generated master screen whose id is the
                            // folder's MasterScreenId. It is added before the folder's own
                            // children are loaded.
                            var screenMaster = new ScreenInfo {
                                UniqueId = screnFolderInfo.MasterScreenId,
                                Name = MasterScreen,
                                ObjectType = ObjectType.MasterScreen,
                                Order = 0,
                                Parent = screnFolderInfo
                            };

                            screnFolderInfo.Add(screenMaster);
                            // If the MasterScreenId equals any other loaded id, this Add throws as
                            // well.
                            allNavigationItems.Add(screenMaster.UniqueId, screenMaster);
                            navigationFolderInfo = screnFolderInfo;
                            break;
                    }

                    // A folder node whose children list is null simply has no descendants.
                    if (navigationItem.Children != null && navigationFolderInfo != null) {
                        LoadItems(parentPath, depthLevel + 1, (INavigationFolderObjectInfo)navigationFolderInfo, rootFolderType, allNavigationItems, navigationItem.Children);
                    }
                }
                else {
                    // Any root type other than Screen reads leaf items as content; only
                    // Screen reads them as screens.
                    var navigationObjectInfo = rootFolderType != NavigationRootFolderType.Screen ? (UniqueObjectInfoBase)Serializer.DeserializeFromFile<ContentInfo>(navigationMetaDataFilePath) :
                                               Serializer.DeserializeFromFile<ScreenInfo>(navigationMetaDataFilePath);

                    // The id comes from the hierarchy entry, not from the metadata file, so the
                    // folder name and the key always match.
                    navigationObjectInfo.UniqueId = navigationItem.ObjectId;
                    navigationObjectInfo.SetParentFolder(parentFolder);
                    parentFolder?.Add(navigationObjectInfo);
                    allNavigationItems.Add(navigationObjectInfo.UniqueId, navigationObjectInfo);
                }
            }
        }

        // Check whether specified folder depth is reached based on root folder type.
        private static bool CanLoad(int currentDepth, NavigationRootFolderType rootFolderType) {
            switch (rootFolderType) {
                // A depth greater than the limit stops loading; root types other than Content and
                // Screen have no depth limit.
                case NavigationRootFolderType.Content when currentDepth > ContentFolderMaxDepth:
                case NavigationRootFolderType.Screen when currentDepth > FolderMaxDepth:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Enumerates all child screen and folder recursively to get child screens with all its descendants 
        /// </summary>
        /// <param name="navigationFolderInfo">The <see cref="INavigationFolderObjectInfo"/> instance.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="navigationFolderInfo"/> is <see langword="null" />
        /// </exception>
        internal static IEnumerable<UniqueObjectInfoBase> EnumerateAllChildren(this INavigationFolderObjectInfo navigationFolderInfo) {
            // Because this is an iterator, the null check runs on the first MoveNext and not when
            // the method is called.
            EnumerateAllChildrenCheck(navigationFolderInfo);
            foreach (var child in navigationFolderInfo.GetChildrenObjects()) {
                // The tree is walked depth-first, each folder before its descendants. A master
                // screen is a ScreenInfo, so it is yielded like any other screen.
                switch (child) {
                    case ScreenInfo screenInfo:
                        yield return screenInfo;
                        break;
                    case ContentInfo contentInfo:
                        yield return contentInfo;
                        break;
                    case ScreenFolderInfo childFolder:
                        yield return childFolder;
                        // Nested folders are walked recursively, so a nested child is yielded once
                        // for each level of depth.
                        foreach (var screenInfo in EnumerateAllChildren(childFolder)) {
                            yield return screenInfo;
                        }
                        break;
                    // Any child that is not a screen, content item or screen folder stops the
                    // enumeration with InvalidOperationException.
                    default:
                        throw Exceptions.InvalidOperation("INavigationFolderObjectInfo supports Screen/Content/Folder/MasterScreen child only");
                }
            }
        }

        private static void EnumerateAllChildrenCheck(INavigationFolderObjectInfo navigationFolderInfo) {
            if (navigationFolderInfo is null) {
                throw new ArgumentNullException(nameof(navigationFolderInfo));
            }
        }
    }
}
