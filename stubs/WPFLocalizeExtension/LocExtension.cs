// Stand-in for WPFLocalizeExtension's LocExtension (third-party library, not on the registry): looks up "Assembly:Dict:Key" in that assembly's <Dict>.resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Data;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public static class LocExtension
    {
        static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>();

        public static T GetLocalizedValue<T>(string key, IValueConverter converter = null, object converterParameter = null)
            => GetLocalizedValue<T>(key, LocalizeDictionary.Instance.Culture, null, converter, converterParameter);

        public static T GetLocalizedValue<T>(string key, CultureInfo targetCulture, DependencyObject target, IValueConverter converter = null, object converterParameter = null)
        {
            string[] parts = key.Split(':');
            // A key without exactly three colon-separated parts gives default in this stub; the
            // library also accepts shorter keys and fills in its default assembly and dictionary.
            if (parts.Length != 3)
                return default;
            object value = GetManager(parts[0], parts[1])?.GetObject(parts[2], targetCulture);
            if (converter != null)
                value = converter.Convert(value, typeof(T), converterParameter, targetCulture);
            return value is T result ? result : default;
        }

        /// <summary>The manager of the manifest resource "*.&lt;dictionary&gt;.resources" of the named assembly, null if there is none.</summary>
        internal static ResourceManager GetManager(string assemblyName, string dictionary)
        {
            string id = assemblyName + ":" + dictionary;
            lock (managers)
            {
                if (!managers.TryGetValue(id, out ResourceManager manager))
                {
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                    try { assembly ??= Assembly.Load(assemblyName); } catch { }
                    string resource = assembly?.GetManifestResourceNames().FirstOrDefault(n => n == dictionary + ".resources" || n.EndsWith("." + dictionary + ".resources"));
                    manager = resource == null ? null : new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                    managers[id] = manager;
                }
                return manager;
            }
        }
    }
}
