/*
 * Holds one selectable Office locale: its culture name, language name and release version.
 * MainForm builds download URLs from these values. ToString gives the "Language (culture)" text
 * shown in the language combo box.
 */
using System;

namespace Office_2010_Starter_Offline_Setup_Tool
{
    class LocaleStruct
    {
        public string CultureName;
        public string LanguageName;
        public Version ReleaseVersion;
        public LocaleStruct(string CultureName, string LanguageName, Version ReleaseVersion)
        {
            this.CultureName = CultureName;
            this.LanguageName = LanguageName;
            this.ReleaseVersion = ReleaseVersion;
        }
        public override string ToString()
        {
            return String.Format("{0} ({1})", LanguageName, CultureName);
        }
    }
}
