/*
 * Reads keyed settings from a named dictionary, either as raw text, as a bool or int with a
 * caller-given default, or as a list split on a separator character.
 */
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.LinePairing.Environment
{
    /// <summary>
    /// TC_SETTINGS database access
    /// </summary>
    public interface ISettings
    {
        string Get(string key, string dictionary);
        bool GetBool(string key, string dictionary , bool defaultValue);
        int GetInt(string key, string dictionary , int defaultValue);
        List<string> GetList(string key, string dictionary, char separator, bool convertToUpperCase);
    }
}
