/*
 * Lets a graphic visual's attached script define extra editing handles and the paths between them,
 * and carries out edits on them. Script tables are turned into Handle, HandlePath and
 * ContextMenuItem objects, and drags, point inserts, point removals and menu commands are sent
 * back to script functions. Each script call made through ExecuteFunctionAndUpdateProperties that
 * returns a property mapping is written to the visual's model. The old and new values are recorded
 * in PathUndoRedoData. A drag keeps state across calls: the first move step captures the starting
 * location and StateParams, later steps reuse them, CommitMove builds the undo set, and Cleanup
 * clears the state so the next drag starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Extensions;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;
using Bellero.ScriptServices.Interfaces;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace BRASANO.Core.GraphicObjects
{
    internal class PathHandler : IPathHandler
    {
        private readonly GraphicVisualBase _graphicVisual;
        /// <summary>
        /// Null means no drag or menu session is under way. It is set by the two-argument
        /// constructor, by the first move step and by GetContextMenuItems, and it is cleared by
        /// Cleanup.
        /// </summary>
        private ObjectLocation? _initialLocation;
        /// <summary>
        /// Null after Cleanup. In that state CommitMove returns null and CommitChanges throws.
        /// </summary>
        private StateParams? _stateParams;
        /// <summary>
        /// Created on the first step of a drag. Only that step passes it on for recording, so it
        /// holds the property values from before the drag began.
        /// </summary>
        private PathUndoRedoData? _moveUndoData;

        public PathHandler(GraphicVisualBase graphicVisual)
        {
            _graphicVisual = graphicVisual ?? throw new ArgumentNullException(nameof(graphicVisual));
        }

        /// <summary>
        /// Captures the location at once, so a later MoveHandle or MoveHandlePath sees a non-null
        /// location and treats none of its steps as the first.
        /// </summary>
        public PathHandler(GraphicVisualBase graphicVisual, StateParams stateParams)
        {
            _graphicVisual = graphicVisual ?? throw new ArgumentNullException(nameof(graphicVisual));
            _stateParams = stateParams;
            _initialLocation = GetObjectLocation();
        }

        public CustomHandleInfo? GetAdditionalHandles()
        {
            // The dynamic result is bound at run time, so whatever the script returns must fit the
            // IScriptTable parameter of ToHandleFromData.
            dynamic? script = TryInvokeScript(nameof(IPathHandler.GetAdditionalHandles), _graphicVisual);
            if (script == null)
                return null;

            CustomHandleInfo handleInfo = new CustomHandleInfo(ToHandleFromData(script));

            dynamic? pathScript = TryInvokeScript("GetAdditionalPathCommands", _graphicVisual);
            if (pathScript != null)
            {
                AddRange(handleInfo.HandlePaths, ToHandlePathFromData(pathScript));
            }

            // Only a scalar result is used. A null result or a result that is still a table leaves
            // OptionalLineThickness unset.
            IScriptTable? table = TryInvokeScript("GetOptionalLineThickness", _graphicVisual, _graphicVisual.State) as IScriptTable;
            if (table?.IsTable() == false)
            {
                handleInfo.OptionalLineThickness = table.ToValue<int>();
            }

            // The colour map is asked for once per handle id. A result that is not a script table,
            // or that is still a table, is skipped for that id.
            foreach (int id in handleInfo.Handles.Select(h => h.Id))
            {
                if (TryInvokeScript("GetOptionalLineIdAndColors", _graphicVisual, id) is not IScriptTable lt || lt.IsTable())
                    continue;

                handleInfo.IdColorMap[id] = lt.ToValue<IDictionary<int, System.Windows.Media.Color>>();
            }

            return handleInfo;
        }

        /// <summary>
        /// Each mapping entry whose value is a dictionary becomes a Handle, and other entries are
        /// ignored. Id, X, Y and ParentId are read with the indexer, so the script must supply
        /// those keys. An entry whose Id does not convert is dropped, while failed X, Y or ParentId
        /// conversions are not checked.
        /// </summary>
        private static IList<Handle> ToHandleFromData(IScriptTable? table)
        {
            List<Handle> list = new List<Handle>();

            if (null == table)
                return list;

            foreach (KeyValuePair<string, object?> item in table.Mapping())
            {
                if (item.Value is IDictionary<string, object?> handleDataMapping)
                {
                    if (!PrimitiveValueConverter.TryConvert(handleDataMapping["Id"], out int id))
                        continue;
                    // Defaults used when the script omits IsVisible or PointColor: visible, with a
                    // transparent point colour.
                    bool visible = true;
                    Color pointColor = Colors.Transparent;

                    PrimitiveValueConverter.TryConvert(handleDataMapping["X"], out int x);
                    PrimitiveValueConverter.TryConvert(handleDataMapping["Y"], out int y);
                    PrimitiveValueConverter.TryConvert(handleDataMapping["ParentId"], out int parentId);
                    if (handleDataMapping.ContainsKey("IsVisible"))
                    {
                        PrimitiveValueConverter.TryConvert(handleDataMapping["IsVisible"], out visible);
                    }

                    if (handleDataMapping.ContainsKey("PointColor"))
                    {
                        // The value's string form is parsed by WPF's ColorConverter, for example
                        // "#FF0000" or "Red". A result that is not a Color keeps the transparent
                        // default.
                        object convertedObj = ColorConverter.ConvertFromString(handleDataMapping["PointColor"]!.ToString());
                        if (convertedObj is Color)
                        {
                            Color color = (Color) convertedObj;
                            pointColor = color;
                        }
                    }


                    Handle handleData = new Handle(id, x, y, parentId, visible, pointColor);
                    list.Add(handleData);
                }
            }

            return list;
        }

        /// <summary>
        /// The result is lazy, so CreateHandlePath runs only when the caller enumerates it, here
        /// inside AddRange. Values that are not dictionaries are filtered out first.
        /// </summary>
        private static IEnumerable<HandlePath> ToHandlePathFromData(IScriptTable? table)
        {
            if (table == null)
                return Enumerable.Empty<HandlePath>();

            return table.Mapping().Values.Select(x => x as IDictionary<string, object?>).Where(item => item != null).Select(CreateHandlePath);
        }

        private static HandlePath CreateHandlePath(IDictionary<string, object?> item)
        {
            // Commands may end up null when the script's value is null.
            string? commands = item["Commands"]?.ToString();
            PrimitiveValueConverter.TryConvert(item["StartId"], out int startId);
            PrimitiveValueConverter.TryConvert(item["EndId"], out int endId);

            bool visible = true;
            if (item.ContainsKey("IsVisible"))
            {
                PrimitiveValueConverter.TryConvert(item["IsVisible"], out visible);
            }

            // Only values already boxed as int are kept, so a double or long in Data is silently
            // skipped. Order follows the mapping's enumeration order.
            List<int>? data = new List<int>();
            if (item["Data"] is IDictionary<string, object?> dataMapping)
            {
                foreach (var dataItem in dataMapping)
                {
                    if (dataItem.Value is int dataValue)
                    {
                        data.Add(dataValue);
                    }
                }
            }

            var path = new HandlePath(commands, data, startId, endId)
            {
                IsVisible = visible
            };
            return path;
        }

        /// <summary>
        /// Returns without effect when the script has no MoveHandle function. On the first step it
        /// builds dragging StateParams for this handle and snapshots the location. Every step then
        /// sends the script that same start location with the rounded delta.
        /// </summary>
        public void MoveHandle(Handle handle, Point delta)
        {
            dynamic? script = _graphicVisual.Script;
            if (script.ContainsKey("MoveHandle") != true)
                return;

            bool firstTime = false;
            if (_initialLocation == null)
            {
                firstTime = true;
                // StateParams is built before the location snapshot. Both query
                // GetAdditionalHandles, so the script is asked for handles twice on the first
                // step.
                _stateParams = CreateStateParams(true, handle);
                _initialLocation = GetObjectLocation();
            }

            var moveInfo = new MoveParams(_initialLocation, delta.X.RoundToInt(), delta.Y.RoundToInt(), firstTime)
            {
                StateParameter = _stateParams
            };

            if (firstTime)
            {
                _moveUndoData = new PathUndoRedoData(_graphicVisual.Id);
            }

            // Only the first step passes undo data. Later steps change the model without
            // recording, so the undo record keeps the values from before the drag.
            ExecuteFunctionAndUpdateProperties(nameof(IPathHandler.MoveHandle), firstTime ? _moveUndoData : null, null, _graphicVisual, handle.Id, moveInfo);
        }

        /// <summary>
        /// Works like MoveHandle, but StateParams names the dragged path by its start and end ids
        /// and sets HasHandlePath, leaving Handle at its default.
        /// </summary>
        public void MoveHandlePath(HandlePath handlePath, Point delta)
        {
            if (handlePath == null)
                throw new ArgumentNullException(nameof(handlePath));

            dynamic? script = _graphicVisual.Script;
            if (script.ContainsKey("MoveHandlePath") != true)
                return;

            bool firstTime = false;
            if (_initialLocation == null)
            {
                firstTime = true;
                CustomHandleInfo? handleInfo = GetAdditionalHandles();
                _stateParams = new StateParams(true)
                {
                    HandleInfo = handleInfo,
                    HandleIndex = handlePath.StartId,
                    EndHandleIndex = handlePath.EndId,
                    HasHandlePath = true,
                };
                _initialLocation = GetObjectLocation();
            }

            var moveInfo = new MoveParams(_initialLocation, delta.X.RoundToInt(), delta.Y.RoundToInt(), firstTime)
            {
                StateParameter = _stateParams
            };

            if (firstTime)
            {
                _moveUndoData = new PathUndoRedoData(_graphicVisual.Id);
            }

            ExecuteFunctionAndUpdateProperties(nameof(IPathHandler.MoveHandlePath), firstTime ? _moveUndoData : null, null, _graphicVisual, handlePath.StartId, handlePath.EndId, moveInfo);
        }

        /// <summary>
        /// Returns null when no drag state exists, for example after Cleanup. The redo record is a
        /// snapshot of the current values of every property the undo record touched, and
        /// CommitChanges then lets the script's DropHandle adjust both.
        /// </summary>
        public UndoRedoDataSet? CommitMove()
        {
            if (_stateParams == null)
                return null;

            PathUndoRedoData undoData = _moveUndoData ?? new PathUndoRedoData(_graphicVisual.Id);
            // CreateRedoDataFromUndoData wraps its snapshot in a set, and element 0 of RedoData is
            // that snapshot.
            PathUndoRedoData redoData = (PathUndoRedoData?)CreateRedoDataFromUndoData(undoData, "MovePoint")?.RedoData[0] ?? new PathUndoRedoData(_graphicVisual.Id);

            return CommitChanges(undoData, redoData);
        }

        /// <summary>
        /// Throws when called after Cleanup. With no script it returns null. Without a DropHandle
        /// function it returns a fresh snapshot set built from the undo data, and the given redo
        /// data is not used.
        /// </summary>
        private UndoRedoDataSet? CommitChanges(PathUndoRedoData undoData, PathUndoRedoData redoData)
        {
            if (_stateParams == null)
                throw new InvalidOperationException("Commit cannot be called after cleanup.");

            dynamic? script = _graphicVisual.Script;
            if (script == null)
                return null;

            if (!script.ContainsKey("DropHandle"))
                return CreateRedoDataFromUndoData(undoData, "MovePoint");

            // The drop location is read after the moves have been applied, so DropHandle sees the
            // final geometry alongside the StateParams from the start of the drag.
            ObjectLocation dropObjectLocation = GetObjectLocation();

            PathUndoRedoData? newUndoData = undoData == null ? null : new PathUndoRedoData(_graphicVisual.Id);
            PathUndoRedoData? newRedoData = redoData == null ? null : new PathUndoRedoData(_graphicVisual.Id);

            // DropHandle's changes go into fresh records. These are then merged into the records
            // passed in, so one undo step covers both the move and the drop adjustment.
            ExecuteFunctionAndUpdateProperties("DropHandle", newUndoData, newRedoData, _graphicVisual, dropObjectLocation, _stateParams);
            undoData?.Merge(newUndoData, false);
            redoData?.Merge(newRedoData, true);

            if (undoData == null || redoData == null)
                return null;

            // If either record is empty, nothing is worth an undo step. Whatever the undo record
            // holds is written back and null is returned.
            if (!undoData.HasData || !redoData.HasData)
            {
                Revert(undoData);
                return null;
            }

            return new UndoRedoDataSet("MovePoint", _graphicVisual.GetElementDescription(),
                new UndoRedoDataCollection {undoData},
                new UndoRedoDataCollection {redoData});
        }

        private void Revert(PathUndoRedoData undoData)
        {
            // Writes the recorded old values back onto the visual; the out result is discarded.
            undoData.ApplyData(_graphicVisual, out _);
        }

        /// <summary>
        /// Snapshots the visual's current value for each property named in the undo data.
        /// ICloneable values are cloned so that later edits to the live object cannot change the
        /// redo record.
        /// </summary>
        private UndoRedoDataSet? CreateRedoDataFromUndoData(PathUndoRedoData? undoData, string command)
        {
            if (undoData == null)
                return null;

            var redoData = new PathUndoRedoData(undoData.ElementId);

            foreach (string propertyName in undoData.GetAffectedPropertyNames())
            {
                object? propertyValue = _graphicVisual.GetValue(propertyName);
                if (propertyValue is ICloneable cloneable)
                {
                    propertyValue = cloneable.Clone();
                }

                redoData.AddPropertyValue(propertyName, propertyValue);
            }

            return new UndoRedoDataSet(command, _graphicVisual.GetElementDescription(),
                new UndoRedoDataCollection {undoData},
                new UndoRedoDataCollection {redoData});
        }

        /// <summary>
        /// Returns null when the script has no AddAdditionalHandle function. StateParams is built
        /// as a non-drag with a default handle and the click point. The script's returned
        /// properties are applied and recorded under the undo name "AddPoint".
        /// </summary>
        public UndoRedoDataSet? AddAdditionalHandle(HandlePath handlePath, Point clickPoint)
        {
            if (handlePath == null)
                throw new ArgumentNullException(nameof(handlePath));

            dynamic? script = _graphicVisual.Script;
            if (script.ContainsKey("AddAdditionalHandle") != true)
                return null;

            AddHandleParams addHandleParams = new AddHandleParams(handlePath, clickPoint)
            {
                StateParameter = CreateStateParams(false, default, clickPoint)
            };
            PathUndoRedoData undoData = new PathUndoRedoData(_graphicVisual.Id);
            PathUndoRedoData redoData = new PathUndoRedoData(_graphicVisual.Id);

            ExecuteFunctionAndUpdateProperties(nameof(AddAdditionalHandle), undoData, redoData, _graphicVisual, addHandleParams);

            return new UndoRedoDataSet("AddPoint", _graphicVisual.GetElementDescription(),
                new UndoRedoDataCollection {undoData},
                new UndoRedoDataCollection {redoData});
        }

        /// <summary>
        /// Returns null when the script lacks RemoveAdditionalHandle. The handle id is passed to
        /// the script separately from the StateParams that describes the same handle.
        /// </summary>
        public UndoRedoDataSet? RemoveAdditionalHandle(Handle handle)
        {
            dynamic? script = _graphicVisual.Script;
            if (script.ContainsKey("RemoveAdditionalHandle") != true)
                return null;

            PathUndoRedoData undoData = new PathUndoRedoData(_graphicVisual.Id);
            PathUndoRedoData redoData = new PathUndoRedoData(_graphicVisual.Id);

            RemoveHandleParams removeHandleParams = new RemoveHandleParams()
            {
                StateParameter = CreateStateParams(false, handle)
            };

            ExecuteFunctionAndUpdateProperties(nameof(RemoveAdditionalHandle), undoData, redoData, _graphicVisual, handle.Id, removeHandleParams);

            return new UndoRedoDataSet("DeletePoint", _graphicVisual.GetElementDescription(),
                new UndoRedoDataCollection {undoData},
                new UndoRedoDataCollection {redoData});
        }

        /// <summary>
        /// Besides building the menu, this resets _stateParams and _initialLocation to the moment
        /// of the right-click. A following ExecuteContextMenuItemCommand depends on that, because
        /// CommitChanges throws while _stateParams is null. A hit handle takes precedence over a
        /// hit path.
        /// </summary>
        public IList<ContextMenuItem> GetContextMenuItems(HitTestInfo hitTestInfo)
        {
            if (hitTestInfo == null)
                throw new ArgumentNullException(nameof(hitTestInfo));

            if (hitTestInfo.Handle == null && hitTestInfo.HandlePath == null)
                return Array.Empty<ContextMenuItem>();

            string targetTypeName;
            object target;
            Handle handle;
            if (hitTestInfo.Handle == null)
            {
                target = hitTestInfo.HandlePath;
                // The type name lets the script tell a handle from a path. For the nullable
                // handle, GetType on Nullable returns the underlying type, so its name is that of
                // Handle.
                targetTypeName = hitTestInfo.HandlePath.GetType().Name;
                // With only a path hit, CreateStateParams searches for a path using the default
                // handle's Id.
                handle = default;
            }
            else
            {
                target = hitTestInfo.Handle;
                targetTypeName = hitTestInfo.Handle.GetType().Name;
                handle = hitTestInfo.Handle.Value;
            }

            dynamic? resultMenuInfo = TryInvokeScript("GetContextMenuFilter", _graphicVisual, target, targetTypeName)?.Mapping();

            _stateParams = CreateStateParams(false, handle, hitTestInfo.ClickPoint);
            _initialLocation = GetObjectLocation();

            return resultMenuInfo == null ? Array.Empty<ContextMenuItem>() : ToContextMenuItems(resultMenuInfo);
        }

        private static IList<ContextMenuItem> ToContextMenuItems(IDictionary<string, object?> menuInfo)
        {
            var menuItems = new List<ContextMenuItem>(menuInfo.Count);
            // Each key becomes the command name, and each value is cast to a dictionary of item
            // settings. Items hidden by CreateContextMenuItem come back as null and are dropped.
            menuItems.AddRange(menuInfo.Select(kv => CreateContextMenuItem(kv.Key, (IDictionary<string, object?>) kv.Value!)).Where(m => m != null)!);

            return menuItems;
        }

        /// <summary>
        /// An explicit IsContextMenuVisible of false hides the item. The second constructor
        /// argument is ReplacedCommandName when that value is a string, and otherwise the key
        /// itself. Parameters is kept only when it is a dictionary.
        /// </summary>
        private static ContextMenuItem? CreateContextMenuItem(string commandName, IDictionary<string, object?> menuItemInfo)
        {
            if (menuItemInfo.TryGetValue("IsContextMenuVisible", out object? visible) && (bool) visible! == false)
                return null;

            string? replacedCommandName = menuItemInfo.TryGetValue("ReplacedCommandName", out object? name) ?
                name as string : null;
            replacedCommandName ??= commandName;

            var parameters = menuItemInfo.TryGetValue("Parameters", out object? param) ?
                param as IDictionary<string, object?> : null;

            return new ContextMenuItem(commandName, replacedCommandName, parameters);
        }

        /// <summary>
        /// Built-in method names are handled here. Any other name is run as a script function of
        /// that name. SwitchToAdvancedEditMode only hands the element and parameters to the
        /// advanced-edit manager and produces no undo set. Every set that is produced goes through
        /// CommitChanges, so DropHandle also runs after menu commands.
        /// </summary>
        public ContextMenuItemCommandResult ExecuteContextMenuItemCommand(HitTestInfo hitTestInfo, ContextMenuItem menuItem)
        {
            ContextMenuItemCommandResult result = new ContextMenuItemCommandResult();

            UndoRedoDataSet? dataSet = null;
            switch (menuItem.MethodName)
            {
                case "AddHandle":
                    dataSet = AddAdditionalHandle(hitTestInfo.HandlePath, hitTestInfo.ClickPoint);
                    break;

                case "RemoveHandle":
                    // RemoveHandle without a hit handle does nothing and yields no undo set.
                    if (!hitTestInfo.Handle.HasValue)
                        break;

                    dataSet = RemoveAdditionalHandle(hitTestInfo.Handle.Value);
                    break;

                case "SwitchToAdvancedEditMode":
                    IDictionary<string, object?> parameters = CreateMenuItemCommandParams(menuItem);
                    AdvancedEditManager.Instance.SetExecutor(hitTestInfo.Element, parameters);
                    break;

                default:
                    dataSet = ExecuteCommonContextMenuItemCommand(hitTestInfo, menuItem, result);
                    break;
            }

            if (dataSet != null)
            {
                var undoData = (PathUndoRedoData)dataSet.UndoData[0]!;
                var redoData = (PathUndoRedoData)dataSet.RedoData[0]!;
                result.UndoRedoDataSet = CommitChanges(undoData, redoData);
            }

            return result;
        }

        /// <summary>
        /// The script receives a copy of the item's parameters plus the state, HandleIndex (only
        /// when a handle was hit), the location captured at right-click and the click point. The
        /// script may write HandleIdToSelect into that dictionary, and it is read back afterwards.
        /// </summary>
        private UndoRedoDataSet? ExecuteCommonContextMenuItemCommand(HitTestInfo hitTestInfo, ContextMenuItem menuItem, ContextMenuItemCommandResult result)
        {
            var undoData = new PathUndoRedoData(_graphicVisual.Id);
            var redoData = new PathUndoRedoData(_graphicVisual.Id);

            var menuItemCommandParams = CreateMenuItemCommandParams(menuItem);
            if (hitTestInfo.Handle.HasValue)
                menuItemCommandParams["HandleIndex"] = hitTestInfo.Handle.Value.Id;
            menuItemCommandParams["ObjectLocation"] = _initialLocation;
            menuItemCommandParams["ClickPoint"] = hitTestInfo.ClickPoint;

            ExecuteFunctionAndUpdateProperties(menuItem.MethodName, undoData, redoData, _graphicVisual, menuItemCommandParams);
            // Falls back to 0 when the script wrote no HandleIdToSelect or wrote something other
            // than an int.
            result.HandleIndexToSelect = menuItemCommandParams.TryGetValue("HandleIdToSelect", out object? value) && value is int i ? i : 0;

            return new UndoRedoDataSet(menuItem.CommandName, _graphicVisual.GetElementDescription(),
                new UndoRedoDataCollection {undoData},
                new UndoRedoDataCollection {redoData});
        }

        /// <summary>
        /// Copies the parameters so that script writes to the dictionary do not change the menu
        /// item's stored Parameters. StateParameter is always set, replacing any value of that
        /// name.
        /// </summary>
        private IDictionary<string, object?> CreateMenuItemCommandParams(ContextMenuItem menuItem)
        {
            var parameters = menuItem.Parameters == null ?
                new Dictionary<string, object?>() : new Dictionary<string, object?>(menuItem.Parameters);
            parameters["StateParameter"] = _stateParams;

            return parameters;
        }

        /// <summary>
        /// Uses List&lt;T&gt;.AddRange when the target is a List&lt;T&gt;, and otherwise adds items
        /// one at a time.
        /// </summary>
        private static void AddRange<T>(IList<T> target, IEnumerable<T> source)
        {
            var list = target as List<T>;
            if (list != null)
            {
                list.AddRange(source);
            }
            else
            {
                foreach (T item in source)
                {
                    target.Add(item);
                }
            }
        }

        /// <summary>
        /// Invokes the function without checking that it exists, so callers check ContainsKey first
        /// where needed. A null result means the script changed nothing. Any other result must
        /// offer Mapping and is applied as property changes.
        /// </summary>
        private void ExecuteFunctionAndUpdateProperties(string function, PathUndoRedoData? undoData, PathUndoRedoData? redoData, params object[]? args)
        {
            dynamic result = _graphicVisual.Script.Invoke(function, args);
            if (result == null)
                return;

            IDictionary<string, object?> propertyValues = result.Mapping();
            UpdateProperties(propertyValues, undoData, redoData);
        }

        /// <summary>
        /// Picks the first path, in handle-info order, that starts or ends at the handle. For
        /// example, with handle id 3 and paths 1→3 then 3→5, it takes 1→3, giving HandleIndex 1 and
        /// EndHandleIndex 3. With no match, HandleIndex stays 0 and HasHandlePath stays false.
        /// </summary>
        private StateParams CreateStateParams(bool dragging, Handle handle, Point clickPoint = default)
        {
            CustomHandleInfo? handleInfo = GetAdditionalHandles();
            HandlePath? handlePath = handleInfo?.HandlePaths.FirstOrDefault(h => h.StartId == handle.Id || h.EndId == handle.Id);

            StateParams stateParams = new StateParams(dragging)
            {
                HandleInfo = handleInfo, 
                Handle = handle, 
                ClickPoint = clickPoint
            };
            if (handlePath != null)
            {
                stateParams.HandleIndex = handlePath.StartId;
                stateParams.EndHandleIndex = handlePath.EndId;
                stateParams.HasHandlePath = true;
            }

            return stateParams;
        }

        /// <summary>
        /// For each flattened pair, the model's current value goes into undo before SetValue runs.
        /// Reversing that order would record the new value as the old one. The new value goes into
        /// redo, and then it is written to the model.
        /// </summary>
        private void UpdateProperties(IDictionary<string, object?> propertyValues, PathUndoRedoData? undoData, PathUndoRedoData? redoData)
        {
            EnumeratePropertyValues(propertyValues).DoForAll(pv =>
            {
                var propertyName = pv.Item1;
                undoData?.AddPropertyValue(propertyName, _graphicVisual.Model.GetValue(propertyName));
                redoData?.AddPropertyValue(propertyName, pv.Item2);
                _graphicVisual.Model.SetValue(propertyName, pv.Item2);
            });
        }

        /// <summary>
        /// Flattens nested dictionaries into compound names built by CombinePropertyNames. For
        /// example, {"Margin": {"Left": 5}} yields a single pair for the combined name of Margin
        /// and Left with value 5. An empty nested dictionary yields nothing.
        /// </summary>
        private IEnumerable<(string, object?)> EnumeratePropertyValues(IDictionary<string, object?> propertyValues, string? parentPropertyName = null)
        {
            foreach (KeyValuePair<string, object?> propertyValue in propertyValues)
            {
                string propertyName = parentPropertyName == null ?
                    propertyValue.Key : new[] {parentPropertyName, propertyValue.Key}.CombinePropertyNames();
                if (propertyValue.Value is IDictionary<string, object?> properties)
                {
                    foreach ((string, object?) item in EnumeratePropertyValues(properties, propertyName))
                    {
                        yield return item;
                    }
                }
                else
                {
                    yield return (propertyName, propertyValue.Value);
                }
            }
        }

        /// <summary>
        /// _moveUndoData is left as is; the next drag's first step replaces it.
        /// </summary>
        public void Cleanup()
        {
            _initialLocation = null;
            _stateParams = null;
        }

        /// <summary>
        /// Builds a snapshot of position, size, angle, margin and the script's extra handles.
        /// Margin sides stay 0 when the Margin property is not a property collection. The handle
        /// list is empty when the script supplies none.
        /// </summary>
        private ObjectLocation GetObjectLocation()
        {
            var margin = new Margin();
            if (_graphicVisual.Model.Properties.GetValue("Margin") is IPropertyCollection marginCollection)
            {
                margin.Left = marginCollection.GetValueOrDefault<int>("Left");
                margin.Top = marginCollection.GetValueOrDefault<int>("Top");
                margin.Right = marginCollection.GetValueOrDefault<int>("Right");
                margin.Bottom = marginCollection.GetValueOrDefault<int>("Bottom");
            }

            IList<Handle> additionalLocations = (GetAdditionalHandles()?.Handles) ?? Array.Empty<Handle>();

            return new ObjectLocation(new TopLeft(_graphicVisual.X, _graphicVisual.Y), _graphicVisual.ActualWidth,
                _graphicVisual.ActualHeight, _graphicVisual.Angle, margin, additionalLocations);
        }

        /// <summary>
        /// Returns null when there is no script, when the function is missing, or when the function
        /// itself returns null, so callers cannot tell these cases apart.
        /// </summary>
        private dynamic? TryInvokeScript(string function, params object[] args)
        {
            dynamic? script = _graphicVisual.Script;
            if (script == null)
                return null;

            if (!script.ContainsKey(function))
                return null;

            return script.Invoke(function, args);
        }

        /// <summary>
        /// Handed to the script on each move step. Dx and Dy are the rounded delta, and FirstTime
        /// marks the step that began the drag.
        /// </summary>
        private sealed class MoveParams
        {
            public int Dx { get; }
            public int Dy { get; }

            public bool FirstTime { get; }
            public ObjectLocation Location { get; }
            public StateParams StateParameter { get; set; } = null!;

            public MoveParams(ObjectLocation location, int dx, int dy, bool firstTime)
            {
                Location = location;
                Dx = dx;
                Dy = dy;
                FirstTime = firstTime;
            }
        }

        public class AddHandleParams
        {
            public HandlePath HandlePath { get; }
            public Point ClickPoint { get; }
            public StateParams StateParameter { get; set; } = null!;
            /// <summary>
            /// Exposes the advanced-edit manager singleton to the script through the parameter
            /// object.
            /// </summary>
            public IAdvancedEditManager AdvancedEditManager => BelleRo.ScreenDesigner.Core.Editor.AdvancedEditManager.Instance;

            public AddHandleParams(HandlePath handlePath, Point clickPoint)
            {
                HandlePath = handlePath ?? throw new ArgumentNullException(nameof(handlePath));
                ClickPoint = clickPoint;
            }
        }

        public class RemoveHandleParams
        {
            public StateParams StateParameter { get; set; } = null!;
        }

        /// <summary>
        /// Immutable snapshot of a visual's geometry, used as the drag start and as the drop
        /// location.
        /// </summary>
        public class ObjectLocation
        {
            public IList<Handle> AdditionalLocations { get; }

            public int Width { get; }
            public int Height { get; }
            public TopLeft TopLeft { get; }
            public int Angle { get; }
            public Margin Margin { get; }
            public Point RotateCenter { get; }

            public ObjectLocation(TopLeft topLeft, int width, int height, int angle, Margin margin, IList<Handle> additionalLocations)
            {
                TopLeft = topLeft;
                Width = width;
                Height = height;
                Angle = angle;
                Margin = margin;
                AdditionalLocations = additionalLocations;
                // Midpoint computed in floating point. For example, top-left (10, 20), width 101
                // and height 50 give a rotate centre of (60.5, 45).
                RotateCenter = new Point(topLeft.X + width / 2.0, topLeft.Y + height / 2.0);
            }
        }

        /// <summary>
        /// Value equality compares all four sides, and the hash combines the same four.
        /// </summary>
        public struct Margin : IEquatable<Margin>
        {
            public int Left { get; set; }
            public int Top { get; set; }
            public int Right { get; set; }
            public int Bottom { get; set; }

            public bool Equals(Margin other)
            {
                return Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
            }

            public override bool Equals(object? obj)
            {
                return obj is Margin other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Left, Top, Right, Bottom);
            }
        }

        /// <summary>
        /// Value equality on X and Y, with a hash over the same pair.
        /// </summary>
        public struct TopLeft : IEquatable<TopLeft>
        {
            public int X { get; set; }
            public int Y { get; set; }

            public TopLeft(int x, int y)
            {
                X = x;
                Y = y;
            }

            public bool Equals(TopLeft other)
            {
                return X == other.X && Y == other.Y;
            }

            public override bool Equals(object? obj)
            {
                return obj is TopLeft other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(X, Y);
            }
        }

        /// <summary>
        /// Keyboard state is read once, when the object is created, and is not refreshed during a
        /// drag. Modifiers is compared with ==, so only a lone modifier counts. Ctrl+Shift sets
        /// neither IsControlKey nor IsShiftKey, while Space is checked on its own.
        /// </summary>
        public class StateParams
        {
            public StateParams(bool dragging)
            {
                Dragging = dragging;
                HandleIndex = 0;
                IsAltKey = System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt;
                IsControlKey = System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control;
                IsShiftKey = System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift;
                IsSpaceKey = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space);
            }

            public Point ClickPoint { get; set; }
            public CustomHandleInfo? HandleInfo { get; set; } = null;
            public bool Dragging { get; }
            public int HandleIndex { get; set; } = 0;
            public int EndHandleIndex { get; set; } = 0;
            public bool IsAltKey { get; }
            public bool IsControlKey { get; }
            public bool IsShiftKey { get; }
            public bool IsSpaceKey { get; }
            public string? Operation { get; set; } = null;
            /// <summary>
            /// True only when the state was created for a drag and the key was held at that moment.
            /// </summary>
            public bool IsAltKeyDragging => Dragging && IsAltKey;
            public bool IsControlKeyDragging => Dragging && IsControlKey;
            public bool IsShiftKeyDragging => Dragging && IsShiftKey;
            public bool IsSpaceKeyDragging => Dragging && IsSpaceKey;
            public bool HasHandlePath { get; set; } = false;
            public Handle Handle { get; set; }
        }
    }
}
