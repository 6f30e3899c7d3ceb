/*
 * Collects text messages, exceptions and byte payloads, adds a label naming the calling class and
 * method, and formats or localizes the text. It raises events for listeners and queues JSON lines
 * into three capped in-memory queues (public, debug, traffic), which a background thread appends
 * to files. Start must run first: it sets the folder, StagePass, Instance and the writer thread,
 * and until then every Add returns without effect. Stop clears the gate so the writer does a final
 * flush and exits. Live files are rotated through old, older and oldest copies once they pass
 * MaxFileSize, and an optional loopback UDP receiver feeds JSON entries from other processes back
 * into Add.
 */
using Newtonsoft.Json;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ThreadState = System.Threading.ThreadState;

namespace EldaTo.Log
{
    public partial class Log : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created by Start and used by Add, SetPermission and EnableUdpLogReceiver; it is replaced
        /// on every successful Start, so event handlers attached to an earlier Instance stop
        /// receiving messages.
        /// </summary>
        public static Log Instance;
        /// <summary>
        /// Receives the message without its square brackets and returns localized text; a null
        /// result, or a null Localize, makes Translate keep the bracket-stripped text.
        /// </summary>
        public static Func<string, string> Localize;


        #region Singleton
        // Not a real singleton, we wont put anything to the log before deciding that the Log instance can be created.
        #endregion


