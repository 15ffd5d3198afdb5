/*
 * Writes error messages and exception text to standard error, each prefixed with a local
 * millisecond timestamp and ERROR.
 */
using System;

namespace DalroLiaLogLibrary
{
    public static class Logger
    {
        public static void Error(string message)
        {
            Write(message);
        }

        public static void ExceptionError(Exception ex)
        {
            Write(ex.ToString());
        }

        static void Write(string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " ERROR " + message);
        }
    }
}
