/*
 * Implements ILogManager over log4net. Instance creates one LogManager on first use and calls
 * Config, which loads the log4net settings from the application's configuration file through
 * XmlConfigurator. Each logging call then fetches the log4net logger named by its source and
 * forwards the message, exception or format arguments to it.
 */
using System;

using log4net.Config;
using log4net;

namespace BCReaderLib
{
    public class LogManager : ILogManager
    {
        #region Constructor
        /// <summary>
        /// Creating an instance directly skips Config, because only Instance configures log4net.
        /// </summary>
        public LogManager()
        {
        }
        #endregion

        #region Constants
        private const string kServicePropertyName = "service";
        #endregion

        #region Members
        private ILog _log = null;
        /// <summary>
        /// Typed as the interface, so callers depend only on ILogManager.
        /// </summary>
        private static ILogManager _instance = null;

        public static ILogManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LogManager();
                    _instance.Config();
                }
                return _instance;
            }
        }
        #endregion

        #region Public Methods
        public void Config()
        {
            XmlConfigurator.Configure();
        }

        #region Imp ILogManager

        public void Info(string source, string message)
        {
            // log4net returns the same logger for the same name, so fetching it on each call adds
            // no new loggers. Source strings such as BCReaderService.Start become logger names
            // that the log4net configuration can filter on.
            ILog log = log4net.LogManager.GetLogger(source);
            log.Info(message);
        }

        public void InfoFormat(string source, string msgFormat, params object[] args)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.InfoFormat(msgFormat, args);
        }

        public void Info(string source, string message, Exception ex)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.Info(message, ex);
        }

        public void Warning(string source, string message)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.Warn(message);
        }

        public void WarnFormat(string source, string msgFormat, params object[] args)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.WarnFormat(msgFormat, args);
        }

        public void Warning(string source, string message, Exception ex)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.Warn(message, ex);
        }

        public void Error(string source, string message)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.Error(message);
        }

        public void ErrorFormat(string source, string msgFormat, params object[] args)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.ErrorFormat(msgFormat, args);
        }

        public void Error(string source, string message, Exception ex)
        {
            ILog log = log4net.LogManager.GetLogger(source);
            log.Error(message, ex);
        }


        #endregion
        
        #endregion
    }
}
