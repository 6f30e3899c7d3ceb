using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

[assembly: AssemblyTitle("VelteRa3")]
[assembly: AssemblyProduct("VelteRa 3")]
// The build number is the newest release in WinVersionInfo; the version must stay numeric, because
// the windows read it with new Version(Application.ProductVersion).
[assembly: AssemblyVersion("3.0.151.0")]
[assembly: AssemblyFileVersion("3.0.151.0")]
[assembly: AssemblyInformationalVersion("3.0.151.0")]
[assembly: ComVisible(false)]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
