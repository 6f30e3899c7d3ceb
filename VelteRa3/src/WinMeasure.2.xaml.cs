/*
 * Runs an exam's measurement on a worksheet, config and szotar document and keeps the returned
 * document in ResultXml, where the caller reads it after the window closes. For a DelphiExam the
 * measurement runs on a separate thread while a 100 ms timer polls until that thread has stopped.
 * Any other exam is measured synchronously during Loaded. Closing is refused until CloseIsPossible
 * is set, so the user cannot dismiss the window while a measurement is running.
 */
using System;
using System.Windows;
using EldaTo.Xml;
using VelteRa3.Exams;
using System.Threading;
using SysFormCtl = System.Windows.Forms;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinMeasure.xaml
    /// </summary>
    public partial class WinMeasure : Window
    {
        private IExam MeasureExam;
        private XmlExtendedDocument workSheet;
        private XmlExtendedDocument config;
        private XmlExtendedDocument szotar;
        private SynchronizationContext context;
        SysFormCtl.Timer closetimer;
        private bool CloseIsPossible;

        private delegate XmlExtendedDocument MeasureDelegate(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar);
        private MeasureDelegate MesDel;

        public WinMeasure(IExam MeasureExam,XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            this.MeasureExam = MeasureExam;
            this.ResultXml = null;
            this.workSheet = workSheet;
            this.config = config;
            this.szotar = szotar;
            // Captured on the constructing thread, so callbacks can later be sent back to it with
            // Send.
            this.context = SynchronizationContext.Current;
            this.InitializeComponent();
        }
        public XmlExtendedDocument ResultXml
        {
            get;
            private set;
        }

        /// <summary>
        /// Cancels every close attempt, the user's included, until one of the completion paths sets
        /// CloseIsPossible.
        /// </summary>
        private void WinMeasure_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CloseIsPossible)
                e.Cancel = true;
        }

        private void MeasureCallback(IAsyncResult AResult)
        {
            SendOrPostCallback cb = delegate
            {
                this.ResultXml = MesDel.EndInvoke(AResult);
                closetimer.Start();
            };
            context.Send(cb, null);
        }

        Thread MeasureThread;
        /// <summary>
        /// Runs on MeasureThread, so ResultXml is written from that thread and is read only after
        /// the timer sees the thread stopped.
        /// </summary>
        private void Execute()
        {
            this.ResultXml = this.MeasureExam.Measure(this.workSheet, this.config, this.szotar);
        }

        private void WinMeasure_Loaded(object sender, RoutedEventArgs e)
        {
            // A Windows Forms timer raises Tick on the thread that created it, here the UI thread,
            // so the tick handler may close the window directly.
            closetimer = new SysFormCtl.Timer();
            closetimer.Interval = 100;
            closetimer.Tick += new EventHandler(closetimer_Tick);
            if (this.MeasureExam is DelphiExam)
            {
                MeasureThread = new Thread(new ThreadStart(Execute));
                MeasureThread.Name = "VelteRa3measureThread";
                MeasureThread.Start();
                closetimer.Start();
            }
            else
            {
                // Synchronous path: the UI thread blocks inside Measure, and the flag is set
                // before Close so the Closing handler lets the close through.
                this.ResultXml = this.MeasureExam.Measure(this.workSheet, this.config, this.szotar);
                CloseIsPossible = true;
                this.Close();
            }
        }

        void closetimer_Tick(object sender, EventArgs e)
        {
            // A null thread counts as finished, so a tick with no worker started also closes the
            // window. The timer is stopped and dropped first, so no further ticks fire.
            if (MeasureThread == null || MeasureThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                closetimer.Stop();
                closetimer = null;
                CloseIsPossible = true;
                this.Close();
            }
        }
    }
}
