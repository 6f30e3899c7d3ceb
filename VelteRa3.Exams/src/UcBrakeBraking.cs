/*
 * Overlay that offers a braking start for about 3.5 s. Input arrives as a Key placed in Tag, which
 * a timer polls. Space starts drv.Braking. Any other key, the countdown running out, or the
 * driver's BrakingFinished removes the overlay and stops the driver. go must be called each time
 * the overlay is shown, to reset state and start polling.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Visual;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using tt = System.Windows.Forms.Timer;

namespace VelteRa3.Exams
{
    public partial class UcBrakeBraking : UserControl
    {
        public UcBrakeBraking(IBrakeTesterDriver drv)
        {
            InitializeComponent();
            this.drv = drv;
            this.drv.BrakingFinished += new BrakingFinishedEventHandler(drv_BrakingFinished);
            this.tagTimer = new tt();
            this.tagTimer.Interval = 500;
            this.tagTimer.Tick += new EventHandler(this.tagTimer_Tick);
        }

        IBrakeTesterDriver drv;

        tt tagTimer;
        int closeTick;
        bool folyamatban;

        public void go()
        {
            folyamatban = false;
            this.closeTick = App.TickCount + 3500;
            tbCsuszas.Text = "BEFÉKEZÉS INDÍTHATÓ";
            tbCsuszas.Margin = new Thickness(30, 30, 30, 0);
            gIcon.Visibility = Visibility.Visible;
            pbCsuszas.Visibility = Visibility.Hidden;
            pbCsuszas.Value = 1;
            tagTimer.Interval = 500;
            tagTimer.Start();
        }

        void drv_BrakingFinished(object sender, EventArgs e)
        {
            // The driver is shared with the measurement's own braking phase: only a braking this
            // view started (while it is shown) closes it.
            if (Parent != null)
                exit();
        }

        void tagTimer_Tick(object sender, EventArgs e)
        {
            // An interval of 500 marks the first tick. A Space already waiting in Tag is dropped,
            // so only a later press starts braking, and polling then speeds up to every 20 ticks.
            if (tagTimer.Interval == 500)
            {
                if (Tag != null && Tag is Key && (Key)Tag == Key.Space)
                {
                    Tag = null; // space gombos indítás
                }
                pbCsuszas.Visibility = Visibility.Visible;
                tagTimer.Interval = 20;
            }

            int m = App.TickCount;
            if (!folyamatban)
            {
                if (m >= closeTick)
                {
                    exit();
                    return;
                }
                // The remaining ticks are divided by 3000. At the first tick, 500 ticks in, the
                // bar shows 3000/3000 = 1, and it falls to 0 at the deadline.
                pbCsuszas.Value = (closeTick - m) / 3000d;
            }

            if (Tag != null)
            {
                if (Tag is Key)
                {
                    Key k = (Key)Tag;
                    // Once braking is running, any key aborts it through exit.
                    if (folyamatban)
                    {
                        exit();
                    }
                    else
                    {
                        if (k == Key.Space)
                        {
                            folyamatban = true;
                            gIcon.Visibility = Visibility.Hidden;
                            pbCsuszas.Value = 0;
                            pbCsuszas.Visibility = Visibility.Hidden;
                            tbCsuszas.Text = "BEFÉKEZÉS FOLYAMATBAN";
                            tbCsuszas.Margin = new Thickness(30, 150, 30, 0);
                            drv.Braking();
                        }
                        else
                            exit();
                    }
                }
                Tag = null;
            }
        }

        void exit()
        {
            // Stop is sent on every close, including after a normal finish.
            drv.Stop();
            tagTimer.Stop();
            (Parent as Grid).Children.Remove(this);
        }
    }
}
