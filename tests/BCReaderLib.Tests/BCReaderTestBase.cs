using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

// The tests share the test program's config file and the two singletons, so they run one at a time.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace BCReaderLib.Tests
{
    /// <summary>
    /// Keeps the test program's config file as it was found, collects what the library logs, starts
    /// stand-in scanners and stops the service and the scanners after each test.
    /// </summary>
    public abstract class BCReaderTestBase : IDisposable
    {
        #region Members
        /// <summary>
        /// The running program's config file, the one BCReaderConfigurationService reads and writes.
        /// </summary>
        protected static readonly string kConfigPath = typeof(BCReaderTestBase).Assembly.Location + ".config";

        private readonly string _config = File.ReadAllText(kConfigPath);
        private readonly Dictionary<string, Process> _scanners = new Dictionary<string, Process>();
        protected readonly MemoryAppender _log = new MemoryAppender();
        #endregion

        #region Constructor
        protected BCReaderTestBase()
        {
            // LogManager configures log4net on first use, which replaces the root logger's appenders.
            _ = LogManager.Instance;
            ((Hierarchy)log4net.LogManager.GetRepository()).Root.AddAppender(_log);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Sets the value of one entry of the bcreader section in the config file itself.
        /// </summary>
        protected static void SetEntry(string key, string value)
        {
            string config = File.ReadAllText(kConfigPath);
            File.WriteAllText(kConfigPath, Regex.Replace(config, "key=\"" + key + "\" value=\"[^\"]*\"",
                "key=\"" + key + "\" value=\"" + value + "\""));
        }

        /// <summary>
        /// Starts a stand-in scanner: socat links one end of a pseudo-terminal pair as the port in the
        /// working directory, where Mono opens it, and the other end as "scanner-" + port.
        /// </summary>
        protected void StartScanner(string port)
        {
            ProcessStartInfo info = new ProcessStartInfo("socat",
                string.Format("pty,link={0},raw,echo=0 pty,link=scanner-{0},raw,echo=0", port));
            info.UseShellExecute = false;
            _scanners.Add(port, Process.Start(info));
            for (int i = 0; i < 250 && !(File.Exists(port) && File.Exists("scanner-" + port)); i++)
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The port that BCReaderService opened.
        /// </summary>
        protected static SerialPort ServicePort()
        {
            FieldInfo field = typeof(BCReaderService).GetField("_serialPort", BindingFlags.NonPublic | BindingFlags.Instance);
            return (SerialPort)field.GetValue(BCReaderService.Instance);
        }

        /// <summary>
        /// Writes a scan to the scanner end and, once its bytes wait on the service's port, raises
        /// DataReceived as Windows' driver would (Mono never does). Returns the text that the service
        /// logs before it sends it with SendKeys.
        /// </summary>
        protected string Scan(string port, byte[] bytes)
        {
            using (FileStream scanner = new FileStream("scanner-" + port, FileMode.Open, FileAccess.Write))
            {
                scanner.Write(bytes, 0, bytes.Length);
            }
            SerialPort serialPort = ServicePort();
            for (int i = 0; i < 250 && serialPort.BytesToRead < bytes.Length; i++)
            {
                Thread.Sleep(20);
            }
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
            typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(SerialDataReceivedEventArgs) }, null).Invoke(serialPort, new[] { args });

            const string kFinal = "Read final data:";
            return _log.GetEvents().Last(e => e.RenderedMessage.StartsWith(kFinal)).RenderedMessage.Substring(kFinal.Length);
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            BCReaderService.Instance.Stop();
            foreach (KeyValuePair<string, Process> scanner in _scanners)
            {
                scanner.Value.Kill();
                scanner.Value.WaitForExit();
                File.Delete(scanner.Key);
                File.Delete("scanner-" + scanner.Key);
            }
            File.WriteAllText(kConfigPath, _config);
            ((Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(_log);
        }
        #endregion
    }
}
