/*
 * Provides the shared frame of an exam: a modal ExamWindow with its button bar and panel stack, a
 * device list and a phase list, all bound to one Vehicle. The constructor tags the vehicle with
 * temporary data and wires the Escape key and the bar's buttons. Start then brackets the derived
 * phases with Abort and Finish, builds one button per phase, starts connecting devices and blocks
 * in ShowDialog. Escape, Abort and Finish go through ClosingAsync, which disconnects devices,
 * closes the window and removes the temporary data; the closing flag keeps Start from repeating
 * that cleanup after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldaTo;
using EldaTo.Devices;
using EldaTo.Toolbox;
using EldaTo.Log;
using VelteRa.Common;
using VelteRa.Exams.Visual;

namespace VelteRa.Exams
{
    public abstract class Exam : IDisposable
    {
        protected IExamWindow window;
        protected ButtonBar buttons;
        protected StackPanel panels;
        /// <summary>
        /// The window's BindingList is built over this same list object, which FillDeviceList fills
        /// in place.
        /// </summary>
        protected List<Device> devices = new List<Device>();
        /// <summary>
        /// Filled by derived exams before Start, which then puts Abort first and Finish last.
        /// </summary>
        protected List<Phase> phases = new List<Phase>();
        /// <summary>
        /// Set once a closing path has begun, so Start and ClosingAsync do not both disconnect
        /// devices and clean up the vehicle.
        /// </summary>
        private bool closing;
        public Vehicle Vehicle { get; protected set; }
        public ExamResult Result { get; protected set; }
        public Exam(Vehicle vehicle)
        {
            Vehicle = vehicle;
            // Throws ArgumentNullException for a null vehicle before any window is created.
            PrepareVehicle(Vehicle);
            window = new ExamWindow()
            {
                Devices = new System.ComponentModel.BindingList<Device>(devices)
            };
            // Failure to set the owner is ignored, e.g. when there is no current Application; the
            // dialog then opens without an owner.
            try { ((ExamWindow)window).Owner = Application.Current.MainWindow; } catch { }
            buttons = window.ButtonBar;
            panels = window.Panels;
            window.KeyPress += Window_KeyPress;
            buttons.ButtonPressed += Buttons_ButtonPress;
        }
        public void Start()
        {
            // Abort at index 0 and Finish at the end frame the derived phases; ControlledExam
            // relies on this when it picks phases[1].
            phases.Insert(0, new Abort()); phases.Add(new Finish(this));
            foreach (Phase phase in phases)
            {
                buttons.AddButton(new BarButton(phase.Icon, phase.Caption, phase));
            }
            // More than two entries means at least one derived phase; scrolling is then enabled
            // and the first derived phase selected.
            if (phases.Count > 2)
            {
                buttons.IsScrollEnabled = true;
                buttons.SelectedButton = buttons.GetButtonByIndex(1);
            }
            SetButtonStates();
            // Not awaited, so devices connect while the dialog is already showing.
            ConnectDevicesAsync();
            window.ShowDialog();
            // If ClosingAsync did not run, devices are disconnected here without waiting, and the
            // temporary vehicle data is removed.
            if (!closing)
            {
                closing = true;
                _ = DisconnectDevicesAsync();
                CleanupVehicle(Vehicle);
            }
        }
        public virtual void Dispose()
        {

        }
        public void Message(string message)
        {
            string messageToShow = message;

            window.Message(messageToShow);
        }
        public static Type[] GetRequiredInterfaces(Vehicle vehicle = null)
        {
            return new Type[0];
        }
        public static Type[] GetRequiredInterfaces(Type examType, Vehicle vehicle = null)
        {
            if (examType == null || !typeof(Exam).IsAssignableFrom(examType)) throw new ArgumentException("An Exam descendant must be given.", nameof(examType));

            // Walks from examType up through its Exam ancestors and invokes the first public
            // static GetRequiredInterfaces(Vehicle) declared on one of them, so an exam declaring
            // its own replaces its bases' list and one that does not gets the nearest ancestor's;
            // a null result becomes an empty array.
            for (Type current = examType; current != null && typeof(Exam).IsAssignableFrom(current); current = current.BaseType)
            {
                MethodInfo method = current.GetMethod(nameof(GetRequiredInterfaces), BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly, null, new Type[] { typeof(Vehicle) }, null);
                if (method != null)
                {
                    // Errors thrown inside the invoked method are rethrown as themselves with
                    // their original stack instead of wrapped in TargetInvocationException.
                    try { return (Type[])(method.Invoke(null, new object[] { vehicle }) ?? new Type[0]); }
                    catch (TargetInvocationException tie) when (tie.InnerException != null) { ExceptionDispatchInfo.Capture(tie.InnerException).Throw(); throw; }
                }
            }
            return new Type[0];
        }
        protected virtual void SetButtonStates()
        {
            foreach (BarButton button in buttons.Buttons)
            {
                if (button.Tag is Phase)
                {
                    button.IsActive = ((Phase)button.Tag).IsStartable;
                }
            }
        }
        protected void AddPanel(object panel)
        {
            if (panel != null && panel is UserControl)
            {
                this.panels.Children.Add(panel as UserControl);
                // Only the first panel stays visible; later ones start hidden until ShowPanel
                // selects them.
                if (this.panels.Children.Count > 1) (panel as UserControl).Visibility = Visibility.Hidden;
            }
        }
        protected async Task ConnectDevicesAsync()
        {
            // Connects all devices concurrently and completes once every ConnectAsync has; with an
            // empty list it completes at once.
            await Task.WhenAll(devices.Select(async dev => await dev.ConnectAsync()));
        }
        protected async Task DisconnectDevicesAsync()
        {
            await Task.WhenAll(devices.Select(async dev => await dev.DisconnectAsync()));
        }
        protected Phase GetPhaseByButton(BarButton button)
        {
            if (button == null)
                return null;
            else
                return button.Tag as Phase;
        }
        protected async Task ClosingAsync(bool abort = false)
        {
            // Set before any await, so if ShowDialog returns meanwhile Start skips its own
            // cleanup; devices are fully disconnected before the window closes. abort discards
            // Result, otherwise Result is left as set.
            closing = true;
            await DisconnectDevicesAsync();
            if (abort)
            {
                Result = null;
            }
            window.Close();
            CleanupVehicle(Vehicle);
        }
        protected void FillDeviceList(params object[] devices)
        {
            if (this.devices == null) this.devices = new List<Device>();
            // Only an empty list can be filled; null and repeated devices are skipped, and an
            // argument that is not a Device fails the cast in foreach.
            if (this.devices.Count > 0) throw new Exception("Cannot initialize new device list if the list is not empty.");
            foreach (Device thisDevice in devices)
            {
                if (thisDevice != null && !this.devices.Contains(thisDevice))
                {
                    this.devices.Add(thisDevice);
                }
            }
        }
        void PrepareVehicle(Vehicle vehicle)
        {
            if (vehicle == null) throw new ArgumentNullException(nameof(vehicle), "There must be a vehicle in every exam!");
            // Paired with CutTempData in CleanupVehicle, which Start or ClosingAsync calls when
            // the exam ends.
            vehicle.AddTempData();
        }
        void CleanupVehicle(Vehicle vehicle)
        {
            if (vehicle == null) throw new ArgumentNullException(nameof(vehicle), "There must be a vehicle in every exam!");
            vehicle.CutTempData();
        }
        private async void Window_KeyPress(object sender, KeyEventArgs e)
        {
            // Escape closes the exam as aborted, the same as the Abort button.
            if (e.Key == Key.Escape)
            {
                await ClosingAsync(true);
            }
        }
        private async void Buttons_ButtonPress(object sender, EventArgs e)
        {
            var button = sender as BarButton;
            // Only Abort and Finish are handled here; ControlledExam's handler reacts to the other
            // buttons. Finish keeps Result, Abort clears it.
            switch (GetPhaseByButton(button))
            {
                case Abort _:
                    await ClosingAsync(true);
                    break;
                case Finish _:

                    await ClosingAsync(false);
                    break;
            }
        }
    }
}
