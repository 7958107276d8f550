/*
 * Stores string values in named dictionaries, each a separate key-to-value map, and reads them
 * back as strings, booleans, integers or lists. Add creates a dictionary on first use. Every typed
 * getter goes through Get, which returns null for an unknown dictionary or key, and turns that
 * null into its default value or, for GetList, an empty list.
 */
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    public class Settings : ISettings
    {        
        public void Add(string key, string value, string dictionary)
        {
            if (!dictionaries.ContainsKey(dictionary))
            {
                dictionaries.Add(dictionary, new Dictionary<string, string>());
            }
            // Removing the key before Add makes a repeated key overwrite the old value instead of
            // throwing.
            if (dictionaries[dictionary].ContainsKey(key))
            {
                dictionaries[dictionary].Remove(key);
            }
            dictionaries[dictionary].Add(key, value);
        }

        public string Get(string key, string dictionary)
        {
            if (dictionaries.ContainsKey(dictionary))
            {
                Dictionary<string, string> dict = dictionaries[dictionary];
                if (dict.ContainsKey(key))
                {
                    return dict[key];
                }
            }
            return null;
        }

        public bool GetBool(string key, string dictionary, bool defaultValue)
        {
            string r = Get(key, dictionary);
            if (string.IsNullOrEmpty(r)) { return defaultValue; }
            // Only the exact string "1" counts as true, so "true" gives false. An empty value
            // gives defaultValue.
            return r.Equals("1");
        }

        public int GetInt(string key, string dictionary, int defaultValue)
        {
            string r = Get(key, dictionary);
            if (string.IsNullOrEmpty(r)) { return defaultValue; }
            // Non-numeric text makes Convert.ToInt32 throw FormatException instead of falling back
            // to defaultValue.
            return Convert.ToInt32(r);
        }

        public List<string> GetList(string key, string dictionary, char separator, bool convertToUpperCase)
        {
            List<string> r = new List<string>();
            string allItemsInCsv = Get(key, dictionary);
            if (allItemsInCsv != null)
            {
                // For example, " a, ,b " with ',' and upper-casing gives "A" and "B", because
                // items are trimmed and blanks dropped.
                foreach (var item in allItemsInCsv.Split(separator))
                {
                    string i = item.Trim();
                    if (i.Length > 0)
                    {
                        if (convertToUpperCase) { i = i.ToUpper(); }
                        r.Add(i);
                    }
                }                
            }
            return r;
        }

        private Dictionary<string, Dictionary<string, string>> dictionaries = new Dictionary<string, Dictionary<string, string>>();
    }
}