        #region UDP
        static UdpClient udp = null;
        /// <summary>
        /// Passed by ref to EndReceive, which overwrites it with the sender of each datagram; it is
        /// also handed to BeginReceive as the state object.
        /// </summary>
        static IPEndPoint ipReceive = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 2022 + 8235);

        /// <summary>
        /// Only input to IamVIP, whose result Start passes to Security.GetStagePass.
        /// </summary>
        readonly static byte[] VIPsGetIt = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// Stays int.MinValue until Start runs; it is the second argument to every
        /// Security.EncryptFast and DecryptToString call here.
        /// </summary>
        static int StagePass = int.MinValue;

        /// <summary>
        /// Base names joined to LogFolder and ".ext.txt" to form path masks; ".ext." is later
        /// swapped for ".log." for the live file, or ".old.", ".older." or ".oldest." for archives,
        /// giving for example "1-public.log.txt".
        /// </summary>
        static string LogFilePublic = "1-public";
        static string LogFileDebug = "2-debug";
        static string LogFileTraffic = "3-traffic";
        public static string LogPathPublic { get => LogFolder + LogFilePublic + ".ext.txt"; }
        public static string LogPathDebug { get => LogFolder + LogFileDebug + ".ext.txt"; }
        public static string LogPathTraffic { get => LogFolder + LogFileTraffic + ".ext.txt"; }
        /// <summary>
        /// Start appends a directory separator if this lacks one, because the LogPath properties
        /// concatenate it directly with the file name.
        /// </summary>
        static string LogFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Holds plain JSON lines for bracketed messages only; Add appends only while the count is
        /// under the cap, so when the writer falls behind, newer lines are dropped instead of
        /// blocking the caller.
        /// </summary>
        readonly static List<string> logFifoPublic = new List<string>();
        readonly static object logLockPublic = new object();
        readonly static int logFifoMaxSizePublic = 333;

        readonly static List<string> logFifoDebug = new List<string>();
        readonly static object logLockDebug = new object();
        readonly static int logFifoMaxSizeDebug = 666;

        readonly static List<string> logFifoTraffic = new List<string>();
        readonly static object logLockTraffic = new object();
        readonly static int logFifoMaxSizeTraffic = 999;

        /// <summary>
        /// Each check first fires when TickCount passes this value plus 999, so the initial checks
        /// land about 2.0 s, 1.7 s and 1.3 s after type initialization, spreading the three
        /// file-size checks apart.
        /// </summary>
        static int lastPublicFileSizeCheck = Environment.TickCount + 999;
        static int lastDebugFileSizeCheck = Environment.TickCount + 666;
        static int lastTrafficFileSizeCheck = Environment.TickCount + 333;
        public static int MaxFileSize { get; set; }
        /// <summary>
        /// Called every writer pass, but it does real work only about once per second per file,
        /// using lastTime as that file's own throttle.
        /// </summary>
        internal static void checkFileSize(string filePathMask, ref int lastTime)
        {
            // TickCount wraps to a negative value after about 24.9 days of uptime; resetting here
            // keeps the throttle from stalling until the counter climbs back.
            if (Environment.TickCount < lastTime) { lastTime = Environment.TickCount; }
            if (Environment.TickCount > lastTime + 999)
            {
                lastTime = Environment.TickCount;

                // If file too big, then archive
                var filePathMaskCur = filePathMask.Replace(".ext.", ".log.");
                var filepath = new FileInfo(filePathMaskCur);
                // The threshold is MaxFileSize, which Start sets to 2,222,222 bytes.
                if (filepath.Exists && filepath.Length > MaxFileSize)
                {
                    var filePathMaskOld = filePathMask.Replace(".ext.", ".old.");
                    var filePathMaskOlder = filePathMask.Replace(".ext.", ".older.");
                    var filePathMaskOldest = filePathMask.Replace(".ext.", ".oldest.");

                    // Rotation deletes the oldest copy first and then shifts each file down one
                    // step, so no move targets an existing name. Each step swallows its own error,
                    // so on the first rotation the missing older files fail silently and only live
                    // to old succeeds; the next AppendAllLines creates a fresh live file.
                    try { File.Delete(filePathMaskOldest); } catch { }
                    try { File.Move(filePathMaskOlder, filePathMaskOldest); } catch { }
                    try { File.Move(filePathMaskOld, filePathMaskOlder); } catch { }
                    try { File.Move(filePathMaskCur, filePathMaskOld); } catch { }
                }
            }
        }

        /// <summary>
        /// Rewrites a whole log file in place after keeping the untouched original in the same
        /// folder under the name prefixed with "oldEnc.".
        /// </summary>
        private static void convlog(string filePath)
        {
            if (!File.Exists(filePath))
                return;

            var lines = File.ReadAllLines(filePath);
            string fileName = Path.GetFileName(filePath);
            // File.Move throws if the "oldEnc." file already exists, and in that case the file is
            // left unconverted.
            File.Move(filePath, filePath.Replace(fileName, "oldEnc." + fileName));

            string[] newLines = new string[lines.Length];
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines beginning with a space are copied unchanged; every other line is passed
                // through Security.DecryptToString and then Security.EncryptFast, both with
                // StagePass.
                if (lines[i].StartsWith(" "))
                    newLines[i] = lines[i];
                else
                {
                    var t = Security.EncryptFast(Security.DecryptToString(lines[i], StagePass, false), StagePass);
                    newLines[i] = t;
                }
            }
            File.WriteAllLines(filePath, newLines);
        }
        #endregion


        #region Events and Properties


        /// <summary>
        /// Raised only for bracketed messages, before Translate runs, so a handler that reads
        /// Message synchronously sees the bracketed text and Original is already set.
        /// </summary>
        public event EventHandler<LogEventArgs> PublicLogMessageSent;

        /// <summary>
        /// This and TrafficLogMessageSent fire only while Permission is Explicit.
        /// </summary>
        public event EventHandler<LogEventArgs> DebugLogMessageSent;
        public event EventHandler<DataLogEventArgs> TrafficLogMessageSent;

        /// <summary>
        /// Changes only through SetPermission, which raises PropertyChanged on each change.
        /// </summary>
        public Permission Permission { get; private set; }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Add Log
        /// <summary>
        /// Gates every Add overload and is the loop condition of FifoWriterWorker, so clearing it
        /// both stops new entries and ends the writer.
        /// </summary>
        static bool logAddingAllowed = false;



        /// <summary>
        /// Throws if Start has not run. The gate is cleared first so Add calls return and the
        /// writer finishes its pass and flushes, then UDP is closed and permission is reset.
        /// </summary>
        public static void Stop()
        {
            if (!logAddingAllowed)
                throw new Exception("Log service wasn't started!");

            logAddingAllowed = false;

            if (udp != null)
            {
                udp.Close();
                // Nulling the field makes a pending Receive callback skip its work and not re-arm
                // BeginReceive.
                udp = null;
            }

            // Drops Explicit access so that a later Start does not inherit debug and traffic
            // events.
            Log.SetPermission(Permission.NotAuthorized);

            // Polls every 99 ms for up to about 444 ms for the writer to finish its final flush,
            // then aborts and joins it if it is still running.
            int tickstop = Environment.TickCount; while (fifoWriterThread != null && fifoWriterThread.ThreadState != ThreadState.Aborted && fifoWriterThread.ThreadState != ThreadState.Stopped && Environment.TickCount < tickstop + 444) { Thread.Sleep(99); }
            if (fifoWriterThread != null && fifoWriterThread.ThreadState != ThreadState.Aborted && fifoWriterThread.ThreadState != ThreadState.Stopped) { fifoWriterThread.Abort(); fifoWriterThread.Join(); }
        }
        static Thread fifoWriterThread;
        /// <summary>
        /// Builds one character per byte of VIPsGetIt from Util.RotateLeft of that byte (with a
        /// shift that grows with the string length) XORed with 170.
        /// </summary>
        static string IamVIP { get { var str = ""; foreach (var item in VIPsGetIt) str += ((char)(Util.RotateLeft(item, (str.Length + 1) * 3) ^ 170)).ToString(); return str; } }
        /// <summary>
        /// Initializes the Log service.
        /// </summary>
        public static void Start()
        {
            // The folder, StagePass and MaxFileSize are assigned before the already-running check
            // below, so a second Start call changes them before it throws.
            if (LogFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
                LogFolder += Path.DirectorySeparatorChar;
            StagePass = Security.GetStagePass(IamVIP);

            // CreateDirectory does nothing if the folder already exists, and it creates missing
            // parent folders.
            Directory.CreateDirectory(LogFolder);

            MaxFileSize = 1111111 * 2;

            if (logAddingAllowed == true)
                throw new Exception("Log service is already running!");
            else
                Instance = new Log();

            // A background thread does not keep the process alive on exit; any lines still queued
            // then may not be written.
            fifoWriterThread = new Thread(FifoWriterWorker) { IsBackground = true };
            // Set before the thread starts so the worker's loop condition is already true on its
            // first test.
            logAddingAllowed = true;
            fifoWriterThread.Start();
        }

        /// <summary>
        /// Each overload sets its own fields and then chains down to the parameterless Start.
        /// </summary>
        public static void Start(string folder)
        {
            Log.LogFolder = folder;
            Start();
        }

        public static void Start(string folder, Func<string, string> localizer)
        {
            Localize = localizer;
            Start(folder);
        }

        /// <summary>
        /// The second and third names become the debug and traffic file names.
        /// </summary>
        public static void Start(string folder, string publicLogFileName, string restedLogFileName, string streamLogFileName)
        {
            LogFilePublic = publicLogFileName;
            LogFileDebug = restedLogFileName;
            LogFileTraffic = streamLogFileName;

            Start(folder);
        }

        public static void Start(string folder, Func<string, string> localizer, string publicLogFileName, string debugLogFileName, string trafficLogFileName)
        {
            LogFilePublic = publicLogFileName;
            LogFileDebug = debugLogFileName;
            LogFileTraffic = trafficLogFileName;

            Start(folder, localizer);
        }

        /// <summary>
        /// Text with optional optional parameters for string.Format().
        /// </summary>
        /// <param name="message">Text with formatting curly braces {.} or general text without formatting. For example: "Apple.CPU = {0}".</param>
        /// <param name="args">Formatting input values (.ToString() will be used if value is not a string). If message contains {}, then at least one arg is needed.</param>
        public static void Add(string message, params object[] args)
        {
            if (message == null) return;

            // Args are split into labels and format values. For example, Add("CPU = {0}",
            // LogLabel.Error, 42) gives labels [LogLabel.Error.ToString()], Args [42] and the
            // message "CPU = 42" after Format. Args is an empty array, never null, when no values
            // remain.
            Add(new LogEntry(DateTime.Now, GetLabelsFromArgsAsStrings(args), message, GetNotLabelsFromArgs(args)));
        }
        public static void Add(Exception x, params object[] args)
        {
            // Error and Exception labels come first, followed by any labels from args.
            var labels = new[] { LogLabel.Error.ToString(), LogLabel.Exception.ToString() }.Concat(GetLabelsFromArgsAsStrings(args)).ToArray();
            // ExceptionToString output begins with "Message: ", so it is never bracketed and
            // always takes the Format path in Add(LogEntry).
            Add(new LogEntry(DateTime.Now, labels, ExceptionToString(x, ""), GetNotLabelsFromArgs(args)));
        }
        public static void Add(byte[] data, params object[] args)
        {
            // Byte payloads carry no message and reach only the traffic queue and the traffic
            // event.
            Add(new DataLogEntry(DateTime.Now, GetLabelsFromArgsAsStrings(args), data));
        }
        public static void Add(LogEntry log)
        {
            if (!logAddingAllowed || log == null) return;
            // Runs before branching so that events, console output and queued JSON all carry the
            // caller label.
            AddCallerInfoToLabels(log);

            if (ToBeTranslated(log))
            {
                #region String to be translated
                // Keeps the bracketed text because Translate overwrites Message.
                log.Original = log.Message;

                Instance.PublicLogMessageSent?.Invoke(Instance, new LogEventArgs(log));
                // Fordítás ide.
                Translate(log);

                if (Instance.Permission == Permission.Explicit)
                    Instance.DebugLogMessageSent?.Invoke(Instance, new LogEventArgs(log));
                // Traffic listeners get a new DataLogEntry with the same time, labels and message
                // but no Data.
                if (Instance.Permission == Permission.Explicit)
                    Instance.TrafficLogMessageSent?.Invoke(Instance, new DataLogEventArgs(new DataLogEntry { Time = log.Time, Labels = log.Labels, Message = log.Message }));

                // Serialized after Translate, so the stored JSON holds the localized and formatted
                // message.
                var json = JsonConvert.SerializeObject(log);

                // Log to Fifo (Public)
                if (logFifoPublic.Count < logFifoMaxSizePublic)
                    lock (logLockPublic) { logFifoPublic.Add(json); }

                // The public queue gets plain JSON, while the debug and traffic queues get this
                // Security.EncryptFast output of the same JSON.
                var encrypted = Security.EncryptFast(json, StagePass);

                // Log to Fifo (Debug and Traffic)
                if (logFifoDebug.Count < logFifoMaxSizeDebug)
                    lock (logLockDebug) { logFifoDebug.Add(encrypted); }

                // Log to Fifo (Traffic)
                if (logFifoTraffic.Count < logFifoMaxSizeTraffic)
                    lock (logLockTraffic) { logFifoTraffic.Add(encrypted); }
                #endregion
            }
            else
            {
                #region String already translated
                // Messages outside brackets are formatted with Args but not localized, and they
                // are not written to the public queue or raised as public events.
                Format(log);

                if (Instance.Permission == Permission.Explicit)
                    Instance.DebugLogMessageSent?.Invoke(Instance, new LogEventArgs(log));
                if (Instance.Permission == Permission.Explicit)
                    Instance.TrafficLogMessageSent?.Invoke(Instance, new DataLogEventArgs(new DataLogEntry { Time = log.Time, Labels = log.Labels, Message = log.Message }));

                // Substring(17) keeps seconds and milliseconds, turning "2020-01-01T09:10:11.122"
                // into "11.122"; Time must therefore be at least 17 characters long.
                Console.WriteLine(log.Time.Substring(17) + ": " + log.Message);

                var encrypted = Security.EncryptFast(JsonConvert.SerializeObject(log), StagePass);

                // Log to Fifo (Debug and Traffic)
                if (logFifoDebug.Count < logFifoMaxSizeDebug)
                    lock (logLockDebug) { logFifoDebug.Add(encrypted); }

                // Log to Fifo (Traffic)
                if (logFifoTraffic.Count < logFifoMaxSizeTraffic)
                    lock (logLockTraffic) { logFifoTraffic.Add(encrypted); }
                #endregion
            }
        }




        /// <summary>
        /// Unlike Add(LogEntry), this adds the caller label before checking the gate, and it needs
        /// no null check because Add(byte[]) always passes a new entry.
        /// </summary>
        public static void Add(DataLogEntry log)
        {
            AddCallerInfoToLabels(log);
            if (!logAddingAllowed) return;

            if (Instance.Permission == Permission.Explicit)
                Instance.TrafficLogMessageSent?.Invoke(Instance, new DataLogEventArgs(log));

            var json = JsonConvert.SerializeObject(log);
            // Log to Fifo (Traffic)
            if (logFifoTraffic.Count < logFifoMaxSizeTraffic)
                lock (logLockTraffic) { logFifoTraffic.Add(Security.EncryptFast(json, StagePass)); }
        }

        /// <summary>
        /// Formats the original message into the final message.
        /// </summary>
        public static void Format(LogEntry log)
        {
            // Entries whose Args is null keep Message as it is, while an empty Args array still
            // goes through string.Format.
            if (log.Args != null)
            {
                try { log.Message = string.Format(log.Message, log.Args); }
                catch (Exception x)
                {
                    // A formatting failure does not drop the entry. Add("a {0}") with no values
                    // has an empty Args array, string.Format throws, and Message becomes this
                    // diagnostic ending in "log.Args: null".
                    var msg = "Exception in Log.Format: " + x.Message + "\r\nlog.Message: " + log.Message + "\r\nlog.Args:";
                    if (log.Args != null && log.Args.Length != 0)
                    {
                        foreach (var item in log.Args)
                            msg += "\r\n" + item.ToString();
                    }
                    else
                        msg += " null";
                    log.Message = msg;
                }
            }
        }
        #endregion

        /// <summary>
        /// For debugging purpose, it provides a way to get the log in a runned program.
        /// </summary>
        public static bool EnableUdpLogReceiver()
        {
            // Must run after Start because Instance.Receive is the callback; before Start, or if
            // the port is already bound, the call fails and returns false.
            try
            {
                // Binds to loopback only, so only processes on the same machine can send entries.
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2022 + 8235));
                udp.BeginReceive(Instance.Receive, ipReceive);
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Each datagram is a four-character prefix, "text" or "data", followed by a JSON LogEntry
        /// or DataLogEntry, decoded with Util.ExtendedASCII.
        /// </summary>
        private void Receive(IAsyncResult result)
        {
            try
            {
                if (udp != null)
                {
                    var resultByte = udp.EndReceive(result, ref ipReceive);
                    var str = Util.ExtendedASCII.GetString(resultByte);
                    // Bad JSON or an unknown prefix is ignored, so one bad datagram does not stop
                    // the receive loop.
                    try
                    {
                        if (str.StartsWith("text")) Add(JsonConvert.DeserializeObject<LogEntry>(str.Remove(0, 4)));
                        else if (str.StartsWith("data")) Add(JsonConvert.DeserializeObject<DataLogEntry>(str.Remove(0, 4)));
                    }
                    catch { }

                    // Checked again because Stop may have closed and nulled udp while the entry
                    // was being added.
                    if (udp != null)
                        udp.BeginReceive(Receive, ipReceive);
                }
            }
            catch (Exception x) { Log.Add(x, LogLabel.UDP); }
        }

        /// <summary>
        /// Returns true, if the message is in square brackets and so it is to be translated.
        /// </summary>
        public static bool ToBeTranslated(LogEntry log) => (log.Message.StartsWith("[") && log.Message.EndsWith("]"));

        /// <summary>
        /// Calls with the current value do nothing. Explicit is granted only when the password's
        /// Security.HashString over its UTF-8 bytes matches the stored value, and a refusal returns
        /// silently with no error and no event; the other levels need no password.
        /// </summary>
        public static void SetPermission(Permission value, string password = null)
        {
            if (value != Instance.Permission)
            {
                if (value == Permission.Explicit && (password == null || Security.HashString(Encoding.UTF8.GetBytes(password)) != "PASSWORD_HASH_PLACEHOLDER")) return;
                Instance.Permission = value;
                Instance.PropertyChanged?.Invoke(Instance, new System.ComponentModel.PropertyChangedEventArgs(nameof(Instance.Permission)));
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so the walk from frame 0 meets Log
        /// frames before it reaches the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddCallerInfoToLabels(LogEntry log)
        {
            var stackTrace = new StackTrace();
            int i = 0;
            bool finished = false;
            string classname = null;
            String methodName = null;
            String lambdaName = null;

            // Walks up the stack until the outermost declaring type of a frame is not named "Log".
            // That class and method become the caller; if the frames run out first, the last class
            // seen stays in classname.
            do
            {
                var stackFrame = stackTrace.GetFrame(i++);
                if (stackFrame == null) { finished = true; continue; }

                lambdaName = null;
                MemberInfo mi = stackFrame.GetMethod();

                // Climbs from nested types to the outermost type, so methods of nested classes are
                // labeled with their outer class.
                while (mi.DeclaringType.DeclaringType != null)
                {
                    // Classes named "<>c" hold lambda bodies, so their method name is kept as the
                    // caller instead of the outer type's name.
                    if (mi.DeclaringType.Name == "<>c") // "<>c" : lambda
                        lambdaName = mi.Name; // Lambda név rögzítése. A belső név csak annyi: <Wait>b__0
                    mi = mi.DeclaringType;
                }

                classname = mi.DeclaringType.Name;
                if (classname != "Log")
                {
                    finished = true;
                    if (lambdaName != null)
                        methodName = lambdaName + "()";
                    else
                        methodName = mi.Name + "()";
                }
            } while (!finished);
            // Labels is null when the entry was created without labels, so it is created here
            // before the caller label is added.
            if (classname == null) return;

            if (log.Labels == null) log.Labels = new System.Collections.ObjectModel.ObservableCollection<string>();
            // When the first class outside Log has one of these two names, no caller label is
            // added.
            if (classname != "ThreadHelper" && classname != "LazyAsyncResult")
            {
                if (methodName == ".ctor()")
                { log.Labels.Add(classname + ".Constructor()"); return; }

                else if (methodName.StartsWith("<") && methodName.Contains(">") && methodName.Contains("__"))
                {
                    var t = methodName.Substring(1, methodName.LastIndexOf(">") - 1) + "()";
                    if (t.Contains(".ctor"))
                        t = "Constructor()";
                    if (t == "()")
                        t = "UnknownMethod()";
                    log.Labels.Add(classname + "." + t);
                    return;
                }

                log.Labels.Add(classname + "." + methodName);
            }
        }

        /// <summary>
        /// Accepts LogLabel values, LogLabel arrays, and strings or string arrays whose items start
        /// with "LogLabel.", removing those 9 characters so that "LogLabel.UDP" becomes "UDP";
        /// other values are ignored.
        /// </summary>
        private static string[] GetLabelsFromArgsAsStrings(object[] args)
        {
            var list = new List<string>();
            if (args != null)
            {
                foreach (var item in args)
                {
                    if (item is LogLabel)
                        list.Add(((LogLabel)item).ToString());
                    else if (item is LogLabel[])
                    {
                        foreach (var item2 in (item as LogLabel[]))
                            list.Add(item2.ToString());
                    }
                    else if (item is string[])
                    {
                        foreach (var item2 in (item as string[]))
                            if (item2.StartsWith("LogLabel."))
                                list.Add((item2 as string).Remove(0, 9));
                    }
                    else if (item is string)
                    {
                        if ((item as string).StartsWith("LogLabel."))
                            list.Add((item as string).Remove(0, 9));
                    }
                }
            }
            return list.ToArray();
        }

        private static object[] GetNotLabelsFromArgs(object[] args)
        {
            var list = new List<object>();
            if (args != null)
            {
                foreach (var item in args)
                {
                    // Only single LogLabel values and "LogLabel."-prefixed strings are excluded,
                    // so a LogLabel[] or string[] argument also stays in the format values.
                    if (!(item is LogLabel) && !(item is string && (item as string).StartsWith("LogLabel.")))
                        list.Add(item);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Produces Message, Source and stack lines, then appends each inner exception recursively,
        /// indented 7 more spaces per level.
        /// </summary>
        private static string ExceptionToString(Exception e, string indent = "")
        {
            string s;
            {
                var x = indent + "Message: " + e.Message.Trim('\r', '\n');
                var r = indent + "Source: " + (e.Source ?? "").Trim('\r', '\n');
                string m = null;
                // The newline-prefixed replacement runs first, turning every later frame prefix
                // into an aligned indent, so the second replacement matches only the first frame,
                // which becomes "Stack: ".
                if (e.StackTrace != null)
                    m = e.StackTrace.Replace("\r\n   a következő helyen: ", "\r\n"+indent+"       ").Replace("   a következő helyen: ", indent+"Stack: ");
                s = x + "\r\n" + r + "\r\n" + m;
            }
            if (e.InnerException != null)
                s += "\r\n" + indent + "       ----==== Inner Exception: ====----\r\n" + ExceptionToString(e.InnerException, indent + "       ");
            return s;
        }

        /// <summary>
        /// Removes the square brackets and looks for the raw message with the Localize function. If nothing found, the raw message will be used. Then the message is formatted.
        /// </summary>
        private static void Translate(LogEntry log)
        {
            string locmessage = null;
            // Strips the first and last characters, so "[Disk full]" looks up "Disk full".
            locmessage = Localize?.Invoke(log.Message.Substring(1, log.Message.Length - 2));
            if (locmessage != null)
                log.Message = locmessage;
            else
                log.Message = log.Message.Substring(1, log.Message.Length - 2);
            // Formatting runs after localization, so a localized text can contain the {0}
            // placeholders that Args fill in.
            Format(log);
        }

        /// <summary>
        /// Flushes all three queues about every 9 ms and then runs the throttled size checks. After
        /// the gate clears, the extra flush below writes lines added during the last pass.
        /// </summary>
        private static void FifoWriterWorker()
        {
            do
            {
                Thread.Sleep(9);

                // Write the fifos to file system
                WriteFifoToFile(logLockPublic, logFifoPublic, LogPathPublic);
                WriteFifoToFile(logLockDebug, logFifoDebug, LogPathDebug);
                WriteFifoToFile(logLockTraffic, logFifoTraffic, LogPathTraffic);


                // Create backup if file size is too big (once every sec)
                checkFileSize(LogPathPublic, ref lastPublicFileSizeCheck);
                checkFileSize(LogPathDebug, ref lastDebugFileSizeCheck);
                checkFileSize(LogPathTraffic, ref lastTrafficFileSizeCheck);
            } while (logAddingAllowed);


            // Final write the fifos to file system
            WriteFifoToFile(logLockPublic, logFifoPublic, LogPathPublic);
            WriteFifoToFile(logLockDebug, logFifoDebug, LogPathDebug);
            WriteFifoToFile(logLockTraffic, logFifoTraffic, LogPathTraffic);
        }

        private static void WriteFifoToFile(object fifoLock, List<string> fifo, string filePathMask)
        {
            if (fifo.Count > 0)
            {
                var toBeWritten = new List<string>();
                // Copies the lines under the lock and writes outside it, so Add is not blocked
                // during file IO.
                lock (fifoLock)
                {
                    toBeWritten.AddRange(fifo);
                }

                try
                {
                    File.AppendAllLines(filePathMask.Replace(".ext.", ".log."), toBeWritten);
                    lock (fifoLock)
                    {
                        // Removes only as many lines as were written, from the front, so lines
                        // queued during the write stay for the next pass. If the write fails,
                        // nothing is removed and the same lines are retried next pass.
                        fifo.RemoveRange(0, toBeWritten.Count);
                    }
                }
                catch { }
            }
        }
    }

    public class LogEntry : Toolbox.DataModel
    {
        public LogEntry() { }


        public LogEntry(DateTime time, string[] labels, string message, params object[] args) : this()
        {
            // Stored as text in this fixed format, which the console output in Add depends on by
            // taking it from index 17.
            Time = time.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            // Labels stays null when no labels are given, so caller-label code must create the
            // collection.
            if (labels != null && labels.Length != 0)
                Labels = new System.Collections.ObjectModel.ObservableCollection<string>(labels);
            Message = message;
            Args = args;
        }

        /// <summary>
        /// Serialized time format, for example: "2020-01-01T09:10:11.122"
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1)]
        public string Time { get; set; }

        /// <summary>
        /// Key words for search in the logs, they also displayed in the logviewer.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 2, EmitDefaultValue = false)]
        public System.Collections.ObjectModel.ObservableCollection<string> Labels { get; set; }

        /// <summary>
        /// The text in the log entry. It will always be formatted and substituted, if Args != null.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 3, EmitDefaultValue = false)]
        public string Message { get; set; }

        /// <summary>
        /// The original, untranslated text.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public string Original { get; set; }

        /// <summary>
        /// If the log message is not to be translated, then a string.Format() will be performed with this argument list. The Message (string.Format will insert the Args into the Message) and Args will also exists, if the Time order will be changed.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public object[] Args { get; set; }
    }
    /// <summary>
    /// Adds Data as the fourth serialized member; its constructor sets no Message.
    /// </summary>
    public class DataLogEntry : LogEntry
    {
        public DataLogEntry() { }

        public DataLogEntry(DateTime time, string[] labels, byte[] data) : this()
        {
            Time = time.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            if (labels != null && labels.Length != 0)
                Labels = new System.Collections.ObjectModel.ObservableCollection<string>(labels);
            Data = data;
        }

        [System.Runtime.Serialization.DataMember(Order = 4)]
        public byte[] Data { get; set; }
    }

    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the same LogEntry instance that Add keeps working on, so a handler that stores it
        /// sees later changes such as the translated Message.
        /// </summary>
        public LogEntry Log;
        public LogEventArgs(LogEntry log) { this.Log = log; }
    }
}
