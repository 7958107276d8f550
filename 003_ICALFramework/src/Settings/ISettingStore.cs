/*
 * A settings store addressed by group name and key name. Callers can test existence, list a
 * group's keys, and fetch single, list or dictionary values as ISettingSimple. Typed reads take a
 * fallback argument, which is optional for string (null) and boolean (false) but required for int
 * and double. SettingsLoaded notifies listeners through a parameterless delegate, and
 * PopulateExistingSettings takes a work document.
 */
using ICAL.ComponentAccess;
using System.Collections.Generic;

namespace ICAL.Framework.Settings
{
    public delegate void SettingsLoadedEventHandler();

    public interface ISettingStore
    {
        event SettingsLoadedEventHandler SettingsLoaded;

        void Clear();
        bool Exists(string groupName, string keyName);
        IDictionary<string, ISettingSimple> GetDictionarySetting(string groupName, string keyName);
        IList<string> GetKeys(string groupName);
        IList<ISettingSimple> GetListSetting(string groupName, string keyName);
        ISettingSimple GetSetting(string groupName, string keyName);

        string GetStringSetting(string groupName, string keyName, string defaultValue = null);
        bool GetBooleanSetting(string groupName, string keyName, bool defaultValue = false);
        int GetIntSetting(string groupName, string keyName, int defaultValue);
        double GetDoubleSetting(string groupName, string keyName, double defaultValue);

        void PopulateExistingSettings(IWorkdoc workdoc);
    }
}
