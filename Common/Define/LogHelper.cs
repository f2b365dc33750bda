/*
 * Writes log4net entries under a logger named for the given type; errors carry their exception so
 * the stack trace is logged.
 */
using System;
using log4net;

namespace Common.Define
{
    /// <summary>log4net wrappers; the site configures log4net at start-up.</summary>
    public static class LogHelper
    {
        public static void ErrorLog(Type type, Exception ex)
        {
            LogManager.GetLogger(type).Error(ex.Message, ex);
        }

        public static void LogInfo(Type type, string msg)
        {
            LogManager.GetLogger(type).Info(msg);
        }

        /// <summary>
        /// Logs at Info level exactly as LogInfo does; only the method name differs.
        /// </summary>
        public static void LogTiming(Type type, string msg)
        {
            LogManager.GetLogger(type).Info(msg);
        }
    }
}
