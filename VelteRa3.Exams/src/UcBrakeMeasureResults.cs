/*
 * Results view driven by keys placed in Tag and polled every 100 ticks. Up and Down scroll the
 * table by 100 units, Return, Escape or Space remove the view from its parent Grid, and other keys
 * are ignored.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using EldaTo.Visual;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using tt = System.Windows.Forms.Timer;

namespace VelteRa3.Exams
{
    public partial class UcBrakeMeasureResults : UserControl
    {
        public UcBrakeMeasureResults()
        {
            InitializeComponent();
            tagTimer = new tt();
            tagTimer.Interval = 100;
            tagTimer.Tick += new EventHandler(tagTimer_Tick);
            // Polling starts in the constructor, so keys are handled as soon as the view exists.
            tagTimer.Start();
        }

        tt tagTimer;

        void tagTimer_Tick(object sender, EventArgs e)
        {
            if (Tag != null)
            {
                if (Tag is Key)
                {
                    Key k = (Key)Tag;
                    switch (k)
                    {
                        case Key.Down:
                            svTable.ScrollToVerticalOffset(svTable.VerticalOffset + 100);
                            break;
                        case Key.Up:
                            svTable.ScrollToVerticalOffset(svTable.VerticalOffset - 100);
                            break;
                        case Key.Return:
                        case Key.Escape:
                        case Key.Space:
                            (Parent as Grid).Children.Remove(this);
                            break;
                    }
                }
                // Cleared after each poll, so a key acts only once whether or not it was handled.
                Tag = null;
            }
        }
    }
}
