namespace MELSALIO.Swf.VariableBindingManagementUI.Enums
{
    /// <summary>
    /// The views BindingContentPresenter shows, by name: the device list, the device links of one
    /// device and the variable links between two devices.
    /// </summary>
    public enum Views
    {
        DeviceExplorer,
        DeviceBindingView,
        VariableBindingView
    }
}
