using System;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Extensions;
using Xunit;

namespace ScreenDesign.Tests
{
    public class UndoRedoDataSetTests
    {
        // The canvas pushes a drag or an arrow-key run only when the state after it differs from
        // the state before it.
        [Fact]
        public void MoveIsRecordedOnlyWhenThePositionChanged()
        {
            var id = Guid.NewGuid();
            var before = new UndoRedoDataCollection { new MoveUndoRedoData(id, 10, 20) };

            var unmoved = new UndoRedoDataSet("MoveObjects", null, before, new UndoRedoDataCollection { new MoveUndoRedoData(id, 10, 20) });
            var moved = new UndoRedoDataSet("MoveObjects", null, before, new UndoRedoDataCollection { new MoveUndoRedoData(id, 15, 20) });

            Assert.False(unmoved.IsChanged());
            Assert.True(moved.IsChanged());
        }

        // A drag's undo entry is named after the handle dragged; the point and path handles that
        // handle editing hits must name one too, or such a drag inside a group throws.
        [Fact]
        public void PointAndPathHandleDragsAreNamedMovePoint()
        {
            Assert.Equal("MovePoint", UndoRedoDataSet.GetActionNameFromHandle(HandleId.MovePoint));
            Assert.Equal("MovePoint", UndoRedoDataSet.GetActionNameFromHandle(HandleId.HandlePath));
        }
    }
}
