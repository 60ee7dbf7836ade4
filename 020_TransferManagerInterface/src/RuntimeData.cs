/*
 * Kinds of runtime data, paired with a TransferAction in the action list that
 * ITransferManager.Update receives.
 */
namespace TransferManagerInterface {
    public enum RuntimeData {
        All,
        Alarm,
        DataLogging,
        Recipe,
        UserManagement,
        RetentiveVariable,
        DriverSetting,
        HardwareSetting,
        OperationLog,
        Ethernet1,
        Ethernet2,
        KeepLocalStorage,
        AlarmHistory,
        CommunicationSetting,
        FullBackup,
        NodeTPPKGRunTime,
        SystemLog,
        TPPKGRunTime
    }
}
