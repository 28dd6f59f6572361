/*
 * Drives StatusAPI against the DllImport-loaded printer library, one session at a time: the
 * constructor opens a session, each test pushes raw status words through AlvirioStandInSetStatus
 * or calls driver operations, and Dispose closes the session again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NorreTec;
using Xunit;

// StatusAPI's session id is static and the driver stand-in plays one printer per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorreTec.Tests
{
    /// <summary>
    /// Each test opens the stand-in's printer through StatusAPI and closes it again.
    /// </summary>
    public class StatusAPITests : IDisposable
    {
        /// <summary>
        /// The stand-in's entry for tests: the printer reports a new raw status word.
        /// </summary>
        [DllImport("AlvirioRpe1Api.dll")]
        static extern void AlvirioStandInSetStatus(UInt32 status);

        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own StatusAPI
        /// object opened by the constructor.
        /// </summary>
        readonly StatusAPI api = new StatusAPI();

        public StatusAPITests()
        {
            // A failed open here fails the test before its body runs.
            Assert.Equal(ErrorCode.SUCCESS, api.OpenMonPrinter(OpenType.TYPE_PRINTER, "Test printer"));
        }

        public void Dispose()
        {
            // The result is ignored because some tests have already closed the session themselves.
            api.CloseMonPrinter();
        }

        /// <summary>
        /// Writes the text to a temporary file, sends it through SendDataFile, deletes the file,
        /// and returns the send result.
        /// </summary>
        ErrorCode Print(string text)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            ErrorCode ret = api.SendDataFile(file);
            File.Delete(file);
            return ret;
        }

        [Fact]
        public void OpenAndClose()
        {
            Assert.True(api.IsValid);
            StatusAPI other = new StatusAPI();
            // While api holds the session, a second instance is refused with ERR_OPENED.
            Assert.Equal(ErrorCode.ERR_OPENED, other.OpenMonPrinter(OpenType.TYPE_PRINTER, "Test printer"));

            Assert.Equal(ErrorCode.SUCCESS, api.CloseMonPrinter());
            Assert.False(api.IsValid);
            Assert.Equal(ErrorCode.ERR_NO_PRINTER, other.OpenMonPrinter(OpenType.TYPE_PRINTER, ""));
            Assert.Equal(ErrorCode.SUCCESS, other.OpenMonPrinter(OpenType.TYPE_PRINTER, "Test printer"));
            Assert.True(other.IsValid);
            // LastError still holds the earlier ERR_NO_PRINTER after the successful open, so a
            // success does not clear it.
            Assert.Equal(ErrorCode.ERR_NO_PRINTER, other.LastError);
            Assert.Equal(ErrorCode.SUCCESS, other.CloseMonPrinter());

            // Two instances opening at once get one session between them.
            for (int n = 0; n < 1000; n++)
            {
                StatusAPI first = new StatusAPI(), second = new StatusAPI();
                // The barrier releases both threads together so that their opens race, and 1000
                // rounds cover many interleavings.
                Barrier start = new Barrier(2);
                ErrorCode secondResult = ErrorCode.SUCCESS;
                Thread thread = new Thread(() => { start.SignalAndWait(); secondResult = second.OpenMonPrinter(OpenType.TYPE_PRINTER, "Test printer"); });
                thread.Start();
                start.SignalAndWait();
                ErrorCode firstResult = first.OpenMonPrinter(OpenType.TYPE_PRINTER, "Test printer");
                thread.Join();
                // Taking the smaller numeric code passes when either open got ERR_OPENED and
                // neither got a lower code; two SUCCESS results fail it.
                Assert.Equal(ErrorCode.ERR_OPENED, (ErrorCode)Math.Min((int)firstResult, (int)secondResult));
                // Closing through first is expected to succeed whichever thread won, so the next
                // round starts with no session open.
                Assert.Equal(ErrorCode.SUCCESS, first.CloseMonPrinter());
            }
        }

        [Fact]
        public void StatusKeepsOnlyTheDefinedFlags()
        {
            // The extra bits 0x200 and 0x1000 are dropped, and only the defined flags from 0x90
            // remain.
            AlvirioStandInSetStatus(0x90 | 0x200 | 0x1000);
            Assert.Equal(ASB.ASB_RECEIPT_END | ASB.ASB_COVER_OPEN, api.Status);

            // ORing every ASB member gives the mask that an all-ones status word must reduce to.
            ASB all = 0;
            foreach (ASB flag in Enum.GetValues<ASB>())
                all |= flag;
            AlvirioStandInSetStatus(0xFFFFFFFF);
            Assert.Equal(all, api.Status);

            api.CloseMonPrinter();
            // With no session, Status reads as 0 and records ERR_HANDLE in LastError.
            Assert.Equal((ASB)0, api.Status);
            Assert.Equal(ErrorCode.ERR_HANDLE, api.LastError);
        }

        [Fact]
        public void StatusCallbackReportsChangesUntilCancelled()
        {
            List<ASB> reported = new List<ASB>();
            api.StatusCallback += status => reported.Add(status);
            Assert.Equal(ErrorCode.SUCCESS, api.SetStatusBack());
            AlvirioStandInSetStatus(0x20 | 0x1000);
            // The assertion runs right after the set call, so the callback must have run before
            // AlvirioStandInSetStatus returned; 0x1000 is masked out of the reported value.
            Assert.Equal(new[] { ASB.ASB_RECEIPT_NEAR_END }, reported);

            Assert.Equal(ErrorCode.SUCCESS, api.CancelStatusBack());
            AlvirioStandInSetStatus(0x10);
            Assert.Single(reported);
            // A second cancel with no callback registered returns ERR_WITHOUT_CB.
            Assert.Equal(ErrorCode.ERR_WITHOUT_CB, api.CancelStatusBack());
        }

        [Fact]
        public void LockAndUnlock()
        {
            Assert.Equal(ErrorCode.SUCCESS, api.LockPrinter(1000));
            // Locking is not reentrant: a second lock by the same holder gets ERR_LOCKED, and a
            // second unlock gets ERR_UNLOCKED.
            Assert.Equal(ErrorCode.ERR_LOCKED, api.LockPrinter(1000));
            Assert.Equal(ErrorCode.SUCCESS, api.UnlockPrinter());
            Assert.Equal(ErrorCode.ERR_UNLOCKED, api.UnlockPrinter());
        }

        [Fact]
        public void DirectIOExReadsTheReply()
        {
            byte[] reply = new byte[16];
            // The 16-byte buffer comes back as a 3-byte array holding the echoed command, so the
            // ref call replaces the array with one sized to the reply.
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(new byte[] { 0x10, 0x04, 0x01 }, ref reply, 1000, true, 0));
            Assert.Equal(new byte[] { 0x10, 0x04, 0x01 }, reply);

            // The string overload turns the echoed control byte 0x02 into an underscore.
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(new byte[] { 0x41, 0x02, 0x42 }, out string text, 1000, 0));
            Assert.Equal("A_B", text);

            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(new byte[] { 0x1b, 0x40 }, 1000));
        }

        [Fact]
        public void DirectSendReadReadsTheReply()
        {
            Assert.Equal(ErrorCode.SUCCESS, api.DirectSendRead("STATUS", "ASB", out string reply, 1000));
            Assert.Equal("STATUS", reply);
            // An empty command is rejected with ERR_PARAM before anything is sent.
            Assert.Equal(ErrorCode.ERR_PARAM, api.DirectSendRead("", "ASB", 1000));
        }

        [Fact]
        public void SendDataFileMovesTheCounters()
        {
            // The starting values are taken so the checks below compare differences; the return
            // codes are ignored.
            api.GetCounter(CounterIndex.ROLL_FEED_LINES, false, out int lines);
            api.GetCounter(CounterIndex.ROLL_HEAD_CHARGE, false, out int charge);
            api.GetCounter(CounterIndex.PAPER_CUT, false, out int cuts);

            Assert.Equal(ErrorCode.SUCCESS, Print("one\ntwo\n"));
            api.GetCounter(CounterIndex.ROLL_FEED_LINES, false, out int linesAfter);
            api.GetCounter(CounterIndex.ROLL_HEAD_CHARGE, false, out int chargeAfter);
            api.GetCounter(CounterIndex.PAPER_CUT, false, out int cutsAfter);
            // Printing two lines is expected to add 2 feed lines, 8 head-charge units and 1 cut;
            // comparing arrays reports all three at once.
            Assert.Equal(new[] { lines + 2, charge + 8, cuts + 1 }, new[] { linesAfter, chargeAfter, cutsAfter });

            Assert.Equal(ErrorCode.ERR_NOT_FOUND, api.SendDataFile(Path.Combine(Path.GetTempPath(), "no-such-file.prn")));
        }

        [Fact]
        public void ResetCounterClearsOnlyTheNamedCounter()
        {
            // Printing first makes sure the paper-cut counts are nonzero before the reset.
            Print("cut\n");
            Assert.Equal(ErrorCode.SUCCESS, api.ResetCounter(CounterIndex.PAPER_CUT));
            api.GetCounter(CounterIndex.PAPER_CUT, false, out int cuts);
            // With the flag false the call reads the count that ResetCounter clears; with true it
            // reads a total that survives that reset.
            api.GetCounter(CounterIndex.PAPER_CUT, true, out int allCuts);
            Assert.Equal(0, cuts);
            Assert.NotEqual(0, allCuts);

            // The byte code 0xB2 reads the same total as PAPER_CUT with the flag true, and
            // resetting by that byte clears it.
            Assert.Equal(ErrorCode.SUCCESS, api.GetCounter((byte)0xB2, out int sameCuts));
            Assert.Equal(allCuts, sameCuts);
            Assert.Equal(ErrorCode.SUCCESS, api.ResetCounter((byte)0xB2));
            api.GetCounter(CounterIndex.PAPER_CUT, true, out allCuts);
            Assert.Equal(0, allCuts);

            // An index the enum does not define is rejected with ERR_PARAM.
            Assert.Equal(ErrorCode.ERR_PARAM, api.GetCounter((CounterIndex)0x16, false, out int unknown));
        }

        [Fact]
        public void TypeAndCapabilities()
        {
            Assert.Equal(ErrorCode.SUCCESS, api.GetType(out byte typeId, out byte font, out byte exrom, out byte special));
            Assert.Equal(new byte[] { 0x20, 0x01, 0x00, 0x00 }, new[] { typeId, font, exrom, special });

            // Capability 1 comes back as raw ASCII bytes, 2 comes back as a string, and 3 is not
            // supported.
            Assert.Equal(ErrorCode.SUCCESS, api.GetPrnCapability(1, out byte[] model));
            Assert.Equal("STAND-IN RPE1", Encoding.ASCII.GetString(model));
            Assert.Equal(ErrorCode.SUCCESS, api.GetPrnCapability(2, out string firmware));
            Assert.Equal("1.00", firmware);
            Assert.Equal(ErrorCode.ERR_NOT_SUPPORT, api.GetPrnCapability(3, out string unknown));
        }

        [Fact]
        public void OpenDrawerShowsInStatus()
        {
            Assert.Equal(ErrorCode.SUCCESS, api.OpenDrawer(Drawer.ALVIRIO_RP_DRAWER_1, Pulse.ALVIRIO_RP_PULSE_100));
            // Kicking the drawer sets ASB_DRAWER_KICK in the status that is read next.
            Assert.True(api.Status.HasFlag(ASB.ASB_DRAWER_KICK));
            // A pulse value outside the defined ones is rejected with ERR_PARAM.
            Assert.Equal(ErrorCode.ERR_PARAM, api.OpenDrawer(Drawer.ALVIRIO_RP_DRAWER_2, (Pulse)9));
        }

        [Fact]
        public void PowerOffUntilReset()
        {
            Assert.Equal(ErrorCode.SUCCESS, api.PowerOff());
            Assert.True(api.Status.HasFlag(ASB.ASB_NO_RESPONSE));
            // After PowerOff the status shows no response, and direct I/O fails with ERR_OFFLINE
            // until ResetPrinter.
            Assert.Equal(ErrorCode.ERR_OFFLINE, api.DirectIOEx(new byte[] { 0x1b, 0x40 }, 1000));

            Assert.Equal(ErrorCode.SUCCESS, api.ResetPrinter());
            Assert.Equal(ErrorCode.SUCCESS, api.DirectIOEx(new byte[] { 0x1b, 0x40 }, 1000));
        }

        [Fact]
        public void SetPropertyThenGetProperty()
        {
            byte[] value = { 1, 2, 3, 4 };
            Assert.Equal(ErrorCode.SUCCESS, api.SetProperty(IntPtr.Zero, 7, value, (UInt32)value.Length));

            UInt32 size = 0;
            // An empty buffer with size 0 works as a size query: the call succeeds and sets size
            // to the stored length, 4.
            Assert.Equal(ErrorCode.SUCCESS, api.GetProperty(IntPtr.Zero, 7, new byte[0], ref size));
            Assert.Equal(4u, size);

            size = 2;
            // A 2-byte buffer is too small and gets ERR_BUFFER_OVER_FLOW, yet size still reports
            // the 4 bytes needed.
            Assert.Equal(ErrorCode.ERR_BUFFER_OVER_FLOW, api.GetProperty(IntPtr.Zero, 7, new byte[2], ref size));
            Assert.Equal(4u, size);

            byte[] read = new byte[8];
            size = (UInt32)read.Length;
            // An 8-byte buffer succeeds and size shrinks to the 4 bytes written, so only read[..4]
            // is compared.
            Assert.Equal(ErrorCode.SUCCESS, api.GetProperty(IntPtr.Zero, 7, read, ref size));
            Assert.Equal(value, read[..(int)size]);
        }
    }
}
