// Stand-in for Microsoft.Xaml.Behaviors' EventTrigger: fires its actions each time its object raises the CLR event
// named by EventName, handing them the event's arguments, e.g.
//   <b:EventTrigger EventName="SelectionChanged"><b:InvokeCommandAction Command="{Binding ...}"/></b:EventTrigger>
using System;
using System.Reflection;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            nameof(EventName), typeof(string), typeof(EventTrigger),
            new FrameworkPropertyMetadata(null, (d, e) => ((EventTrigger)d).OnEventNameChanged()));

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        private EventInfo _hookedEvent;
        private Delegate _handler;
        private object _hookedSource;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        internal override void OnAttached()
        {
            Hook();
        }

        internal override void OnDetaching()
        {
            Unhook();
        }

        private void OnEventNameChanged()
        {
            Unhook();
            Hook();
        }

        /// <summary>
        /// Subscribes to the named event of the attached object; an object without that event is a mistake in the
        /// markup and is reported at once.
        /// </summary>
        private void Hook()
        {
            var source = AttachedTo;
            var eventName = EventName;
            if (source == null || string.IsNullOrEmpty(eventName))
            {
                return;
            }

            var eventInfo = source.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo == null)
            {
                throw new ArgumentException($"{source.GetType().Name} has no public event named '{eventName}'.");
            }

            // Any handler type of the (object sender, XxxEventArgs e) form binds to OnEvent.
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, OnEventMethod);
            eventInfo.AddEventHandler(source, _handler);
            _hookedEvent = eventInfo;
            _hookedSource = source;
        }

        private void Unhook()
        {
            if (_hookedEvent != null)
            {
                _hookedEvent.RemoveEventHandler(_hookedSource, _handler);
            }

            _hookedEvent = null;
            _handler = null;
            _hookedSource = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }
}
