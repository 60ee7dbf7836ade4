/*
 * Delegate signatures for button clicks, button enable state, control loading and project
 * grouping; the model argument of LoadControlDelegate defaults to null.
 */
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;

namespace MELSALIO.Swf.VariableBindingManagementUI.Utilities
{
    public delegate void ButtonClickDelegate(string viewName, string command);
    public delegate void ButtonStateDelegate(string name, bool isEnable);
    public delegate void LoadControlDelegate(string viewName,
        VariableBindingModel variableBindingModel = null);

    public delegate void GroupByProjectDelegate(bool value);
}
