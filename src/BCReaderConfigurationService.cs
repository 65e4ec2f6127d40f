/*
 * Reads and writes the barcode reader's settings, which are kept as key/value entries in the
 * bcreader section of the running executable's .config file. Each getter opens that configuration,
 * scans the entries for its key while ignoring case, and falls back to a default when the key is
 * absent. Each setter instead edits the file directly as XML, saves it and refreshes the cached
 * section, so the matching entry must already be in the file. The COM port getter also saves a
 * port it picks when none is set, so reading it can change the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Configuration;
using System.Windows.Forms;
using System.Xml;

namespace BCReaderLib
{
    public class SpecialCharacterItem
    {
        public string Desc { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// BCReaderService reads the port, baud rate, encoding, prefix and suffix through Instance on
    /// each Start or data event.
    /// </summary>
    public class BCReaderConfigurationService
    {
        #region Members
        private const string kBCReaderSettingSectionName = "bcreader";
        /// <summary>
        /// Getters match these keys ignoring case, but the setters' XPath queries match only the
        /// lower-case spelling.
        /// </summary>
        private const string kBCPrefixKey = "prefix";
        private const string kBCSuffixKey = "suffix";
        private const string kBCComPortKey = "comport";
        private const string kBCBautRateKey = "bautrate";
        private const string kBCEncodingKey = "encoding";

        #region Singleton
        private static BCReaderConfigurationService s_instance;

        public static BCReaderConfigurationService Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new BCReaderConfigurationService();
                }
                return s_instance;
            }
        }
        #endregion
        #endregion

        #region Public Methods

        public string BCEncoding
        {
            get
            {
                // A new Configuration object is opened on every read rather than kept in a field.
                Configuration curConfig = ConfigurationManager.OpenExeConfiguration(System.Windows.Forms.Application.ExecutablePath);
                BCReaderSection section = (BCReaderSection)curConfig.GetSection(kBCReaderSettingSectionName);
                // The first entry whose key matches supplies the value.
                foreach (BCReaderEntryElement item in section.Entries)
                {
                    if (item.Key.Equals(kBCEncodingKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return item.Value;
                    }
                }

                return "UTF-8";
            }
            // The setter requires an encoding entry in the file, because SelectSingleNode returns
            // null otherwise and setting Value then throws.
            set
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(CurrentConfigFilePath);
                XmlNode node = xmlDoc.SelectSingleNode("/configuration/bcreader/entries/entry[@key='encoding']/@value");
                node.Value = value;
                xmlDoc.Save(CurrentConfigFilePath);
                // Drops ConfigurationManager's cached copy of the section so it is read again from
                // the saved file.
                ConfigurationManager.RefreshSection(kBCReaderSettingSectionName);
            }
        }

        public int BautRate
        {
            get
            {
                Configuration curConfig = ConfigurationManager.OpenExeConfiguration(System.Windows.Forms.Application.ExecutablePath);
                BCReaderSection section = (BCReaderSection)curConfig.GetSection(kBCReaderSettingSectionName);
                foreach (BCReaderEntryElement item in section.Entries)
                {
                    if (item.Key.Equals(kBCBautRateKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        int bautRate = 9600;
                        // A value that does not parse, such as "fast", breaks out to the default
                        // 9600, while "19200" returns 19200. TryParse sets bautRate to 0 on
                        // failure, which is why it is not returned then.
                        if (!int.TryParse(item.Value, out bautRate)) 
                            break;
                        return bautRate;
                    }
                }

                return 9600;
            }
            set
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(CurrentConfigFilePath);
                XmlNode node = xmlDoc.SelectSingleNode("/configuration/bcreader/entries/entry[@key='bautrate']/@value");
                node.Value = value.ToString();
                xmlDoc.Save(CurrentConfigFilePath);
                ConfigurationManager.RefreshSection(kBCReaderSettingSectionName);
            }
        }

        /// <summary>
        /// Typed before each scan without escaping, so SendKeys codes in it, such as {TAB}, act as
        /// keys.
        /// </summary>
        public string BCPrefix 
        {
            get 
            {
                Configuration curConfig = ConfigurationManager.OpenExeConfiguration(System.Windows.Forms.Application.ExecutablePath);
                BCReaderSection section = (BCReaderSection)curConfig.GetSection(kBCReaderSettingSectionName);
                foreach (BCReaderEntryElement item in section.Entries)
                {
                    if (item.Key.Equals(kBCPrefixKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Refreshes the cached section before returning the value already read
                        // from the opened configuration.
                        ConfigurationManager.RefreshSection(kBCReaderSettingSectionName);
                        return item.Value;
                    }
                }

                return string.Empty;
            }
            set 
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(CurrentConfigFilePath);
                XmlNode node = xmlDoc.SelectSingleNode("/configuration/bcreader/entries/entry[@key='prefix']/@value");
                node.Value = value;
                xmlDoc.Save(CurrentConfigFilePath);
                ConfigurationManager.RefreshSection(kBCReaderSettingSectionName);
            }
        }

        /// <summary>
        /// Typed after each scan without escaping, so a suffix of {ENTER} presses Enter after every
        /// scan.
        /// </summary>
        public string BCSuffix
        {
            get
            {
                Configuration curConfig = ConfigurationManager.OpenExeConfiguration(System.Windows.Forms.Application.ExecutablePath);
                BCReaderSection section = (BCReaderSection)curConfig.GetSection(kBCReaderSettingSectionName);
                foreach (BCReaderEntryElement item in section.Entries)
                {
                    if (item.Key.Equals(kBCSuffixKey, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return item.Value;
                    }
                }

                return string.Empty;
            }
            set 
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(CurrentConfigFilePath);
                XmlNode node = xmlDoc.SelectSingleNode("/configuration/bcreader/entries/entry[@key='suffix']/@value");
                node.Value = value;
                xmlDoc.Save(CurrentConfigFilePath);
                ConfigurationManager.RefreshSection(kBCReaderSettingSectionName);
            }
        }

        public string BCComPort
        {
            get
            {
                string ret = string.Empty;
                Configuration curConfig = ConfigurationManager.OpenExeConfiguration(System.Windows.Forms.Application.ExecutablePath);
                BCReaderSection section = (BCReaderSection)curConfig.GetSection(kBCReaderSettingSectionName);
                // The loop does not stop at a match, so if comport appears more than once the last
                // entry wins. Its value is trimmed of surrounding spaces.
                foreach (BCReaderEntryElement item in section.Entries)
                {
                    if (item.Key.Equals(kBCComPortKey, StringComparison.InvariantCultureIgnoreCase))
                        ret = item.Value.Trim();
                }

                // When no port is set, this takes the last COM port PInvoke.LoadPorts lists and
                // saves it. If COM1 and COM3 are listed, COM3 is returned and written. With no COM
                // ports it returns an empty string and writes nothing.
                if (string.IsNullOrEmpty(ret))
                {
                    IList<string> comPorts = PInvoke.LoadPorts();
                    if (comPorts.Count > 0)
                    {
                        string port = comPorts.Last();
                        ret = port;
                        // Saving the choice requires a comport entry in the file, just as the
                        // setters do.
                        updatePortSetting(port);
                    }
                }

                return ret;
            }
            set
            {
                updatePortSetting(value);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The setter and the getter's auto-selection both write through this method, using the
        /// same load, edit, save and refresh steps as the other setters.
        /// </summary>
        private void updatePortSetting(string port)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(CurrentConfigFilePath);
            XmlNode node = xmlDoc.SelectSingleNode("/configuration/bcreader/entries/entry[@key='comport']/@value");
            node.Value = port;
            xmlDoc.Save(CurrentConfigFilePath);
            ConfigurationManager.RefreshSection(kBCReaderSettingSectionName);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reader.exe gives Reader.exe.config, which is the file OpenExeConfiguration loads for
        /// that executable.
        /// </summary>
        private string CurrentConfigFilePath
        {
            get 
            {
                 return Application.ExecutablePath + ".config";
            }
        }
        #endregion
    }
}
