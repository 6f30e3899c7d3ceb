/*
 * Replays recorded suspension curves from XML files instead of talking to hardware. The
 * constructor shuffles the files in temp\xml and loads the first one that has suspension results.
 * It then picks one result at random and builds left and right point lists for each axle, with
 * times shifted to start at zero. Enable picks an axle from the first letter of AxleMarker and
 * starts a 100 ms SampleTimer, and Start arms a one-second StartingTimer. That timer's tick raises
 * Stopped and sets FirstSampleTick, after which each SampleTimer tick emits the due points of the
 * measured side while the other side holds its last force. When no point is due, a sample holding
 * both last forces is sent instead.
 */
using EldaTo.Toolbox;
using EldaTo.Log;
using System;
using System.Collections.Generic; 
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace EldaTo.Hardware.Drivers  
{  
    public class SuspensionTesterSimulator : Driver, ISuspensionTesterDriver
    {
        /// <summary>
        /// Tick is in milliseconds from the first point of the curve; Force is the recorded value
        /// times 10.
        /// </summary>
        private class SspSide { public int Tick, Force; };

        private class SspAxle { public string Axle; public List<SspSide> Left; public List<SspSide> Right; };

        private string xmlPath = App.ExeDir + "\\temp\\xml\\";
        private Timer SampleTimer;
        private Timer StartingTimer;

        private List<SspAxle> SspAxles = new List<SspAxle>();
        private SspAxle Axle;
        /// <summary>
        /// int.MaxValue marks "replay not started": with NextSampleIndex at that value the replay
        /// loops never run, and StartingTimer_Tick sets both fields to real values.
        /// </summary>
        private int FirstSampleTick = int.MaxValue;
        private int NextSampleIndex = int.MaxValue;
        private Side sideOnMeasure;
        /// <summary>
        /// A single Random serves both the file shuffle and the choice of result.
        /// </summary>
        private Random rnd = new Random();
        /// <summary>
        /// Only the first character is used, with 'A' selecting the first axle.
        /// </summary>
        public string AxleMarker;
        


        public event StoppedEventHandler Stopped;


        public event SuspensionDataReceivedEventHandler SuspensionDataReceived;


        public XmlNode Config { get; set; }     
        

        public SuspensionTesterSimulator()
        {
            // Samples are produced every 100 ms; the replay starts one second after Start.
            SampleTimer = new Timer { Interval = 100 };
            StartingTimer = new Timer { Interval = 1000 };
            
            
            SampleTimer.Tick += new EventHandler(SampleTimer_Tick);
            StartingTimer.Tick += new EventHandler(StartingTimer_Tick);

            
            
            DirectoryInfo XmlDir = new DirectoryInfo(xmlPath);
            // A missing folder or an empty one makes the constructor throw, so the simulator
            // cannot be created.
            if (!XmlDir.Exists) throw new Exception("SuspensionTesterSimulator: Xml folder missing!");

            FileInfo[] FileInfos = XmlDir.GetFiles("*.xml");
            if (FileInfos.Length == 0) throw new Exception("SuspensionTesterSimulator: There're no xml files in the xml folder!");

            // Első lépés: Az xml fájlok keverése
            if (FileInfos.Length > 1)
            {
                FileInfo tmpFileInfo = null;
                // Swaps random pairs nine times per file to shuffle the list; a pair with j equal
                // to k leaves the order unchanged.
                for (int i = 0; i < FileInfos.Length * 9; i++)
                {
                    int j = rnd.Next(FileInfos.Length);
                    int k = rnd.Next(FileInfos.Length);
                    tmpFileInfo = FileInfos[j];
                    FileInfos[j] = FileInfos[k];
                    FileInfos[k] = tmpFileInfo;
                }
            }

            
            bool WasFinded = false;
            XmlNodeList SuspensionResults = null;

            // The do-while loads at least one file, which the length check above guarantees
            // exists, and stops at the first file that has any result.
            int I = 0;
            do
            {
                string FileName = xmlPath + FileInfos[I].Name;

                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.Load(FileName);
                
                SuspensionResults = XmlDoc.SelectNodes("MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/*/LENGESCSILLAPITO/MERES");

                if (SuspensionResults.Count > 0) WasFinded = true;
                if (WasFinded) break;
                I++;
            }
            while (I < FileInfos.Length);

            // After the loop, an empty list means no file had a result, because the loop keeps the
            // last file's list when none matched.
            if (SuspensionResults.Count == 0)  throw new Exception("SuspensionTesterSimulator: Not found any suspension result in all the xml files!");


            // Kiválasztunk egy véletlenszerű lengésmérési eredményt
            foreach (XmlNode xmlNode in SuspensionResults[rnd.Next(SuspensionResults.Count)].SelectNodes("TENGELY"))
            {
                // This local is separate from the Axle field, which Enable sets later from
                // SspAxles.
                SspAxle Axle = new SspAxle();
                Axle.Axle = xmlNode.Attributes["JELZES"].Value;

                Axle.Left = new List<SspSide>();
                Axle.Right = new List<SspSide>();

                // The points are separated by ';' and each point's time and force by ','.
                foreach (string PointText in xmlNode.SelectSingleNode("DIAGRAM/GORBE[@NEV = 'Bal']").Attributes["PONTOK"].Value.Split(';'))
                {
                    string[] XY = PointText.Split(',');
                    // Time in seconds becomes milliseconds; force is multiplied by 10. Example:
                    // "1.25,37" gives Tick 1250 and Force 370. The time is parsed with the
                    // invariant culture, and the force as a plain int.
                    Axle.Left.Add(new SspSide { Tick = (int)(double.Parse(XY[0].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000), Force = int.Parse(XY[1]) * 10 });                     
                }

                if (Axle.Left.Count > 0) 
                    // Eltoljuk a görbét annyival, hogy az első pont Tick-je 0 legyen
                {
                    // E.g. ticks 1250, 1350 and 1450 become 0, 100 and 200.
                    int Delta = Axle.Left[0].Tick;
                    for (int i=0; i<Axle.Left.Count; i++) 
                        Axle.Left[i].Tick-=Delta;
                }

                
                // The right curve is parsed the same way from the GORBE node named 'Jobb'.
                foreach (string PointText in xmlNode.SelectSingleNode("DIAGRAM/GORBE[@NEV = 'Jobb']").Attributes["PONTOK"].Value.Split(';'))
                {
                    string[] XY = PointText.Split(',');
                    Axle.Right.Add(new SspSide { Tick = (int)(double.Parse(XY[0].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000), Force = int.Parse(XY[1]) * 10 });
                }

                if (Axle.Right.Count > 0) 
                {
                    int Delta = Axle.Right[0].Tick;
                    for (int i = 0; i < Axle.Right.Count; i++) 
                        Axle.Right[i].Tick-=Delta;
                }


                // Axles keep their XML order, so index 0 is the first TENGELY node.
                SspAxles.Add(Axle);
            }
        }


        
        private void SampleTimer_Tick(object sender, EventArgs e)
        {
            bool Sended=false;
            
            int TickNow = App.TickCount;

            if (sideOnMeasure == Side.Left)
            {

                // Emits every left point whose absolute time has passed, several per tick if
                // behind, e.g. FirstSampleTick 10000 with points at 0, 100 and 200 and TickNow
                // 10150 sends two and leaves the index at 2; with no subscriber, nothing is
                // consumed.
                while (NextSampleIndex < Axle.Left.Count && FirstSampleTick + Axle.Left[NextSampleIndex].Tick <= TickNow && SuspensionDataReceived != null)
                {
                    SuspensionData s = new SuspensionData(new DinData());
                    s.time = FirstSampleTick + Axle.Left[NextSampleIndex].Tick;
                    s.Side.Add(Side.Left, new SuspensionDataSide(Axle.Left[NextSampleIndex].Force, Axle.Left[NextSampleIndex].Force));
                    // The side not being measured repeats its last recorded force in every sample.
                    s.Side.Add(Side.Right, new SuspensionDataSide(Axle.Right[Axle.Right.Count-1].Force, Axle.Right[Axle.Right.Count-1].Force));
                    SuspensionDataReceived(this, new SuspensionDataReceivedEventArgs(s));

                    Sended = true;

                    if (NextSampleIndex < int.MaxValue) NextSampleIndex++;
                }
            }

            if (sideOnMeasure == Side.Right)
            {
                // The same catch-up loop for the right curve, with the left side held at its final
                // force.
                while (NextSampleIndex < Axle.Right.Count && FirstSampleTick + Axle.Right[NextSampleIndex].Tick <= TickNow && SuspensionDataReceived != null)
                {
                    SuspensionData s = new SuspensionData(new DinData());
                    s.time = FirstSampleTick + Axle.Right[NextSampleIndex].Tick;
                    s.Side.Add(Side.Left, new SuspensionDataSide(Axle.Left[Axle.Left.Count-1].Force, Axle.Left[Axle.Left.Count-1].Force));
                    s.Side.Add(Side.Right, new SuspensionDataSide(Axle.Right[NextSampleIndex].Force, Axle.Right[NextSampleIndex].Force));
                    SuspensionDataReceived(this, new SuspensionDataReceivedEventArgs(s));

                    Sended = true;

                    if (NextSampleIndex < int.MaxValue) NextSampleIndex++;
                }
            }

            // When no point was due (before Start, between points or after the curve ends), both
            // final forces are sent, stamped with the current time, so listeners keep getting a
            // sample on every tick.
            if (!Sended && SuspensionDataReceived != null)
            {
                SuspensionData s = new SuspensionData(new DinData());
                s.time = App.TickCount;
                s.Side.Add(Side.Left, new SuspensionDataSide(Axle.Left[Axle.Left.Count - 1].Force, Axle.Left[Axle.Left.Count - 1].Force));
                s.Side.Add(Side.Right, new SuspensionDataSide(Axle.Right[Axle.Right.Count - 1].Force, Axle.Right[Axle.Right.Count - 1].Force));
                SuspensionDataReceived(this, new SuspensionDataReceivedEventArgs(s));
                Sended = true;
            }
        }

        
        public void Enable()
        {

            if (!IsEnabled)
            {                
                // Resetting the sentinels means a replay from an earlier run does not resume on
                // re-enable.
                FirstSampleTick = int.MaxValue;
                NextSampleIndex = int.MaxValue;
                
                try
				{
				// E.g. AxleMarker "B" gives 66 − 65 = 1, the second axle; any exception, such as a
				// null marker or an index out of range, falls back to the first axle.
				Axle = SspAxles[System.Text.Encoding.ASCII.GetBytes(AxleMarker)[0] - (int)'A'];
				}
				catch
				{
				Axle = SspAxles[0];
				}
                
                base.Enable();
                
                // Sampling starts at Enable, so the hold-last-value samples flow before Start is
                // ever called.
                SampleTimer.Start();
                
            }
        }

        
        public void Disable()
        {
            if (IsEnabled)
            {
                SampleTimer.Stop();
                StartingTimer.Stop();
                base.Disable();
            }
        }
        
        public void Start(Side Side)
        {
            if (IsEnabled)
            {
                // The side is stored before the timer starts, so the tick replays the right curve.
                sideOnMeasure = Side;
                StartingTimer.Start();
            }
        }

        public void Stop()
        {
            // Calling the tick directly starts the replay at once, even without a prior Start,
            // using whatever side was last stored.
            StartingTimer_Tick(null, new EventArgs());
        }

        private void StartingTimer_Tick(object sender, EventArgs e)
        {
            StartingTimer.Stop();
            // Stopped is raised before the replay fields are set, so handlers still see the replay
            // as not started.
            if (Stopped != null) Stopped(this, new EventArgs());    // leállt a motor forgatása
            // The current time becomes time zero of the curve, and index 0 lets the next
            // SampleTimer tick begin emitting points.
            FirstSampleTick = App.TickCount;
            NextSampleIndex = 0;
        }        
    }
}
