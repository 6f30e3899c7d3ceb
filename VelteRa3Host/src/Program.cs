/*
 * Starts the host: it begins logging, checks the two settings files next to the executable and
 * backs them up, reads the command-line switches, then runs the main window until it closes. A
 * settings file counts as valid when it loads as XML and has an appSettings entry keyed
 * DatabaseIP. An invalid file is replaced from its .biz backup when one exists. A valid file is
 * copied over its backup, so a backup only ever receives a file that passed the check.
 */
using System;
using System.Windows.Forms;
using EldaTo.Log;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using EldaTo.Xml;
using VelteRa3Host;

namespace VelteRa3Host
{
    class Program
    {
        public static byte PROGRAMTYPE = 3;
        public static byte PROGRAMSUBTYPE = (byte)0;

        public static bool ValidateConfig()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.ExecutablePath + ".config");

                if (doc.SelectSingleNode("configuration/appSettings/add[@key = 'DatabaseIP']") != null)
                    return true;
            }
            catch { }
            // Any load or parse error above falls through to this restore step instead of failing
            // at once.
            try
            {
                if (File.Exists(Application.ExecutablePath + ".config.biz"))
                {
                    // The backup overwrites the primary file before being checked, so a broken
                    // primary is replaced even if the backup then fails the check too.
                    File.Copy(Application.ExecutablePath + ".config.biz", Application.ExecutablePath + ".config", true);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Application.ExecutablePath + ".config");

                    if (doc.SelectSingleNode("configuration/appSettings/add[@key = 'DatabaseIP']") != null)
                        return true;
                }
            }
            catch { }
            return false;
        }

        public static bool ValidateConfigXml()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Application.ExecutablePath + ".xml");

                // In this file appSettings is the root element, unlike the .config file, where it
                // sits under configuration.
                if (doc.SelectSingleNode("appSettings/add[@key = 'DatabaseIP']") != null)
                    return true;
            }
            catch { }

            try
            {
                if (File.Exists(Application.ExecutablePath + ".xml.biz"))
                {
                    File.Copy(Application.ExecutablePath + ".xml.biz", Application.ExecutablePath + ".xml", true);
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Application.ExecutablePath + ".xml");

                    if (doc.SelectSingleNode("appSettings/add[@key = 'DatabaseIP']") != null)
                    {
                        // A successful restore is still logged with the ERROR label, so the lost
                        // primary file is recorded.
                        Log.Add("Nem sikerült betölteni a {0} file-t, de a biztonsági mentésből az adatok helyre lettek állítva.", Application.ExecutablePath + ".xml", LogLabel.ERROR);
                        return true;
                    }
                }
            }
            catch { }
            Log.Add("Nem sikerült betölteni a {0} file-t, és a biztonsági mentésből sem lehet az adatkot helyre állítani.", Application.ExecutablePath + ".xml", LogLabel.ERROR);
            return false;
        }

        public static void SaveConfig(bool configxml)
        {
            // Validation runs first, so a broken primary is restored from its backup before it
            // could be copied over that backup.
            if (ValidateConfig())
                File.Copy(Application.ExecutablePath + ".config", Application.ExecutablePath + ".config.biz", true);
            if (!configxml)
                return;
            if (ValidateConfigXml())
                File.Copy(Application.ExecutablePath + ".xml", Application.ExecutablePath + ".xml.biz", true);
        }

        [STAThread()]
        static void Main(string[] args)
        {
            bool nosync = false;
            bool noupdate = false;
            bool stop = false;
            bool handmeasure = false;
            bool updateschema = false;

            Log.Start();
            // This runs after Log.Start so restore messages are logged, and before the switches
            // are read, so even a STOP run backs up the files.
            SaveConfig(true);

            foreach (string arg in args)
            {
                // Switches are trimmed and compared in upper case, so "nosync" also works; unknown
                // switches are ignored.
                string param = arg.Trim();
                if (param.ToUpper() == "STOP")
                    stop = true;
                if (param.ToUpper() == "NOSYNC")
                    nosync = true; // Nem kell Adatfile frissítés
                if (param.ToUpper() == "NOUPDATE")
                    noupdate = true;// Nem kell Program frissítés
                if (param.ToUpper() == "HANDMEASURE")
                    handmeasure = true;// kézi méréshez
                if (param.ToUpper() == "UPDATESCHEMA")
                    updateschema = true; // Sémaverzió szerinti átalakítás
            }

            if (stop)
            {
                Log.Stop();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The window receives the inverse of NOSYNC and NOUPDATE, so with no switches both
            // sync and update are on.
            Application.Run(new frmMain(!nosync, !noupdate, handmeasure, updateschema));
            Log.Stop();
        }
    }
}
