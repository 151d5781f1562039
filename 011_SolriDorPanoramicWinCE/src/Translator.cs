using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using SolriDor.ProductPAN;

namespace SolriDor.Panoramic.WinCE
{
    /// <summary>
    /// Text lookup for the panel screens. The panel ships no string table, so every key (a text
    /// key or a message code's name) is its own text.
    /// </summary>
    public static class Translator
    {
        private static SortedList<string, string> supportedLanguages = new SortedList<string, string>();

        public static CultureInfo CurrentCulture { get; set; } = new CultureInfo("en");

        /// <summary>Culture name (e.g. "en") to the name shown in the language list.</summary>
        public static SortedList<string, string> SupportedLanguages
        {
            get { return supportedLanguages; }
        }

        public static string GetString(string key)
        {
            return key ?? string.Empty;
        }

        public static string GetString(MessageCode code)
        {
            return GetString(code.ToString());
        }

        public static string GetString(MaintenanceMessageCode code)
        {
            return GetString(code.ToString());
        }

        public static string GetMessageCenterString(MessageCode code)
        {
            return GetString(code.ToString());
        }

        public static string GetMessageCenterString(MaintenanceMessageCode code)
        {
            return GetString(code.ToString());
        }

        /// <summary>Translates the texts of a screen and all its child controls.</summary>
        public static void TranslateScreenControls(Control control)
        {
            if (!string.IsNullOrEmpty(control.Text))
                control.Text = GetString(control.Text);
            foreach (Control child in control.Controls)
                TranslateScreenControls(child);
        }
    }
}
