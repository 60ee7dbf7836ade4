/*
 * Recomputes an object's full, multi-part name after the object itself or one of its parents is
 * renamed. Rename either returns the new name directly or, for a parent rename, dispatches on the
 * type of the renamed parent and rewrites the leading parts of the child's full name. Parts are
 * split and rejoined with the SplitObjectNames and CombineObjectNames extensions, and replacement
 * works by position, so the changed name's parts line up with the first parts of the current name.
 * Only the variable cases report the replaced old prefix; the others return an empty old name.
 */
using System;
using Bellero.Shared;

namespace Domain.Core.Common
{
    internal static class ObjectNamingHelper
    {
        /// <summary>
        /// objectType is the type of the object whose name is being computed, and changedObjectType
        /// is the type of the object that was renamed.
        /// </summary>
        public static (string changedNameWithParent, string oldName) Rename(string currentFullName, ObjectType objectType, ObjectType changedObjectType, string changedObjectName, bool isParentRename)
        {
            if (currentFullName == null)
            {
                throw Exceptions.ArgumentNull(nameof(currentFullName));
            }

            if (changedObjectName == null)
            {
                throw Exceptions.ArgumentNull(nameof(changedObjectName));
            }

            // For a direct rename the caller's new name is already complete, so it is returned as
            // is and no old name is reported.
            if (!isParentRename)
            {
                return (changedNameWithParent: changedObjectName, oldName: string.Empty);
            }

            return ReplaceParentName(currentFullName, objectType, changedObjectType, changedObjectName);
        }

        private static (string changedNameWithParent, string oldName) ReplaceParentName(string currentFullName, ObjectType objectType,
        ObjectType changedObjectType, string changedObjectName)
        {
            // Renaming a parent of a type not listed here leaves the full name unchanged.
            switch (changedObjectType)
            {
                case ObjectType.VariableFolder:
                    return ReplaceVariableFolderName(currentFullName, objectType, changedObjectName);
                // Both internal member kinds share the bracket-aware rewrite.
                case ObjectType.VariableDescreteInternalMember:
                    return ReplaceParentVariableName(currentFullName, objectType, changedObjectName);
                case ObjectType.VariableAnalogInternalMember:
                    return ReplaceParentVariableName(currentFullName, objectType, changedObjectName);
                case ObjectType.RecipeFamily:
                    return (changedNameWithParent: ReplaceRecipeFamilyName(currentFullName, objectType, changedObjectName),
                        oldName: string.Empty);
                case ObjectType.RecipeGroup:
                    return (changedNameWithParent: ReplaceRecipeGroupName(currentFullName, objectType, changedObjectName),
                        oldName: string.Empty);
                case ObjectType.AlarmGroup:
                    return (changedNameWithParent: ReplaceAlarmGroupName(currentFullName, objectType, changedObjectName),
                        oldName: string.Empty);
                case ObjectType.LoggingGroup:
                    return (changedNameWithParent: ReplaceLoggingGroupName(currentFullName, objectType, changedObjectName),
                        oldName: string.Empty);
                case ObjectType.Driver:
                    return (changedNameWithParent: ReplaceDriverName(currentFullName, objectType, changedObjectName),
                        oldName: string.Empty);
                default:
                    return (changedNameWithParent: currentFullName, oldName: string.Empty);
            }
        }

        private static (string changedNameWithParent, string oldName) ReplaceVariableFolderName(string currentFullName, ObjectType objectType,
            string changedObjectName)
        {
            // Only discrete and analog internal members under a folder are rewritten; any other
            // type just takes the changed name outright.
            if (objectType != ObjectType.VariableDescreteInternalMember &&
                objectType != ObjectType.VariableAnalogInternalMember)
            {
                // This returns the changed name itself, whereas the group cases below return the
                // current full name for unrelated types.
                return (changedNameWithParent: changedObjectName, oldName: string.Empty);
            }

            // Replaces as many leading parts as the changed name has and records the parts it
            // displaced. For example, current parts [F1, F2, V] with changed [G1, G2] give [G1,
            // G2, V] and old name [F1, F2]. The current name must have at least as many parts as
            // the changed one.
            var changedObjectNames = changedObjectName.SplitObjectNames();
            var currentObjectNames = currentFullName.SplitObjectNames();
            var objectNamesString = new string[changedObjectNames.Length];
            for (int i = 0; i < changedObjectNames.Length; i++)
            {
                objectNamesString[i] = currentObjectNames[i];
                currentObjectNames[i] = changedObjectNames[i];
            }

            return (changedNameWithParent: currentObjectNames.CombineObjectNames(), oldName: objectNamesString.CombineObjectNames());
        }

