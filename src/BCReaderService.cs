/*
 * Turns a serial barcode reader into keyboard input. Start opens the configured COM port, and on
 * each DataReceived event the handler reads the waiting bytes, decodes them and types them into
 * the focused window with SendKeys. The port name and baud rate are read on Start, and the
 * encoding, prefix and suffix are read on every event. Start runs Stop first, and Stop detaches
 * the handler, closes the port under _portLock and disposes it, so repeated Start or ReStart calls
 * leave one open port. Failures in Start and Stop are logged and rethrown as BCReaderException.
 */
using System;
using System.Text;

using System.IO.Ports;

using System.IO;
using System.Windows.Forms;

namespace BCReaderLib
{
    public class BCReaderService
    {
        #region Constructors
        private BCReaderService()
        {

        }
        #endregion

        #region Members

        #region Singleton implement
        private static BCReaderService s_instance;

        public static BCReaderService Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new BCReaderService();
                }
                return s_instance;
            }
        }
        #endregion

        /// <summary>
        /// Null until Start succeeds and again after Stop, which is why IsOpen checks both this
        /// field and the port state.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// Held while Stop closes the port and while sp_DataReceived reads from it.
        /// </summary>
        private readonly object _portLock = new object();

        #endregion

        #region Public Methods
        public void Start()
        {
            try
            {
                LogManager.Instance.Info("BCReaderService.Stsart", "Begin Start");
                // A port that an earlier Start opened is closed first, so that it is not lost.
                Stop();
                string port = BCReaderConfigurationService.Instance.BCComPort;
                LogManager.Instance.Info("BCReaderService.Stsart", string.Format("Openning com port:{0}", port));
                // The port uses the configured baud rate, 8 data bits, no parity, one stop bit and
                // no flow control. Open throws if the port is missing or already in use, and the
                // catch below wraps that error.
                _serialPort = new SerialPort(
                    BCReaderConfigurationService.Instance.BCComPort,
                    BCReaderConfigurationService.Instance.BautRate, 
                    Parity.None, 8, StopBits.One);
                _serialPort.Handshake = Handshake.None;
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
                _serialPort.ReadTimeout = 500;
                _serialPort.WriteTimeout = 500;

                _serialPort.Open();

                LogManager.Instance.Info("BCReaderService.Stsart", "After Start");
            }
            catch (Exception ex)
            {
                LogManager.Instance.Error("BCReaderService.Start", "Unknow exception occured, see detail", ex);
                throw new BCReaderException("启动服务失败", ex);
            }
        }

        public void Stop()
        {
            LogManager.Instance.Info("BCReaderService.Stsart", "Begin Stop");
            try
            {
                if (_serialPort != null)
                {
                    try
                    {
                        // A new delegate for the same method and instance compares equal, so this
                        // removes the handler Start attached.
                        _serialPort.DataReceived -= new SerialDataReceivedEventHandler(sp_DataReceived);
                        lock (_portLock)
                        {
                            _serialPort.Close();
                        }
                        _serialPort.Dispose();
                        _serialPort = null;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Instance.Error("BCReaderService.Stop", "Unknow exception occured, see detail", ex);
                        // The error is logged here, and the outer catch then wraps it in
                        // BCReaderException.
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BCReaderException("停止服务失败", ex);
            }
            LogManager.Instance.Info("BCReaderService.Stsart", "After Stop");
        }

        /// <summary>
        /// Start calls Stop again, but that second call finds no port and only logs.
        /// </summary>
        public void ReStart()
        {
            Stop();
            Start();
        }

        public bool IsOpen
        {
            get
            {
                return (_serialPort != null) && (_serialPort.IsOpen);
            }
        }
        #endregion

        #region Private Delegates
        private delegate void SetTextDeleg(string text);
        #endregion

        #region Private Methods
        private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Each event delivers whatever bytes have arrived so far, so one scan may be split
            // over several events and typed in pieces.
            // The port that raised the event is read, under _portLock, as a Stop or ReStart on
            // another thread may clear the field or close that port meanwhile.
            SerialPort serialPort = (SerialPort)sender;
            string prefix;
            string suffix;
            byte[] buffer;
            lock (_portLock)
            {
                if (!serialPort.IsOpen)
                {
                    return;
                }
                LogManager.Instance.Info("BCReaderService.sp_DataReceived", string.Format("Read raw data length:{0}", serialPort.BytesToRead));
                prefix = BCReaderConfigurationService.Instance.BCPrefix;
                suffix = BCReaderConfigurationService.Instance.BCSuffix;
            
                // The reader is not disposed, because disposing it would close the port's stream.
                // It reads only the bytes already buffered.
                BinaryReader br = new BinaryReader(serialPort.BaseStream);
                buffer = br.ReadBytes(serialPort.BytesToRead);
            }

            // The config value must be a name Encoding.GetEncoding accepts, or this throws.
            string s = Encoding.GetEncoding(BCReaderConfigurationService.Instance.BCEncoding).GetString(buffer);
            
            LogManager.Instance.Info("BCReaderService.sp_DataReceived", string.Format("Read data via utf8 encoding:{0}", s));
            // Only line breaks at the ends are removed, and only the scanned text is escaped. With
            // an empty prefix and an {ENTER} suffix, "12+3\r\n" becomes "12{+}3{ENTER}", which
            // types 12+3 and then presses Enter.
            string ret = string.Format("{0}{1}{2}", prefix, escapeSendKeys(s.Trim('\r', '\n')), suffix);
            
            LogManager.Instance.Info("BCReaderService.sp_DataReceived", string.Format("Read final data:{0}", ret));

            try
            {
                // SendWait types into whichever window has focus and waits for the keys to be
                // processed. Failures here are only logged.
                SendKeys.SendWait(ret);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Error("BCReaderService.sp_DataReceived", "Unknow exception occured, see detail", ex);
            }
        }

        /// <summary>
        /// Wraps each character that SendKeys treats as special in braces so it is typed literally,
        /// so "a(b)" becomes "a{(}b{)}". Other characters pass through unchanged.
        /// </summary>
        private static string escapeSendKeys(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '+':
                    case '^':
                    case '%':
                    case '~':
                    case '(':
                    case ')':
                    case '{':
                    case '}':
                    case '[':
                    case ']':
                        sb.Append('{').Append(c).Append('}');
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
        #endregion
    }
}
