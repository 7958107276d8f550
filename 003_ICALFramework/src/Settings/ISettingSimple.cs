/*
 * A single setting value, with HasValue, typed getters from boolean through string, and GetValue
 * for an untyped object.
 */
namespace ICAL.Framework.Settings
{
    public interface ISettingSimple
    {
        bool HasValue { get; }
        bool GetBooleanValue();
        byte GetByteValue();
        char GetCharValue();
        double GetDoubleValue();
        int GetIntValue();
        long GetLongValue();
        string GetStringValue();
        object GetValue();
    }
}
