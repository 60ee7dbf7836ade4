/*
 * Holds a fixed catalogue of error descriptions and the immutable record type for one entry. A
 * static list is built once, before the class is first used, by calling the public constructor for
 * each entry. The Defaults property hands that same list out as a sequence of base-class values.
 * Each entry carries a numeric Id, a text code, a category, a severity level and three texts: a
 * detailed message that may hold printf-style markers such as %s and %d, a short heading and a
 * suggested remedy. Nothing in the class fills in the markers or looks entries up; it only stores
 * and exposes them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.AlarmManagement
{
    /// <summary>
    /// Sealed, so no subclass can add state to an entry. Instances come from Defaults or from
    /// callers who use the public constructor. Both kinds share the ValreDexError base type, which
    /// is the element type of the catalogue list.
    /// </summary>
    public sealed class SystemError : ValreDexError
    {
        /// <summary>
        /// Filled by the static field initializer, which runs once before the class is first used,
        /// so every entry below exists before Defaults is first read. Each element is created
        /// through the public constructor, and the written order is kept: Defaults yields SYS01001
        /// first and APP10904 last. The readonly modifier fixes only which list the field holds.
        /// Nothing in this class adds, removes or reorders entries after initialization, so callers
        /// see exactly the sequence written here.
        /// </summary>
        private static readonly List<ValreDexError> DefaultErrors
            = new()
            {
                new SystemError(1, "SYS01001", SystemErrorType.System, SystemErrorLevel.Error, "Duplicated IP address.", "Duplicated IP address.", "Please change the IP address."),
                new SystemError(2, "A1000", SystemErrorType.Application, SystemErrorLevel.Error, "Failed to load the page of %s.", "Failed to load page", "re-transfer from BT"),
                new SystemError(3, "A1001", SystemErrorType.Application, SystemErrorLevel.Error, "SD is not supported.", "Failed to write file", "use USB-Storage"),
                new SystemError(4, "A1002", SystemErrorType.Application, SystemErrorLevel.Error, "SD is not supported.", "Failed to read file", "use USB-Storage"),
                new SystemError(5, "A1003", SystemErrorType.Application, SystemErrorLevel.Error, "The file does not exist.", "Failed to read file", "specify a file that exists."),
                new SystemError(6, "A2132", SystemErrorType.Application, SystemErrorLevel.Warning, "%s function is not supported.", "Not support a function", "use the support model."),
                new SystemError(7, "COM00001", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s cannot be configured as RS232c", "Port Configuration", "<Solution>"),
                new SystemError(8, "COM00002", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s cannot be configured as RS422/485", "Port Configuration", "<Solution>"),
                new SystemError(9, "COM00003", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s cannot use RTS/CTS control", "Port Configuration", "<Solution>"),
                new SystemError(10, "COM00004", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s cannot use DTR/DSR control", "Port Configuration", "<Solution>"),
                new SystemError(11, "COM00005", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s cannot use ER(DTR/CTS) control", "Port Configuration", "<Solution>"),
                new SystemError(12, "COM00006", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s Received data has been parity error", "SIO Error", "<Solution>"),
                new SystemError(13, "COM00007", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s Received data has been framing error", "SIO Error", "<Solution>"),
                new SystemError(14, "COM00008", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:This machine does not have any Ethernet interface", "Port Configuration", "<Solution>"),
                new SystemError(15, "COM00009", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s Cannot use the port", "Port Configuration", "<Solution>"),
                new SystemError(16, "COM00010", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:TCP port number (%d) is overlapped, or it is not completed to close the last TCP connection", "Port Configuration", "<Solution>"),
                new SystemError(17, "COM00011", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Connection was closed", "Port Configuration", "<Solution>"),
                new SystemError(18, "COM00012", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:UDP port number is overlapped (%d)", "Port Configuration", "<Solution>"),
                new SystemError(19, "COM00013", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:The 9th pin has not been set to VCC (5V Power Supply).Please check your cable or connected equipment", "Port Configuration", "<Solution>"),
                new SystemError(20, "COM00014", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Memory link type drivers cannot be used at the same time", "Driver Limitation", "<Solution>"),
                new SystemError(21, "COM00033", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for initial communication command (Error Code: %d[%XH])", "Error Replied", "<Solution>"),
                new SystemError(22, "COM00034", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for device read command (Error Code: %d[%XH])", "Error Replied", "<Solution>"),
                new SystemError(23, "COM00035", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for device write command (Error Code: %d[%XH])", "Error Replied", "<Solution>"),
                new SystemError(24, "COM00036", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for device read command (Error Code: %d[%XH] There are out of range devices)", "Error Replied", "<Solution>"),
                new SystemError(25, "COM00037", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for device write command (Error Code: %d[%XH] There are out of range devices)", "Error Replied", "<Solution>"),
                new SystemError(26, "COM00038", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for device read command (Error Code: %d[%XH] There are write only devices)", "Error Replied", "<Solution>"),
                new SystemError(27, "COM00039", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded for device write command (Error Code: %d[%XH] There are read only devices)", "Error Replied", "<Solution>"),
                new SystemError(28, "COM00040", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal response for initial communication command", "Illegal Reply", "<Solution>"),
                new SystemError(29, "COM00041", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal response for device read command", "Illegal Reply", "<Solution>"),
                new SystemError(30, "COM00042", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal response for device write command", "Illegal Reply", "<Solution>"),
                new SystemError(31, "COM00043", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Checksum error response for initial communication command", "Checksum", "<Solution>"),
                new SystemError(32, "COM00044", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Checksum error response for device read command", "Checksum", "<Solution>"),
                new SystemError(33, "COM00045", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Checksum error response for device write command", "Checksum", "<Solution>"),
                new SystemError(34, "COM00046", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Checksum error response from external device", "Checksum", "<Solution>"),
                new SystemError(35, "COM00047", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal response from external device", "Illegal Reply", "<Solution>"),
                new SystemError(36, "COM00048", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Error has been responded from external device (Error Code: %d[%XH])", "Error Replied", "<Solution>"),
                new SystemError(37, "COM00049", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Unknown devices exist in read devices", "Unknown Devices", "<Solution>"),
                new SystemError(38, "COM00050", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Unknown devices exist in write devices", "Unknown Devices", "<Solution>"),
                new SystemError(39, "COM00051", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Out of range devices exist in read devices (Address:%s)", "Out of range", "<Solution>"),
                new SystemError(40, "COM00052", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Out of range devices exist in write devices (Address:%s)", "Out of range", "<Solution>"),
                new SystemError(41, "COM00053", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:You cannot read the write only device (Address:%s)", "Out of range", "<Solution>"),
                new SystemError(42, "COM00054", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:You cannot write the read only device (Address:%s)", "Out of range", "<Solution>"),
                new SystemError(43, "COM00055", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Unknown variable address or tag name %s on the device", "Symbol error", "<Solution>"),
                new SystemError(44, "COM00056", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Size of %s is not consistent with PLC symbol is referring to (expected: %d bytes)", "Data type error", "<Solution>"),
                new SystemError(45, "COM00057", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Type of %s is not consistent with PLC symbol is referring to", "Data type warning", "<Solution>"),
                new SystemError(46, "COM00065", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:TCP connection open error (IP Address:%d.%d.%d.%d)", "Connection Failed", "<Solution>"),
                new SystemError(47, "COM00066", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:UDP target not found (IP Address:%d.%d.%d.%d)", "Connection Failed", "<Solution>"),
                new SystemError(48, "COM00067", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Response timed out for initial communication command", "Response timed out", "<Solution>"),
                new SystemError(49, "COM00068", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Response timed out for device read command", "Response timed out", "<Solution>"),
                new SystemError(50, "COM00069", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Response timed out for device write command", "Response timed out", "<Solution>"),
                new SystemError(51, "COM00070", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:The cable has been disconnected or the target has been powered off", "Connection Failed", "<Solution>"),
                new SystemError(52, "COM00071", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:The extend unit (%s) is not implemented", "Connection Failed", "<Solution>"),
                new SystemError(53, "COM00072", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal read request because this device has been off scan", "Off-scanned", "<Solution>"),
                new SystemError(54, "COM00073", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal write request because this device has been off scan", "Off-scanned", "<Solution>"),
                new SystemError(55, "COM00074", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Response timed out from external device", "Response timed out", "<Solution>"),
                new SystemError(56, "COM00075", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Illegal request because this device has been off scan", "Off-scaned", "<Solution>"),
                new SystemError(57, "COM00081", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s Received data has been overrun error", "SIO Error", "<Solution>"),
                new SystemError(58, "COM00082", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:UDP transmit failed because of short buffer", "Ethernet error", "<Solution>"),
                new SystemError(59, "COM00083", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:Socket Error (Error Code:%d[%XH])", "Ethernet error", "<Solution>"),
                new SystemError(60, "COM00084", SystemErrorType.Communication, SystemErrorLevel.Error, "Too many requests to write. The request was ignored", "Internal error", "<Solution>"),
                new SystemError(61, "COM00085", SystemErrorType.Communication, SystemErrorLevel.Error, "Too many requests to read. The request was ignored", "Internal error", "<Solution>"),
                new SystemError(62, "COM00086", SystemErrorType.Communication, SystemErrorLevel.Error, "Too many requests to external device. The request was ignored", "Internal error", "<Solution>"),
                new SystemError(63, "COM00088", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:The station number of Multilink function duplicates that of another device", "Multi-link error", "<Solution>"),
                new SystemError(64, "COM00089", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:The address of the Multilink communication information is different from the other station", "Multi-link error", "<Solution>"),
                new SystemError(65, "COM00090", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:Response timed out from external device", "Response timed out", "<Solution>"),
                new SystemError(66, "COM00091", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:Checksum error response for Multilink command", "Multi-link error", "<Solution>"),
                new SystemError(67, "COM00092", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:Failed to update the Multilink communication information", "Multi-link error", "<Solution>"),
                new SystemError(68, "COM00093", SystemErrorType.Communication, SystemErrorLevel.Error, "%s:%s:Since cannot join to Multilink token, the request was unreceivable", "Multi-link error", "<Solution>"),
                new SystemError(69, "COM00113", SystemErrorType.Communication, SystemErrorLevel.Error, "Communication System Assertion (%s)", "Communication Error", "<Solution>"),
                new SystemError(70, "COM00114", SystemErrorType.Communication, SystemErrorLevel.Error, "%s", "Communication Error", "<Solution>"),
                new SystemError(71, "COM00115", SystemErrorType.Communication, SystemErrorLevel.Error, "Since a buffer was insufficient, the request was unreceivable", "<SimpleMessage>", "<Solution>"),
                new SystemError(72, "COM00116", SystemErrorType.Communication, SystemErrorLevel.Error, "Since it shifted to OffLine mode, the read request was canceled", "<SimpleMessage>", "<Solution>"),
                new SystemError(73, "COM00117", SystemErrorType.Communication, SystemErrorLevel.Error, "Since it shifted to OffLine mode, the write request was canceled", "<SimpleMessage>", "<Solution>"),
                new SystemError(74, "COM00118", SystemErrorType.Communication, SystemErrorLevel.Error, "Since it shifted to OffLine mode, the request to external device was canceled", "<SimpleMessage>", "<Solution>"),
                new SystemError(75, "COM00119", SystemErrorType.Communication, SystemErrorLevel.Error, "File is corrupted during transfer. Download the project file again.", "<Download error>", "<Solution>"),
                new SystemError(76, "COM00120", SystemErrorType.Communication, SystemErrorLevel.Error, "Settings are corrupted during transfer. Download the project file again.", "<Download error>", "<Solution>"),
                new SystemError(77, "COM00121", SystemErrorType.Communication, SystemErrorLevel.Error, "Unable to access a driver. Install the screen editor software again.", "<Download error>", "<Solution>"),
                new SystemError(78, "APP10101", SystemErrorType.Communication, SystemErrorLevel.Error, "Other Recipe operation is executing.", "<Recipe operation error>", "<Solution>"),
                new SystemError(79, "APP10110", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Create operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(80, "APP10120", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Delete operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(81, "APP10130", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Save operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(82, "APP10140", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Load operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(83, "APP10150", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Send operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(84, "APP10160", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Snapshot operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(85, "APP10170", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Compare operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(86, "APP10180", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Import operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(87, "APP10190", SystemErrorType.Communication, SystemErrorLevel.Error, "Recipe Export operation failed.", "<Recipe operation error>", "<Solution>"),
                new SystemError(88, "APP10501", SystemErrorType.Communication, SystemErrorLevel.Error, "An internal error occurred.", "<Talviza operation error>", "<Solution>"),
                new SystemError(89, "APP10502", SystemErrorType.Communication, SystemErrorLevel.Error, "Connection failed. The Ethernet port 8000 is used by other application.", "<Talviza operation error>", "<Solution>"),
                new SystemError(90, "APP10503", SystemErrorType.Communication, SystemErrorLevel.Error, "Sending failed.", "<Talviza operation error>", "<Solution>"),
                new SystemError(91, "APP10504", SystemErrorType.Communication, SystemErrorLevel.Error, "Unknown format version. The NX controller's format version is not supported.", "<Talviza operation error>", "<Solution>"),
                new SystemError(92, "APP10505", SystemErrorType.Communication, SystemErrorLevel.Error, "Invalid data. Enter the data and try again.", "<Talviza operation error>", "<Solution>"),
                new SystemError(93, "APP10506", SystemErrorType.Communication, SystemErrorLevel.Error, "File save error. Application cannot save the file.", "<Talviza operation error>", "<Solution>"),
                new SystemError(94, "APP10507", SystemErrorType.Communication, SystemErrorLevel.Error, "File open error. Application cannot open the file.", "<Talviza operation error>", "<Solution>"),
                new SystemError(95, "APP10508", SystemErrorType.Communication, SystemErrorLevel.Error, "Invalid file. Use the file saved by the application.", "<Talviza operation error>", "<Solution>"),
                new SystemError(96, "APP10509", SystemErrorType.Communication, SystemErrorLevel.Error, "Composition error.", "<Talviza operation error>", "<Solution>"),
                new SystemError(97, "APP10510", SystemErrorType.Communication, SystemErrorLevel.Error, "Comparison failure error. Restore data again.", "<Talviza operation error>", "<Solution>"),
                new SystemError(98, "APP10511", SystemErrorType.Communication, SystemErrorLevel.Error, "The equipment is not connected.", "<Talviza operation error>", "<Solution>"),
                new SystemError(99, "APP10512", SystemErrorType.Communication, SystemErrorLevel.Error, "System configuration is different.", "<Talviza operation error>", "<Solution>"),
                new SystemError(100, "APP10513", SystemErrorType.Communication, SystemErrorLevel.Error, "Backup/Restore failed. 2 or more ChainData of Talviza is not supported.", "<Talviza operation error>", "<Solution>"),
                new SystemError(101, "SYS00001", SystemErrorType.Communication, SystemErrorLevel.Error, "The volume is write protected.", "<Download error>", "<Solution>"),
                new SystemError(102, "SYS00002", SystemErrorType.Communication, SystemErrorLevel.Error, "Invalid path (%s).", "<Download error>", "<Solution>"),
                new SystemError(103, "SYS00003", SystemErrorType.Communication, SystemErrorLevel.Error, "The backup file is corrupted.", "<Download error>", "<Solution>"),
                new SystemError(104, "SYS00004", SystemErrorType.Communication, SystemErrorLevel.Error, "Invalid xml file (%s).", "<Download error>", "<Solution>"),
                new SystemError(105, "SYS00006", SystemErrorType.Communication, SystemErrorLevel.Error, "The project designed for the other product %s cannot be deployed on this product %s, during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(106, "SYS00007", SystemErrorType.Communication, SystemErrorLevel.Error, "The system version (%s) is higher than current system version (%s), during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(107, "SYS00008", SystemErrorType.Communication, SystemErrorLevel.Error, "The system version (%s) is lower than current system version (%s), during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(108, "SYS00009", SystemErrorType.Communication, SystemErrorLevel.Error, " %s file is not available during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(109, "SYS00010", SystemErrorType.Communication, SystemErrorLevel.Error, "Not enough space (%s) on this product, during the %s process. Minimum space required is %s.", "<Download error>", "<Solution>"),
                new SystemError(110, "SYS00011", SystemErrorType.Communication, SystemErrorLevel.Error, "Restore of %s from the backup file failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(111, "SYS00012", SystemErrorType.Communication, SystemErrorLevel.Error, "Extraction of %s archive failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(112, "SYS00013", SystemErrorType.Communication, SystemErrorLevel.Error, "Unable to close HMI function during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(113, "SYS00014", SystemErrorType.Communication, SystemErrorLevel.Error, "The upload type (%s) is not supported in this version.", "<Download error>", "<Solution>"),
                new SystemError(114, "SYS00015", SystemErrorType.Communication, SystemErrorLevel.Error, "%s archive creation failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(115, "SYS00016", SystemErrorType.Communication, SystemErrorLevel.Error, "Response not received during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(116, "SYS00017", SystemErrorType.Communication, SystemErrorLevel.Error, "Creation of the %s folder failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(117, "SYS00018", SystemErrorType.Communication, SystemErrorLevel.Error, "Failed to switch to %s state during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(118, "SYS00019", SystemErrorType.Communication, SystemErrorLevel.Error, "Data reception failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(119, "SYS00020", SystemErrorType.Communication, SystemErrorLevel.Error, "The size of the file to transfer is null during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(120, "SYS00021", SystemErrorType.Communication, SystemErrorLevel.Error, "The initialization of transfer server failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(121, "SYS00022", SystemErrorType.Communication, SystemErrorLevel.Error, "Creation of the %s file failed during the %s process.", "<Download error>", "<Solution>"),
                new SystemError(122, "SYS00101", SystemErrorType.Communication, SystemErrorLevel.Error, "The time variable value is invalid or has reached the maximum limit due to the passage of time. The variable value is reset to %s", "<Invalid time>", "<Solution>"),
                new SystemError(123, "SYS00201", SystemErrorType.Communication, SystemErrorLevel.Error, "Invalid user name or password. Type the user name and password again.", "<Login error>", "<Solution>"),
                new SystemError(124, "SYS00202", SystemErrorType.Communication, SystemErrorLevel.Error, "Unable to log in. The user database is inaccessible, missing or corrupt.", "<Login error>", "<Solution>"),
                new SystemError(125, "SYS02001", SystemErrorType.Communication, SystemErrorLevel.Error, "Charge the backup battery.", "<Battery error>", "Supply power to this product for few days and fully recharge the battery."),
                new SystemError(126, "SYS02002", SystemErrorType.Communication, SystemErrorLevel.Error, "Running out of power in the backup battery. Replace the backup battery.", "<Battery error>", "<Solution>"),
                new SystemError(127, "SYS02003", SystemErrorType.Communication, SystemErrorLevel.Error, "The data in the backup memory (SRAM) has been deleted due to run out of the backup battery.", "<Battery error>", "<Solution>"),
                new SystemError(128, "SYS02004", SystemErrorType.Communication, SystemErrorLevel.Error, "Clock data has been initialized.", "<Battery error>", "<Solution>"),
                new SystemError(129, "SYS03001", SystemErrorType.System, SystemErrorLevel.Error, "Calibration data has been initialized.", "<Calibration error>", "<Solution>"),
                new SystemError(130, "SYS03011", SystemErrorType.System, SystemErrorLevel.Error, "AlarmDB does not exist in %s.", "<<DataManagement error>>", "Place the necessary files in the specified location."),
                new SystemError(131, "SYS03012", SystemErrorType.System, SystemErrorLevel.Error, "AlarmDefinitionDB does not exist in %s.", "<<DataManagement error>>", "Place the necessary files in the specified location."),
                new SystemError(132, "SYS03013", SystemErrorType.System, SystemErrorLevel.Error, "DataLoggingDB does not exist in %s.", "<<DataManagement error>>", "Place the necessary files in the specified location."),
                new SystemError(133, "SYS03014", SystemErrorType.System, SystemErrorLevel.Error, "RecipeDB does not exist in %s.", "<<DataManagement error>>", "Place the necessary files in the specified location."),
                new SystemError(134, "SYS03015", SystemErrorType.System, SystemErrorLevel.Error, "Japanese dictionary does not exist in %s.", "<<DataManagement error>>", "Place the necessary files in the specified location."),
                new SystemError(140, "SYS00029", SystemErrorType.System, SystemErrorLevel.Error, "Cannot connect to FTP server (%s).", "<Download error>", "Configure a valid server address or check the network status."),
                new SystemError(141, "SYS00030", SystemErrorType.System, SystemErrorLevel.Error, "Login failed to the FTP server (%s).", "<Download error>", "Enter a valid user name and password."),
                new SystemError(142, "SYS00031", SystemErrorType.System, SystemErrorLevel.Error, "File download (%s) failed from the FTP server (%s)", "<Download error>", "Enter a valid file path and check if the file exist on the server."),
                new SystemError(143, "APP10601", SystemErrorType.Application, SystemErrorLevel.Error, "External storage is not inserted.", "", "Insert external storage."),
                new SystemError(144, "APP10602", SystemErrorType.Application, SystemErrorLevel.Error, "External storage does not have enough free space.", "", "Check whether the external storage has sufficient space."),
                new SystemError(145, "APP10603", SystemErrorType.Application, SystemErrorLevel.Error, "Failed to export the operation log data to the external storage.", "", "'- Check whether the external storage is inserted properly.- Release the lock of SD Card."),
                new SystemError(146, "APP10604", SystemErrorType.Application, SystemErrorLevel.Error, "Number of files in the export folder have exceeded the limit.", "", "Change the external storage.Remove the files from the export folder."),
                new SystemError(147, "SYS03016", SystemErrorType.System, SystemErrorLevel.Error, "OperationLogDB is not existed in %s.", "<<DataManagement error>>", "Place the necessary files in the specified location."),
                new SystemError(148, "SYS00102", SystemErrorType.System, SystemErrorLevel.Error, "Failed to overwrite the file (%s).", "\u003CFile access error>", "Check if the file is read-only and verify the file name."),
                new SystemError(149, "SYS00032", SystemErrorType.System, SystemErrorLevel.Error, "The runtime was restarted. An unexpected error occurred.", "<Unexpected error>", "<Solution>"),
                new SystemError(150, "SYS00033", SystemErrorType.System, SystemErrorLevel.Error, "Changing Date/Time requires administrator rights.", "<Admin right error>", "Log in with a user set up with administrator rights."),
                new SystemError(151, "SYS00034", SystemErrorType.System, SystemErrorLevel.Error, "Unable to export to the specified destination folder.", "<Admin right error>", "Enter a valid destination folder or launch the application with the \"Run as Administrator\" option."),
                new SystemError(152, "SYS00035", SystemErrorType.System, SystemErrorLevel.Error, "Launch Application operation requires administrator rights.", "<Admin right error>", "Log in with a user set up with administrator rights."),
                new SystemError(153, "SYS00036", SystemErrorType.System, SystemErrorLevel.Error, "Transfer from external storage requires administrator rights.", "<Download error>", "Log in with a user set up with administrator rights."),
                new SystemError(154, "COM00076", SystemErrorType.System, SystemErrorLevel.Error, "%s: Requested device address (%s) does not exist on connected equipment.", "", "Please check the Device/PLC Connection Manual for supported device addresses, and in the screen editing software, change the device address.To change the device address, in the[Project Explorer] window, go to[Variables] and click[All Variables].Find the variable with the unsupported device address and change the address in the[Device Address] field."),
                new SystemError(155, "SYS00037", SystemErrorType.System, SystemErrorLevel.Error, "The system data is invalid. Transfer the project file again using the file system transfer method.", "<Download error>", "<Solution>"),
                new SystemError(156, "APP10701", SystemErrorType.Application, SystemErrorLevel.Error, "Failed to copy/paste files.", "<FileManager error>", ""),
                new SystemError(157, "APP10702", SystemErrorType.Application, SystemErrorLevel.Error, "Failed to cut/paste files.", "<FileManager error>", ""),
                new SystemError(158, "APP10703", SystemErrorType.Application, SystemErrorLevel.Error, "Failed to delete files.", "<FileManager error>", ""),
                new SystemError(159, "APP10801", SystemErrorType.Application, SystemErrorLevel.Error, "%s: TCP port number (%d) is used by multiple functions.", "<WebFunction error>", "Change the port number of either the Web function or PLC driver."),
                new SystemError(160, "APP10201", SystemErrorType.Application, SystemErrorLevel.Error, "%s: Invalid value for equipment property.", "<Equipment operation error>", "Set a supported value in 'OverwriteValue' of the equipment property."),
                new SystemError(161, "APP10903", SystemErrorType.Application, SystemErrorLevel.Error, "Unable to load content (ID: %d, %s) onto screen (ID: %d). The number of local variables on the screen and content has reached the limit.", "Object usage limit exceeded error", "Reduce the number of objects on the content and/or screen."),
                new SystemError(162, "APP10904", SystemErrorType.Application, SystemErrorLevel.Error, "Unable to load screen: ID %d. The number of objects on the screen has reached its limit.", "Object usage limit exceeded error", "Reduce the number of objects on the screen.")
            };

        /// <summary>
        /// The constructor for system error.
        /// </summary>
        public SystemError(int id, string errCode, SystemErrorType sysErrorType, SystemErrorLevel sysErrorLevel, string detail, string simple, string howToSolve)
        {
            // Assigns each argument to the matching get-only property and performs no checks. Null
            // texts, a zero or negative Id, and an Id or code that another entry already uses are
            // all accepted as given. Because the properties have no setters, these seven
            // assignments are the only place an instance's values are set, and an instance never
            // changes afterwards.
            Id = id;
            // The code is kept exactly as passed, letters and leading zeros included, so
            // "COM00010" and "COM10" are different values. Any comparison against it has to use
            // the full text.
            ErrorCode = errCode;
            SystemErrorType = sysErrorType;
            // Level is stored separately from the category, so any pairing of the two is allowed.
            // In the catalogue the single Warning entry is an Application entry.
            Level = sysErrorLevel;
            // The detail text is stored with its format markers unfilled. For example, COM00065
            // keeps "%s:TCP connection open error (IP Address:%d.%d.%d.%d)" verbatim, which has
            // five markers: one %s and four %d.
            DetailMessage = detail;
            // The short text may be an empty string. It is stored as is and is not replaced by the
            // detail text when empty.
            SimpleMessage = simple;
            // Solution is stored last and, like the other texts, without trimming or normalising.
            // Entries such as APP10603, whose remedy starts with an apostrophe and a dash, reach
            // callers exactly as written.
            Solution = howToSolve;
        }

        /// <summary>
        /// Returns the static list itself rather than a copy, typed as IEnumerable so callers see a
        /// sequence of base-class values. Every call yields the same instances in the same order,
        /// and enumerating it again only walks the list. Because the initializer always populates
        /// the list, Defaults is never null or empty.
        /// </summary>
        public static IEnumerable<ValreDexError> Defaults => DefaultErrors;

        /// <summary>
        /// The full message, which may contain C printf-style markers: %s for text, %d for a
        /// decimal integer and %X for hexadecimal. These are not .NET composite-format items such
        /// as {0}, so string.Format leaves them untouched. In "(Error Code: %d[%XH])" the H is
        /// literal text after %X, so a code of 26 given to both markers reads "26[1AH]". Some
        /// details have no markers, while COM00114 is only "%s", so its whole text comes from the
        /// substituted value.
        /// </summary>
        public string DetailMessage { get; }

        /// <summary>
        /// The textual key of the entry. Prefixes in the catalogue (SYS, A, COM, APP) group related
        /// entries, but entries with different prefixes can share a SystemErrorType. Grouping by
        /// prefix and grouping by category therefore give different results.
        /// </summary>
        public string ErrorCode { get; }

        /// <summary>
        /// Numeric key written by hand in the catalogue. The values run 1 to 134 and then jump to
        /// 140, so an Id is not the entry's position. The element at index 134 of Defaults has Id
        /// 140, and indexing the list with Id - 1 reaches a different entry from that point on.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Severity of the entry. In the built-in catalogue every entry uses SystemErrorLevel.Error
        /// except A2132, which is the only Warning. The short text of COM00057 says warning, yet
        /// its Level is Error, so severity has to be read from this property and not from the
        /// texts.
        /// </summary>
        public SystemErrorLevel Level { get; }

        public string SimpleMessage { get; }

        /// <summary>
        /// Suggested remedy text. It can be empty (APP10701 to APP10703), a short phrase, or
        /// several sentences; COM00076 holds a multi-sentence instruction with menu names in square
        /// brackets. Many communication and download entries carry the same literal
        /// "&lt;Solution&gt;" text, so display code cannot assume a remedy is unique to one entry.
        /// </summary>
        public string Solution { get; }

        /// <summary>
        /// Category of the entry, passed per entry and not derived from the code, so the prefix
        /// does not decide it. APP10101 to APP10513 and SYS00001 to SYS02004 are Communication, and
        /// the APP codes listed from APP10601 onward are Application. COM00076 is System, while
        /// every other COM code is Communication. Filtering by category must therefore use this
        /// property and not the code's letters.
        /// </summary>
        public SystemErrorType SystemErrorType { get; }
    }
}