        private static (string changedNameWithParent, string oldName) ReplaceParentVariableName(string currentFullName,
            ObjectType objectType, string changedObjectName)
        {
            switch (objectType)
            {
                case ObjectType.VariableDescreteInternalMember:
                case ObjectType.VariableAnalogInternalMember:
                    var changedObjectNames = changedObjectName.SplitObjectNames();
                    var currentObjectNames = currentFullName.SplitObjectNames();
                    var objectNamesString = new string[changedObjectNames.Length];
                    for (int i = 0; i < changedObjectNames.Length; i++)
                    {
                        // Array-style parts keep their bracket suffix: a current part 'Var[3]'
                        // under changed part 'New' becomes 'New[3]', and the old name records
                        // 'Var' without the index.
                        if (currentObjectNames[i].EndsWith("]", StringComparison.Ordinal))
                        {
                            var element = currentObjectNames[i];
                            var startIndexOfBracket = element.IndexOf('[');

                            objectNamesString[i] = element.Substring(0, startIndexOfBracket);
                            currentObjectNames[i] = changedObjectNames[i] + element.Substring(startIndexOfBracket);
                        }
                        else
                        {
                            objectNamesString[i] = currentObjectNames[i];
                            currentObjectNames[i] = changedObjectNames[i];
                        }
                    }

                    return (changedNameWithParent: currentObjectNames.CombineObjectNames(), oldName: objectNamesString.CombineObjectNames());
                default:
                    // Other object types take the changed name outright, with no old name.
                    return (changedNameWithParent: changedObjectName, oldName: string.Empty);
            }
        }

        private static string ReplaceRecipeFamilyName(string currentFullName, ObjectType objectType, string changedObjectName)
        {
            if (objectType != ObjectType.RecipeFamilyMember &&
                 objectType != ObjectType.RecipeGroupMember &&
                 objectType != ObjectType.RecipeGroup)
            {
                return currentFullName;
            }

            // Only the first part is replaced, using the whole changed name.
            return ReplaceFirstPart(currentFullName, changedObjectName);
        }
        private static string ReplaceRecipeGroupName(string currentFullName, ObjectType objectType, string changedObjectName)
        {
            if (objectType != ObjectType.RecipeFamilyMember && objectType != ObjectType.RecipeGroupMember)
            {
                return currentFullName;
            }

            // Both names need at least two parts. The first two parts of the changed name replace
            // those of the current one, so [F, G, M] with changed [F, H] becomes [F, H, M].
            var changedObjectNames = changedObjectName.SplitObjectNames();
            var currentObjectNames = currentFullName.SplitObjectNames();
            currentObjectNames[0] = changedObjectNames[0];
            currentObjectNames[1] = changedObjectNames[1];
            return currentObjectNames.CombineObjectNames();
        }

        private static string ReplaceAlarmGroupName(string currentFullName, ObjectType objectType, string changedObjectName)
        {
            // Only the three alarm kinds have their first part rewritten; other types keep their
            // full name.
            if (objectType != ObjectType.Alarm &&
                    objectType != ObjectType.MultiStateAlarm &&
                    objectType != ObjectType.SymbolicAlarm)
            {
                return currentFullName;
            }

            return ReplaceFirstPart(currentFullName, changedObjectName);
        }

        private static string ReplaceLoggingGroupName(string currentFullName, ObjectType objectType, string changedObjectName)
        {
            // Only Logging objects get the new first part.
            if (objectType == ObjectType.Logging)
            {
                return ReplaceFirstPart(currentFullName, changedObjectName);
            }
            return currentFullName;
        }

        private static string ReplaceDriverName(string currentFullName, ObjectType objectType, string changedObjectName)
        {
            // Only tags have their first part replaced by the new driver name.
            if (objectType == ObjectType.Tag)
            {
                return ReplaceFirstPart(currentFullName, changedObjectName);
            }

            return currentFullName;
        }

        /// <summary>
        /// The whole changed name is placed in the first slot without being split, so [D1, T] with
        /// 'D2' becomes [D2, T].
        /// </summary>
        private static string ReplaceFirstPart(string currentFullName, string changedObjectName)
        {
            var currentObjectNames = currentFullName.SplitObjectNames();
            currentObjectNames[0] = changedObjectName;
            return currentObjectNames.CombineObjectNames();
        }
    }
}
