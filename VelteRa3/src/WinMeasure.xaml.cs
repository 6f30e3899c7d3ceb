/*
 * Runs one exam's Measure on the worksheet, config and szotar documents and stores the output in
 * ResultXml. A DelphiExam is measured on its own thread while a 100 ms timer waits for that thread
 * to stop. Any other exam is measured directly in the Loaded handler. Closing is cancelled until
 * CloseIsPossible is set, so the window stays open while measuring.
 */
using System;
using System.Windows;
using VelteRa3.Exams;
using EldaTo.Xml;
using System.Threading;
using System.ComponentModel;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinMeasure.xaml
    /// </summary>
    public partial class WinMeasure : Window
    {

        private delegate XmlExtendedDocument MeasureDelegate(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar);
        private IExam MeasureExam;
        private XmlExtendedDocument workSheet;
        private XmlExtendedDocument config;
        private XmlExtendedDocument szotar;
        private SynchronizationContext context;
        private System.Windows.Forms.Timer closetimer;
        private bool CloseIsPossible;

        private MeasureDelegate MesDel;
        private Thread MeasureThread;

        public XmlExtendedDocument ResultXml { get; private set; }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="MeasureExam"></param>
        /// <param name="workSheet"></param>
        /// <param name="config"></param>
        /// <param name="szotar"></param>
        public WinMeasure(IExam MeasureExam, XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            this.MeasureExam = MeasureExam;
            ResultXml = null;
            this.workSheet = workSheet;
            this.config = config;
            this.szotar = szotar;
            // The context is captured on the creating thread so that MeasureCallback can run its
            // work there through Send.
            this.context = SynchronizationContext.Current;
            this.InitializeComponent();
        }

        private void WinMeasure_Closing(object sender, CancelEventArgs e)
        {
            // CloseIsPossible is set only after measuring ends; until then every close attempt is
            // cancelled.
            if (!CloseIsPossible)
            {
                e.Cancel = true;
            }
        }


        /// <summary>
        /// Calls EndInvoke and starts the close timer on the captured context.
        /// </summary>
        private void MeasureCallback(IAsyncResult AResult)
        {

            SendOrPostCallback cb = delegate
            {
                ResultXml = MesDel.EndInvoke(AResult);
                closetimer.Start();
            };

            context.Send(cb, null);
        }



        private void Execute()
        {
            // Runs on MeasureThread. The timer closes the window only after this thread has
            // stopped, so ResultXml is set by then.
            ResultXml = MeasureExam.Measure(workSheet, config, szotar);
        }

        /// <summary>
        /// Betöltéskor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinMeasure_Loaded(object sender, RoutedEventArgs e)
        {
            // Ticks arrive on the UI thread that started the timer, so closetimer_Tick can call
            // Close directly.
            closetimer = new System.Windows.Forms.Timer();
            closetimer.Interval = 100;
            closetimer.Tick += new EventHandler(closetimer_Tick);

            DelphiExam delphiexam = MeasureExam as DelphiExam;
            if (delphiexam != null)
            {
                MeasureThread = new Thread(Execute);
                MeasureThread.Name = "VelteRa3measureThread";
                MeasureThread.Start();
                closetimer.Start();
            }
            else
            {
                // Any exam other than DelphiExam runs on the UI thread, and the window closes
                // right away.
                ResultXml = MeasureExam.Measure(workSheet, config, szotar);
                CloseIsPossible = true;
                Close();
            }
        }

        void closetimer_Tick(object sender, EventArgs e)
        {
            // A null thread or a stopped worker ends the wait. The timer is stopped and released
            // before CloseIsPossible allows the close.
            if (MeasureThread == null || MeasureThread.ThreadState == ThreadState.Stopped)
            {
                closetimer.Stop();
                closetimer = null;
                CloseIsPossible = true;
                Close();
            }
        }
    }
}
