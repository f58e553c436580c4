using System;

namespace Telbeno.Lmo.UsaUtility {
    /// <summary>
    /// Logs the start and the end of each service call on the console.
    /// </summary>
    public static class Utility {
        public static void LogStart(string message, DateTime startTime) {
            Console.WriteLine(startTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + " start: " + message);
        }

        public static void LogEnd(string message, DateTime startTime, DateTime endTime) {
            Console.WriteLine(endTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + " end: " + message + " (" + (long)(endTime - startTime).TotalMilliseconds + " ms)");
        }
    }
}
