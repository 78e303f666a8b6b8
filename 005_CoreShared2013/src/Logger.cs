/*
 * Writes log messages through one NLog logger that sends every level from Trace upward to
 * plugin.log in a .otcoresettings folder under the user profile. Each static method uses the
 * logger field. The private constructor sets that field when the static instance field is
 * initialized, so the file configuration is in place before the first message is written.
 */
using System;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.IO;

namespace CoreShared2013
{
    public class Logger
    {
        private static NLog.Logger logger;

        public static void Info(String message)
        {
            logger.Info(message);
        }

        public static void Error(String message)
        {
            logger.Error(message);
        }

        public static void Error(String message, Exception e)
        {
            logger.Error(message, e);
        }

        public static void Warn(String message)
        {
            logger.Warn(message);
        }

        private Logger()
        {
            LoggingConfiguration config = new LoggingConfiguration();

            FileTarget file = new FileTarget();
            config.AddTarget("file", file);
            file.FileName = Path.Combine(System.Environment.ExpandEnvironmentVariables("%USERPROFILE%"), ".otcoresettings", "plugin.log");
            
            file.Layout = "${longdate} ${level} ${message} ${exception:format=tostring}";

            LoggingRule rule = new LoggingRule("*", LogLevel.Trace, file);
            config.LoggingRules.Add(rule);

            // Assigning this replaces NLog's process-wide configuration, so other loggers in the
            // process also follow this single file rule.
            NLog.LogManager.Configuration = config;
            logger = NLog.LogManager.GetCurrentClassLogger();
        }

        public static Logger Instance
        {
            get { return instance; }
        }

        static readonly Logger instance = new Logger();
    }
}
