/*
 * Tests BCReaderService against socat pseudo-terminals: opening and closing the port, restarting
 * on a changed port and baud rate, failing on a missing port, and turning a scan's bytes into the
 * text logged before SendKeys. Each test changes settings through the configuration singleton
 * before Start or ReStart, because the service reads the port and baud rate from it when it opens.
 */
using System.IO;
using System.Text;

using Xunit;

namespace BCReaderLib.Tests
{
    public class BCReaderServiceTests : BCReaderTestBase
    {
        private readonly BCReaderService _service = BCReaderService.Instance;
        private readonly BCReaderConfigurationService _settings = BCReaderConfigurationService.Instance;

        [Fact]
        public void StartOpensTheConfiguredPortAndStopClosesIt()
        {
            // The link must exist before Start opens the port.
            StartScanner("COM3");
            _settings.BCComPort = "COM3";

            _service.Start();
            Assert.True(_service.IsOpen);
            _service.Stop();
            Assert.False(_service.IsOpen);
            // Stop is also called on a port that is already closed, and the base class calls it
            // again during cleanup.
            _service.Stop();
        }

        [Fact]
        public void ReStartOpensTheNewPortAtTheNewBaudRate()
        {
            StartScanner("COM3");
            StartScanner("COM4");
            _settings.BCComPort = "COM3";
            _service.Start();

            _settings.BCComPort = "COM4";
            _settings.BautRate = 19200;
            // ReStart must pick up settings changed after Start, and ServicePort reads the private
            // field, so the checks see the port that was actually opened.
            _service.ReStart();

            Assert.True(_service.IsOpen);
            Assert.Equal("COM4", ServicePort().PortName);
            Assert.Equal(19200, ServicePort().BaudRate);
        }

        [Fact]
        public void StartOnAMissingPortThrowsBCReaderException()
        {
            // No scanner was started for COM9, so its link file does not exist.
            _settings.BCComPort = "COM9";

            BCReaderException ex = Assert.Throws<BCReaderException>(() => _service.Start());
            Assert.IsAssignableFrom<IOException>(ex.InnerException);
            Assert.False(_service.IsOpen);
        }

        [Fact]
        public void ScanIsSentWithPrefixEscapedTextAndSuffix()
        {
            StartScanner("COM3");
            _settings.BCComPort = "COM3";
            _service.Start();

            // With the file's starting prefix and suffix, "+" is escaped as {+}, the CR LF is
            // trimmed and {ENTER} is appended.
            Assert.Equal("A{+}1{ENTER}", Scan("COM3", Encoding.ASCII.GetBytes("A+1\r\n")));
        }

        [Fact]
        public void ScanEscapesSpecialCharactersTrimsLineBreaksAndUsesTheEncoding()
        {
            StartScanner("COM3");
            _settings.BCComPort = "COM3";
            // The prefix and suffix are sent unescaped, so "+(" and "%" stay raw while every
            // special character that was scanned is wrapped in braces.
            _settings.BCPrefix = "+(";
            _settings.BCSuffix = "%{TAB}";
            _service.Start();

            Assert.Equal("+({+}{^}{%}{~}{(}{)}{{}{}}{[}{]}%{TAB}", Scan("COM3", Encoding.ASCII.GetBytes("+^%~(){}[]\r\n")));
            // é is the two bytes C3 A9 in UTF-8. Read as UTF-8, they give back é. Read as
            // iso-8859-1, each byte becomes its own character, Ã and ©, so the last Scan shows
            // that the encoding change takes effect without a restart.
            byte[] e = Encoding.UTF8.GetBytes("\u00e9\r\n");
            Assert.Equal("+(\u00e9%{TAB}", Scan("COM3", e));
            _settings.BCEncoding = "iso-8859-1";
            Assert.Equal("+(\u00c3\u00a9%{TAB}", Scan("COM3", e));
        }
    }
}
