using ICAL.ComponentAccess;
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using System.Linq;

namespace ICAL.Invoices.Util
{
    /// <summary>
    /// Looks up display text in a settings group, using keys made of a language code and a
    /// three-digit number.
    /// </summary>
    public class TextMessageLookup
    {
        /// <summary>
        /// Take MESSAGE group config to map mandatory ICAL code to display text
        /// Note this can be client or customer ProjectSettingStore
        /// </summary>

        private string group;           // This is the INI section header to be read
        private ISettingStore settings; // This is used for looking up the settings
        private ProjectData projectData;

        /// <summary>
        /// Property defines whether we generate the text if key is missing
        /// </summary>
        /// <remarks>
        /// Note that we might generate for something like Error message but not for timings
        /// </remarks>
        public bool GenerateTextForMissingKey { get; set; }

        public TextMessageLookup(ISettingStore settings, string group, ProjectData projectData, bool generateTextForMissingKey = true)
        {
            this.group = group;
            this.settings = settings;
            this.projectData = projectData;
            this.GenerateTextForMissingKey = generateTextForMissingKey;

        }

        /// <summary>
        /// Get the label for the given code
        /// </summary>
        public string GetText(int code, string language = null)
        {
            // Get language specficic entry value, e.g. FR001
            string key = (language ?? projectData.Language) + code.ToString("000");
            string text = settings.GetStringSetting(group, key, null);

            // If didn't find and language is not english, look for EN001
            if ((text == null) && (language != "EN"))
            {
                key = "EN" + code.ToString("000");
                text = settings.GetStringSetting(group, key, null);
            }

            // If now still not found should we create a default value
            if ((text == null) && GenerateTextForMissingKey)
            {
                return group + " " + code;
            }

            // Return found or null if not found and not to create a default
            return text;
        }

        /// <summary>
        /// Will optionally map hard coded English text to user selected text based on MESSAGE group
        /// </summary>
        /// <example>
        /// The displayText "Same day, early" would be mapped to "Aujourd'hui, tôt"
        /// if the silo has defined TIM007 = Aujourd'hui, tôt
        /// </example>
        public string GetDisplayText(string text, params string[] defaultValues)
        {
            // See if value correspond to one of the default values
            for (int i = 0; i < defaultValues.Length; i++)
            {
                if (text == defaultValues[i])
                {
                    // Lookup TIMxxx entry corresponding to the default value position
                    string newText = GetText(i);

                    if (!string.IsNullOrEmpty(newText))
                    {
                        return newText;
                    }
                }
            }

            // Ok not found so return original text as is
            return text;
        }
    }
}
