using System;
using NorreTec;

namespace NortaLix
{
    /// <summary>
    /// Opens the printer named by the first argument, prints its status and each status change
    /// the driver reports, until Enter is pressed or the input ends.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            StatusAPI api = new StatusAPI();

            ErrorCode ret = api.OpenMonPrinter(OpenType.TYPE_PRINTER, args.Length > 0 ? args[0] : "");
            if (ret != ErrorCode.SUCCESS)
            {
                Console.WriteLine(ret);
                return 1;
            }

            Console.WriteLine("Status: " + api.Status);
            api.StatusCallback += status => Console.WriteLine("Status changed: " + status);
            api.SetStatusBack();

            Console.ReadLine();

            api.CancelStatusBack();
            api.CloseMonPrinter();
            return 0;
        }
    }
}
