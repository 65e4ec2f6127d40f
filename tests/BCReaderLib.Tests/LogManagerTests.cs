/*
 * Checks that each ILogManager method logs under the logger named by its first argument, at the
 * matching level, with format arguments filled in and any exception attached. The base class's
 * memory appender collects the events in the order they were logged.
 */
using System;
using System.Linq;

using Xunit;

namespace BCReaderLib.Tests
{
    public class LogManagerTests : BCReaderTestBase
    {
        [Fact]
        public void MessagesGoToTheSourceLoggerAtTheirLevel()
        {
            Exception cause = new InvalidOperationException("cause");
            ILogManager log = LogManager.Instance;
            log.Info("A", "info");
            log.InfoFormat("A", "info {0}", 1);
            log.Info("A", "info", cause);
            log.Warning("B", "warn");
            log.WarnFormat("B", "warn {0}", 2);
            log.Warning("B", "warn", cause);
            log.Error("C", "error");
            log.ErrorFormat("C", "error {0}", 3);
            log.Error("C", "error", cause);

            // Each expected line is the logger name, the level, the message and, when an exception
            // was passed, that exception's message. This means the overloads that take three
            // arguments must attach cause as the event's exception instead of putting it into the
            // text.
            Assert.Equal(
                new[]
                {
                    "A INFO info", "A INFO info 1", "A INFO info cause",
                    "B WARN warn", "B WARN warn 2", "B WARN warn cause",
                    "C ERROR error", "C ERROR error 3", "C ERROR error cause",
                },
                _log.GetEvents().Select(e => string.Format("{0} {1} {2}{3}", e.LoggerName, e.Level, e.RenderedMessage,
                    e.ExceptionObject == null ? "" : " " + e.ExceptionObject.Message)));
        }
    }
}
