/*
 * Keeps program files current in two directions. The constructor first mirrors the files under
 * Kliens into the database's ROOT/FILES list by CRC. It then starts an update check on a
 * thread-pool thread, and a WinForms timer repeats the check every 24 hours; UpdateNow starts one
 * on demand. Each check compares local files with the sizes and CRCs the update service lists. On
 * any difference it downloads Updater.exe into temp, runs it and waits for Updater.flag or the
 * process exit. A flag means success, and ProgramFinish is posted to the caller's synchronization
 * context.
 */
using EldaTo.Hardware;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EldaTo.Log;
using EldaTo.DataBase;
using EldaTo.Xml;
using System.Xml;

namespace VelteRa3Host
{
    public class UpdateModule
    {
        public delegate void ProgramFinishDelegate();
        /// <summary>
        /// Invoked with BeginInvoke so it runs on a thread-pool thread; the flag says whether
        /// frmMain.SendInforamtion runs first.
        /// </summary>
        private delegate void UpdateDelegate(bool WithSendInformation);

        private string RegistrationCode;
        private string RootDir = Path.GetDirectoryName(Application.ExecutablePath);
        private System.Windows.Forms.Timer PollingTimer;
        /// <summary>
        /// Latest started check; IsUpdateRuning reads it so checks never overlap.
        /// </summary>
        private IAsyncResult UpadteAsyncResult;

        private SynchronizationContext Context;
        private ProgramFinishDelegate ProgramFinish;

        /// <summary>
        /// Start of the interval opTime measures; each opTime call resets it.
        /// </summary>
        private int startMoment = App.TickCount;

        public UpdateModule(string RegistrationCode, ProgramFinishDelegate ProgramFinish, SynchronizationContext Context)
        {
            this.Context = Context;
            this.ProgramFinish = ProgramFinish;
            this.RegistrationCode = RegistrationCode;
            // Runs synchronously before the first check; its own catch keeps a failure from
            // stopping construction.
            this.WriteFilesToDatabase();
            // The startup check passes false, so nothing is sent then.
            UpadteAsyncResult = new UpdateDelegate(Update).BeginInvoke(false, null, null);
            PollingTimer = new System.Windows.Forms.Timer();
            // 86,400,000 ms is one day. A Forms timer raises Tick on the creating thread, which
            // needs a message loop for that.
            PollingTimer.Interval = 24 * 60 * 60 * 1000;
            PollingTimer.Tick += PollingTimer_Tick;
            PollingTimer.Enabled = true;
        }

        public void UpdateNow()
        {
            // A running check is not restarted, only logged; the timer tick uses the same guard.
            if (this.IsUpdateRuning)
            {
                Log.Add("[A programfrissítés már fut.]");
                return;
            }
            UpadteAsyncResult = new UpdateDelegate(Update).BeginInvoke(true, null, null);
        }

        private void NotifyProgramFinish()
        {
            // Update runs on a worker thread, so ProgramFinish is posted to run asynchronously on
            // the stored context.
            SendOrPostCallback cb = new SendOrPostCallback(delegate (object o) { ProgramFinish(); });
            Context.Post(cb, null);
        }

        public bool IsUpdateRuning
        {
            get
            {
                // No check started yet counts as not running.
                if (UpadteAsyncResult == null) return false;
                return !UpadteAsyncResult.IsCompleted;
            }
        }

        private void PollingTimer_Tick(object sender, EventArgs e)
        {
            if (this.IsUpdateRuning)
            {
                Log.Add("[A programfrissítés már fut.]");
                return;
            }
            UpadteAsyncResult = new UpdateDelegate(Update).BeginInvoke(true, null, null);
        }

