// Stand-in for the common library's error reporter, which the real product shows to the user:
// here each report is written to standard error.
using System;

namespace Agilent.ModularInstruments.Common.Sfp
{
    public static class ErrorReporter
    {
        public static void ReportError(Exception e)
        {
            Console.Error.WriteLine(e.Message);
        }

        public static void ReportError(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void ReportError(string message, Exception e)
        {
            Console.Error.WriteLine("{0} {1}", message, e.Message);
        }
    }
}
