/*
 * Starts the NortaLix executable with an optional printer name and a preset status word in its
 * environment, ends its input at once, and checks its exit code and printed output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NorreTec.Tests
{
    /// <summary>
    /// Runs NortaLix from the test output folder, as a user starts it, on the driver stand-in.
    /// </summary>
    public class ProgramTests
    {
        static int Run(string printerName, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "NortaLix"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (printerName != null)
                start.ArgumentList.Add(printerName);
            start.Environment["ALVIRIO_STATUS"] = "0x90";

            using Process program = Process.Start(start);
            // Closing standard input makes the program's Console.ReadLine return, so it cancels
            // the callback, closes the printer and exits.
            program.StandardInput.Close();
            output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            return program.ExitCode;
        }

        [Fact]
        public void PrintsTheStatusOfTheNamedPrinter()
        {
            Assert.Equal(0, Run("Receipt printer", out string output));
            Assert.Contains("ASB_RECEIPT_END, ASB_COVER_OPEN", output);

            // A null name adds no argument, so the program opens an empty name and exits with 1.
            Assert.Equal(1, Run(null, out output));
            Assert.Contains("ERR_NO_PRINTER", output);
        }
    }
}
