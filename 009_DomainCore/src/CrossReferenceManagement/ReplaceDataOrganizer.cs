/*
 * Groups items waiting to be replaced by their TargetType string and wraps each group in an
 * OrganizedData tagged with the matching ObjectType.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domain.Core.CrossReferenceManagement
{
    public class ReplaceDataOrganizer
    {
        public IReadOnlyList<OrganizedData> GetOrganizedDataCollection(IEnumerable<NonBindingReferenceItem> toBeReplacedItemList)
        {
            // Groups come out in the order each TargetType first appears, and ToList materializes
            // the outer list.
            return toBeReplacedItemList
                .Select(toBeReplacedItem => new
                {
                    ItemType = toBeReplacedItem.TargetType,
                    ToBeReplaced = toBeReplacedItem,
                })
                .GroupBy(a => a.ItemType)
                .Select(g => new OrganizedData(
                    g.Key.TryParseToEnum<ObjectType>(out var type) ? type : ObjectType.None,
                    g.Select(x => x.ToBeReplaced)))
                .ToList();
        }
    }

    public class OrganizedData
    {
        public OrganizedData(ObjectType organizedDataType, IEnumerable<NonBindingReferenceItem> referenceItems)
        {
            Type = organizedDataType;
            Data = referenceItems;
        }

        public IEnumerable<NonBindingReferenceItem> Data { get; }
        public ObjectType Type { get; }
    }
}
