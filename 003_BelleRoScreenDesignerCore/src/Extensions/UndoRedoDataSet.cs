/*
 * Holds one undo/redo entry: a command name plus two per-element data collections, undo data given
 * at construction and redo data that may be set later. Applying either side looks up each element
 * by id on the canvas and lets each data item write itself back. It then returns the affected
 * elements along with the union of changed property names. Static factories build default undo
 * data for a drag from its handle, choosing rotate, move or resize records. Create names the entry
 * after that handle through GetActionNameFromHandle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
  public class UndoRedoDataSet
  {
    private ICommandNameLocalizationProvider _localizationProvider;
    private readonly string _commandName;
    private readonly string _elementName;

    public UndoRedoDataCollection UndoData { get; }

    public UndoRedoDataCollection RedoData { get; private set; }

    /// <summary>
    /// Falls back to the raw command name when no provider is set or the provider returns null; the
    /// element name is only passed to the provider.
    /// </summary>
    public string CommandName => _localizationProvider?.Localize(_commandName, _elementName) ?? _commandName;

    /// <summary>
    /// Optional filter: when null or empty, all applied elements are returned; otherwise only those
    /// whose id it contains.
    /// </summary>
    public ICollection<Guid> ElementIds { get; private set; }

    public UndoRedoDataSet(string commandName, string elementName, UndoRedoDataCollection undoData, UndoRedoDataCollection redoData = null)
    {
      _commandName = commandName ?? throw new ArgumentNullException(nameof(commandName));
      _elementName = elementName;
      UndoData = undoData ?? throw new ArgumentNullException(nameof(undoData));
      RedoData = redoData;
    }

    public void SetElementIdsToSelect(ICollection<Guid> elementIds) => ElementIds = elementIds;

    public void SetLocalizationProvider(ICommandNameLocalizationProvider localizationProvider) => _localizationProvider = localizationProvider;

    public void SetRedoData(UndoRedoDataCollection redoData)
    {
      if (redoData == null) throw new ArgumentNullException(nameof(redoData));
      // Equal counts keep undo and redo items paired by index, which IsChanged relies on.
      if (redoData.Count != UndoData.Count) throw new ArgumentOutOfRangeException(nameof(redoData));

      RedoData = redoData;
    }

    public IList<IElement> ApplyUndoData(ScreenCanvas screenCanvas, out ICollection<string> changedPropertyNames) => ApplyData(screenCanvas, UndoData, out changedPropertyNames);

    public IList<IElement> ApplyRedoData(ScreenCanvas screenCanvas, out ICollection<string> changedPropertyNames) => ApplyData(screenCanvas, RedoData, out changedPropertyNames);

    private IList<IElement> ApplyData(ScreenCanvas screenCanvas, IList<UndoRedoData> data, out ICollection<string> changedPropertyNames)
    {
      if (screenCanvas == null) throw new ArgumentNullException(nameof(screenCanvas));
      // RedoData stays null unless the constructor or SetRedoData supplied it, so applying redo
      // before that throws here.
      if (data == null) throw InvalidStateException("Undo/Redo operation is invoked without setting the required data.");

      var changedElements = new List<IElement>(data.Count);
      var propertySet = new HashSet<string>();
      foreach (var undoRedoData in data)
      {
        // An id no longer found on the canvas aborts the operation; items applied before it stay
        // applied.
        var element = screenCanvas.ElementLookup[undoRedoData.ElementId] ?? throw InvalidStateException();
        undoRedoData.ApplyData(element, out var propNames);

        propNames.DoForAll(x => propertySet.Add(x));
        if (ElementIds == null || ElementIds.Count == 0 || ElementIds.Contains(element.Id))
        {
          changedElements.Add(element);
        }
      }

      changedPropertyNames = propertySet;
      // Several data items can refer to the same element, so duplicates are dropped from the
      // returned list.
      var result = changedElements.Distinct().ToList();
      return result;
    }

    public bool IsChanged()
    {
      if (UndoData == null || RedoData == null) throw InvalidStateException("Operation is invoked without setting the required data.");
      // True as soon as any undo item differs, by its Equals, from the redo item at the same
      // index.
      return UndoData.Where((ud, idx) => !ud.Equals(RedoData[idx])).Any();
    }

    internal static UndoRedoDataSet Create(DragInfo dragInfo, string elementDescription, UndoRedoDataCollection undoData)
    {
      if (dragInfo == null) throw new ArgumentNullException(nameof(dragInfo));
      if (undoData == null) throw new ArgumentNullException(nameof(undoData));
      // A handle outside move, rotate, resize and point edits has no action name, so no entry can
      // be created for it.
      var actionName = GetActionNameFromHandle(dragInfo.HitTestInfo.HandleId) ?? throw new InvalidOperationException("Invalid command");

      return new UndoRedoDataSet(actionName, elementDescription, undoData, null);
    }

    internal static string GetActionNameFromHandle(HandleId handleId)
    {
      EditorAction? s = null;

      if (handleId == HandleId.DragElement) s = EditorAction.MoveObjects;
      else if (handleId == HandleId.Rotate) s = EditorAction.RotateObjects;
      else if (handleId.IsResizeHandle()) s = EditorAction.ResizeObjects;
      else if (handleId == HandleId.MovePoint || handleId == HandleId.HandlePath) s = EditorAction.MovePoint;

      // Returns the enum member name, for example "MoveObjects", which becomes the entry's raw
      // command name.
      return s?.ToString();
    }

    public static UndoRedoDataCollection CreateDefaultUndoRedoDataForDrag(DragInfo dragInfo, IList<IElement> elements)
    {
      if (dragInfo == null) throw new ArgumentNullException(nameof(dragInfo));
      if (elements == null) throw new ArgumentNullException(nameof(elements));
      return CreateDefaultUndoRedoDataForDrag(dragInfo.HitTestInfo.HandleId, elements);
    }

    /// <summary>
    /// Maps a property name to a representative handle so the handle-based overload picks the
    /// record type: size and position names go to edge handles, Angle goes to Rotate.
    /// </summary>
    public static UndoRedoDataCollection CreateDefaultUndoRedoDataForDrag(string propertyName, IList<IElement> elements)
    {
      HandleId handleId;
      switch (propertyName)
      {
        case "Width":
          handleId = HandleId.Right;
          break;
        case "Height":
          handleId = HandleId.Bottom;
          break;
        case "Left":
          handleId = HandleId.Left;
          break;
        case "Top":
          handleId = HandleId.Top;
          break;
        case "Location.Left":
          handleId = HandleId.Left;
          break;
        case "Location.Top":
          handleId = HandleId.Top;
          break;
        case "Angle":
          handleId = HandleId.Rotate;
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(propertyName), "Value for 'propertyName' not supported.");
      }
      return CreateDefaultUndoRedoDataForDrag(handleId, elements);
    }

    public static UndoRedoDataCollection CreateDefaultUndoRedoDataForDrag(HandleId handleId, IList<IElement> elements)
    {
      if (elements == null) throw new ArgumentNullException(nameof(elements));
      if (handleId == HandleId.Rotate)
      {
        return GetData(elements, e => new RotateUndoRedoData(e.Id, e.Angle));
      }
      if (handleId == HandleId.DragElement)
      {
        return GetData(elements, e => new MoveUndoRedoData(e.Id, e.Left, e.Top));
      }
      if (handleId.IsResizeHandle())
      {
        var data = new UndoRedoDataCollection();
        foreach (var element in elements)
        {
          // Group objects record full position, size and angle for the group and for every nested
          // child of its root group container, so their geometry can be restored together.
          if (element is IContainerElement cont && cont.IsGroupObject)
          {
            data.Add(new PositionalUndoRedoData(element.Id, element.Left, element.Top, element.Width, element.Height, element.Angle));

            var grouped = cont.GetRootGroupContainer().EnumerateAllNestedChildren();
            grouped.DoForAll(c => data.Add(new PositionalUndoRedoData(c.Id, c.Left, c.Top, c.Width, c.Height, c.Angle)));
          }
          else
          {
            data.Add(new ResizeByHandleUndoRedoData(element.Id, element.Left, element.Top, element.Width, element.Height));
          }
        }
        return data;
      }
      // Handles matching none of these cases, such as point moves, produce null rather than an
      // empty collection.
      return null;
    }

    protected Exception InvalidStateException(string message = null) => new InvalidOperationException(message ?? "Object state is invalid. Cannot proceed with undo/redo.");

    /// <summary>
    /// Capacity is preset to the element count; one record per element, in list order.
    /// </summary>
    private static UndoRedoDataCollection GetData(IList<IElement> elements, Func<IElement, UndoRedoData> selector) => new UndoRedoDataCollection(elements.Count, elements.Select(selector));
  }
}
