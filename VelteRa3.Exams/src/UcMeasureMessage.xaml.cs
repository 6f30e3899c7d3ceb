/*
 * Shows queued messages one at a time: each slides in, stays for its own duration, then slides
 * out. AddMessage queues a message, ShowNext displays the head and starts the timer, the timer
 * tick starts the slip-out, and SlipOut_Completed shows the next one. The idle flag is the shared
 * state that keeps messages from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using System.Timers;

using EldaTo.Toolbox;
using EldaTo.Visual;
using EldaTo.Log;

using WinForms = System.Windows.Forms;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for UcMeasureMessage.xaml
    /// </summary>
    public partial class UcMeasureMessage : UserControl
    {
        Storyboard slipIn;        
        Storyboard slipOut;

        /// <summary>
        /// Works as a first-in, first-out queue: messages are appended at the end and taken from
        /// index 0.
        /// </summary>
        List<Message> waitingMessages = new List<Message>();
        WinForms.Timer timer = new WinForms.Timer();
        double defaultShowDuration = 3.0;
        /// <summary>
        /// Set to false by ShowNext and back to true only in SlipOut_Completed, so messages added
        /// in between just wait in the queue.
        /// </summary>
        bool idle = true;

        #region [UcMeasureMessage belépési pont]
        /// <summary>
        /// Az ablak inicializálása
        /// </summary>
        public UcMeasureMessage()
        {
            InitializeComponent();
            
            // Animációk             
            this.slipIn = this.FindResource("SlipIn") as Storyboard;
            this.slipOut = this.FindResource("SlipOut") as Storyboard;

            timer.Tick += new EventHandler(timer_Tick);
        }

        // Eltűnés
        void timer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes it tick only once per message before the slip-out
            // starts.
            timer.Stop();
            slipOut.Begin();
        }

        public void AddMessage(string message, double durationInSeconds)
        {
            // Converts seconds to whole milliseconds for the timer interval; for example, the
            // default 3.0 gives 3000.
            this.waitingMessages.Add(new Message(message, Convert.ToInt32(durationInSeconds * 1000.0)));
            if (idle) ShowNext();
        }


        public void AddMessage(string message)
        {
            AddMessage(message, defaultShowDuration);
        }

        void ShowNext()
        {
            // With an empty queue, idle stays true, so the next AddMessage shows its message at
            // once.
            if (waitingMessages.Count > 0)
            {
                idle = false;
                tbMessage.Text = waitingMessages[0].Text;
                timer.Interval = waitingMessages[0].ShowDuration;
                waitingMessages.RemoveAt(0);
                timer.Start();
                slipIn.Begin();
            }
        }

        /// <summary>
        /// Marks the control idle before calling ShowNext, because ShowNext does not check the flag
        /// and AddMessage only starts a display while idle.
        /// </summary>
        private void SlipOut_Completed(object sender, EventArgs e)
        {
            idle = true;
            ShowNext();
        }
        #endregion
    }

    public class Message
    {

        public string Text;
        public int ShowDuration;
        string message;
        int defaultShowDuration;

        public Message(string Text, int ShowDuration)
        {
            this.Text = Text;
            this.ShowDuration = ShowDuration;
        }
    }
}
