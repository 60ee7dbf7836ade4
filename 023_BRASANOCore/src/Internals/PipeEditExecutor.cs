/*
 * Drives interactive editing of a pipe shape with the mouse. The first mouse move turns the
 * clicked handle into a new point or branch, later moves drag it, each left click fixes it and
 * starts the next point, and a right click drops the point being dragged and ends the edit. All
 * edits go to a private copy of the pipe points value, held in the element's actual-size
 * coordinates and written back rescaled after each change. Commit and rollback either record a
 * path change as one undo step or, during an "AddElement" command, register or remove the whole
 * element.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;
using BelleRo.ScreenDesigner.Core.Extensions;
using Bellero.Shared.Helpers;
using BRASANO.Core.Contracts;
using BRASANO.Core.GraphicObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BRASANO.Core.Internals
{
    public class PipeEditExecutor : AdvancedEditExecutor
    {
        private readonly GraphicVisualBase _graphicVisual;
        private IPipePointsElement _currentElement;
        private string _operationKey;

        private readonly IDictionary<string, object> _parameters;
        private PathHandler.StateParams _stateParameter;
        private readonly IPipePointsValue _value; // 편집 중인 모양 데이터
        private readonly IPipePointsValue _originalData; // 편집 이전의 원본 모양 데이터. undo에 필요하다.
        private PathUndoRedoData _undoData;

        /// <summary>
        /// The element must be a GraphicVisualBase whose "Path;Data" value is an IPipePointsValue;
        /// parameters is stored as given and read later for the command name, operation key, handle
        /// index and state parameter.
        /// </summary>
        public PipeEditExecutor(IElement element, IDictionary<string, object> parameters)
            : base(element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            _graphicVisual = element as GraphicVisualBase
                ?? throw new ArgumentOutOfRangeException("element", "Only GraphicVisualBase is supported.");

            _parameters = parameters;
            
            var value = (IPipePointsValue) element.GetValue("Path;Data");

            // Two separate copies are made: _originalData keeps the command count from before
            // editing, which limits deletion on right click, and _value is the working copy.
            _originalData = value.Clone();
            _value = value.Clone();
            _parameters = parameters;
        }

        /// <summary>
        /// left 버튼을 누를 경우 OnLeftButtonClick, 
        /// right 버튼을 누를 경우 OnRightButtonClick을 호출하여,
        /// 각각에 해당하는 작업(추가, 삭제)을 수행한다.  
        /// </summary>
        public override void ClickMouseButton(Point point, MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Only a button release is handled, so one click acts once.
            if (e.ButtonState == MouseButtonState.Released)
            {
                switch (e.ChangedButton)
                {
                    case MouseButton.Left:
                        State = OnLeftButtonClick();
                        break;
                    case MouseButton.Right:
                        State = OnRightButtonClick();
                        break;
                    default:
                        State = (AdvancedEditState)(-1);
                        break;
                }
            }
        }

        public override UndoRedoDataSet Commit()
        {
            // 툴박스에서 pipe를 선택한 뒤 마우스로 클릭하여 기본 모양을 그렸을 경우(조각 1개를 갖는 최초 상태) 길이가 0인 pipe가 생성된다.
            // 이 상태로 툴박스에서 다른 모양을 선택하면 commit()이 호출되어 BRASANO6_L 파일에 쓸데없는 '2 0' Path data가 저장된다.
            // 따라서 IPipePointsValue는 모양의 초기값을 4방향 모두 'Branch'값을 갖는 형태로 만든다.
            
            // 위와 같은 문제로 인해 pipe element를 추가할 때 (예를들어 copy&paste)
            // 미리 undo 리스트에 untracked로 넣어둔다(command를 덮어씌움).

            object value;

            // Outside an "AddElement" command the normal commit path runs; when adding, the
            // element itself is registered through the undo stack instead.
            if (_parameters.TryGetValue("CommandName", out value) == false ||
                (value as string) != "AddElement")
            {
                return base.Commit();
            }

            // The registration is started but not awaited; Commit returns null whatever its
            // outcome.
            var task = AddElementToUndoStack();
            return null;
        }

        protected override UndoRedoDataSet CommitCore()
        {
            // The handler finishes the pending move using the state parameter read when editing
            // started.
            var handler = new PathHandler(_graphicVisual, _stateParameter);

            // A null result or no handler undo data means nothing changed, so no undo step is
            // recorded.
            if (!(handler.CommitMove()?.UndoData.Count > 0))
            {
                return null;
            }

            // This fresh snapshot is the redo state, paired with _undoData taken in
            // SetStateToEditing before the first change.
            var undoRedoData = CreateUndoRedoData();

            return new UndoRedoDataSet(
                "AddBranch",
                Element.GetElementDescription(),
                new UndoRedoDataCollection {_undoData},
                new UndoRedoDataCollection {undoRedoData});
        }

        /// <summary>
        /// Finishes the pending move, then detaches the element and adds it back through the undo
        /// stack provider so the addition becomes one undoable command. Without a provider the
        /// element stays attached and nothing is recorded.
        /// </summary>
        private async Task AddElementToUndoStack()
        {
            var handler = new PathHandler(_graphicVisual, _stateParameter);
            handler.CommitMove();

            var container = Element.GetParent();
            var provider = Canvas.GetExtension<IUndoRedoStackProvider>();
            if (provider == null)
            {
                return;
            }

            container.Children.Remove(Element);
            await provider.AddElementsWithCommand(Canvas.GetContext(), container, new[] { Element }, false).ConfigureAwait(true);
        }

        protected override void RollbackCore()
        {
            object value;
            // Same check as in Commit: when adding, rollback removes the element instead of
            // restoring path values.
            var mode = _parameters.TryGetValue("CommandName", out value) && (value as string) == "AddElement";
            if (mode == true)
            {
                Element.GetParent().Children.Remove(Element);
                return;
            }

            ICollection<string> changedProperties;

            // _undoData exists only once editing has started, so a rollback before any mouse move
            // leaves the element as it is.
            _undoData?.ApplyData(Element, out changedProperties);
        }

        public override void MoveMouse(Point point)
        {
            // The first move in None starts editing and then drags the new point; in any state
            // other than None or Editing, moves are ignored.
            if (State == AdvancedEditState.None)
            {
                SetStateToEditing();
                MovePoint(point);
            }
            else if (State == AdvancedEditState.Editing)
            {
                MovePoint(point);
            }
        }

        private void SetStateToEditing()
        {
            // The undo snapshot is taken before _value is scaled or changed, so it holds the
            // element exactly as it was before this edit.
            _undoData = CreateUndoRedoData();

            var originalWidth = (int) Element.GetValue("Path;Width");
            var originalHeight = (int) Element.GetValue("Path;Height");
            var newWidth = Element.ActualWidth;
            var newHeight = Element.ActualHeight;

            // Scales stored path coordinates to the drawn size, e.g. path width 100 drawn 200 wide
            // gives xscale 2; a stored size of 0 gives scale 0. Update applies the inverse when
            // writing back.
            double xscale = originalWidth != 0 ? newWidth / originalWidth : 0;
            double yscale = originalHeight != 0 ? newHeight / originalHeight : 0;

            _value.Scale(xscale, yscale);

            // These three entries are read without checks, so the caller must supply
            // StateParameter, OperationKey and HandleIndex.
            _stateParameter = (PathHandler.StateParams) _parameters["StateParameter"];
            _operationKey = (string) _parameters["OperationKey"];
            int handleIndex = (int) _parameters["HandleIndex"];

            if (_operationKey == "ADD_POINT" ||
                _operationKey == "ADD_POINT_CONTINUOUSLY")
            {
                // The new point starts at 0,0 and takes its real position from MovePoint right
                // after this method returns.
                _currentElement = _value.AddPoint(handleIndex, 0, 0);
            }
            else
            {
                // Find hit rect
                var dataCoordinate = SnapToGrid(_stateParameter.ClickPoint);
                // The branch starts at the grid-snapped click point when it lies on the path
                // within a tolerance of 1, otherwise at the raw click point, both with rotation
                // removed.
                var pointWithoutRotation = CalculateCoordinateWithoutRotation(dataCoordinate, false);

                if (!_value.IsHit(pointWithoutRotation, 1))
                {
                    pointWithoutRotation = CalculateCoordinateWithoutRotation(_stateParameter.ClickPoint, false);
                }

                _currentElement = _value.AddBranch(handleIndex, pointWithoutRotation.X, pointWithoutRotation.Y);
                // The returned element's Branch becomes the element that later moves and clicks
                // act on.
                _currentElement = _currentElement.Branch;
            }

            Update();

            State = AdvancedEditState.Editing;
        }

        /// <summary>
        /// Snapshots position, size, path size, commands and cloned path data, the data stored both
        /// as Data and as OriginData.
        /// </summary>
        private PathUndoRedoData CreateUndoRedoData()
        {
            var undoRedoData = new PathUndoRedoData(Element.Id);

            undoRedoData.AddPropertyValue("Left", Element.Left);
            undoRedoData.AddPropertyValue("Top", Element.Top);
            undoRedoData.AddPropertyValue("Width", Element.Width);
            undoRedoData.AddPropertyValue("Height", Element.Height);
            undoRedoData.AddPropertyValue("Path.Width", Element.GetValue("Path.Width"));
            undoRedoData.AddPropertyValue("Path.Height", Element.GetValue("Path.Height"));
            undoRedoData.AddPropertyValue("Path.Commands", Element.GetValue("Path.Commands"));
            undoRedoData.AddPropertyValue("Path.Data", ((ICloneable) Element.GetValue("Path.Data")).Clone());
            undoRedoData.AddPropertyValue("Path.OriginData", ((ICloneable) Element.GetValue("Path.Data")).Clone());

            return undoRedoData;
        }

        private void MovePoint(Point point)
        {
            var dataCoordinate = SnapToGrid(point);
            // The pointer is snapped to the grid first and then unrotated, so stored coordinates
            // stay in the shape's unrotated frame.
            dataCoordinate = CalculateCoordinateWithoutRotation(dataCoordinate, true);

            _currentElement.MovedX = dataCoordinate.X;
            _currentElement.MovedY = dataCoordinate.Y;

            Update();
        }

        private AdvancedEditState OnLeftButtonClick()
        {
            var state = (AdvancedEditState)(-1);

            if (State == AdvancedEditState.None)
            {
                state = State;
            }
            else if (State == AdvancedEditState.Editing)
            {
                var groupID = _value.GetHandleId(_currentElement);

                // _value의 AddPoint()를 호출할 때 인자로 들어가는 _currentElement는 이하 코드에 의해서 변경된다.
                // GroupIndex를 새롭게 생성된 element로 변경후 호출해줄 필요가 있다.
                int x = _currentElement.Left;
                int y = _currentElement.Top;

                // Left and Top were read beforehand because _currentElement is replaced here; the
                // new point starts where the previous one was fixed.
                _currentElement = _value.AddPoint(groupID, 0, 0);

                _currentElement.MovedX = x;
                _currentElement.MovedY = y;

                Update();

                state = AdvancedEditState.Editing;
            }

            return state;
        }

        private AdvancedEditState OnRightButtonClick()
        {
            var state = (AdvancedEditState)(-1);

            if (State != AdvancedEditState.Editing)
            {
                return state;
            }

            // Right click removes only points added in this session beyond a minimum: two for a
            // branch, one otherwise. E.g. ADD_POINT with 5 original commands and 7 now differs by
            // 2, above 1, so the dragged point is deleted; at 6 nothing happens.
            var minimumCount = _operationKey == "ADD_BRANCH" ? 2 : 1;

            if (_value.Commands.Length - _originalData.Commands.Length <= minimumCount)
            {
                return state;
            }

            var groupID = _value.GetHandleId(_currentElement);

            _value.DeletePoint(groupID, true);

            Update();

            state = AdvancedEditState.End;

            return state;
        }

        private void Update()
        {
            int width = Element.GetValueOrDefault<int>("Path;Width");
            int height = Element.GetValueOrDefault<int>("Path;Height");

            double newWidth = Element.ActualWidth;
            double newHeight = Element.ActualHeight;

            // Inverse of the scale in SetStateToEditing, e.g. path width 100 drawn 200 wide gives
            // 0.5; a drawn size of 0 gives scale 0.
            double xscale = !DoubleUtil.IsZero(newWidth) ? width / newWidth : 0;
            double yscale = !DoubleUtil.IsZero(newHeight) ? height / newHeight : 0;

            // A scaled clone is written, so _value keeps actual-size coordinates for the next
            // move.
            var scaledValue = _value.Clone();
            scaledValue.Scale(xscale, yscale);

            Element.SetValue("Path;Commands", scaledValue.Commands);
            Element.SetValue("Path;Data", scaledValue);
        }
    }
}
