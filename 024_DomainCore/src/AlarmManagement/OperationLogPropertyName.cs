/*
 * Gives each operation-log setting its property name as a string constant, every one being
 * "OperationLog." followed by the setting, so code that reads or writes these settings shares one
 * spelling.
 */
namespace Domain.Core.AlarmManagement;

/// <summary>
/// Being const, these values are compiled into each calling assembly, which must be rebuilt if one
/// changes.
/// </summary>
public static class OperationLogPropertyName
{
    public const string EncryptDatabaseName = "OperationLog.EncryptDatabase";
    public const string GraphicalObjectsWithTouchFunctionName = "OperationLog.GraphicalObjectsWithTouchFunction";
    public const string ScreenChangeName = "OperationLog.ScreenChange";
    public const string TargetDateTimeChangeName = "OperationLog.TargetDateTimeChange";
    public const string RuntimeLanguageChangeName = "OperationLog.RuntimeLanguageChange";
    public const string HMIBootShutdownRebootName = "OperationLog.HMIBootShutdownReboot";
    public const string HardwareConfigurationChangeName = "OperationLog.HardwareConfigurationChange";
    public const string TransferProjectName = "OperationLog.TransferProject";
    public const string RemoteAccessName = "OperationLog.RemoteAccess";
    public const string MonopolizeOperationName = "OperationLog.MonopolizeOperation";
    public const string EnabledName = "OperationLog.Enabled";
    public const string UserLoginStatusName = "OperationLog.UserLoginStatus";
    public const string EquipmentPropertyChangesName = "OperationLog.EquipmentPropertyChanges";
}
