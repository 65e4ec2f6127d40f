/*
 * Tests that BCReaderConfigurationService reads its five settings from the test program's config
 * file, falls back on defaults, stores values set through its properties and chooses a COM port
 * when the entry is empty. Each test edits the file through the base class, either directly or
 * through a setter, and then reads the singleton's properties. The singleton exists before those
 * edits, so the properties must show the file as it is now. The base class puts the file back
 * after each test.
 */
using System.IO;

using Xunit;

namespace BCReaderLib.Tests
{
    public class BCReaderConfigurationServiceTests : BCReaderTestBase
    {
        private readonly BCReaderConfigurationService _settings = BCReaderConfigurationService.Instance;

        /// <summary>
        /// Checks all five properties in one place, so each test states a whole configuration.
        /// </summary>
        private void AssertSettings(string comPort, int bautRate, string encoding, string prefix, string suffix)
        {
            Assert.Equal(comPort, _settings.BCComPort);
            Assert.Equal(bautRate, _settings.BautRate);
            Assert.Equal(encoding, _settings.BCEncoding);
            Assert.Equal(prefix, _settings.BCPrefix);
            Assert.Equal(suffix, _settings.BCSuffix);
        }

        [Fact]
        public void SettingsAreReadFromTheProgramConfig()
        {
            SetEntry("comport", "COM7");
            SetEntry("bautrate", "19200");
            SetEntry("encoding", "iso-8859-1");
            SetEntry("prefix", "P");
            // Braces have no meaning in a regex replacement string, so SetEntry writes "{TAB}" to
            // the file as it stands.
            SetEntry("suffix", "{TAB}");

            AssertSettings("COM7", 19200, "iso-8859-1", "P", "{TAB}");
        }

        [Fact]
        public void BautRateAndEncodingFallBackToTheirDefaults()
        {
            SetEntry("bautrate", "fast");
            // This removes the entry only if the file holds it in exactly this form.
            File.WriteAllText(kConfigPath, File.ReadAllText(kConfigPath).Replace("<entry key=\"encoding\" value=\"UTF-8\" />", ""));

            // "fast" does not parse as a number, and the encoding entry is gone, so these are the
            // values used when a setting is missing or unusable.
            Assert.Equal(9600, _settings.BautRate);
            Assert.Equal("UTF-8", _settings.BCEncoding);
        }

        [Fact]
        public void SettersWriteTheConfigFile()
        {
            _settings.BCComPort = "COM5";
            _settings.BautRate = 4800;
            _settings.BCEncoding = "iso-8859-1";
            _settings.BCPrefix = "{HOME}";
            _settings.BCSuffix = "{TAB}";

            AssertSettings("COM5", 4800, "iso-8859-1", "{HOME}", "{TAB}");
        }

        [Fact]
        public void EmptyComPortPicksTheLastComPortAndKeepsIt()
        {
            // This test relies on the comport entry being empty in the file as the base class
            // restores it.
            StartScanner("COM3");
            StartScanner("COM4");
            StartScanner("LPT1");

            // COM4 wins over COM3 as the last one, and LPT1 is passed over because it is not a COM
            // port.
            Assert.Equal("COM4", _settings.BCComPort);
            // The chosen port must also be saved to the file.
            Assert.Contains("key=\"comport\" value=\"COM4\"", File.ReadAllText(kConfigPath));
        }
    }
}
