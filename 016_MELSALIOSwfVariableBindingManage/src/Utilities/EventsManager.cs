using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;

namespace MELSALIO.Swf.VariableBindingManagementUI.Utilities
{
    /// <summary>
    /// This class holds the delegates
    /// </summary>
    public static class EventsManager
    {
        /// <summary>
        /// Control event for controlling the UC
        /// </summary>
        public static event LoadControlDelegate LoadControlEvent;

        /// <summary>
        /// Button click event is for enabling and disabling the buttons on UI
        /// </summary>
        public static event ButtonClickDelegate ButtonClickEvent;

        /// <summary>
        ///  Group by project event is for grouping the devices based on the projects
        /// </summary>
        public static event GroupByProjectDelegate GroupByProjectEvent;

        /// <summary>
        /// Button state event is for enabling and disabling the button state
        /// </summary>
        public static event ButtonStateDelegate ButtonStateEvent;

        /// <summary>
        /// This is for Invoking the change of Load Control UC
        /// </summary>
        /// <param name="viewName">The name of the UC</param>
        /// <param name="variableBindingModel">Hold the variable binding model </param>
        public static void InvokeLoadControlEvent(string viewName, VariableBindingModel variableBindingModel)
        {
            // Each raise does nothing when there are no subscribers; all events are static and
            // shared across every view.
            LoadControlEvent?.Invoke(viewName, variableBindingModel);
        }

        /// <summary>
        /// This is for Invoking the button click event
        /// </summary>
        /// <param name="viewName">The name of the UC</param>
        /// <param name="command">Command used for enable/disable the buttons in UI</param>
        public static void InvokeButtonClickEvent(string viewName, string command)
        {
            // All subscribers get every click, so handlers must filter by view name themselves.
            ButtonClickEvent?.Invoke(viewName, command);
        }
        /// <summary>
        /// This is for Invoking the Group by Project Event
        /// </summary>
        /// <param name="value">The property value</param>
        public static void InvokeGroupByProjectEvent(bool value)
        {
            GroupByProjectEvent?.Invoke(value);
        }

        /// <summary>
        /// This is for Invoking the button state event
        /// </summary>
        /// <param name="name"> The name</param>
        /// <param name="isEnable">The enable/disable property</param>
        public static void InvokeButtonStateEvent(string name, bool isEnable)
        {
            // The button name is passed as given, so subscribers compare it to names such as
            // Create, Resolve and Delete.
            ButtonStateEvent?.Invoke(name, isEnable);
        }
    }
}
