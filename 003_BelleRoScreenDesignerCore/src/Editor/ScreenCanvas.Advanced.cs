/*
 * Sets the canvas's current editor action for a scope: BeginAction stores the given action and
 * returns a token whose disposal restores the action that was active before, so nested scopes
 * unwind correctly when disposed in reverse order.
 */
namespace BelleRo.ScreenDesigner.Core.Editor
{
    using System;
    using BelleRo.ScreenDesigner.Core.Contracts;
    using BelleRo.ScreenDesigner.Core.Extensions;

    public sealed partial class ScreenCanvas
    {
        private class BeginActionToken : IDisposable
        {
            private readonly ScreenCanvas _screenCanvas;
            private readonly EditorAction _action;

            public BeginActionToken(ScreenCanvas screenCanvas, EditorAction action)
            {
                _screenCanvas = screenCanvas;
                // The previous action must be captured before it is overwritten on the next line,
                // or Dispose would have nothing to restore.
                _action = screenCanvas.CurrentAction;
                screenCanvas.CurrentAction = action;
            }

            public void Dispose()
            {
                // Restores the captured action, not a default, so an outer scope's action comes
                // back.
                _screenCanvas.CurrentAction = _action;
            }
        }

        public IDisposable BeginAction(EditorAction action)
        {
            return new BeginActionToken(this, action);
        }
    }
}
