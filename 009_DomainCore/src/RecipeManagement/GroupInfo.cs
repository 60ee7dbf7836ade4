/*
 * Immutable holder pairing a group's id and name with the id and name of its family, set once
 * through the constructor and read-only afterwards.
 */
using System;

namespace Domain.Core.RecipeManagement
{
    internal sealed class GroupInfo
    {

        public GroupInfo(Guid groupId, string groupName, Guid familyId, string familyName)
        {

            GroupId = groupId;
            GroupName = groupName;
            FamilyId = familyId;
            FamilyName = familyName;
        }

        public Guid GroupId { get; }

        public string GroupName { get; }

        public Guid FamilyId { get; }

        public string FamilyName { get; }
    }
}
