using System;
using System.Collections;

namespace Welsavex.Pdf.Metadata
{
    /// <summary>
    /// Provides access to the items in the Custom MetaData dictionary.
    /// Any new entry simply is added in as follows:
    /// <example>
    /// Pdf.Document doc = new Pdf.Document(file, null);
    /// doc.MetaData.Custom["tag1"] = "test custom 1";
    /// </example>
    /// </summary>
    public class Custom : DictionaryBase
    {
        /// <summary>
        /// Use this method to add an item by 
        /// key to the dictionary
        /// </summary>
        /// <param name="name">Dictionary key name</param>
        public void Add(string name, string value)
        {
            // Dictionary.Add throws when the key already exists; use the indexer to overwrite an
            // existing entry.
            Dictionary.Add(name, value);
        }
        public bool Contains(string name)
        {
            return Dictionary.Contains(name);
        }
        public void Remove(string name)
        {
            Dictionary.Remove(name);
        }
        /// <summary>
        /// Access dictionary values based on the
        /// dictionary key
        /// </summary>
        /// <returns>string</returns>
        public string this[string name]
        {
            get
            {
                // A missing key returns null from the underlying dictionary, so ToString throws
                // NullReferenceException here; check Contains first.
                return Dictionary[name].ToString();
            }
            set
            {
                // The indexer setter adds a new key or replaces an existing one without throwing.
                Dictionary[name] = value;
            }
        }
        public ICollection names
        {
            get
            {
                return Dictionary.Keys;
            }
        }
        public ICollection values
        {
            get
            {
                return Dictionary.Values;
            }
        }
    }
}
