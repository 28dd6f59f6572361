/*
 * Declares the printer driver's native entry points as static P/Invoke methods, and StatusAPI is
 * the caller shown for them. Each function except RpOpenMonPrinterW takes the session number that
 * RpOpenMonPrinterW returns. Each returns an int status that the caller casts to ErrorCode.
 * Buffers are passed as IntPtr, so a caller must pin a managed array for the length of the call.
 * Ref arguments carry a capacity or initial value in and a count or value back out.
 */
using System;
using System.Runtime.InteropServices;
namespace NorreTec
{
    class DllLoad
    {
        /// <summary>
        /// The W entry points are marshalled with CharSet.Unicode, so strings go to the driver as
        /// UTF-16 rather than under the default ANSI conversion.
        /// </summary>
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpOpenMonPrinterW", CharSet = CharSet.Unicode)]
        public static extern int RpOpenMonPrinterW(int type, string printerName);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpCloseMonPrinter")]
        public static extern int RpCloseMonPrinter(int sessionId);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpLockPrinter")]
        public static extern int RpLockPrinter(int sessionId, UInt32 timeout);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpUnlockPrinter")]
        public static extern int RpUnlockPrinter(int sessionId);
        /// <summary>
        /// readLength is both the size of the buffer at data on entry and the number of bytes read
        /// on return; the bool uses default marshalling, a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpDirectIOEx")]
        public static extern int RpDirectIOEx(int sessionId, UInt32 writeLength, IntPtr cmd, ref UInt32 readLength, IntPtr data, UInt32 timeout, bool readFlag, byte option);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpResetPrinter")]
        public static extern int RpResetPrinter(int sessionId);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpGetStatus")]
        public static extern int RpGetStatus(int sessionId, ref UInt32 status);
        /// <summary>
        /// The driver can call the FncCbStatus delegate after this returns, but the marshaller
        /// keeps it alive only for the call itself, so the caller must hold its own reference until
        /// RpCancelStatusBack.
        /// </summary>
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpSetStatusBackFunction")]
        public static extern int RpSetStatusBackFunction(int sessionId, FncCbStatus callbackStatus);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpCancelStatusBack")]
        public static extern int RpCancelStatusBack(int sessionId);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpPowerOff")]
        public static extern int RpPowerOff(int sessionId);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpGetCounter")]
        public static extern int RpGetCounter(int sessionId, UInt16 index, ref int data);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpResetCounter")]
        public static extern int RpResetCounter(int sessionId, UInt16 index);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpGetType")]
        public static extern int RpGetType(int sessionId, ref byte typeId, ref byte font, ref byte exrom, ref byte special);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpGetPrnCapability")]
        public static extern int RpGetPrnCapability(int sessionId, byte id, ref byte readLength, IntPtr data);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpOpenDrawer")]
        public static extern int RpOpenDrawer(int sessionId, byte drawer, byte pulse);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpSendDataFileW", CharSet = CharSet.Unicode)]
        public static extern int RpSendDataFileW(int sessionId, string fileName);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpDirectSendReadW", CharSet = CharSet.Unicode)]
        public static extern int RpDirectSendReadW(int sessionId, string cmdName, string readType, ref UInt32 readLength, IntPtr data, UInt32 timeout, bool readFlag);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpGetProperty")]
        public static extern int RpGetProperty(int sessionId, IntPtr devmode, byte id, IntPtr data, ref UInt32 size);
        [DllImport(DevInfo.DllFileName, EntryPoint = "RpSetProperty")]
        public static extern int RpSetProperty(int sessionId, IntPtr devmode, byte id, IntPtr data, ref UInt32 size);
    }
}
