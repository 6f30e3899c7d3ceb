/*
 * Scans every assembly loaded in the current domain for classes that implement all the given
 * interface types; also declares the text event delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldaTo.Toolbox
{
    public delegate void TextEventHandler(object sender, TextEventArgs e);

    public static class Enums
    {
        /// <summary>
        /// The classes of the loaded assemblies that implement all the given interfaces.
        /// </summary>
        public static IEnumerable<Type> ImplementsAll(params Type[] interfaces)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                // When some types fail to load, the ones that did load are still checked.
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException x) { types = x.Types.Where(t => t != null).ToArray(); }
                // With no interfaces given, All is true, so every class is returned; the scan is
                // lazy and runs anew on each enumeration.
                foreach (var type in types)
                    if (type.IsClass && interfaces.All(i => i.IsAssignableFrom(type)))
                        yield return type;
            }
        }
    }
}
