/*
 * Calibration window for an RF driver that reads either pedal force in N or air pressure in bar. A
 * WinForms timer polls the driver every 100 ms. Each tick shows the raw value, offset,
 * offset-corrected value, multiplier and scaled value, and pushes the raw reading into a rolling
 * buffer of the last 20 samples. Switching mode changes which input the driver powers and clears
 * the buffer. The compute button turns the averaged buffer and a typed load into a new multiplier,
 * and the manual button writes a typed multiplier directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using EldaTo.Hardware;
using EldaTo.Hardware.Drivers;


namespace VelteRa3
{
    public partial class WinKalibralasRadios : Window
    {
        /// <summary>
        /// Enabled in the constructor and disabled in Window_Closing after the timer is stopped, so
        /// no tick reads a disabled driver.
        /// </summary>
        private RFDriver drv = new RFDriver();

        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Length of the rolling sample buffer and the maximum of the buffering progress bar;
        /// btnSzorzoSzamitas_Click refuses to compute until exactly this many samples are held.
        /// </summary>
        private int valueStackSize = 20;

        private List<double> values = new List<double>();

        /// <summary>
        /// Offset of the active input, refreshed every tick; btnSzorzoSzamitas_Click subtracts it
        /// from the buffer average.
        /// </summary>
        private double nulla;
        /// <summary>
        /// Last raw reading; if neither mode is checked it keeps its old value and is pushed into
        /// the buffer again.
        /// </summary>
        private double value;
        private double szorzo = 1.0;

        public WinKalibralasRadios()
        {
            InitializeComponent();
            pbPuffereles.Maximum = (double)valueStackSize;

            drv.Enable();
            drv.ActiveAirPressureMeterID = 1;

            // Called directly with null arguments so the window starts in pedal mode: air pressure
            // off, pedal power on, scale 0–1000 N.
            rbPedal_Checked(this, null);

            timer.Interval = 100;
            timer.Tick += new System.EventHandler(timer_Tick);
            timer.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer.Stop();
            timer.Dispose();
            drv.Disable();
            System.Threading.Thread.Sleep(200);
        }

        private void cbNyomastavadoSoszam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box's zero-based index becomes the meter ID, e.g. the third item selects
            // ID 2; the byte parse goes through the index's text.
            drv.ActiveAirPressureMeterID = byte.Parse(cbNyomastavadoSoszam.SelectedIndex.ToString());
        }

        private void rbPedal_Checked(object sender, RoutedEventArgs e)
        {
            drv.DisableAirPressure();
            drv.EnablePedalPower();

            // Guards against the combo box field not being assigned yet when this handler runs.
            if (cbNyomastavadoSoszam != null)
            {
                cbNyomastavadoSoszam.IsEnabled = false;
            }

            // Dropping old samples keeps readings from the other input out of the average; at 100
            // ms per tick the buffer refills in about 2 s.
            values.Clear();

            lBarMax.Content = "1000";
            pbErtek.Maximum = 1000.0;

            lTerhelesMertekegyseg.Content = "N";
        }

        private void rbNyomas_Checked(object sender, RoutedEventArgs e)
        {
            drv.DisablePedalPower();
            drv.EnableAirPressure();

            if (cbNyomastavadoSoszam != null)
            {
                cbNyomastavadoSoszam.IsEnabled = true;
            }
            // Re-applies the selected meter, since pedal mode does not keep it in sync.
            drv.ActiveAirPressureMeterID = byte.Parse(cbNyomastavadoSoszam.SelectedIndex.ToString());

            values.Clear();

            lBarMax.Content = "10";
            pbErtek.Maximum = 10.0;

            lTerhelesMertekegyseg.Content = "bar";
        }

        private void btnSzorzoSzamitas_Click(object sender, RoutedEventArgs e)
        {
            // A partly filled buffer, e.g. just after a mode switch, makes the click do nothing.
            if (values.Count != valueStackSize)
            {
                return;
            }

            double ter = 0;
            try
            {
                ter = double.Parse(tbTerheles.Text);
            }
            catch
            {
                // An unparsable load value silently cancels the calculation.
                return;
            }

            double tarolt = 0;
            // Average raw reading minus offset, e.g. average 520 with offset 20 gives 500; a load
            // of 1000 N then gives multiplier 1000 / 500 = 2.0.
            for (int i = 0; i < valueStackSize; i++)
            {
                tarolt += values[i];
            }
            tarolt /= valueStackSize;
            tarolt -= nulla;

            double ujszorzo = ter / tarolt;

            // Pedal mode writes the pedal multiplier; otherwise the air pressure multiplier of the
            // currently active meter ID is written.
            if (rbPedal.IsChecked == true && rbPedal.IsChecked == true)
            {
                drv.SetPedalPowerMultiplier((float)ujszorzo);
            }
            else
            {
                drv.SetAirPressureMultiplier((float)ujszorzo, drv.ActiveAirPressureMeterID);
            }
        }

        /// <summary>
        /// Writes a typed multiplier straight to the driver, without needing a full buffer.
        /// </summary>
        private void btnKeziSzorzoBeiras_Click(object sender, RoutedEventArgs e)
        {
            double ujszorzo = 0;
            try
            {
                ujszorzo = double.Parse(tbSzorzo.Text);
            }
            catch
            {
                return;
            }

            if (rbPedal.IsChecked == true && rbPedal.IsChecked == true)
            {
                drv.SetPedalPowerMultiplier((float)ujszorzo);
            }
            else
            {
                drv.SetAirPressureMultiplier((float)ujszorzo, drv.ActiveAirPressureMeterID);
            }
        }

        private void btnBezar_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and reports true to the
            // caller.
            this.DialogResult = true;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (rbPedal.IsChecked == true && rbPedal.IsChecked == true)
            {
                nulla = drv.PedalPowerOffset;
                szorzo = drv.PedalPowerMultiplier;
                value = drv.PedalPowerRaw;

                lAnalog.Content = value;
                lNulla.Content = nulla;
                lNullazott.Content = drv.PedalPowerRaw - nulla;
                lSzorzo.Content = szorzo;
                lFelszorzott.Content = drv.PedalPower;
                pbErtek.Value = drv.PedalPower;
            }

            if (rbNyomas.IsChecked == true && rbNyomas.IsChecked == true)
            {
                nulla = drv.AirPressureOffset;
                szorzo = drv.AirPressureMultiplier;
                value = drv.AirPressureRaw;

                lAnalog.Content = value;
                lNulla.Content = nulla;
                lNullazott.Content = drv.AirPressureRaw - nulla;
                lSzorzo.Content = szorzo;
                lFelszorzott.Content = drv.AirPressure;
                pbErtek.Value = drv.AirPressure;
            }

            // Removes the oldest samples until there is room for one more, so after the Add the
            // buffer holds 1 to 20 values; at 20, index 0 is dropped and the count stays 20.
            while (values.Count >= valueStackSize)
            {
                values.RemoveAt(0);
            }
            values.Add(value);

            // The progress bar tracks filling and is hidden once the buffer is full, i.e. when the
            // compute button can work.
            if (values.Count < valueStackSize)
            {
                pbPuffereles.Value = (double)values.Count;

                if (pbPuffereles.Visibility != System.Windows.Visibility.Visible)
                {
                    pbPuffereles.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (pbPuffereles.Visibility != System.Windows.Visibility.Hidden)
                {
                    pbPuffereles.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
    }
}
