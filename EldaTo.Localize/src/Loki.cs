namespace EldaTo.Localize;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;


/// <summary>
/// Static helpers for localization in a WPF project, built on WPFLocalizeExtension.
/// Supports changing the culture at runtime and localizing strings from C#.
///  Localization for C#:
///    C# files in a localized project require 'using EldaTo.Localize;'
///    To localize a C# string use: status.Content = Loki.Localize("dictionary:key");
///      The name of the calling assembly is put in front of the given dictionary and key.
///    Format strings can be passed as arguments after the key: Loki.Localize("dictionary:key", arg1, arg2)
///  Localization for bindings:
///    element.SetBLoc(property, key) binds a dependency property to a localized resource.
/// </summary>
public static class Loki {

    //List of all known cultures
    public static readonly List<CultureInfo> AvailableCultures = [];

    static void FillAvailableCulturesIfEmpty() {

        // Runs only once per process; packs installed after the first call are not seen.
        if (AvailableCultures.Count == 0) {
            //Read the NeutralResourcesLanguage of the entry assembly, the primary culture,
            // to force it to appear in the list of cultures.
            try {
                // Throws when there is no entry assembly or no NeutralResourcesLanguage attribute;
                // the catch leaves the list empty so the en-GB fallback below applies.
                AvailableCultures.Add(CultureInfo.GetCultureInfo(
                    (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), false)[0] as NeutralResourcesLanguageAttribute).CultureName
                ));
            } catch { }
            if (AvailableCultures.Count == 0) {
                AvailableCultures.Add(new CultureInfo("en-GB"));
            }

            //Find subdirectories that are cultures, add to list of cultures
            foreach (string ss in Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory)) {
                string s = Path.GetFileNameWithoutExtension(ss);
                if (s.Length >= 2) {
                    // Accepts exactly two letters ("de") or a name whose third character is a dash
                    // ("de-AT"); "deu" or "bin" are skipped before any culture lookup.
                    if (s.Length <= 2 || s[2] == '-') {
                        CultureInfo? ci = null;

                        //Get the culture info
                        try {
                            // Names that are not cultures throw here and the folder is skipped.
                            ci = CultureInfo.GetCultureInfo(s);
                        } catch {
                            continue;
                        }

                        //Add to buffer
                        if (!AvailableCultures.Contains(ci)) {
                            AvailableCultures.Add(ci);
                        }
                        // Re-sorted after each candidate, so the neutral culture added first ends
                        // up in name order with the rest.
                        AvailableCultures.Sort(CompareCultureInfos);
                    }
                }
            }

            //Find resource DLLs that are cultures, add to list of cultures
            foreach (string resources in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.??.dll")) {
                // Pattern "*.??.dll" guarantees the name ends in ".xx.dll", so the two characters
                // sit 6 from the end: "App.de.dll" gives "de".
                string s = resources.Substring(resources.Length - 6, 2);

                //Take chars preceding '----.xx.dll' and get the culture info
                //Now we have two characters
                if (s.Length == 2) {
                    CultureInfo? ci = null;

                    //Get the culture info
                    try {
                        ci = CultureInfo.GetCultureInfo(s);
                    } catch {
                        continue;
                    }

                    //Confirm that the normal DLL also exists
                    //File is ---.xx.dll and we confirm that --- exists
                    string root = resources.Replace("." + s + ".dll", ".dll");
                    // A satellite DLL counts only when its main DLL exists beside it: "App.de.dll"
                    // needs "App.dll".
                    if (File.Exists(root)) {
                        //Add to buffer
                        if (!AvailableCultures.Contains(ci)) {
                            AvailableCultures.Add(ci);
                        }
                        AvailableCultures.Sort(CompareCultureInfos);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Orders by culture name with ordinal-insensitive culture comparison; nulls sort first.
    /// </summary>
    static int CompareCultureInfos(CultureInfo? x, CultureInfo? y) {

        //Every culture has a name
        //Null cultures are forced to float to the top
        if (x is null) {
            if (y is null) {
                return 0;
            }
            return -1;
        }
        if (y is null) {
            return 1;
        }
        return string.Compare(x.Name, y.Name);
    }


    static CultureInfo? _CurrentCulture = null;

    public static CultureInfo CurrentCulture {
        get {
            // Without an explicit assignment the property reports en-GB even if LocalizeDictionary
            // holds another culture.
            if (_CurrentCulture is null) {
                _CurrentCulture = new CultureInfo("en-GB");
            }
            return _CurrentCulture;
        }
        set {
            // Assigning the same instance does nothing; an equal but different instance still
            // reaches SetCulture, which then skips work when the names match.
            if (_CurrentCulture != value) {
                _CurrentCulture = value;
                SetCulture(_CurrentCulture);
            }
        }
    }
    static void SetCulture(CultureInfo culture) {

        //Buffer is non-empty
        FillAvailableCulturesIfEmpty();

        //If we are not changing to the same culture we already have
        if (LocalizeDictionary.Instance.Culture.Name != culture.Name) {

            //Change culture - also changes the resource files being used.
            CultureInfo actualCulture = LocalizeDictionary.Instance.Culture = culture;

            //Change default culture
            CultureInfo.DefaultThreadCurrentUICulture = actualCulture;
            CultureInfo.DefaultThreadCurrentCulture = actualCulture;
            //Overriding the language metadata throws once it has already been overridden
            try {
                // Reads CurrentCulture, which already holds the new value because the setter
                // assigns it before calling SetCulture.
                XmlLanguage lang = System.Windows.Markup.XmlLanguage.GetLanguage(CurrentCulture.IetfLanguageTag);
                // Metadata can be overridden only once per type, so only the first culture change
                // updates the default Language of elements; later changes land in the empty catch.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(lang));
                FrameworkContentElement.LanguageProperty.OverrideMetadata(typeof(System.Windows.Documents.TextElement), new FrameworkPropertyMetadata(lang));
            } catch { }
        }
    }

    //This function is used for C#, not XAML
    public static string Localize(string dictionaryAndKey, params object[] args)
        => string.Format((string)LocExtension.GetLocalizedValue<string>(Assembly.GetCallingAssembly().GetName().Name + ":" + dictionaryAndKey, null, null), args);
    //Same as Localize, but always uses the English resources
    public static string LocalizeEn(string dictionaryAndKey, params object[] args)
        => string.Format((string)LocExtension.GetLocalizedValue<string>(Assembly.GetCallingAssembly().GetName().Name + ":" + dictionaryAndKey, CultureInfo.GetCultureInfo("en"), null, null), args);

    /// <summary>
    /// Binds through BLoc with the given key; unlike Localize, no assembly name is put in front of
    /// the key here.
    /// </summary>
    public static void SetBLoc(this FrameworkElement target, DependencyProperty property, string key) => BindingOperations.SetBinding(target, property, new BLoc(key));
}
