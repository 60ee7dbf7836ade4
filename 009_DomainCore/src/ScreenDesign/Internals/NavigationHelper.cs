/*
 * Builds file-system paths and serializable trees for navigation screens, contents and their
 * folders, and creates or converts the info objects that describe them. GetPath places an object
 * under a root (the project temp path by default) in a "Screens" or "Contents" subfolder named by
 * a UniqueId; a master screen uses its parent folder's id instead of its own. GetHierarchy and
 * GetHierarchyForFolder walk folder children recursively into Hierarchy nodes, and one pair of
 * overloads keeps only ids in a backup selection. SaveHierarchyAsync and SaveObjectInfoToMetadata
 * write those trees and single infos to .dat files through Serializer. The Create methods give
 * each new info a fresh Guid, while the clone and convert methods keep the source UniqueId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Bellero.Shared;
using Bellero.Shared.Extensions;
using Bellero.Shared.Serialization;

using Domain.Core.Common;

namespace Domain.Core.ScreenDesign.Internals
{
    /// <summary>
    /// Must stay a non-nested, non-generic static class because it declares the GetPath extension
    /// methods.
    /// </summary>
    internal static class NavigationHelper
    {
        #region Private Fields

        /// <summary>
        /// Relative to the application base directory.
        /// </summary>
        private static readonly string NavigationTemplatesPath = Path.Combine("BelleroData", "NavigationTemplates");

        #endregion

        #region Methods

        /// <summary>
        /// Builds BaseDirectory/BelleroData/NavigationTemplates/&lt;name&gt;.dat, mapping each
        /// navigation type to its matching "WithNoChildren" template; for example, Slide gives
        /// ...\NavigationTemplates\SlideWithNoChildren.dat. A navigation type outside the four
        /// cases leaves templatePath as the bare templates directory with no file name.
        /// </summary>
        internal static string GetTemplatePath(NavigationType navigationType)
        {
            var templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NavigationTemplatesPath);
            switch (navigationType)
            {
                case NavigationType.Left:
                    // Enum.GetName returns the member's identifier, so renaming a FolderTemplate
                    // member changes which file name is looked up.
                    templatePath = Path.Combine(templatePath, Enum.GetName(typeof(FolderTemplate), FolderTemplate.LeftWithNoChildren) + ".dat");
                    break;
                case NavigationType.Slide:
                    templatePath = Path.Combine(templatePath, Enum.GetName(typeof(FolderTemplate), FolderTemplate.SlideWithNoChildren) + ".dat");
                    break;
                case NavigationType.Icon:
                    templatePath = Path.Combine(templatePath, Enum.GetName(typeof(FolderTemplate), FolderTemplate.IconWithNoChildren) + ".dat");
                    break;
                case NavigationType.Blank:
                    templatePath = Path.Combine(templatePath, Enum.GetName(typeof(FolderTemplate), FolderTemplate.BlankWithNoChildren) + ".dat");
                    break;
            }

            return templatePath;
        }

        /// <summary>
        /// Uses ProjectTempPath as the root. The service is checked first so that a null service
        /// raises a named ArgumentNullException instead of failing when the property is read.
        /// </summary>
        internal static string GetPath<T>(this T objectInfo, IAppEnvService appEnvService) where T : UniqueObjectInfoBase
        {
            if (appEnvService == null)
            {
                throw new ArgumentNullException("appEnvService");
            }

            return objectInfo.GetPath(appEnvService.ProjectTempPath);
        }

        /// <summary>
        /// The result is rootPath/Screens/&lt;id&gt; or rootPath/Contents/&lt;id&gt;. For example,
        /// a screen with UniqueId g under root R gives R\Screens\g, and a master screen whose
        /// parent folder is f gives R\Screens\f, because MasterScreen is not a content type.
        /// </summary>
        internal static string GetPath<T>(this T objectInfo, string rootPath) where T : UniqueObjectInfoBase
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException("objectInfo");
            }

            if (rootPath == null)
            {
                throw new ArgumentNullException("rootPath");
            }

            // Contents and content folders go under "Contents"; every other object type goes under
            // "Screens".
            string rootFolder = Path.Combine(rootPath, (objectInfo.ObjectType == ObjectType.Content || objectInfo.ObjectType == ObjectType.ContentFolder ? "Contents" : "Screens"));
            if (string.IsNullOrEmpty(rootFolder))
            {
                throw Exceptions.InvalidOperation("Root Folder Path cannot be empty");
            }

            return Path.Combine(rootFolder, GetObjectInfoPath(objectInfo));
        }

        private static string GetObjectInfoPath(UniqueObjectInfoBase screenObjectInfo)
        {
            // A master screen has no folder of its own and is stored in its parent folder's
            // folder, named by the parent's UniqueId.
            if (screenObjectInfo.ObjectType != ObjectType.MasterScreen)
            {
                return screenObjectInfo.UniqueId.ToString();
            }

            // The master screen's own UniqueId never appears in the path, so every master screen
            // in the same folder resolves to the same directory.
            var parentFolder = screenObjectInfo.GetParentFolder();
            return parentFolder.UniqueId.ToString();
        }

        /// <summary>
        /// Unlike GetPath, the caller supplies the subfolder name and nothing is null-checked. Pass
        /// "Screens" or "Contents" to match the folders that GetPath and SaveHierarchyAsync use.
        /// </summary>
        internal static string GetRootFolderPath(IAppEnvService appEnvService, string screenOrContent)
        {
            return Path.Combine(appEnvService.ProjectTempPath, screenOrContent);
        }

        /// <summary>
        /// Screens and contents become leaf nodes and folders are walked recursively. Master screens
        /// and other object types give null, so callers must handle a null result.
        /// </summary>
        internal static Hierarchy GetHierarchy(UniqueObjectInfoBase objectInfo, ICollection<Guid> allObjectIdsForBackup)
        {
            // The backup filter is applied only to a folder's children, never to objectInfo
            // itself. The starting screen, content or folder is therefore returned even if its id
            // is not in allObjectIdsForBackup.
            Hierarchy hierarchy;
            switch (objectInfo)
            {
                case null:
                    throw new ArgumentNullException("objectInfo");
                // The folder pattern is tested before ObjectType, so any
                // INavigationFolderObjectInfo is walked whatever its ObjectType says.
                case INavigationFolderObjectInfo navigationFolderObjectInfo:
                    hierarchy = GetHierarchyForFolder(navigationFolderObjectInfo, allObjectIdsForBackup);
                    break;
                default:
                    switch (objectInfo.ObjectType)
                    {
                        case ObjectType.Screen:
                            hierarchy = new Hierarchy { ObjectId = objectInfo.UniqueId };
                            break;
                        case ObjectType.Content:
                            hierarchy = new Hierarchy { ObjectId = objectInfo.UniqueId };
                            break;
                        case ObjectType.MasterScreen:
                            hierarchy = null;
                            break;
                        default:
                            hierarchy = null;
                            break;
                    }

                    break;
            }

            return hierarchy;
        }

        /// <summary>
        /// A child folder that is not selected is skipped together with its whole subtree, even
        /// when some of its descendants are selected. Every folder node gets a new, possibly empty,
        /// Children list, while leaf nodes are created with only ObjectId set.
        /// </summary>
        internal static Hierarchy GetHierarchyForFolder(INavigationFolderObjectInfo navigationFolderObjectInfo, ICollection<Guid> allObjectIdsForBackup)
        {
            // must be folder
            var hierarchy = new Hierarchy { ObjectId = navigationFolderObjectInfo.UniqueId, Children = new List<Hierarchy>() };
            foreach (var childInfo in navigationFolderObjectInfo.GetChildrenObjects())
            {
                // Determine we only have the selected Hierarchy Objects,
                // i.e. Screen or Content objects selected by user while screen/content backup
                if (!allObjectIdsForBackup.Contains(childInfo.UniqueId))
                {
                    continue;
                }

                // Selected folders are recursed into and other selected children become leaves.
                // Master screens are left out even when their id is in the selection.
                if (childInfo is INavigationFolderObjectInfo navigationFolder)
                {
                    hierarchy.Children.Add(GetHierarchyForFolder(navigationFolder, allObjectIdsForBackup));
                }
                else if (childInfo.ObjectType != ObjectType.MasterScreen)
                {
                    hierarchy.Children.Add(new Hierarchy { ObjectId = childInfo.UniqueId });
                }
            }

            return hierarchy;
        }

        /// <summary>
        /// Same shape as the filtered overload but keeps every child at every depth. For example, a
        /// folder holding a screen, a master screen and a subfolder with one content gives a root
        /// with two children: the screen leaf and a subfolder node with one leaf.
        /// </summary>
        internal static Hierarchy GetHierarchy(UniqueObjectInfoBase objectInfo)
        {
            Hierarchy hierarchy;
            switch (objectInfo)
            {
                case null:
                    throw new ArgumentNullException("objectInfo");
                case INavigationFolderObjectInfo navigationFolderObjectInfo:
                    hierarchy = GetHierarchyForFolder(navigationFolderObjectInfo);
                    break;
                default:
                    switch (objectInfo.ObjectType)
                    {
                        case ObjectType.Screen:
                            hierarchy = new Hierarchy { ObjectId = objectInfo.UniqueId };
                            break;
                        case ObjectType.Content:
                            hierarchy = new Hierarchy { ObjectId = objectInfo.UniqueId };
                            break;
                        case ObjectType.MasterScreen:
                            hierarchy = null;
                            break;
                        default:
                            hierarchy = null;
                            break;
                    }

                    break;
            }

            return hierarchy;
        }

        internal static Hierarchy GetHierarchyForFolder(INavigationFolderObjectInfo navigationFolderObjectInfo)
        {
            // must be folder
            var hierarchy = new Hierarchy { ObjectId = navigationFolderObjectInfo.UniqueId, Children = new List<Hierarchy>() };
            foreach (var childInfo in navigationFolderObjectInfo.GetChildrenObjects())
            {
                if (childInfo is INavigationFolderObjectInfo navigationFolderInfo)
                {
                    hierarchy.Children.Add(GetHierarchyForFolder(navigationFolderInfo));
                }
                else
                {
                    if (childInfo.ObjectType != ObjectType.MasterScreen)
                    {
                        hierarchy.Children.Add(new Hierarchy { ObjectId = childInfo.UniqueId });
                    }
                }
            }

            return hierarchy;
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Cancellation is checked once before
        /// writing, not during serialization. The file name is fixed, so each save to the same
        /// folder targets the same Metadata.dat.
        /// </summary>
        internal static Task<bool> SaveObjectInfoToMetadata(string saveFolderPath, UniqueObjectInfoBase objectInfo, CancellationToken cancellationToken = default)
        {
            // Null objects and master screens are not saved and return false, so callers can tell
            // nothing was written.
            if (objectInfo == null || objectInfo.ObjectType == ObjectType.MasterScreen)
            {
                return Task.FromResult(false);
            }

            cancellationToken.ThrowIfCancellationRequested();
            string path = Path.Combine(saveFolderPath, "Metadata.dat");
            Serializer.SerializeToFile(objectInfo, path, false, false);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Writes the whole list of top-level hierarchies to one file. Any rootFolderType other
        /// than Screen goes to Contents/Hierarchy.dat. The method completes synchronously, checks
        /// cancellation only before writing, and returns true whenever serialization does not
        /// throw.
        /// </summary>
        internal static Task<bool> SaveHierarchyAsync(string rootFolder, NavigationRootFolderType rootFolderType, ICollection<Hierarchy> hierarchies, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string path = Path.Combine(rootFolder, rootFolderType == NavigationRootFolderType.Screen ? "Screens" : "Contents", "Hierarchy.dat");
            Serializer.SerializeToFile(hierarchies, path, false, true);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Each call makes a new Guid, so two folders created with the same id and name still get
        /// different UniqueIds. ObjectType, Order and the master or initial screen ids are not set
        /// here.
        /// </summary>
        internal static ScreenFolderInfo CreateNavigationFolderInfo(NavigationType navigationType, int id, string name)
        {
            var screenFolderInfo = new ScreenFolderInfo();
            screenFolderInfo.UniqueId = Guid.NewGuid();
            screenFolderInfo.NavigationType = navigationType;
            screenFolderInfo.Id = id;
            screenFolderInfo.Name = name;
            return screenFolderInfo;
        }

        /// <summary>
        /// Only a fresh UniqueId and Name are set; Order and every other property keep the
        /// ContentFolderInfo defaults.
        /// </summary>
        internal static ContentFolderInfo CreateContentFolder(string name)
        {
            var contentFolderInfo = new ContentFolderInfo();
            contentFolderInfo.UniqueId = Guid.NewGuid();
            contentFolderInfo.Name = name;
            return contentFolderInfo;
        }

        /// <summary>
        /// Copies the folder's own settings and keeps its UniqueId, so the result names the same
        /// object but has no children. Any other INavigationFolderObjectInfo implementation throws
        /// NotSupported.
        /// </summary>
        internal static UniqueObjectInfoBase CloneFolderWithoutChildren(INavigationFolderObjectInfo sourceFolderInfo)
        {
            switch (sourceFolderInfo)
            {
                case ScreenFolderInfo screenFolderObjectInfo:
                    return new ScreenFolderInfo { Name = screenFolderObjectInfo.Name, Order = screenFolderObjectInfo.Order, UniqueId = screenFolderObjectInfo.UniqueId, Id = screenFolderObjectInfo.Id, NavigationType = screenFolderObjectInfo.NavigationType, MasterScreenId = screenFolderObjectInfo.MasterScreenId, InitialScreenId = screenFolderObjectInfo.InitialScreenId };

                case ContentFolderInfo screenFolderObjectInfo:
                    // A content folder copy carries only Name, Order and UniqueId.
                    return new ContentFolderInfo { Name = screenFolderObjectInfo.Name, Order = screenFolderObjectInfo.Order, UniqueId = screenFolderObjectInfo.UniqueId };

                default:
                    throw Exceptions.NotSupported("Only Screen and Content folder type supported");
            }
        }

        /// <summary>
        /// Keeps UniqueId, Id, Name, Order and LayoutType. ObjectType is not assigned on the
        /// ContentInfo, unlike the reverse conversion, which sets Screen explicitly.
        /// </summary>
        internal static ContentInfo ConvertScreenInfoToContentInfo(ScreenInfo screenInfo)
        {
            return new ContentInfo { Name = screenInfo.Name, Order = screenInfo.Order, UniqueId = screenInfo.UniqueId, Id = screenInfo.Id, LayoutType = screenInfo.LayoutType };
        }

        internal static ScreenInfo ConvertContentInfoToScreenInfo(ContentInfo contentInfo)
        {
            return new ScreenInfo { ObjectType = ObjectType.Screen, Name = contentInfo.Name, Order = contentInfo.Order, UniqueId = contentInfo.UniqueId, Id = contentInfo.Id, LayoutType = contentInfo.LayoutType };
        }

        /// <summary>
        /// The caller chooses ObjectType, so the same builder serves any screen-like object type.
        /// Name and Order are left unset.
        /// </summary>
        internal static ScreenInfo CreateScreenInfo(ObjectType objectType, LayoutType layoutType, int screenId)
        {
            return new ScreenInfo { UniqueId = Guid.NewGuid(), Id = screenId, LayoutType = layoutType, ObjectType = objectType };
        }

        /// <summary>
        /// Only a new Guid, the numeric id and the layout are set; Name and Order stay at their
        /// defaults.
        /// </summary>
        internal static ContentInfo CreateContentInfo(LayoutType layoutType, int contentId)
        {
            return new ContentInfo { UniqueId = Guid.NewGuid(), Id = contentId, LayoutType = layoutType };
        }

        #endregion
    }
}