        private void Update(bool WithSendInformation)
        {
            // This call sits outside the try below, so its exceptions are not logged by this
            // method.
            if (WithSendInformation) frmMain.SendInforamtion();
            Log.Add("[Újabb program verzió keresése a szerveren...]");
            try
            {
                UpdateServiceGateway.UpdateSoapClient soap = new UpdateServiceGateway.UpdateSoapClient();
                // Any failure, including a nonzero ErrorCode from the service, is logged below;
                // the next check waits for the next trigger.
                if (CheckCRC(soap)) this.DownloadUpadter(soap);
                else Log.Add("[Nincs újabb program verzió a szerveren.]");
            }
            catch (Exception ex)
            {
                Log.Add("[Egy hiba miatt a program verzió nem ellenőrizhető.]");
                Log.Add(ex);
            }
        }

        private string Root(string FileName)
        {
            // Accepts either slash and joins the path under RootDir. Example: Kliens/sub/a.dll
            // becomes RootDir\Kliens\sub\a.dll on Windows.
            FileName = FileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return RootDir + Path.DirectorySeparatorChar + FileName;
        }

        /// <summary>
        /// Returns true at the first listed file that is missing or differs in size or CRC32.
        /// Returns false only when all match, an empty list included. Size comes first, so a file
        /// is read only when sizes agree.
        /// </summary>
        private bool CheckCRC(UpdateServiceGateway.UpdateSoapClient SOAP)
        {
            UpdateServiceGateway.FileCRCAnswer answer = SOAP.CheckProgramCRCs(RegistrationCode);
            if (answer.ErrorCode != 0) throw new Exception(answer.ErrorText);
            EldaTo.License.CRC32 CRC32 = new EldaTo.License.CRC32();
            foreach (UpdateServiceGateway.FileCRC FILE in answer.FileCRCList)
            {
                FileInfo FI = new FileInfo(Root(FILE.FileName));
                if (!FI.Exists) return true;
                if (FI.Length != FILE.Size) return true;
                uint CRC = CRC32.GetCRC32(FI.FullName);
                if (CRC != FILE.CRC) return true; 
            }
            return false;
        }

