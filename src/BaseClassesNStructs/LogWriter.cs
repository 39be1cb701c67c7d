using System;

namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// Writes the categories' errors to standard error, one line per call.
    /// </summary>
    public static class LogWriter
    {
        public static void WriteErrorLog(string fileName, string className, string methodName, string error)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2} {3}: {4}", DateTime.Now, fileName, className, methodName, error);
        }
    }
}
