/*
 * Logging contract for the library: each call names a source, which selects the logger, and passes
 * a message at info, warning or error level, with an optional exception or format arguments.
 */
using System;

namespace BCReaderLib
{
    public interface ILogManager
    {
        void Config();
        void Info(string source, string message);
        void InfoFormat(string source, string msgFormat, params object[] args);
        void Info(string source, string message, Exception ex);
        void Warning(string source, string message);
        void WarnFormat(string source, string msgFormat, params object[] args);
        void Warning(string source, string message, Exception ex);
        void Error(string source, string message);
        void ErrorFormat(string source, string msgFormat, params object[] args);
        void Error(string source, string message, Exception ex);
    }
}
