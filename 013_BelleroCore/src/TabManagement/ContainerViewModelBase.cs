/*
 * Keeps a set of child views, created lazily by composition key and cached, and tracks one of them
 * as the selected tab. Selecting a view deactivates and deselects the previously selected view
 * model, then activates the new one with its store info. Activation, closing, property-inspector
 * queries and object selection are forwarded to the selected child when its view model is a
 * DocumentViewModelBase or IEditable. Disposal disposes every cached view and view model before
 * the base class.
 */
namespace Bellero.Core.TabManagement;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Bellero.Core.Annotations;
using Bellero.Shared.Extensions;
using ViewManagement;
using Bellero.UI.Shared.Common;
using Bellero.Core.PropertyInspector;

/// <summary>
/// Container of IDocument, that works like TabView.
/// </summary>
public abstract class ContainerViewModelBase : 
  EditableDocumentViewModelBase
{
  /// <summary>
  /// Cache of child views; one entry per composition key, since GetViewInfo returns an existing
  /// entry before creating a new one.
  /// </summary>
  private readonly IList<ViewInfo> _viewInfos;
  private ViewInfo? _selectedViewInfo;

  protected ContainerViewModelBase(IUIServiceProvider uiServiceProvider) :
    base(uiServiceProvider)
  {
    _viewInfos = new List<ViewInfo>();
  }

  public IList<ViewInfo> ViewInfos => _viewInfos;

  public override bool IsActive
  {
    get => base.IsActive;
    set
    {
      base.IsActive = value;

      if (SelectedViewInfo?.ViewModel is DocumentViewModelBase vm)
      {
        vm.IsActive = value;
      }
    }
  }

  public ViewInfo? SelectedViewInfo
  {
    get => _selectedViewInfo;
    private set => UpdateSelectedViewInfo(value);
  }


  /// <summary>
  /// The old view model is deactivated with close false before the field is replaced. Reselecting
  /// the same view therefore deactivates it and then, when activate is true, activates it again.
  /// </summary>
  private void UpdateSelectedViewInfo(ViewInfo? value, bool activate = true)
  {
    if (_selectedViewInfo?.ViewModel is DocumentViewModelBase oldVM)
    {
      oldVM.Deactivate(false);
      oldVM.IsSelected = false;
    }

    _selectedViewInfo = value;
    OnPropertyChanged(nameof(SelectedViewInfo));

    // With activate false the new view becomes selected but is neither activated nor marked
    // IsSelected.
    if (!activate)
    {
      return;
    }

    if (value?.ViewModel is DocumentViewModelBase vm)
    {
      vm.Activate(_selectedViewInfo.StoreInfo);
      vm.IsSelected = true;
    }
  }

  public override bool SupportsPropertyUpdateThroughPi => (SelectedViewInfo?.ViewModel as DocumentViewModelBase)?.SupportsPropertyUpdateThroughPi ?? false;

  /// <summary>
  /// Returns the view that became selected, which may have been created by this call.
  /// </summary>
  public ViewInfo? SetChildView(ViewCompositionKey viewCompositionKey)
  {
    SetViewByCompositionKey(viewCompositionKey);

    return SelectedViewInfo;
  }

  protected void SetViewByCompositionKey(ViewCompositionKey viewCompositionKey)
  {
    SetViewByViewInfo(GetViewInfo(viewCompositionKey));
  }

  protected void SetViewByViewInfo(ViewInfo viewInfo, bool activate = true)
  {
    UpdateSelectedViewInfo(viewInfo, activate);
  }

  /// <summary>
  /// Looks up the cached view by key. On a miss it creates one through ScreenControllerBase and
  /// adds it to the cache, so later lookups reuse it.
  /// </summary>
  protected ViewInfo? GetViewInfo(ViewCompositionKey viewCompositionKey)
  {
    var viewInfo = _viewInfos?.FirstOrDefault(x => x.ViewCompositionKey == viewCompositionKey);
    if (viewInfo != null)
    {
      return viewInfo;
    }

    viewInfo = ScreenControllerBase.CreateViewInfo(viewCompositionKey, UiServiceProvider);

    _viewInfos?.Add(viewInfo);

    return viewInfo;
  }


  /// <summary>
  /// Unlike GetViewInfo, this only searches the cache and returns null when the key has no view
  /// yet.
  /// </summary>
  public ViewInfo? GetViewIfAvailable(ViewCompositionKey viewCompositionKey)
  {
    return _viewInfos?.FirstOrDefault(x => x.ViewCompositionKey == viewCompositionKey);
  }

  protected override void OnActivate()
  {
    (SelectedViewInfo?.ViewModel as DocumentViewModelBase)?.Activate(SelectedViewInfo.StoreInfo);

    base.OnActivate();
  }

  protected override void OnDeactivate(bool close)
  {
    // Если закрытие, то дочернии деактивируем с аргументом close = true
    // Если просто деактивация, то только активную деактивируем с аргументом равным close = false

    base.OnDeactivate(close);

    if (close)
    {
      _viewInfos?.ForEach(viewInfo => (viewInfo.ViewModel as DocumentViewModelBase)?.Deactivate(true));
    }
    else
    {
      (SelectedViewInfo?.ViewModel as DocumentViewModelBase)?.Deactivate(false);
    }
  }

  /// <summary>
  /// Every cached view model and view that implements IDisposable is disposed, and the cache is
  /// cleared before the base disposal runs.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    _viewInfos?.ForEach(viewInfo =>
    {
      (viewInfo.ViewModel as IDisposable)?.Dispose();
      (viewInfo.View as IDisposable)?.Dispose();
    });

    _viewInfos?.Clear();

    base.Dispose(disposing);
  }

  /// <summary>
  /// Disposes one child and removes it from the cache, so a later GetViewInfo with its key creates
  /// a fresh view.
  /// </summary>
  protected void DisposeView([NotNull] ViewInfo viewInfo)
  {
    if (viewInfo == null)
    {
      throw new ArgumentNullException(nameof(viewInfo));
    }

    (viewInfo.ViewModel as IDisposable)?.Dispose();
    (viewInfo.View as IDisposable)?.Dispose();

    _viewInfos.Remove(viewInfo);
  }

  public override bool IsObjectHandled(PropertyObject currentObject)
  {
    return (SelectedViewInfo?.ViewModel as DocumentViewModelBase)?.IsObjectHandled(currentObject) ?? false;
  }

  public override void OnUserActivatedNotification()
  {
    (SelectedViewInfo?.ViewModel as DocumentViewModelBase)?.OnUserActivatedNotification();
  }

  public override IPropertyEditorProvider? GetPropertyEditorProvider()
  {
    return (SelectedViewInfo?.ViewModel as IEditable)?.GetPropertyEditorProvider();
  }


  /// <summary>
  /// Returns null when no child is selected or the selected view model is not IEditable.
  /// </summary>
  protected override Task<bool>? DoesObjectsExistOverrideAsync(ObjectType objectType, IList<Guid> ids)
  {
    return (SelectedViewInfo?.ViewModel as IEditable)?.DoesObjectsExistAsync(objectType, ids);
  }

  protected override Task<IList<PropertyObject>>? GetPropertyObjectsOverrideAsync(
    [NotNull] IList<ObjectInfo> objectInfo, 
    CancellationToken cancellationToken)
  {
    if (objectInfo == null)
    {
      throw new ArgumentNullException(nameof(objectInfo));
    }

    // Without an editable selected child, this returns a completed task holding an empty list
    // rather than null.
    return (SelectedViewInfo?.ViewModel as IEditable)?.GetPropertyObjectsAsync(objectInfo, cancellationToken) ?? 
      Task.FromResult<IList<PropertyObject>>(Array.Empty<PropertyObject>());
  }

  protected override Task? SelectObjectsOverrideAsync(ObjectSelectionArg selectionArg, CancellationToken cancellationToken = default)
  {
    return (SelectedViewInfo?.ViewModel as IEditable)?.SelectObjectsAsync(selectionArg, cancellationToken);
  }
}
