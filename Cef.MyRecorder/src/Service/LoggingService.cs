/*
 * Writes info lines and exceptions to a log file through log4net, but only while a configuration
 * service is registered and reports logging as enabled. The file appender is built lazily on the
 * first enabled call, so switching logging on in settings takes effect on the next message.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Cef.MyRecorder.Service
{
    public interface ILoggingService
    {
        void Info(string message);
        void Error(Exception exception);
    }

    /// <summary>
    /// Writes to a log file in the user's documents folder through log4net while the LoggingEnabled
    /// setting is on; with it off nothing is written.
    /// </summary>
    public class LoggingService : ILoggingService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LoggingService));
        /// <summary>
        /// Set once the file appender is attached and never cleared, so the log file stays where
        /// the user documents folder was at that first call.
        /// </summary>
        private bool _configured;

        private bool Enabled()
        {
            var conf = ServiceLocator.ApplicationConfigurationService;
            // This is checked on every call, so turning the setting off stops writing at once,
            // even after the appender exists.
            if (conf == null || !conf.GetLoggingEnabled()) return false;
            if (!_configured)
            {
                var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
                layout.ActivateOptions();
                var appender = new FileAppender { File = Path.Combine(conf.GetUserDocDirectory(), "Cef.MyRecorder.log"), AppendToFile = true, Layout = layout };
                appender.ActivateOptions();
                BasicConfigurator.Configure(appender);
                _configured = true;
            }
            return true;
        }

        public void Info(string message)
        {
            if (Enabled()) Log.Info(message);
        }

        public void Error(Exception exception)
        {
            if (Enabled()) Log.Error(exception.Message, exception);
        }
    }
}
