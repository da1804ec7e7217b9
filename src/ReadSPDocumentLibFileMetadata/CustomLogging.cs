/*
 * Wraps log4net behind one static logger for the application. Initialize places the log file in an
 * "Output Files" folder two directories above the working directory and loads Log4Net.config from
 * that same base folder. LogMessage then routes each call by level to that logger, so Initialize
 * must run first.
 */
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using log4net.Util;
using System;
using System.IO;
using System.Linq;

namespace ReadSPDocumentLibFileMetadata
{
    public static class CustomLogging
    {
        #region Declarations

        /// <summary>
        /// Stays null until Initialize runs; calling LogMessage earlier throws
        /// NullReferenceException.
        /// </summary>
        private static ILog _log = null;
        private static string _logFile = null;
        #endregion

        public static void Initialize()
        {
            string[] appfolder = Directory.GetCurrentDirectory().Split(Path.DirectorySeparatorChar);

            string baseDirectory = string.Join("/", appfolder.Take(appfolder.Length - 2)) + "/";

            _logFile = Path.Combine(baseDirectory + "Output Files", "ReadSPDocumentLibFileMetadata" + ".log");

            // Set before Configure so that a configuration referring to the LogFileName property
            // sees this path.
            GlobalContext.Properties["LogFileName"] = _logFile;

            var con = new FileInfo(Path.Combine(baseDirectory, "Log4Net.config"));
            log4net.Config.XmlConfigurator.Configure(con);
            _log = LogManager.GetLogger("ReadSPDocumentLibFileMetadata");
        }
        public static void LogMessage(TracingLevel Level, string Message)
        {
            switch (Level)
            {
                case TracingLevel.DEBUG:
                    _log.Debug(Message);
                    break;
                case TracingLevel.INFO:
                    _log.Info(Message);
                    break;
                case TracingLevel.WARN:
                    _log.Warn(Message);
                    break;
                case TracingLevel.ERROR:
                    _log.Error(Message);
                    break;
                case TracingLevel.FATAL:
                    _log.Fatal(Message);
                    break;
                // Levels outside the five handled values are dropped without logging.
                default:
                    break;
            }
        }
    }
}
