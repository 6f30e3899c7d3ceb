namespace VelteRa3.Exams.Properties
{
    
    
    /// <summary>
    ///   Egy erősen típusos erőforrás-osztály többek között a karakterlánc jellegű eredmények lekérdezésére és formázására vonatkozóan.
    /// </summary>
    // Az StronglyTypedResourceBuilder osztály hozta létre ezt az osztályt egy eszközzel, pl. a ResGen vagy a Visual Studio
    // használatával.
    // Az oka, hogy letöltötte a tag frissítéséhez, vagy a Visual Studio Command Line \",
    // és futtatta az ResGen parancs. Ha a karakterlánck osztály újra létre kell hozni, ez az átadása
    // után további paraméterek a command line fájlt /str megtekintésével kapcsolatos információkhoz, vagy másik
    // tegye a projektet a VS.=classname /str-t
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Visszaadja a gyorsítótárazott ResourceManager-példányt, amelyet ez az osztály használ.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VelteRa3.Exams.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Felülírja a currentThread CurrentUICulture tulajdonságát az aktuális
        ///   szálerőforrás-keresési eljárás számára.
        ///   Ez az osztály határozza meg ezt a tulajdonságot.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
