/*
 * Supplies autocompletion items for equipment references in project-store bindings of Equipment or
 * Expression type. The outer provider only decides where it applies and builds a core for each
 * request. The core splits the normalized identifier on dots and picks what to list: the "$Device"
 * keyword, drivers, the equipment of a named driver, or the properties of a named equipment.
 * Lookups go through a driver service resolved for the request's store, and name prefixes are
 * matched with database LIKE patterns. Returning null instead of a list means nothing applies, for
 * example when the keyword, driver or equipment is not recognized.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.Intellisense.Internals;
using Domain.Core.SystemArchitecture;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.BindingSystem;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;

namespace Domain.Core.Intellisense;

internal class EquipmentAutoCompletionProvider : AutoCompletionProviderBase
{
    /// <summary>
    /// Passed to each per-request core, which resolves its driver service from it.
    /// </summary>
    private readonly IServiceFactory _serviceFactory;
    internal EquipmentAutoCompletionProvider(IServiceFactory serviceFactory)
    {
        _serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
    }

    /// <summary>
    /// The only root keyword accepted as the first dotted segment. It is also offered when the
    /// identifier is empty or has a single segment.
    /// </summary>
    private static readonly string[] Keywords = ["$Device"];

    public override string ProviderName => "Equipment";

    /// <summary>
    /// Only project stores are served.
    /// </summary>
    public override bool CanUseInStore(StoreType storeType) => storeType == StoreType.Project;

    /// <summary>
    /// No screen context is needed, because the lookups here use only the store and the typed text.
    /// </summary>
    public override bool RequireScreenContext() => false;

    public override bool CanUseWithBindingType(BindingType bindingType)
    {
        // Expressions, text scripts included, may name equipment too.
        return bindingType is BindingType.Equipment or BindingType.Expression;
    }

    protected override AutoCompletionProviderCore GetImplementer(AutoCompletionInfo autoCompletionInfo,
        AutoCompletionRequest autoCompletionRequest)
    {
        // A new core is made for each request, so its service and request state are never shared
        // between requests.
        return new EquipmentAutoCompletionProviderCore(_serviceFactory, autoCompletionRequest, autoCompletionInfo);
    }

    private sealed class EquipmentAutoCompletionProviderCore : AutoCompletionProviderCore
    {
        private readonly IDriverService _service;

        public EquipmentAutoCompletionProviderCore(IServiceFactory serviceFactory,
            AutoCompletionRequest autoCompletionRequest, AutoCompletionInfo autoCompletionInfo) : base(serviceFactory,
            autoCompletionRequest, autoCompletionInfo)
        {
            // The service is bound to the request's store, so every query below reads that store's
            // drivers and equipment.
            _service = serviceFactory.GetService<IDriverService>(autoCompletionRequest.StoreInfo);
        }

        public override async Task<ICollection<AutoCompletionItem>> GetAutoCompletionListOverrideAsync(
              CancellationToken cancellationToken)
        {
            // With nothing typed yet, all keywords are offered unfiltered.
            if (string.IsNullOrEmpty(AutoCompletionInfo.NormalizedIdentifier))
            {
                return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, null,
                    AutoCompletionRequest.IdentifiersToInclude);
            }

            // "$Any." anywhere in the identifier skips parsing and lists every equipment, because
            // an empty search text makes the pattern just "%". For example, "$Any.Pu" still lists
            // all equipment, not only names starting with "Pu".
            if (AutoCompletionInfo.NormalizedIdentifier.Contains("$Any."))
            {
                return await GetEquipmentNames(string.Empty, cancellationToken).ConfigureAwait(false);
            }
            var parseResult = ParseText(AutoCompletionInfo.NormalizedIdentifier);
            if (parseResult == null)
            {
                return null;
            }
            // A property path is recognized but the caller excludes properties, so nothing is
            // returned.
            if (parseResult.ShowProperties && AutoCompletionRequest.ExcludeProperties)
            {
                return null;
            }
            if (parseResult.ShowKeyword)
            {
                return AutoCompletionHelper.CreateItemsFromKeywords(Keywords, parseResult.SearchText,
                    AutoCompletionRequest.IdentifiersToInclude);
            }
            return await GetEquipmentAutoCompleteItems(parseResult, cancellationToken).ConfigureAwait(false);
        }

        private async Task<ICollection<AutoCompletionItem>> GetEquipmentNames(string searchText,
            CancellationToken cancellationToken)
        {
            // The list starts with a fixed Equipment type entry, ahead of the actual equipment
            // names.
            var items = new List<AutoCompletionItem>
            {
                // Type
                new("Internal", nameof(ObjectType.Equipment), Kind.Device) // ObjectType.Equipment
            };
            var equipments =
                await _service
                    .GetByFilterAsync<Equipment>(
                        c => EF.Functions.Like(c.Name, searchText + '%'),
                        null, cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
            foreach (var equipment in equipments)
            {
                // Each equipment costs one more query to fetch its parent driver. The label joins
                // the two names, so driver "Line1" and equipment "Pump" give "Line1.Pump", and the
                // equipment's internal name is the value.
                var driver = await _service.GetByIdAsync<Driver>(equipment.ParentId, null, cancellationToken)
                    .ConfigureAwait(false);
                items.Add(new AutoCompletionItem($"{driver!.Name}.{equipment.Name}", equipment.InternalName,
                    Kind.Device, equipment.Name));
            }
            return items;
        }
        private Task<ICollection<AutoCompletionItem>> GetEquipmentAutoCompleteItems(EquipmentParseResult parseResult
            , CancellationToken cancellationToken)
        {
            // Any object type other than Driver or Equipment yields an empty list, not null.
            return parseResult.ObjectType switch
            {
                ObjectType.Driver => GetDriverItems(parseResult, cancellationToken),
                ObjectType.Equipment => GetEquipmentItems(parseResult, cancellationToken),
                _ => Task.FromResult<ICollection<AutoCompletionItem>>(Array.Empty<AutoCompletionItem>())
            };
        }

        private async Task<ICollection<AutoCompletionItem>> GetDriverItems(EquipmentParseResult parseResult, CancellationToken cancellationToken)
        {
            // For "$Device.Li" this matches drivers whose names fit the pattern "Li%".
            return await _service.GetByFilterAsync<Driver>(
                d => EF.Functions.LikeEx(d.Name, parseResult.SearchText + "%"),
                null, cancellationToken).Select(d => new AutoCompletionItem(d.Name, d.InternalName, Kind.Device))
                .ToListAsync(cancellationToken).ConfigureAwait(false);
        }

        private async Task<ICollection<AutoCompletionItem>?> GetEquipmentItems(EquipmentParseResult parseResult, CancellationToken cancellationToken)
        {
            // The driver is matched by exact name. An unknown driver returns null, so
            // "$Device.Nope.x" offers nothing.
            var driverId = await _service.GetByFilterAsync<Driver, Guid?>(d => d.Name == parseResult.DriverName,
                d => d.UniqueId, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (driverId == null)
            {
                return null;
            }
            if (parseResult.ShowProperties)
            {
                // The equipment name must also match exactly and belong to that driver. Its
                // properties are then filtered by the search text through the property definition
                // store, keyed by the equipment's internal name.
                var equipment = await _service.GetByFilterAsync<Equipment>(e =>
                        e.Name == parseResult.EquipmentName && e.ParentId.Equals(driverId),
                    null, cancellationToken).FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
                return equipment == null
                    ? null
                    : AutoCompletionHelper.FilterAndCreatePropertyItems(PropertyDefinitionStore, ObjectType.Equipment,
                        equipment.InternalName, parseResult.SearchText);
            }
            // Lists the named driver's equipment whose names start with the search text.
            return await _service.GetByFilterAsync<Equipment>(
                c => EF.Functions.LikeEx(c.Name, parseResult.SearchText + "%") && c.ParentId.Equals(driverId),
                null, cancellationToken).Select(c => new AutoCompletionItem(c.Name, c.InternalName, Kind.Device))
                .ToListAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Dot count picks the case. "Pu" is a keyword search, and "$Device.Li" searches drivers.
        /// "$Device.Line1.Pu" searches the equipment of Line1. "$Device.Line1.Pump.Flow.Ra"
        /// searches properties, using the segments from index 3 onward combined by
        /// CombinePropertyNames. With two or more segments, a first segment that is not an allowed
        /// keyword returns null.
        /// </summary>
        private EquipmentParseResult? ParseText(string searchText)
        {
            var keywords = searchText.Split('.');
            if (keywords.Length == 1)
            {
                return new EquipmentParseResult{ ShowKeyword = true, SearchText = searchText };
            }
            var first = keywords[0];
            if (!IsValidKeyword(first))
            {
                return null;
            }
            return keywords.Length switch
            {
                2 => new EquipmentParseResult { ObjectType = ObjectType.Driver, SearchText = keywords[1] },
                3 => new EquipmentParseResult { ObjectType = ObjectType.Equipment, DriverName = keywords[1], SearchText = keywords[2] },
                _ => new EquipmentParseResult { ObjectType = ObjectType.Equipment, DriverName = keywords[1], EquipmentName = keywords[2], SearchText = keywords.CombinePropertyNames(3), ShowProperties = true }
            };
        }

        private bool IsValidKeyword(string keyword)
        {
            // The shared helper gets the whole request along with the keyword list.
            return AutoCompletionHelper.IsKeywordAllowed(Keywords, keyword, AutoCompletionRequest);
        }
    }

    /// <summary>
    /// Adds the driver and equipment segments to the base parse fields. DriverName is set for three
    /// or more segments, and EquipmentName only for four or more.
    /// </summary>
    internal class  EquipmentParseResult : ParseResult
    {
        public string DriverName { get; set; }
        public string EquipmentName { get; set; }
    }
}
