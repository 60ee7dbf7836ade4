/*
 * Decides whether a device model is supported, using a blocklist parsed once at construction from
 * the NotSupportedTargets app setting. Entries are separated by semicolons and are either
 * series:model,model or a bare series. They become dictionary entries that CanSupportModel checks
 * per series, or across all series when no series is given.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;

using Bellero.Shared;

namespace Domain.Core.TargetManagement;

public class SupportedTargetProvider : ISupportedTargetProvider
{
    private readonly IAppConfiguration _appConfiguration;
    private readonly Dictionary<string, IEnumerable<string>?> _unSupportedModels =
            new Dictionary<string, IEnumerable<string>?>();

    public SupportedTargetProvider(IAppConfiguration appConfiguration)
    {
        _appConfiguration = appConfiguration ?? throw Exceptions.ArgumentNull(nameof(appConfiguration));
        UpdateUnsupportedModels();
    }

    public bool CanSupportModel(string runtimeSeries, string runtimeModel)
    {
        var canSupport = true;

        if (!string.IsNullOrEmpty(runtimeSeries))
        {
            if (_unSupportedModels.TryGetValue(runtimeSeries, out var value))
            {
                // A bare series (null list) rejects every model, and a series that is not listed
                // supports all models.
                canSupport = value != null && !value.Contains(runtimeModel);
            }
            return canSupport;
        }
        // Without a series, a model is rejected if any series names it; bare-series entries do not
        // count.
        canSupport = !_unSupportedModels.Values.Where(x => x != null).Select(x => x!)
            .SelectMany(x => x).Contains(runtimeModel);

        return canSupport;
    }

    private void UpdateUnsupportedModels()
    {
        var items = _appConfiguration.AppSettings["NotSupportedTargets"]?.Split(';');
        if (items == null)
        {
            return;
        }
        foreach (var item in items)
        {
            if (!string.IsNullOrEmpty(item))
            {
                var itemSplit = item.Split(':');
                if (itemSplit.Length >= 2)
                {
                    // A repeated series makes Add throw, so construction fails; any text after a
                    // second colon is ignored.
                    _unSupportedModels.Add(itemSplit[0], itemSplit[1].Split(','));
                }
                if (itemSplit.Length == 1)
                {
                    _unSupportedModels.Add(itemSplit[0], null);
                }
            }
        }
    }
}
