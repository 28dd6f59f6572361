/*
 * Wraps the native driver calls of DllLoad in methods that return an ErrorCode and turn any
 * exception inside their try blocks into ERR_ABORT. Each native call passes the static sessionId,
 * and each non-success result is stored in lastError. OpenMonPrinter must succeed before the other
 * calls, since it stores the session number they all pass, and CloseMonPrinter clears it again.
 * Raw 32-bit status words, whether read through the Status property or pushed by the driver into
 * CBFuncProc after SetStatusBack, become ASB flags through SetReturnStatus. Byte buffers are
 * pinned with GCHandle for each native call and released in finally blocks.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace NorreTec
{
    public class StatusAPI
    {
        /// <summary>
        /// Subscribers receive the status already translated into ASB flags by SetReturnStatus, not
        /// the raw word from the driver.
        /// </summary>
        public delegate void StatusCallbackHandler(ASB status);
        /// <summary>
        /// Explicit accessors marked Synchronized lock this instance while delegates are combined
        /// or removed; CBFuncProc reads the field without that lock and copies it to a local first.
        /// </summary>
        public event StatusCallbackHandler StatusCallback
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { statusCallback += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { statusCallback -= value; }
        }
        /// <summary>
        /// Holds only the most recent failure, and successful calls do not reset it, so it can be
        /// older than the last call; each instance has its own copy while the session is shared.
        /// </summary>
        ErrorCode lastError = ErrorCode.SUCCESS;
        /// <summary>
        /// Static lock taken only by OpenMonPrinter, so two concurrent opens from any instances
        /// cannot both see sessionId as 0 and both store a session.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// Reads the static sessionId, so every instance reports the same value once any one of
        /// them has opened the printer.
        /// </summary>
        public bool IsValid { get { if (sessionId == 0) return false; else return true; }}

        public ErrorCode LastError
        {
            get { return lastError; } 
        }

        /// <summary>
        /// Session number from RpOpenMonPrinterW, shared by all instances; 0 means no session is
        /// open, which is what OpenMonPrinter checks before opening.
        /// </summary>
        static int sessionId = 0;

        /// <summary>
        /// Static, so the delegate stays referenced while the driver can still call it; it holds
        /// only the most recently created delegate, and a successful CancelStatusBack sets it back
        /// to null.
        /// </summary>
        static FncCbStatus callback = null;
        /// <summary>
        /// Backing field for StatusCallback, per instance; CBFuncProc reads the copy of the
        /// instance whose method was wrapped in the registered delegate.
        /// </summary>
        StatusCallbackHandler statusCallback = null;


        /// <summary>
        /// Polls the driver on every read; if the call fails, status stays 0 and the getter returns
        /// an empty flag set, so only LastError separates a failed read from a printer with no
        /// flags set.
        /// </summary>
        public ASB Status {
            get {

                UInt32 status = 0;

                try
                {
                    ErrorCode err = (ErrorCode)DllLoad.RpGetStatus(sessionId, ref status);
                    if (err != ErrorCode.SUCCESS)
                        lastError = err;
                }
                catch
                {
                    lastError = ErrorCode.ERR_ABORT;
                }

                return SetReturnStatus(status); 
            }

        }

        /// <summary>
        /// Returns ERR_OPENED without calling the driver if a session is already open, including
        /// one opened through another instance.
        /// </summary>
        public ErrorCode OpenMonPrinter(OpenType type, string name)
        {
            lock (syncObject)
            {
                ErrorCode ret = ErrorCode.SUCCESS;

                try
                {
                    if (sessionId != 0)
                    {
                        lastError = ErrorCode.ERR_OPENED;
                        return lastError;
                    }

                    ret = (ErrorCode)DllLoad.RpOpenMonPrinterW((int)type, name);
                    // The driver returns either a negative error code or the new session number;
                    // for example a return of 5 sets sessionId to 5 and the method reports
                    // SUCCESS.
                    if ((int)ret < 0)
                    {
                        lastError = ret;
                    }
                    else
                    {
                        sessionId = (int)ret;
                        ret = ErrorCode.SUCCESS;
                    }
                }
                catch
                {
                    ret = ErrorCode.ERR_ABORT;
                    lastError = ret;
                }

                return ret;
            }
        }
        /// <summary>
        /// Not guarded by syncObject; sessionId goes back to 0 only when the driver reports
        /// SUCCESS, so after a failed close OpenMonPrinter still answers ERR_OPENED.
        /// </summary>
        public ErrorCode CloseMonPrinter() 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpCloseMonPrinter(sessionId);

                if (ret == ErrorCode.SUCCESS)
                {
                    sessionId = 0;
                }
                else
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// The timeout is cast to UInt32 in an unchecked context, so a negative value wraps, e.g.
        /// -1 becomes 0xFFFFFFFF.
        /// </summary>
        public ErrorCode LockPrinter(int timeout) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpLockPrinter(sessionId, (UInt32)timeout);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        public ErrorCode UnlockPrinter() 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpUnlockPrinter(sessionId);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Passes the caller's arrays straight to ComDirectIOEx; data's length on entry is the read
        /// capacity, and on success data is resized to the byte count the driver reports.
        /// </summary>
        public ErrorCode DirectIOEx(byte[] cmd, ref byte[] data, int timeout, bool readFlag, byte option)
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = ComDirectIOEx(cmd, ref data, timeout, readFlag, option);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Reads through a fresh 4096-byte buffer that ComDirectIOEx trims to the reported length,
        /// then turns the bytes into text; on failure data stays empty.
        /// </summary>
        public ErrorCode DirectIOEx(byte[] cmd, out string data, int timeout, byte option)
        {
            data = "";
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                int i = 0;
                UInt32 length = 4096;
                byte[] resData = new byte[length];

                ret = ComDirectIOEx(cmd, ref resData, timeout, true, option);
                length = (UInt32)resData.Length;

                if (ret == ErrorCode.SUCCESS)
                {
                    byte[] b = new byte[length];
                    // Copies each byte, turning every 0x02 into 0x5f before ASCII decoding, so
                    // bytes 0x41 0x02 0x42 become "A_B"; a zero-length reply skips the loop and
                    // gives an empty string.
                    while (length-- > 0)
                    {
                        if (resData[i] == 0x02)
                            resData[i] = 0x5f;
                        b[i] = resData[i];
                        i++;
                    }

                    data = System.Text.Encoding.ASCII.GetString(b);
                }
                else
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }
        /// <summary>
        /// Write-only form: the empty read array makes ComDirectIOEx pass a null read pointer with
        /// a capacity of 0, while readFlag still goes out as true and option as 0.
        /// </summary>
        public ErrorCode DirectIOEx(byte[] cmd, int timeout)
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                byte[] dummy = new byte[0];

                ret = ComDirectIOEx(cmd, ref dummy, timeout, true, 0);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as the other single-call wrappers: a non-SUCCESS result is stored in
        /// lastError and returned unchanged.
        /// </summary>
        public ErrorCode ResetPrinter() 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpResetPrinter(sessionId);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Wraps this instance's CBFuncProc in a delegate and stores it in the static field before
        /// the native call, so it stays referenced after the call returns; a later call from any
        /// instance overwrites that field.
        /// </summary>
        public ErrorCode SetStatusBack() 
        {
            callback = new FncCbStatus(CBFuncProc);
            if (callback == null)
            {
                ErrorCode ret = ErrorCode.ERR_ABORT;
                lastError = ret;
                return ret;
            }

            ErrorCode err = ErrorCode.SUCCESS;

            try
            {
                err = (ErrorCode)DllLoad.RpSetStatusBackFunction(sessionId, callback);
                if (err != ErrorCode.SUCCESS)
                {
                    lastError = err;
                }
            }
            catch
            {
                err = ErrorCode.ERR_ABORT;
                lastError = err;             
            }
            return err;
        }

        /// <summary>
        /// Drops the static delegate only when the driver confirms the cancel; after a failure the
        /// delegate stays referenced.
        /// </summary>
        public ErrorCode CancelStatusBack() 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpCancelStatusBack(sessionId);
                if (ret == ErrorCode.SUCCESS)
                {
                    if (callback != null)
                        callback = null;
                }
                else
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        public ErrorCode PowerOff() 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpPowerOff(sessionId);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// With type true, 0x80 is added to the index before the call, e.g. index 0x03 becomes
        /// 0x83; with false it is passed as is. data starts at 0 and keeps it unless the driver
        /// writes a value.
        /// </summary>
        public ErrorCode GetCounter(CounterIndex index, bool type, out int data) 
        {
            data = 0;
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                UInt16 i = (UInt16)index;
                if (type == true)
                    i += 0x80;
                ret = (ErrorCode)DllLoad.RpGetCounter(sessionId, i, ref data);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Raw form: the byte index goes to the driver unchanged, with no 0x80 added here.
        /// </summary>
        public ErrorCode GetCounter(byte index, out int data) 
        {
            data = 0;
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpGetCounter(sessionId, index, ref data);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Passes the enum value as the counter index, without the 0x80 step that GetCounter can
        /// apply.
        /// </summary>
        public ErrorCode ResetCounter(CounterIndex index) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpResetCounter(sessionId, (UInt16)index);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        public ErrorCode ResetCounter(byte index) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpResetCounter(sessionId, index);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// All four outputs start at 0 and keep that value unless the driver writes them, including
        /// when the call fails or throws.
        /// </summary>
        public ErrorCode GetType(out byte typeId, out byte font, out byte exrom, out byte special) 
        {
            typeId = 0;
            font = 0;
            exrom = 0;
            special = 0;

            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpGetType(sessionId, ref typeId, ref font, ref exrom, ref special);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Reads into a 255-byte buffer; length goes in as that capacity and comes back as the
        /// number of bytes filled, which sizes the returned array, e.g. a 3-byte reply gives a
        /// 3-element copy of the buffer's start. On failure data stays empty.
        /// </summary>
        public ErrorCode GetPrnCapability(byte id, out byte[] data) 
        {
            data = new byte[0];
            ErrorCode ret = ErrorCode.SUCCESS;

            byte length = 0xff;
            byte[] dataBuff = new byte[length];

            // Pinning holds the buffer at a fixed address while the driver writes to it, and Free
            // in finally releases the pin on every path.
            GCHandle hObj = GCHandle.Alloc(dataBuff, GCHandleType.Pinned);

            try
            {
                ret = (ErrorCode)DllLoad.RpGetPrnCapability(sessionId, id, ref length, hObj.AddrOfPinnedObject());
                if (ret == ErrorCode.SUCCESS)
                {
                    data = new byte[length];
                    for (int i = 0; length-- > 0; i++)
                    {
                        data[i] = dataBuff[i];
                    }
                }
                else
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }
            finally
            {
                hObj.Free();
            }

            return ret;
        }

        /// <summary>
        /// Same read as the byte form, then plain ASCII decoding, without the 0x02 substitution
        /// that the string forms of DirectIOEx and DirectSendRead apply.
        /// </summary>
        public ErrorCode GetPrnCapability(byte id, out string data) 
        {
            data = "";
            ErrorCode ret = ErrorCode.SUCCESS;

            byte length = 0xff;
            byte[] dataBuff = new byte[length];

            GCHandle hObj = GCHandle.Alloc(dataBuff, GCHandleType.Pinned);

            try
            {
                ret = (ErrorCode)DllLoad.RpGetPrnCapability(sessionId, id, ref length, hObj.AddrOfPinnedObject());
                if (ret == ErrorCode.SUCCESS)
                {
                    byte[] b = new byte[length];
                    for (int i = 0; length-- > 0; i++)
                    {
                        b[i] = dataBuff[i];
                    }

                    data = System.Text.Encoding.ASCII.GetString(b);
                }
                else
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }
            finally
            {
                hObj.Free();
            }

            return ret;
        }

        /// <summary>
        /// Drawer and Pulse values are narrowed to bytes for the native call.
        /// </summary>
        public ErrorCode OpenDrawer(Drawer drawer, Pulse pulse) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpOpenDrawer(sessionId, (byte)drawer, (byte)pulse);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Only the file name is passed to the driver, as a UTF-16 string; the file is not opened
        /// here.
        /// </summary>
        public ErrorCode SendDataFile(string fileName) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = (ErrorCode)DllLoad.RpSendDataFileW(sessionId, fileName);
                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Byte form: data's length on entry is the read capacity, and on success ComDirectSendRead
        /// resizes it to the length the driver reports.
        /// </summary>
        public ErrorCode DirectSendRead(string cmdName, string readType, ref byte[] data, int timeout, bool readFlag) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                ret = ComDirectSendRead(cmdName, readType, ref data, timeout, readFlag);

                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Works like the string form of DirectIOEx but through a named command: a 4096-byte
        /// buffer, 0x02 bytes turned into 0x5f, ASCII decoding, and an explicit empty string when
        /// the reply has no bytes.
        /// </summary>
        public ErrorCode DirectSendRead(string cmdName, string readType, out string data, int timeout) 
        {
            data = "";
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                int i = 0;
                UInt32 length = 4096;
                byte[] resData = new byte[length];

                ret = ComDirectSendRead(cmdName, readType, ref resData, timeout, true);

                length = (UInt32)resData.Length;
                if (ret == ErrorCode.SUCCESS)
                {
                    if (length != 0)
                    {
                        byte[] b = new byte[length];
                        while (length-- > 0)
                        {
                            if (resData[i] == 0x02)
                                resData[i] = 0x5f;
                            b[i] = resData[i];
                            i++;
                        }

                        data = System.Text.Encoding.ASCII.GetString(b);
                    }
                    else
                    {
                        data = "";
                    }
                }
                else
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// Sends the named command with an empty read array, so ComDirectSendRead passes a null
        /// read pointer and no reply bytes are kept.
        /// </summary>
        public ErrorCode DirectSendRead(string cmdName, string readType, int timeout)
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            try
            {
                byte[] dummy = new byte[0];

                ret = ComDirectSendRead(cmdName, readType, ref dummy, timeout, true);

                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }

            return ret;
        }

        /// <summary>
        /// The caller's array is pinned and passed directly, and an empty array is sent as a null
        /// pointer; size is passed by reference in both cases, so whatever the driver writes there
        /// reaches the caller.
        /// </summary>
        public ErrorCode GetProperty(IntPtr devmode, byte id, byte[] data, ref UInt32 size) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            GCHandle hObj = GCHandle.Alloc(data, GCHandleType.Pinned);

            try
            {
                if (data.Length != 0)
                {
                    ret = (ErrorCode)DllLoad.RpGetProperty(sessionId, devmode, id, hObj.AddrOfPinnedObject(), ref size);
                }
                else
                {
                    ret = (ErrorCode)DllLoad.RpGetProperty(sessionId, devmode, id, IntPtr.Zero, ref size);
                }

                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }
            finally
            {
                hObj.Free();
            }

            return ret;
        }

        /// <summary>
        /// size goes to the driver by reference but is taken here by value, so any value the driver
        /// writes back is not returned; an empty array is sent as a null pointer.
        /// </summary>
        public ErrorCode SetProperty(IntPtr devmode, byte id, byte[] data, UInt32 size) 
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            GCHandle hObj = GCHandle.Alloc(data, GCHandleType.Pinned);

            try
            {
                if (data.Length != 0)
                {
                    ret = (ErrorCode)DllLoad.RpSetProperty(sessionId, devmode, id, hObj.AddrOfPinnedObject(), ref size);
                }
                else
                {
                    ret = (ErrorCode)DllLoad.RpSetProperty(sessionId, devmode, id, IntPtr.Zero, ref size);
                }

                if (ret != ErrorCode.SUCCESS)
                {
                    lastError = ret;
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }
            finally
            {
                hObj.Free();
            }

            return ret;
        }


        /// <summary>
        /// Called by the driver on status changes. Copying the field to a local before the null
        /// test means an unsubscribe between test and call cannot cause a null invocation. The
        /// native side receives 0 as the return value.
        /// </summary>
        private int CBFuncProc(UInt32 status) 
        {
            StatusCallbackHandler handler = statusCallback;
            if (handler != null)
                handler(SetReturnStatus(status));

            return 0;
        }

        /// <summary>
        /// Copies each known bit of the driver's word to the matching ASB flag and drops bits with
        /// no flag, such as 0x200, 0x1000 to 0x4000 and 0x40000 to 0x10000000; for example
        /// 0x80000090 gives ASB_NO_RESPONSE | ASB_COVER_OPEN | ASB_RECEIPT_END.
        /// </summary>
        private ASB SetReturnStatus(UInt32 dwStatus) 
        {
            ASB w_uStatus = 0;

            if ((dwStatus & 0x00000001) != 0)
                w_uStatus |= ASB.ASB_VP_ERR;				//	Open of Vertical Positioning Unit
            if ((dwStatus & 0x00000002) != 0)
                w_uStatus |= ASB.ASB_HEAD_ERR;				//	Print Head Failure (used for some printers)
            if ((dwStatus & 0x00000004) != 0)
                w_uStatus |= ASB.ASB_HEAD_TEMPERATUR_ERR;	//	Print Head Overheat or Board Overheat (used for some printers)
            if ((dwStatus & 0x00000008) != 0)
                w_uStatus |= ASB.ASB_AUTOCUTTER_ERR;		//	Auto Cutter Fail
            if ((dwStatus & 0x00000010) != 0)
                w_uStatus |= ASB.ASB_RECEIPT_END;			//	Paper Sensor Value 1 (used for some printers)
            if ((dwStatus & 0x00000020) != 0)
                w_uStatus |= ASB.ASB_RECEIPT_NEAR_END;		//	Paper Sensor Value 2 (used for some printers)
            if ((dwStatus & 0x00000040) != 0)
                w_uStatus |= ASB.ASB_MARK_PAPER_JAM_ERR;	//	Mark Paper Failure
            if ((dwStatus & 0x00000080) != 0)
                w_uStatus |= ASB.ASB_COVER_OPEN;			//	Enclosure Opened (used for some printers and return paper number)
            if ((dwStatus & 0x00000100) != 0)
                w_uStatus |= ASB.ASB_PAPER_FEED;			//	Paper Feed Button
            if ((dwStatus & 0x00000400) != 0)
                w_uStatus |= ASB.ASB_NOW_PRINTING;			//	Print Processing Status
            if ((dwStatus & 0x00000800) != 0)
                w_uStatus |= ASB.ASB_RETURN_WAITING;		//	Print Pend Status
            if ((dwStatus & 0x00008000) != 0)
                w_uStatus |= ASB.ASB_DRAWER_KICK;			//	Drawer Drive
            if ((dwStatus & 0x00010000) != 0)
                w_uStatus |= ASB.ASB_FLASH_MEMORY_REWRITING;//	Flash Memory Rewrite Status
            if ((dwStatus & 0x00020000) != 0)
                w_uStatus |= ASB.ASB_PERIPHERAL_EQUIPMENT;	//	Peripheral Equipment Open
            if ((dwStatus & 0x20000000) != 0)
                w_uStatus |= ASB.ASB_AUTORECOVER_ERR;		//	Auto Recover Error
            if ((dwStatus & 0x40000000) != 0)
                w_uStatus |= ASB.ASB_UNRECOVER_ERR;			//	Unrecoverable Error
            if ((dwStatus & 0x80000000) != 0)
                w_uStatus |= ASB.ASB_NO_RESPONSE;			//	No Response

            return (w_uStatus);
        }

        /// <summary>
        /// Pins both arrays, then picks one of four calls so that an empty array goes out as a null
        /// pointer instead of its pinned address. readLength goes in as readData's length and comes
        /// back as the count read. Only on SUCCESS is readData resized to it, so a 4096-byte array
        /// with 12 bytes read becomes 12 bytes. On failure readData keeps its length.
        /// </summary>
        private ErrorCode ComDirectIOEx(byte[] writeData, ref byte[] readData, int timeout, bool readFlag, byte option)
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            GCHandle hReadBuff = GCHandle.Alloc(readData, GCHandleType.Pinned);
            GCHandle hWriteBuff = GCHandle.Alloc(writeData, GCHandleType.Pinned);

            try
            {
                UInt32 readLength = (UInt32)readData.Length;

                if (readLength == 0 && writeData.Length == 0)
                {
                    ret = (ErrorCode)DllLoad.RpDirectIOEx(sessionId, (UInt32)writeData.Length, IntPtr.Zero, ref readLength, IntPtr.Zero, (UInt32)timeout, readFlag, option);
                }
                else if (readLength == 0)
                {
                    ret = (ErrorCode)DllLoad.RpDirectIOEx(sessionId, (UInt32)writeData.Length, hWriteBuff.AddrOfPinnedObject(), ref readLength, IntPtr.Zero, (UInt32)timeout, readFlag, option);
                }
                else if (writeData.Length == 0)
                {
                    ret = (ErrorCode)DllLoad.RpDirectIOEx(sessionId, (UInt32)writeData.Length, IntPtr.Zero, ref readLength, hReadBuff.AddrOfPinnedObject(), (UInt32)timeout, readFlag, option);
                }
                else
                {
                    ret = (ErrorCode)DllLoad.RpDirectIOEx(sessionId, (UInt32)writeData.Length, hWriteBuff.AddrOfPinnedObject(), ref readLength, hReadBuff.AddrOfPinnedObject(), (UInt32)timeout, readFlag, option);
                }

                if (ret == ErrorCode.SUCCESS)
                {
                    Array.Resize(ref readData, (int)readLength);
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }
            finally
            {
                // Both handles are freed on every path, including after an exception from the
                // native call.
                hWriteBuff.Free();
                hReadBuff.Free();
            }

            return ret;
        }

        /// <summary>
        /// Single-buffer version of the same scheme for a named command: the command and read type
        /// go as UTF-16 strings, an empty read array becomes a null pointer, and readData is
        /// resized to readLength only on SUCCESS.
        /// </summary>
        private ErrorCode ComDirectSendRead(String commandName, String readType, ref byte[] readData, int timeout, bool readFlag)
        {
            ErrorCode ret = ErrorCode.SUCCESS;

            GCHandle hReadBuff = GCHandle.Alloc(readData, GCHandleType.Pinned);

            try
            {
                UInt32 readLength = (UInt32)readData.Length;

                if (readLength == 0)
                {
                    ret = (ErrorCode)DllLoad.RpDirectSendReadW(sessionId, commandName, readType, ref readLength, IntPtr.Zero, (UInt32)timeout, readFlag);
                }
                else
                {
                    ret = (ErrorCode)DllLoad.RpDirectSendReadW(sessionId, commandName, readType, ref readLength, hReadBuff.AddrOfPinnedObject(), (UInt32)timeout, readFlag);
                }

                if (ret == ErrorCode.SUCCESS)
                {
                    Array.Resize(ref readData, (int)readLength);
                }
            }
            catch
            {
                ret = ErrorCode.ERR_ABORT;
                lastError = ret;
            }
            finally
            {
                hReadBuff.Free();
            }

            return ret;
        }


  
    }
}
