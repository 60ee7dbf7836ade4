/*
 * Declares a contract for a device transfer client and the constants its callers use. Login opens
 * a session either by USB type or by IP address, port and passive flag, and Logout closes it. The
 * other methods read the machine ID, hardware values and protection state, lift protection with a
 * username and password, and send image buffers. Every method returns a UInt32 status that can be
 * compared with the ERRORCODE constants.
 */
using System;

namespace TransferCoreDotNETInterface
{
    /// <summary>
    /// The ERRORCODE values are CodesDef members cast to UInt32, so they compare directly with the
    /// interface's UInt32 results.
    /// </summary>
    public class TransferCoreDotNETDef
    {
        public const UInt16 USB_TYPE_SP = 0x00;
        public const UInt16 USB_TYPE_GP = 0x01;
        /// <summary>
        /// Port 21 is the standard FTP control port, for the IP overload of Login.
        /// </summary>
        public const UInt16 DEFAULT_FTP_PORT = 21;

        public const UInt32 ERRORCODE_SUCCESS = (UInt32)CodesDef.CODE_SUCCESS;
        public const UInt32 ERRORCODE_UNEXPECTED = (UInt32)CodesDef.CODE_UNEXPECTED;
        public const UInt32 ERRORCODE_TIMEOUT = (UInt32)CodesDef.CODE_TIMEOUT;
        public const UInt32 ERRORCODE_CANNOT_FIND_TARGET = (UInt32)CodesDef.CODE_CANNOT_FIND_TARGET;
        public const UInt32 ERRORCODE_CANNOT_LOGIN = (UInt32)CodesDef.CODE_CANNOT_LOGIN;
        public const UInt32 ERRORCODE_INVALID_USERNAME = (UInt32)CodesDef.CODE_INVALID_USERNAME;
        public const UInt32 ERRORCODE_INVALID_PASSWORD = (UInt32)CodesDef.CODE_INVALID_PASSWORD;
        public const UInt32 ERRORCODE_INVALID_USBTYPE = (UInt32)CodesDef.CODE_INVALID_USBTYPE;
        public const UInt32 ERRORCODE_INVALID_DRAMSIZE = (UInt32)CodesDef.CODE_INVALID_DRAMSIZE;
    }

    public interface ITransferCoreDotNET
    {
        //  SP usb type : 0x00
        //  GP usb type : 0x01
        UInt32 Login(
            UInt16 USBType);

        UInt32 Login(
            Byte[] IpAddress,
            UInt16 Port,
            Boolean IsPasv);

        UInt32 Logout();

        UInt32 GetMachineID(
            out UInt64 MachineID);

        UInt32 GetHardwareInformation(
            out System.Collections.Generic.IDictionary<string, UInt16> dict);

        UInt32 IsProtect(
            out Boolean isProtected);

        UInt32 Unprotect(
            string username,
            string password);

        /// <summary>
        /// Each Transfer method takes the byte count in Length, separate from the Buffer array
        /// itself.
        /// </summary>
        UInt32 TransferUpdateProgram(
            Byte[] Buffer,
            UInt32 Length);

        UInt32 TransferINIT();

        UInt32 TransferXLOADER(
            Byte[] Buffer,
            UInt32 Length);

        UInt32 TransferBOOTLOADER(
            Byte[] Buffer,
            UInt32 Length);

        UInt32 TransferBOOTDATA(
            Byte[] Buffer,
            UInt32 Length);

        UInt32 TransferRAWDATA(
            Byte[] Buffer,
            UInt32 Length);

        UInt32 TransferROOTFS(
            Byte[] Buffer,
            UInt32 Length);

        UInt32 TransferLINUXKERNEL(
            Byte[] Buffer,
            UInt32 Length);
    }
}
