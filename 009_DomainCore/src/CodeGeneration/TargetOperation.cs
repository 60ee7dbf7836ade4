namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Target operation block types; the script generator factory hands one of these to the
    /// TargetOperationGenerator it creates.
    /// </summary>
    internal static class TargetOperation
    {
        internal const string PerformRuntimeOperation = nameof(PerformRuntimeOperation);
        internal const string PerformExternalDeviceOperation = nameof(PerformExternalDeviceOperation);
        internal const string Beep = nameof(Beep);
        internal const string LaunchControlPanel = nameof(LaunchControlPanel);
        internal const string LaunchApplication = nameof(LaunchApplication);
        internal const string SelfDownload = nameof(SelfDownload);
        internal const string PhysicalLED = nameof(PhysicalLED);
        internal const string PerformLocalStorageOperation = nameof(PerformLocalStorageOperation);
        internal const string PerformFileOperation = nameof(PerformFileOperation);
    }

    /// <summary>
    /// Operation names of the value change and file management blocks, and the action note of a
    /// value change.
    /// </summary>
    internal static class OperationType
    {
        internal const string ChangeValue = nameof(ChangeValue);
        internal const string ChangeBoolValue = nameof(ChangeBoolValue);
        internal const string ChangeStringValue = nameof(ChangeStringValue);
        internal const string ValueChange = nameof(ValueChange);
        internal const string CopyPaste = nameof(CopyPaste);
        internal const string CutPaste = nameof(CutPaste);
        internal const string Delete = nameof(Delete);
    }

    /// <summary>
    /// What a file operation does when the destination file exists.
    /// </summary>
    internal static class WhenConflictType
    {
        internal const string Overwrite = nameof(Overwrite);
        internal const string Skip = nameof(Skip);
        internal const string KeepBoth = nameof(KeepBoth);
        internal const string ConfirmationMessage = nameof(ConfirmationMessage);
    }

    /// <summary>
    /// Operators of a bool value change that carry a value.
    /// </summary>
    internal static class OperatorType
    {
        internal const string Set = nameof(Set);
        internal const string Reset = nameof(Reset);
    }
}
