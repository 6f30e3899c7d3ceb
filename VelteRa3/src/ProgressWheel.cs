/*
 * Shows a spinning progress wheel window on its own STA thread while the caller keeps working, and
 * closes it when the ProgressWheel is disposed. The constructors call Show, which starts a worker
 * thread. That thread builds the window and a Windows Forms timer, then runs a dispatcher loop.
 * Each timer tick rotates the wheel, copies any new text into the window and turns Escape into an
 * abort when that is allowed. Dispose calls Hide, which raises stopFlag and waits for the tick
 * handler to close everything. All state is static, so a new wheel aborts the thread of the
 * previous one.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace VelteRa3
{
	// The ProgressWheel class
	public class ProgressWheel : IDisposable
	{
		static System.Threading.Thread thread = null;
		static System.Windows.Forms.Timer timer;
		static WinProgressWheel win;
        static bool stopFlag;
        static string text;
		static bool aborted = false;
        static double angle;
        static int stepCount;
        static bool abortable;

        // Constructors

        public ProgressWheel()
        {
            // The thread starts before abortable and the text are set; each tick rereads these
            // static fields, so the values take effect on a later tick.
            Show();
            abortable = false;
            SetText( "" );
        }

        public ProgressWheel( string Text )
        {
            Show();
            abortable = false;
            SetText( Text );
        }

        public ProgressWheel( string Text, bool _abortable )
        {
            Show();
            abortable = _abortable;
            SetText( Text );
        }

        // Public methods
        public void SetText( string Text )
        {
            text = Text;
        }

        public bool GetAborted()
        {
            return aborted;
        }

        public void Dispose()
        {
            Hide();
        }

        // Private methods
        static void Show()
        {
            if ( thread != null ) thread.Abort(); // Just in case
            thread = new System.Threading.Thread( worker );
            // WPF windows must be created on an STA thread.
            thread.SetApartmentState( System.Threading.ApartmentState.STA );
            // The flags are cleared before the thread starts, so a stop or abort left over from an
            // earlier wheel does not close the new window.
            aborted = false;
            stopFlag = false;
            thread.Start();
        }

        static void Hide()
        {
            stopFlag = true;
            int End = App.TickCount + 1000;
            // The first sleep gives the 10 ms timer time to see stopFlag before polling begins.
            System.Threading.Thread.Sleep( 100 );
            // Polls every 10 ms until the thread stops or App.TickCount passes the deadline, and
            // aborts the thread if it is still running after that.
            while ( thread.ThreadState != System.Threading.ThreadState.Stopped && App.TickCount < End )
            {
                System.Threading.Thread.Sleep( 10 );
            }
            if ( thread.ThreadState != System.Threading.ThreadState.Stopped ) thread.Abort();
        }

        static void worker()
        {
            angle = 0d;
            stepCount = 0;
            // The window and timer are created on this thread, so the timer's ticks run here and
            // can touch the window directly.
            win = new WinProgressWheel();
            win.Show();
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 10;
            timer.Tick += timer_Tick;
            timer.Start();
            // This blocks and pumps messages until the tick handler calls InvokeShutdown, and then
            // the thread ends.
            System.Windows.Threading.Dispatcher.Run();
        }

        static void timer_Tick( object sender, EventArgs e )
        {
            // Every fifth tick turns the wheel 30 degrees, so a full turn takes 12 steps; 330 plus
            // 30 wraps back to 0.
            if ( ( ++stepCount ) == 5 ) // Wheel
            {
                stepCount = 0;
                RotateTransform rt = new RotateTransform( angle );
                win.gWheel.RenderTransform = rt;
                angle = angle + 30;
                if ( angle == 360 ) angle = 0;
            }
            // Relayout happens only when the text has changed. Empty text collapses the text
            // border.
            if ( text != win.tbText.Text ) // Text
            {
                win.tbText.Text = text;
                if ( text == "" ) win.bText.Visibility = Visibility.Collapsed;
                else win.bText.Visibility = Visibility.Visible;
                win.UpdateLayout(); // calls instantly
                // For example, a screen 1920 wide and a window 400 wide give Left = 960 - 200 =
                // 760.
                double w2 = SystemParameters.PrimaryScreenWidth;
                double p2 = win.ActualWidth;// calls after UpdateLayout()
                win.Left = ( w2 / 2 ) - ( p2 / 2 );
            }
            // Escape sets the window flag, but it counts only when the wheel was created as
            // abortable.
            if ( abortable && win.abortMethod ) // ESC -> Abort
            {
                aborted = true;
                stopFlag = true;
            }
            // Shutting down the dispatcher lets Dispatcher.Run return, so the thread stops, which
            // is what Hide waits for.
            if ( stopFlag ) // Close
            {
                timer.Stop();
                timer.Dispose();
                win.Close();
                System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeShutdown();
            }
        }
    }
}
