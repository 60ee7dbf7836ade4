/*
 * Collects redraw requests for elements on the owning dispatcher thread and then runs them in one
 * pass. Enqueue drops duplicates and any request that arrives while ProcessQueue is running.
 * ProcessQueue drains the queue and calls Draw on each element that is still alive and attached to
 * a visual tree. InvalidationRequest holds its element weakly and compares equal by element, which
 * is what the duplicate check relies on.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    public class RenderingQueue : DispatcherObject
    {
        private readonly Queue<InvalidationRequest> _queue = new Queue<InvalidationRequest>();
        private bool _isProcessing;

        public void Enqueue(InvalidationRequest renderRequest)
        {
            // Throws when called from any thread other than the dispatcher's.
            Dispatcher.VerifyAccess();
            // Requests made while the queue is draining, for example by Draw itself, are dropped
            // rather than queued.
            if (_isProcessing)
                return;
            // Contains uses the Equals override, so a second request for the same element is
            // skipped.
            if (_queue.Contains(renderRequest))
                return;
            _queue.Enqueue(renderRequest);
        }

        public void ProcessQueue()
        {
            // Guards against reentrant calls, for example from code that Draw runs.
            if (_isProcessing)
                return;

            try
            {
                _isProcessing = true;

                while (_queue.Count > 0)
                {
                    // Once the dispatcher starts shutting down, the pending requests are
                    // discarded.
                    if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
                    {
                        _queue.Clear();
                        return;
                    }

                    var renderRequest = _queue.Dequeue();
                    if (renderRequest == null)
                        continue;

                    GetElement(renderRequest)?.Draw(default);
                }
            }
            finally
            {
                // Reset in finally so an exception from Draw does not block later passes; requests
                // not yet dequeued stay in the queue.
                _isProcessing = false;
            }
        }

        private static IElement GetElement(InvalidationRequest request)
        {
            var element = request.GetElement();
            // Elements that have been collected, are not DependencyObjects, or have no visual
            // parent are skipped.
            if (!(element is DependencyObject o) || VisualTreeHelper.GetParent(o) == null)
            {
                return null;
            }

            return element;
        }
    }

    public class InvalidationRequest
    {
        /// <summary>
        /// Weak, so a pending request does not keep a removed element alive.
        /// </summary>
        private readonly System.WeakReference<IElement> _element;

        public InvalidationRequest(IElement element)
        {
            if (element == null)
                throw new System.ArgumentNullException(nameof(element));
            _element = new System.WeakReference<IElement>(element);
        }

        public override bool Equals(object obj)
        {
            // == on an interface type compares references, so two requests whose elements have
            // both been collected also compare equal.
            return obj is InvalidationRequest request && GetElement() == request.GetElement();
        }

        public IElement GetElement()
        {
            return _element.TryGetTarget(out var element) ? element : null;
        }

        public override int GetHashCode()
        {
            return GetElement()?.GetHashCode() ?? 0;
        }
    }
}
