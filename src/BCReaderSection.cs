/*
 * Maps the bcreader section of the .config file onto classes: the section holds an entries
 * collection whose entry elements carry key and value attributes. SettingCollection creates those
 * elements and indexes them by the key that IElementWithKey exposes, which BCReaderEntryElement
 * supplies from its Key.
 */
using System.Configuration;

namespace BCReaderLib
{
    public class BCReaderSection : ConfigurationSection
    {
        #region Constants
        private const string kBCReaderSettings = "entries";
        #endregion

        #region Public Properties
        /// <summary>
        /// Inside entries, an entry element adds an item, remove drops one and clear empties the
        /// collection.
        /// </summary>
        [ConfigurationProperty(kBCReaderSettings)]
        [ConfigurationCollection(typeof(SettingCollection<BCReaderEntryElement>),
            AddItemName = "entry",
            RemoveItemName = "remove",
            ClearItemsName = "clear")]
        public SettingCollection<BCReaderEntryElement> Entries
        {
            get
            {
                return ((SettingCollection<BCReaderEntryElement>)(this[kBCReaderSettings]));
            }
        }
        #endregion
    }

    public class BCReaderEntryElement : ConfigurationElement, IElementWithKey
    {
        /// <summary>
        /// Attributes
        /// </summary>
        private const string kKey = "key";
        private const string kValueKey = "value";

        /// <summary>
        /// Properties
        /// </summary>
        [ConfigurationProperty(kKey)]
        public string Key
        {
            get { return base[kKey] as string; }
            set { base[kKey] = value; }
        }

        [ConfigurationProperty(kValueKey)]
        public string Value
        {
            get { return base[kValueKey] as string; }
            set { base[kValueKey] = value; }
        }

        #region IElementWithKey Members

        /// <summary>
        /// Gives GetElementKey the key under which this entry is indexed.
        /// </summary>
        object IElementWithKey.KeyValue
        {
            get { return Key; }
        }

        #endregion
    }

    public class SettingCollection<T> : ConfigurationElementCollection
        where T : ConfigurationElement, IElementWithKey, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as IElementWithKey).KeyValue;
        }

        /// <summary>
        /// Hides the base indexer so that an entry is looked up by key and returned already typed
        /// as T.
        /// </summary>
        public new T this[string key]
        {
            get { return (T)BaseGet(key); }
        }
    }

    /// <summary>
    /// Interface shared by all configuration elements
    /// </summary>
    public interface IElementWithKey
    {
        /// <summary>
        /// Value the collection uses to identify the element.
        /// </summary>
        object KeyValue { get; }
    }
}
