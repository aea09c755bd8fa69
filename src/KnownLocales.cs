/*
 * Holds a fixed, in-memory table of 37 culture entries and looks them up by culture name. Each
 * entry pairs a lowercase culture name with a display name and a Version. The constructor fills
 * LocalesList in a set order, and Find walks that list front to back. Because the list is public,
 * callers can add or remove entries, and that changes what Find returns.
 */
using System;
using System.Collections.Generic;

namespace Office_2010_Starter_Offline_Setup_Tool
{
    class KnownLocales
    {
        /// <summary>
        /// Public and mutable, so entries added here after construction are also searched by Find,
        /// in the order they sit in the list.
        /// </summary>
        public List<LocaleStruct> LocalesList = new List<LocaleStruct>();

        /// <summary>
        /// Fills the table in the order written, with no sorting, and this is the order Find
        /// searches.
        /// </summary>
        public KnownLocales ()
        {
            // All Versions share 14.0.4763 and differ only in the fourth part; each value is
            // stored exactly as written and is not derived from anything.
            LocalesList.Add(new LocaleStruct("ar-sa", "Arabic (Saudi Arabia)", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("bg-bg", "Bulgarian", new Version(14, 0, 4763, 1021)));
            LocalesList.Add(new LocaleStruct("zh-cn", "Chinese (Simplified)", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("zh-tw", "Chinese", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("hr-hr", "Croatian", new Version(14, 0, 4763, 1021)));
            LocalesList.Add(new LocaleStruct("cs-cz", "Czech", new Version(14, 0, 4763, 1011)));
            LocalesList.Add(new LocaleStruct("da-dk", "Danish", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("nl-nl", "Dutch", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("en-us", "English", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("et-ee", "Estonian", new Version(14, 0, 4763, 1025)));
            LocalesList.Add(new LocaleStruct("fi-fi", "Finnish", new Version(14, 0, 4763, 1007)));
            LocalesList.Add(new LocaleStruct("fr-fr", "French", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("de-de", "German", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("el-gr", "Greek", new Version(14, 0, 4763, 1013)));
            LocalesList.Add(new LocaleStruct("he-il", "Hebrew", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("hi-in", "Hindi", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("hu-hu", "Hungarian", new Version(14, 0, 4763, 1012)));
            LocalesList.Add(new LocaleStruct("it-it", "Italian", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("ja-jp", "Japanese", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("kk-kz", "Kazakh", new Version(14, 0, 4763, 1025)));
            LocalesList.Add(new LocaleStruct("ko-kr", "Korean", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("lv-lv", "Latvian", new Version(14, 0, 4763, 1021)));
            LocalesList.Add(new LocaleStruct("lt-lt", "Lithuanian", new Version(14, 0, 4763, 1021)));
            LocalesList.Add(new LocaleStruct("nb-no", "Norwegian (Bokmål)", new Version(14, 0, 4763, 1004)));
            LocalesList.Add(new LocaleStruct("pl-pl", "Polish", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("pt-br", "Portuguese (Brazil)", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("pt-pt", "Portuguese", new Version(14, 0, 4763, 1006)));
            LocalesList.Add(new LocaleStruct("ro-ro", "Romanian", new Version(14, 0, 4763, 1015)));
            LocalesList.Add(new LocaleStruct("ru-ru", "Russian", new Version(14, 0, 4763, 1000)));
            // This is the only three-part name, and Find matches whole strings, so "SR-LATN-CS"
            // finds it while "sr-cs" does not.
            LocalesList.Add(new LocaleStruct("sr-latn-cs", "Serbian", new Version(14, 0, 4763, 1030)));
            LocalesList.Add(new LocaleStruct("sk-sk", "Slovak", new Version(14, 0, 4763, 1017)));
            LocalesList.Add(new LocaleStruct("sl-si", "Slovenian", new Version(14, 0, 4763, 1017)));
            LocalesList.Add(new LocaleStruct("es-es", "Spanish", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("sv-se", "Swedish", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("th-th", "Thai", new Version(14, 0, 4763, 1000)));
            LocalesList.Add(new LocaleStruct("tr-tr", "Turkish", new Version(14, 0, 4763, 1013)));
            LocalesList.Add(new LocaleStruct("uk-ua", "Ukrainian", new Version(14, 0, 4763, 1011)));
        }

        /// <summary>
        /// Takes a culture name such as "EN-US" and returns the matching entry or null, checking
        /// each entry in list order.
        /// </summary>
        public LocaleStruct Find (string CultureName)
        {
            foreach (LocaleStruct Locale in LocalesList)
            {
                // InvariantCultureIgnoreCase lets "EN-US" match "en-us". A null argument compares
                // unequal to every entry, so Find(null) falls through to return null.
                if (Locale.CultureName.Equals(CultureName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Returns the first match. The constructor adds no duplicate names, so at most
                    // one entry can match unless a caller adds one.
                    return Locale;
                }
            }
            // An unknown name gives null, not an exception, so callers must check the result
            // before using it.
            return null;
        }
    }
}