        /// <summary>
        /// Overwrites the target; failures are logged, not thrown.
        /// </summary>
        private void CopyFile(string srcDir, string dstDir, string fileName)
        {
            try
            {
                File.Copy(srcDir + "\\" + fileName, dstDir + "\\" + fileName, true);
                Log.Add("{0} átmásolva temp-be.", fileName);
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
        }

        /// <summary>
        /// Failures are logged, not thrown, so the caller continues.
        /// </summary>
        private void DeleteFile(string srcDir, string fileName)
        {
            try
            {
                File.Delete(srcDir + "\\" + fileName);
                Log.Add("{0} törölve.", fileName);
            }
            catch (Exception ex)
            {
                Log.Add(ex);
            }
        }
        private void copyUpdaterFilesToTemp()
        {
        }
        private void deleteUpdaterFilesFromTemp()
        {
            DeleteFile(Root("temp"), "Updater.exe");
        }

        private void DownloadUpadter(UpdateServiceGateway.UpdateSoapClient SOAP)
        {
            Log.Add("[Frissebb verzió letöltése...]");
            Directory.CreateDirectory(Root("temp"));
            UpdateServiceGateway.UpdaterAnswer answer = SOAP.DownloadUpdater(RegistrationCode);
            if (answer.ErrorCode != 0) throw new Exception(answer.ErrorText);
            // Overwrites any Updater.exe left in temp by an earlier run.
            File.WriteAllBytes(Root("temp\\Updater.exe"), answer.File);
            copyUpdaterFilesToTemp();
            
            Process P = new Process();
            // Runs from the program directory with the registration code as its only argument.
            P.StartInfo.WorkingDirectory = RootDir;
            P.StartInfo.FileName = Root("temp\\Updater.exe");
            P.StartInfo.Arguments = RegistrationCode;
            P.Start();
            // Polls every 500 ms until the updater creates Updater.flag or exits; this thread
            // blocks the whole time.
            while (!P.HasExited && !File.Exists(Root("Updater.flag")))
                Thread.Sleep(500);
            // Checked again because the loop also ends on exit; an exit without the flag counts as
            // failure and removes the downloaded updater.
            if (!File.Exists(Root("Updater.flag")))
            {
                Log.Add("[Frissítés sikertelen!]");
                deleteUpdaterFilesFromTemp();
                return;
            }
            Log.Add("[Letöltés kész, program újraindítás szükséges.]");
            NotifyProgramFinish();
        }

        /// <summary>
        /// Recursively lists files below DI as '/'-joined paths beginning with DirName. Exclusions
        /// compare the whole relative path, so with the "Kliens" start Kliens/temp is skipped,
        /// while _Backup and _UpdateTemp match only under an empty start. Subdirectory files come
        /// before the directory's own files.
        /// </summary>
        private string[] GetAllFile(DirectoryInfo DI, string DirName)
        {
            List<string> FileList = new List<string>();
            if (DirName == "_Backup") return FileList.ToArray();
            if (DirName == "_UpdateTemp") return FileList.ToArray();
            if (DirName == "Kliens/temp") return FileList.ToArray();
            // Added after the exclusion checks, which compare names without the slash; an empty
            // start gives paths with no prefix.
            if (DirName != "") DirName = DirName + "/";
            foreach (DirectoryInfo subDI in DI.GetDirectories())
                FileList.AddRange(GetAllFile(subDI, DirName + subDI.Name));
            foreach (FileInfo FI in DI.GetFiles())
            {
                if (IsDebugFile(FI.Name)) continue;
                // Only under an empty start: skips top-level files whose base name equals the
                // executable's, such as Host.pdb next to Host.exe.
                if ((DirName == "") && (Path.GetFileNameWithoutExtension(Application.ExecutablePath) == Path.GetFileNameWithoutExtension(FI.Name))) continue;
                FileList.Add(DirName + FI.Name);
            }
            return FileList.ToArray();
        }

        /// <summary>
        /// Matches by substring, so mongod.exe.config is skipped too; null or blank names are not.
        /// </summary>
        bool IsDebugFile(string fileName)
        {
            if (fileName == null) return false;
            if (fileName.Trim() == "") return false;
            if (fileName.Contains("mongod.exe")) return true;
            return false;
        }

        /// <summary>
        /// Returns the App.TickCount difference since startMoment and restarts the interval there;
        /// the result is the timing shown in log lines.
        /// </summary>
        private int opTime()
        {
            int r = App.TickCount - startMoment;
            startMoment = App.TickCount;
            return r;
        }

        /// <summary>
        /// Escapes for a double-quoted XQuery string literal. &amp; goes first so the &amp; of an
        /// inserted &amp;quot; is not escaped again. Example: a"b&amp;c becomes
        /// a&amp;quot;b&amp;amp;c.
        /// </summary>
        private static string EscapeXQueryString(string text)
        {
            return text.Replace("&", "&amp;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Adds what an attribute in a direct element constructor needs: &lt; is not allowed there,
        /// and braces open enclosed expressions, so doubled braces stand for literal ones. Example:
        /// a{b}.dll becomes a{{b}}.dll.
        /// </summary>
        private static string EscapeXQueryAttribute(string text)
        {
            return EscapeXQueryString(text).Replace("<", "&lt;").Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Makes ROOT/FILES match the Kliens directory. Files missing from the database are
        /// inserted, files with a different CRC are replaced, and entries with no local file are
        /// deleted. Contents go Base64-encoded into the DATA attribute.
        /// </summary>
        private void WriteFilesToDatabase()
        {
            // Without a Kliens directory the database list is left as it is.
            DirectoryInfo D = new DirectoryInfo(Root("Kliens"));
            if (!D.Exists) return;
            try
            {
                IBaseX BaseX = DatabaseHost.CreateBaseX();
                try
                {
                    EldaTo.License.CRC32 CRC32 = new EldaTo.License.CRC32();
                    startMoment = App.TickCount;
                    // Entries look like Kliens/sub/a.dll; these strings are the keys stored in
                    // FILENAME.
                    List<string> FILES = new List<string>(GetAllFile(new DirectoryInfo(Root("Kliens")), "Kliens"));
                    Log.Add("Kliens könyvtárstruktúra lekérdezve ({0} ms).", opTime());
                    // Fetches names and CRCs only, not DATA, into one snapshot that the writes
                    // below do not update.
                    XmlDocument DOC = BaseX.QueryToXml(@"<FILES> { for $f in ROOT/FILES/FILE return <FILE FILENAME=""{data($f/@FILENAME)}"" CRC=""{data($f/@CRC)}"" /> } </FILES>")[0];
                    Log.Add("Kliens file-lista az adatbázisból lekérdezve ({0} ms).", opTime());
                    int n = 0, m = 0, l = 0;
                    foreach (string s in FILES)
                    {
                        try
                        {
                            FileInfo FI = new FileInfo(Root(s));
                            string FILENAME = s;
                            byte[] DATA = File.ReadAllBytes(FI.FullName);
                            uint CRC = CRC32.GetCRC32(FI.FullName);
                            // Names match exactly, so a difference in case or separator counts as
                            // a new file.
                            XmlNode N = DOC.SelectSingleNode(@"FILES/FILE[@FILENAME = """ + FILENAME + @"""]");
                            if (N == null)
                            {
                                BaseX.Query(@"insert node <FILE FILENAME=""{0}"" DATA=""{1}"" CRC=""{2}"" /> into ROOT/FILES", EscapeXQueryAttribute(FILENAME), Convert.ToBase64String(DATA), CRC.ToString());
                                Log.Add("File ({0}) beszúrva az adatbázisba ({1} ms).", FILENAME, opTime());
                                n++;
                            }
                            else
                            {
                                // CRCs compare as decimal strings of the uint, the form in which
                                // they are stored.
                                if (N.SelectSingleNode("@CRC").Value != CRC.ToString())
                                {
                                    // The name appears twice: the predicate's copy gets
                                    // string-literal escaping and the new attribute gets attribute
                                    // escaping.
                                    BaseX.Query(@"replace node ROOT/FILES/FILE[@FILENAME = ""{0}""] with <FILE FILENAME=""{3}"" DATA=""{1}"" CRC=""{2}"" />", EscapeXQueryString(FILENAME), Convert.ToBase64String(DATA), CRC.ToString(), EscapeXQueryAttribute(FILENAME));
                                    Log.Add("File ({0}) felülírva az adatbázisban ({1} ms).", FILENAME, opTime());
                                    m++;
                                }
                            }
                        }
                        catch (Exception E)
                        {
                            // A failing file is logged and counted nowhere; the connection is
                            // reopened and the loop moves to the next file.
                            Log.Add("Error writing file to database ({0}).", s, LogLabel.ERROR, LogLabel.IMPORTANT);
                            Log.Add(E, LogLabel.IMPORTANT);
                            BaseX.Close();
                            BaseX = DatabaseHost.CreateBaseX();
                        }
                    }
                    // Works on the snapshot, so newly inserted entries are not seen. Only database
                    // names absent from the local list go, for example Kliens/old.dll after it is
                    // deleted from disk.
                    foreach (XmlNode N in DOC.SelectNodes("FILES/FILE"))
                    {
                        string fileName = N.SelectSingleNode("@FILENAME").Value;
                        if (!FILES.Contains(fileName))
                        {
                            BaseX.Query(@"delete node ROOT/FILES/FILE[@FILENAME = ""{0}""]", EscapeXQueryString(fileName));
                            Log.Add("File törölve az adatbázisból ({0}).", fileName);
                            l++;
                        }
                    }
                    if (n == 0 && m == 0 && l == 0) Log.Add("[File-ok nem változtak.]");
                    else Log.Add("[File-ok közzétéve ({0} új, {1} változott, {2} törölt).]", n, m, l);
                }
                finally
                {
                    // Closes the last connection, including one reopened after a file error.
                    if (BaseX != null) BaseX.Close();
                }
            }
            catch (Exception E)
            {
                Log.Add(E);
            }
        }
    }
}
