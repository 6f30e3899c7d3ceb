/*
 * Sets up the VelteRa3 WPF process and supplies one XAML value converter. At startup, App reads
 * logging switches from the .ini file next to the executable, starts the log, creates the temp
 * folder and either honours a STOP argument or enforces a single running instance through a named
 * mutex. Shared static fields (paths, settings file, main window, random source) are reached
 * through App from anywhere in the program. Unhandled UI-thread exceptions are logged, optionally
 * shown, then end the application. ConfigEnumItemsSource turns a configuration XmlElement into the
 * list of choices its editor offers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Threading;

using EldaTo.Toolbox;
using VelteRa3.Utility;
using System.Windows.Data;
using System.Globalization;
using System.Xml;
using System.Diagnostics;

namespace VelteRa3
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		public static bool LogEnabled = false;
		public static bool LogErrorsEnabled = true;
		public static String ExeDir = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
		public static String TmpDir = ExeDir + "\\temp";
		/// <summary>
		/// The settings file is the executable's path with an .ini extension, e.g. VelteRa3.exe
		/// becomes VelteRa3.ini.
		/// </summary>
		public static IniFile IniFile = new IniFile(
				Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, "ini")
			);
		public static WinMain MainWindow = null;

		/// <summary>
		/// Milliseconds since system start, masked to stay non-negative like the other App classes.
		/// </summary>
		public static int TickCount
		{
			get
			{
				// Clearing the sign bit keeps the value in 0..int.MaxValue, so once
				// Environment.TickCount turns negative after about 24.9 days of uptime, this
				// property wraps to small positive numbers instead.
				return Environment.TickCount & int.MaxValue;
			}
		}

		public static Random Rnd = Util.Rnd;
		public static String ExePath = System.Windows.Forms.Application.ExecutablePath;

		/// <summary>
		/// Password of the measurement backup zips, in the pattern of the other App classes.
		/// </summary>
		internal static string IamVIP
		{
			get
			{
				string Password = "";
				// The string is built one character per byte. Each byte goes through
				// Util.RotateLeft with a count of 3 for the first character, 6 for the second, and
				// so on, and is then XORed with 170.
				byte[] EncodedPassword = new byte[] { /* ENCODED_PASSWORD_PLACEHOLDER */ };
				foreach( byte c in EncodedPassword )
					Password += (char)(Util.RotateLeft( c, (Password.Length + 1) * 3 ) ^ 170);
				return Password;
			}
		}



		private void Application_Startup( object sender, StartupEventArgs e ) {
			// Overriding the default Language makes WPF bindings format numbers and dates by the
			// user's current culture instead of the en-US default. This works only before any
			// element is created, so it runs first.
			FrameworkElement.LanguageProperty.OverrideMetadata(
					typeof( FrameworkElement ),
					new FrameworkPropertyMetadata(
							System.Windows.Markup.XmlLanguage.GetLanguage(
									System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag
							)
					)
			);
			try {
				// Any value starting with y, i or t turns logging on. Other values leave the
				// static field at its initializer, so LogErrorsEnabled stays true unless the field
				// is changed elsewhere.
				string logEnabled = IniFile.GetString( "beallitasok", "LogEnabled", "yes" ).Trim().ToLower();
				if( logEnabled.StartsWith( "y" ) || logEnabled.StartsWith( "i" ) || logEnabled.StartsWith( "t" ) ) {
					LogEnabled = EldaTo.Log.Log.LogEnabled = true;
				}
				string logErrorsEnabled = IniFile.GetString( "beallitasok", "LogErrorsEnabled", "yes" ).Trim().ToLower();
				if( logErrorsEnabled.StartsWith( "y" ) || logErrorsEnabled.StartsWith( "i" ) || logErrorsEnabled.StartsWith( "t" ) ) {
					LogErrorsEnabled = EldaTo.Log.Log.LogErrorsEnabled = true;
				}
			}
			catch {
			}
			// Log.Start runs after the switches above have been copied into the log class, and a
			// failed .ini read simply leaves the defaults.
			EldaTo.Log.Log.Start();
			EldaTo.Log.Log.EnableUdpLogReceiver();
			// Captured here because Startup runs on the UI thread, so this is the dispatcher's
			// synchronization context.
			wcfDatabase.UIContext = SynchronizationContext.Current;
			Directory.CreateDirectory( TmpDir );

			String[] args = Environment.GetCommandLineArgs();
			// With STOP as the first argument, the process ends every other process that has its
			// own name, waits for each to exit, pauses a second and shuts itself down without
			// opening a window.
			if( args.Length > 1 && args[1] == "STOP" ) {
				Process thisProc = Process.GetCurrentProcess();
				Process[] ps = Process.GetProcessesByName( thisProc.ProcessName );
				foreach( Process p1 in ps ) {
					if( p1.Id != thisProc.Id ) {
						p1.Kill();
						p1.WaitForExit();
					}
				}
				Thread.Sleep( 1000 );
				Application.Current.Shutdown( );
			}
			else {
				bool createdNewMutex;
				// The mutex is held in a field so it stays alive for the whole run.
				// createdNewMutex is false when another process already holds a mutex of this
				// name.
				ApplicationMutex = new System.Threading.Mutex( false, "MyMutex12254872646", out createdNewMutex );
				if( !createdNewMutex ) {
					if( MessageBox.Show(
							"Az VelteRa3 alkalmazása csak egyszer indítható!\r\n" +
							"Ha folytatni kívánja a programbetöltést, akkor a másik futó példány befejezi a futását!\r\n " +
							"Folytatja a programbetöltést?", "VelteRa3", MessageBoxButton.YesNo, MessageBoxImage.Question
						) == MessageBoxResult.Yes
						) {
						// On Yes, startup continues once the other instances are gone. On No, this
						// instance shuts down.
						KillOtherAT3();
					}
					else {
						Application.Current.Shutdown();
					}
				}


			}

		}

		/// <summary>
		/// The + and - buttons of a relay sequence setting add a row to it or drop its last row.
		/// </summary>
		private void btnRelaySequenceAdd_Click( object sender, RoutedEventArgs e ) {
			// The button's DataContext is the XML element of the relay sequence setting it belongs
			// to, and the cast fails if it is anything else.
			VelteRa3.Config.RelaySequenceButtons.AddLine( (EldaTo.Xml.XmlExtendedElement)((FrameworkElement)sender).DataContext );
		}

		private void btnRelaySequenceRemove_Click( object sender, RoutedEventArgs e ) {
			VelteRa3.Config.RelaySequenceButtons.RemoveLastLine( (EldaTo.Xml.XmlExtendedElement)((FrameworkElement)sender).DataContext );
		}

		private void Application_Exit( object sender, ExitEventArgs e ) {
			EldaTo.Log.Log.Stop();
		}

		private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
			// The exception is written to an error file first, so its path can be shown if the
			// user asks.
			string logPath = EldaTo.Log.Log.ToErrorFile( e.Exception, "Alkalmazás szintű hiba!" );
			bool showLog = WinMessage.Show( "VelteRa 3 hiba",
					"A program szabálytalan műveletet hajtott végre ezért leáll!\r\n\r\nMeg akarja tekinteni a hibanaplót?",
					MessageBoxButton.YesNo
				) == MessageBoxResult.Yes;
			if( showLog ) {
				WinMessage.Show( "VelteRa 3 hiba", logPath );
			}
			// The exception is marked handled so WPF doesn't tear the process down itself, and the
			// application then shuts down normally, which runs Application_Exit and stops the log.
			e.Handled = true;
			try {
				Application.Current.Shutdown();
			}
			catch {
			}
		}
		private System.Threading.Mutex ApplicationMutex;

		/// <summary>
		/// Same loop as the STOP branch of startup, used when the user chooses to replace a running
		/// instance. It matches only by process name.
		/// </summary>
		public void KillOtherAT3() {
			Process thisProc = Process.GetCurrentProcess();
			Process[] ps = Process.GetProcessesByName( thisProc.ProcessName );
			for( int procIdx = 0; procIdx < ps.Length; procIdx++ ) {
				Process p1 = ps[procIdx];
				if( p1.Id != thisProc.Id ) {
					p1.Kill();
					p1.WaitForExit();
				}
			}
		}
	}
	/// <summary>
	/// One-way converter that yields the fixed choices for a configuration element, keyed by parent
	/// and element name. For example, element BAUD2 under KOKIR gives "KOKIR/BAUD2" and the five
	/// baud rates. Anything that isn't an XmlElement, or a key not listed, yields null, so the
	/// editor gets no list.
	/// </summary>
	public class ConfigEnumItemsSource : IValueConverter {
		#region Implementation of IValueConverter

		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture
			) {
			if( value == null || !(value is XmlElement)  ) {
				return null;
			}
			string name = ((value as XmlElement).ParentNode as XmlElement).Name + "/" + (value as XmlElement).Name;
			switch( name ) {
				case "KOKIR/WEBKAMERA_CSATORNA":
					return new List<string>() { "Egyik sem", "1-es soros csatorna",
						"2-es soros csatorna", "3-as soros csatorna", "4-es soros csatorna"
					};
				case "KOKIR/ORAPERC_BEKAPCSOL":
					return new List<string>() { "Csak dátum", "Dátum és idő" };
				case "KOKIR/DATUM_A_FOTORA":
					return new List<string>() { "Semmi", "Csak dátum", "Dátum és idő" };
				case "KOKIR/BAUD1":
				case "KOKIR/BAUD2":
				case "KOKIR/BAUD3":
				case "KOKIR/BAUD4":
				case "OBD/BAUD":
					return new List<string>() { "9600", "19200", "38400", "57600", "115200" };
				case "SZEMELY/LENYOMAS_MUKODES":
				case "TEHER/LENYOMAS_MUKODES":
				case "MOTOR/LENYOMAS_MUKODES":
					return new List<string>() { "Záró", "Nyitó" };
				case "SZEMELY/KAMERA_TIPUS":
				case "TEHER/KAMERA_TIPUS":
				case "MOTOR/KAMERA_TIPUS":
				case "GAZELEMZO/KAMERA_TIPUS":
				case "FUSTOLESMERO/KAMERA_TIPUS":
					return new List<string>() {
						"Web-kamera", "Web-kamera (snapshot)", "Web-kamera (moniker)",
						"IP-kamera", "IP-kamera (nincs mjpeg)"
					};

				case "SZEMELY/DLL":
				case "TEHER/DLL":
				case "MOTOR/DLL":
				case "TELJESITMENY/DLL":
					return new List<string>() {
						"null.dll", "fekDll.dll", "ixdalinFekDll.dll", "mahaFekDll.dll"
					};
				case "MOTOR/OLDAL":
					return new List<string>() { "Bal", "Jobb" };
				case "FEKPAD/BIN_MEGHAJTO":
					return new List<string>() { "C", "D", "E" };
				case "LENGPAD/DLL":
					return new List<string>() {
						"null.dll", "lengDll.dll", "ixdalinLengDll.dll"
					};
				case "OLDALCSUSZASMERO/DLL":
					return new List<string>() {
						"null.dll", "trackDll.dll"
					};
				case "FENYSZORO_BEALLITO/DLL":
					return new List<string>() {
						"null.dll", "hl25iFenyDll.dll"
					};
				case "VIZSGASOR/FEK_LENG_SORREND":
					return new List<string>() {
						"Fékpad", "Lengpad"
					};
				case "GAZELEMZO/DLL":
					return new List<string>() {
						"null.dll", "demoGasDll.dll", "Ixdalin BEA", "Külső",
						"ags200dll.dll", "ambii9270dll.dll", "andros62XXdll.dll",
						"as2001gasDll.dll", "ixdalinCdcGasDll.dll", "cap3300gasDll.dll",
						"cap32gasDll.dll", "hgaDll.dll", "infralytDll.dll",
						"infralyt4000dll.dll", "mahaGasDll.dll", "mctcNet1GasDll.dll",
						"mga1200dll.dll", "mod488dll.dll", "motorsGasDll.dll", "starGasDll.dll",
						"texaGasDll.dll", "welt660dll.dll"
					};
				case "FUSTOLESMERO/DLL":
					return new List<string>() {
						"null.dll", "demoSmokeDll.dll", "Ixdalin BEA", "Külső",
						"as2001smokDll.dll", "ixdalinCdcOpaDll.dll",
						"cap3030smokeDll.dll", "cap32smokDll.dll", "lcs2400smokDll.dll",
						"mahaSmokDll.dll", "mahaSmokeDll.dll", "mctcNet1SmokeDll.dll", "mod495dll.dll",
						"motorsSmokDll.dll", "opacilytDll.dll", "opa100dll.dll", "opa100Pdll.dll",
						"sm10dll.dll", "texaSmokeDll.dll", "welt430dll.dll"
					};
				case "FORDULATSZAMMERO/DLL":
					return new List<string>() {
						"null.dll", "mctcNet1RpmDll.dll", "mgtDll.dll", "texaRpmDll.dll"
					};
				case "OBD/DLL":
					return new List<string>() {
						"null.dll", "demoOBDdll.dll", "autoComOBDdll.dll",
						"ixdalinCdcOBDdll.dll", "capOBDdll.dll", "cap4220OBDdll.dll",
						"cap4250OBDdll.dll", "elm327OBDdll.dll", "fastOBDdll.dll",
						"junkOBDdll.dll", "motorsOBDdll.dll", "texaOBDdll.dll"
					};
				case "SZEMELY/BEFEKEZES_TIPUSA":
				case "TEHER/BEFEKEZES_TIPUSA":
				case "MOTOR/BEFEKEZES_TIPUSA":
					return new List<string>() {
						"Nincs", "Forgógörgős, csak hajtott tengelyen",
						"Forgógörgős, hajtott és szabad tengelyen is",
						"Állógörgős, csak hajtott tengelyen", "Állógörgős, hajtott és szabad tengelyen is",
						"Állógörgős, csak hajtott tengelyen, de összkerekesnél is", "Állógörgős, minden esetben, minden tengelyen"
					};

				default:
					return null;
			}
		}

		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture
		) {
			// Only the element-to-list direction exists. A binding that tries to write back gets
			// NotSupportedException.
			throw new NotSupportedException();
		}
		#endregion
	}



}
