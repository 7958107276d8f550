/*
 * Keeps settings in memory, grouped by group and key, with both names uppercased so lookups ignore
 * case. A stored value is a single ISettingSimple, a list of them or a dictionary of them keyed by
 * an index string. The typed getters return null or a default when a setting is absent and throw
 * InvalidCastException when it has another shape. Settings come either from a workdoc's
 * "tmpSettings" storage table, which clears the store first, or from an ini-style file loaded by
 * derived classes. Add rejects a key already in its group, while Set overwrites it.
 * GetComponentFromFilename uses a setting in the IMP group to pick one underscore-separated part
 * of a file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ICAL.ComponentAccess;

namespace ICAL.Framework.Settings
{
    public class SettingStore : ISettingStore
    {
        /// <summary>
        /// Outer key is the uppercased group, inner key the uppercased key name; values are
        /// ISettingSimple, IList&lt;ISettingSimple&gt; or IDictionary&lt;string,
        /// ISettingSimple&gt;.
        /// </summary>
        protected Dictionary<string, Dictionary<string, object>> settingsDictionary;

        public event SettingsLoadedEventHandler SettingsLoaded;
        /// <summary>
        /// The workdoc passed to the last PopulateExistingSettings call, kept even when it had no
        /// settings table.
        /// </summary>
        protected IWorkdoc theSettingsWorkdoc { get; set; }

        public SettingStore()
        {
            settingsDictionary = new Dictionary<string, Dictionary<string, object>>();
        }

        public void Clear()
        {
            settingsDictionary.Clear();
        }

        /// <summary>
        /// Both names are uppercased before lookup; a null name throws on ToUpper rather than
        /// returning false.
        /// </summary>
        public bool Exists(string groupName, string keyName)
        {
            groupName = groupName.ToUpper();
            keyName = keyName.ToUpper();
            return settingsDictionary.ContainsKey(groupName) && settingsDictionary[groupName].ContainsKey(keyName);
        }

        protected void OnSettingsLoaded()
        {
            if (SettingsLoaded != null)
            {
                SettingsLoaded();
            }
        }

        /// <summary>
        /// Returns null when the setting is absent and throws when it is stored as a single value
        /// or a list.
        /// </summary>
        public IDictionary<string, ISettingSimple> GetDictionarySetting(string groupName, string keyName)
        {
            var setting = Get(groupName, keyName);
            if (setting == null)
            {
                return null;
            }
            var dic = setting as IDictionary<string, ISettingSimple>;
            if (dic != null)
            {
                return dic;
            }
            throw new InvalidCastException("GetDictionarySetting(" + groupName + ", " + keyName + "): Setting is not of type SettingDictionary.");
        }

        /// <summary>
        /// Returns a new list of the stored, uppercased key names; an unknown group gives an empty
        /// list.
        /// </summary>
        public IList<String> GetKeys(string groupName)
        {
            groupName = groupName.ToUpper();
            if (!settingsDictionary.ContainsKey(groupName))
            {
                return new List<string>();
            }
            return new List<string>(settingsDictionary[groupName].Keys);
        }

        public IList<ISettingSimple> GetListSetting(string groupName, string keyName)
        {
            var setting = Get(groupName, keyName);
            if (setting == null)
            {
                return null;
            }
            var list = setting as IList<ISettingSimple>;
            if (list != null)
            {
                return list;
            }
            throw new InvalidCastException("GetListSetting(" + groupName + ", " + keyName + "): Setting is not of type SettingList.");
        }

        public ISettingSimple GetSetting(string groupName, string keyName)
        {
            var setting = Get(groupName, keyName);
            if (setting == null)
            {
                return null;
            }
            var set = setting as ISettingSimple;
            if (set != null)
            {
                return set;
            }
            throw new InvalidCastException("Setting is not of type AppSetting.");
        }


        #region Populate Settings

        /// <summary>
        /// Clears all existing settings before importing, so nothing loaded earlier survives; a
        /// workdoc without a "tmpSettings" table leaves the store empty.
        /// </summary>
        public virtual void PopulateExistingSettings(IWorkdoc workdoc)
        {
            Clear();

            IStorageTable storageTable = workdoc.GetStorageTable("tmpSettings");
            if (storageTable != null)
            {
                ImportFromStorageTable(storageTable);
            }
            theSettingsWorkdoc = workdoc;
        }

        /// <summary>
        /// Reads each row as group, key, value, type and index columns. Rows without an index
        /// become a single setting or a list depending on the type column; rows with an index are
        /// collected and stored as dictionary settings after every row has been read. The first row
        /// for a group and key wins, because later rows with a key already in the store are
        /// skipped.
        /// </summary>
        protected virtual void ImportFromStorageTable(IStorageTable storageTable)
        {

            Dictionary<string, Dictionary<string, IDictionary<string, ISettingSimple>>> tempDictionary =
                new Dictionary<string, Dictionary<string, IDictionary<string, ISettingSimple>>>();

            for (int i = 0; i < storageTable.RowCount; i++)
            {
                string groupName = storageTable[i][0];
                string keyName = storageTable[i][1];
                string currentValue = storageTable[i][2];
                string valueType = storageTable[i][3];
                string index = storageTable[i][4];

                // A null cell is treated as an empty value.
                if (currentValue == null)
                {
                    currentValue = "";
                }
                // The check sees only the store, not the indexed rows collected so far. So a key
                // that appears both without an index and with one makes AddDictionarySetting throw
                // when the dictionaries are added at the end.
                if (Exists(groupName, keyName))
                {
                    continue;
                }
                if (String.IsNullOrEmpty(index))
                {
                    if (currentValue != null)
                    {


                        // The type column is matched case-sensitively against "List" and
                        // "Setting"; rows with any other type are skipped.
                        switch (valueType)
                        {
                            default:
                                //Nothing to import, will not be there, most likely.
                                break;


                            case "List":
                                //Create the List
                                IList<ISettingSimple> settingList = new List<ISettingSimple>();

                                //Split the current Value string
                                foreach (var currentValueInstance in
                                    currentValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                {
                                    // Empty entries are dropped, so "a,,b" gives two items and an
                                    // empty value gives an empty list.
                                    settingList.Add(new SettingSimple(currentValueInstance));
                                }
                                //Add into SettingStore
                                AddListSetting(groupName, keyName, settingList);
                                break;


                            case "Setting":
                                AddSetting(groupName, keyName, new SettingSimple(currentValue));
                                break;
                        }
                    }
                    else
                    {
                        AddSetting(groupName, keyName, new SettingSimple(""));
                    }
                    


                }
                else
                {
                    // Builds the group, key and index nesting on demand; a repeated index for the
                    // same key keeps its first value.
                    if (tempDictionary.ContainsKey(groupName))
                    {
                        if (tempDictionary[groupName].ContainsKey(keyName))
                        {
                            if (!tempDictionary[groupName][keyName].ContainsKey(index))
                            {
                                tempDictionary[groupName][keyName].Add(index, new SettingSimple(currentValue));
                            }
                        }
                        else
                        {
                            IDictionary<string, ISettingSimple>
                                keySetting = new Dictionary<string, ISettingSimple>();
                            keySetting.Add(index, new SettingSimple(currentValue));
                            tempDictionary[groupName].Add(keyName, keySetting);
                        }
                    }
                    else
                    {
                        IDictionary<string, ISettingSimple>
                            keySetting = new Dictionary<string, ISettingSimple>();
                        keySetting.Add(index, new SettingSimple(currentValue));
                        var groupSetting = new Dictionary<string, IDictionary<string, ISettingSimple>>();
                        groupSetting.Add(keyName, keySetting);
                        tempDictionary.Add(groupName, groupSetting);
                    }

                }
            }

            // Dictionary settings are added only after all rows are read, so each key receives all
            // of its indexed values at once.
            foreach (var key in tempDictionary.Keys)
            {
                foreach (string theKeyName in tempDictionary[key].Keys)
                {
                    AddDictionarySetting(key, theKeyName, tempDictionary[key][theKeyName]);
                }
            }
        }
        #endregion
        


        /// <summary>
        /// The IMP setting named fieldName holds text such as "Component3". After "component" is
        /// removed, ignoring case, the remaining number is a one-based position among the
        /// '_'-separated parts of fileName. For example, "Component3" with "A_B_C_D.prt" gives the
        /// parts A, B, C and D.prt and returns "C". The result is null when the setting is empty,
        /// the rest is not a number, the number is not positive or exceeds the part count, or the
        /// name has no underscore. The setting must exist, since GetStringValue is called on the
        /// result of GetSetting.
        /// </summary>
        public string GetComponentFromFilename(string fieldName, string fileName)
        {
            //called to determine what component to get in a split file name such as FinalGrades_XX_XXXXXXX_XX_SchedMeetingID_CmDC27AF77A69D46E7.prt
            string componentNUM = GetSetting("IMP", fieldName).GetStringValue();


            if (String.IsNullOrEmpty(componentNUM))
            {
                return null;
            }


            int count = -1;

            // For Integer we have to pull out the "Component" string from the Setting Name must be "Component1" for example.
            componentNUM = componentNUM.ToLower().Replace("component", "");

            // See if we actually got an interger
            if (Int32.TryParse(componentNUM, out count))
            {
                // Split the file name and see if we got more than one result back.
                string[] patidnameSplit = fileName.Split("_".ToCharArray());
                if (patidnameSplit.Length <= 1)
                {
                    // Nothing found, return null.
                    return null;
                }

                // Return the resulting String split, breaks out of the two if statements.
                if (count > 0 && patidnameSplit.Length >= count)
                {
                    // subtract -1 as user indexes start at one and array indexes start
                    // at zero
                    return patidnameSplit[count - 1]; 
                }
            }
            // No int found, return null as this knocks us out of the GetComponentFromFilename function
            return null;
        }


        #region Protected and Private Methods

        /// <summary>
        /// These three protected methods give derived classes access to the add operations;
        /// AddSetting itself is private.
        /// </summary>
        protected void AddSettingToStore(string groupName, string keyName, ISettingSimple value)
        {
            AddSetting(groupName, keyName, value);
        }

        protected void AddDictionarySettingToStore(string groupName, string keyName, IDictionary<string, ISettingSimple> value)
        {
            AddDictionarySetting(groupName, keyName, value);
        }

        protected void AddListSettingToStore(string groupName, string keyName, IList<ISettingSimple> value)
        {
            AddListSetting(groupName, keyName, value);
        }

        /// <summary>
        /// An empty string is rejected with the same ArgumentNullException as null.
        /// </summary>
        private static void CheckNullOrEmpty(string str, string name)
        {
            if (String.IsNullOrEmpty(str))
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Creates the group on first use; a key already present in the group makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        protected void Add(string groupName, string keyName, object objectSetting)
        {
            CheckNullOrEmpty(groupName, "groupName");
            CheckNullOrEmpty(keyName, "keyName");
            groupName = groupName.ToUpper();
            keyName = keyName.ToUpper();
            if (!settingsDictionary.ContainsKey(groupName))
            {
                settingsDictionary.Add(groupName, new Dictionary<string, object>());
            }
            settingsDictionary[groupName].Add(keyName, objectSetting);
        }

        /// <summary>
        /// Unlike Add, an existing key is overwritten.
        /// </summary>
        protected void Set(string groupName, string keyName, object objectSetting)
        {
            CheckNullOrEmpty(groupName, "groupName");
            CheckNullOrEmpty(keyName, "keyName");
            groupName = groupName.ToUpper();
            keyName = keyName.ToUpper();
            if (!settingsDictionary.ContainsKey(groupName))
            {
                settingsDictionary.Add(groupName, new Dictionary<string, object>());
            }
            settingsDictionary[groupName][keyName] = objectSetting;
        }
        
        /// <summary>
        /// Removing a missing group or key does nothing; an emptied group stays in the store.
        /// </summary>
        protected void Remove(string groupName, string keyName)
        {
            CheckNullOrEmpty(groupName, "groupName");
            CheckNullOrEmpty(keyName, "keyName");
            groupName = groupName.ToUpper();
            keyName = keyName.ToUpper();
            if (settingsDictionary.ContainsKey(groupName))
            {
                settingsDictionary[groupName].Remove(keyName);
            }
        }

        protected void AddDictionarySetting(string groupName, string keyName, IDictionary<string, ISettingSimple> dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }
            Add(groupName, keyName, dictionary);
        }

        protected void AddListSetting(string groupName, string keyName, IList<ISettingSimple> list)
        {

            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            Add(groupName, keyName, list);
        }

        private void AddSetting(string groupName, string keyName, ISettingSimple setting)
        {


            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }
            Add(groupName, keyName, setting);
        }

        /// <summary>
        /// Shared lookup for the public getters; returns null when either the group or the key is
        /// absent, and throws for null or empty names.
        /// </summary>
        private object Get(string groupName, string keyName)
        {
            CheckNullOrEmpty(groupName, "groupName");
            CheckNullOrEmpty(keyName, "keyName");
            groupName = groupName.ToUpper();
            keyName = keyName.ToUpper();
            Dictionary<string, object> dictionaryGroup;
            object setting;
            if (settingsDictionary.TryGetValue(groupName, out dictionaryGroup) && dictionaryGroup.TryGetValue(keyName, out setting))
            {
                return setting;
            }
            return null;
        }

        private static string RegexReplace(string ToReplace, string RegexString, string ReplaceString)
        {
            Regex regReplace = new Regex(RegexString);
            return regReplace.Replace(ToReplace, ReplaceString);
        }

        /// <summary>
        /// Drops empty lines and lines whose trimmed text starts with ' or #. Kept lines are
        /// returned untrimmed, and lines of only spaces are kept, which ParseIniString then rejects
        /// because they have no '='.
        /// </summary>
        private static List<string> GetIniFileContents(string iniFileName)
        {

            using (var iniFile = new StreamReader(iniFileName))
            {
                List<string> toReturn = new List<string>();
                while (!iniFile.EndOfStream)
                {
                    string curString = iniFile.ReadLine();
                    if (!String.IsNullOrEmpty(curString) && curString.Trim().IndexOf("'") != 0 && curString.Trim().IndexOf("#") != 0)
                    {
                        toReturn.Add(curString);
                    }
                }
                return toReturn;
            }
        }

        /// <summary>
        /// Lines without an index are added immediately as single or list settings. Indexed lines
        /// are grouped under the concatenated group and key text and added at the end as one
        /// dictionary per key, using the names from the first line of each group. The store is not
        /// cleared, so a key that is already present, or an index repeated for a key, makes the add
        /// throw ArgumentException.
        /// </summary>
        protected void LoadSettingsFromIni(string iniFileName)
        {
            Dictionary<string, List<ParsedIni>> tempDictionary = new Dictionary<string, List<ParsedIni>>();
            List<string> iniContents = GetIniFileContents(iniFileName);

            foreach (var eachLine in iniContents)
            {
                ParsedIni parsedIni = ParseIniString(eachLine);
                if (String.IsNullOrEmpty(parsedIni.index))
                {
                    // An "ls" line always becomes a list, even with a single value; any other line
                    // yields exactly one value.
                    if (parsedIni.values.Count == 1 && !parsedIni.isList)
                    {
                        AddSettingToStore(parsedIni.groupName, parsedIni.keyName, new SettingSimple(parsedIni.values[0]));
                    }
                    else if (parsedIni.values.Count > 1 || parsedIni.isList)
                    {
                        IList<ISettingSimple> theList = new List<ISettingSimple>();
                        foreach (var value in parsedIni.values)
                        {
                            theList.Add(new SettingSimple(value));
                        }
                        AddListSettingToStore(parsedIni.groupName, parsedIni.keyName, theList);
                    }


                }
                else //This is a dictionary
                {
                    var key = parsedIni.groupName + parsedIni.keyName;

                    if (tempDictionary.ContainsKey(key))
                    {
                        tempDictionary[key].Add(parsedIni);
                    }
                    else
                    {
                        tempDictionary.Add(key, new List<ParsedIni>(){parsedIni});
                    }
                }
            }

            foreach (var pairs in tempDictionary)
            {
                IDictionary<string, ISettingSimple> tempDictVal = new Dictionary<string, ISettingSimple>();
                foreach (var val in pairs.Value)
                {
                    // Only the first value is kept, so an indexed "ls" line stores just its first
                    // item.
                    tempDictVal.Add(val.index, new SettingSimple(val.values[0]));
                }
                AddDictionarySettingToStore(pairs.Value[0].groupName, pairs.Value[0].keyName, tempDictVal);
            }
        }


        /// <summary>
        /// The text before the first '=' must be GROUP_TYPE_KEY or GROUP_TYPE_INDEX_KEY. Names lose
        /// any whitespace, ';', '-', brackets, braces, ':', '|', '\' and '/'. The type "op" stores
        /// a parsed boolean as text, "ls" splits the value on ',' and '|', and any other type keeps
        /// the trimmed value. For example, "App_ls_Colors=red, green|blue" gives group App, key
        /// Colors and the values red, green and blue; "App_st_007_Name=x" gives index "7" and the
        /// value x.
        /// </summary>
        private static ParsedIni ParseIniString(string toParse)
        {
            string index = "";
            string keyName;
            string groupName;
            if (toParse.Contains("="))
            {
                // Splitting into at most two parts lets the value itself contain '='.
                var splitInp = toParse.Split("=".ToCharArray(), 2);
                var stringToSplit = splitInp[0];
                var splitString = stringToSplit.Split("_".ToCharArray());

                // Guarantee length.
                switch (splitString.Length)
                {
                    case 3:
                        groupName = Regex.Replace(splitString[0], @"[_;\-\[\]\{\}\:\|\\/\s]", "");
                        keyName = Regex.Replace(splitString[2], @"[_;\-\[\]\{\}\:\|\\/\s]", "");
                        break;
                    case 4:
                        groupName = Regex.Replace(splitString[0], @"[_;\-\[\]\{\}\:\|\\/\s]", "");
                        index = Regex.Replace(splitString[2], @"[_;\-\[\]\{\}\:\|\\/\s]", "");
                        keyName = Regex.Replace(splitString[3], @"[_;\-\[\]\{\}\:\|\\/\s]", "");
                        // Leading zeros are dropped, so "007" and "7" are the same index, and
                        // "000" is index "0".
                        index = index.Length > 0 ? index.TrimStart("0".ToCharArray()).PadLeft(1, '0') : index;
                        break;
                    // One or two parts also land here, despite the wording of the message.
                    default:
                        throw new ArgumentException("Malformed setting string. Too many arguments on the left side");
                }

                // Done Checking Names.
                switch (splitString[1].ToLower())
                {
                    case "op":
                        // The value is trimmed before parsing and stored as the text "True" or
                        // "False".
                        return new ParsedIni(groupName, keyName, index, new List<string>(){ParseOPSetting(splitInp[1].Trim()).ToString()});
                    case "ls":
                        List<string> valuesList = new List<string>();
                        foreach (var value in splitInp[1].Split(",|".ToCharArray()))
                        {
                            valuesList.Add(value.Trim());
                        }
                        return new ParsedIni(groupName, keyName, index, valuesList) { isList = true };
                    default:
                        return new ParsedIni(groupName, keyName, index, new List<string>(){splitInp[1].Trim()});
                }
            }
            else
            {
                throw new ArgumentException("Malformed setting string. No = in the string.");
            }
        }

        /// <summary>
        /// Ignoring case, "yes", "y", "1", "t" and "true" are true; every other value, including an
        /// empty one, is false.
        /// </summary>
        private static bool ParseOPSetting(string OPSetting)
        {
            switch (OPSetting.ToLower())
            {
                case "yes":
                case "y":
                case "1":
                case "t":
                case "true":
                    return true;

                default:
                    return false;
            }
        }

        #endregion
        /// <summary>
        /// A missing setting or one without a value yields defaultValue; a list or dictionary under
        /// the key throws InvalidCastException.
        /// </summary>
        public string GetStringSetting(string groupName, string keyName, string defaultValue = null)
        {
            ISettingSimple theSetting = GetSetting(groupName, keyName);
            if (theSetting == null || !theSetting.HasValue)
            {
                return defaultValue;
            }
            return theSetting.GetStringValue();
        }

        /// <summary>
        /// Only a missing setting yields defaultValue; a setting that is present but has no value
        /// is still passed to GetBooleanValue.
        /// </summary>
        public bool GetBooleanSetting(string groupName, string keyName, bool defaultValue)
        {
            ISettingSimple theSetting = GetSetting(groupName, keyName);
            if (theSetting == null)
            {
                return defaultValue;
            }
            return theSetting.GetBooleanValue();
        }

        /// <summary>
        /// As with the boolean getter, the default applies only when the setting is missing.
        /// </summary>
        public int GetIntSetting(string groupName, string keyName, int defaultValue)
        {
            ISettingSimple theSetting = GetSetting(groupName, keyName);
            if (theSetting == null)
            {
                return defaultValue;
            }
            return theSetting.GetIntValue();
        }

        /// <summary>
        /// Like the string getter, this also returns the default when the setting has no value.
        /// </summary>
        public double GetDoubleSetting(string groupName, string keyName, double defaultValue)
        {
            ISettingSimple theSetting = GetSetting(groupName, keyName);
            if (theSetting == null || !theSetting.HasValue)
            {
                return defaultValue;
            }
            return theSetting.GetDoubleValue();
        }
 
    }

    /// <summary>
    /// One parsed ini line. The index is empty for lines without one, isList is set only for the
    /// "ls" type, and values always holds at least one entry.
    /// </summary>
    public class ParsedIni
    {
        public string groupName { get; set; }
        public string keyName { get; set; }
        public string index { get; set; }
        public List<string> values { get; set; }
        public bool isList { get; set; }

        public ParsedIni(string groupName, string keyName, string index, List<string> values)
        {
            this.groupName = groupName;
            this.keyName = keyName;
            this.index = index;
            this.values = values;
        }
    }
}
