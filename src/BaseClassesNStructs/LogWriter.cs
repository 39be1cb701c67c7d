using System;

namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// Writes the categories' errors to standard error, one entry per call: the time and the four
    /// values on one line, followed by any further lines of the error text (a stack trace).
    /// </summary>
    public static class LogWriter
    {
        public static void WriteErrorLog(string fileName, string className, string methodName, string error)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2} {3}: {4}", DateTime.Now, fileName, className, methodName, error);
        }
    }
}
