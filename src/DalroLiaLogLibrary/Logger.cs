using System;

namespace DalroLiaLogLibrary
{
    public static class Logger
    {
        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void ExceptionError(Exception ex)
        {
            Write("ERROR", ex.ToString());
        }

        static void Write(string level, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message);
        }
    }
}
