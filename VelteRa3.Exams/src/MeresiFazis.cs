/*
 * Lifecycle of one measurement phase. Inditas and Megszakitas set the running or interrupted
 * status, and Befejezes marks the phase finished, runs Kiertekeles, then calls the host-supplied
 * Vege. Hosts wire the public Action fields and SaveAndQuit, and subclasses supply the panel, the
 * start check, sample handling and drawing.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using EldaTo.Xml;
using System;
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    public abstract class MeresiFazis
    {
        /// <summary>
        /// Standard gravity in m/s².
        /// </summary>
        protected const double g = 9.80665;

        public abstract void ResetPanel();
        public abstract bool Indithato(out MeresiFazis koztesFazis);
        public virtual UserControl Panel() => panel;

        public abstract void Vezerles(Object data);
        public abstract void Rajzolas();

        public virtual void Inditas() => Statusz = MeresiFazisStatusz.Fut;
        public virtual void Megszakitas() => Statusz = MeresiFazisStatusz.Megszakadt;
        protected virtual void Befejezes()
        {
            Statusz = MeresiFazisStatusz.Lefutott;
            Kiertekeles();
            Vege();
        }
        protected virtual void Kiertekeles() { }

        /// <summary>
        /// Raises SaveAndQuit only when a handler is attached.
        /// </summary>
        protected void Save() { if (SaveAndQuit != null) SaveAndQuit(this, new EventArgs()); }

        public event EventHandler SaveAndQuit;

        public String ID = "";

        public LeptetesiMod Leptetes;
        public Action Vege;
        public Action Exponalas;
        public Action<String> Uzenet;
        public Action<UserControl> Result;
        public MeresiFazisStatusz Statusz;

        protected UserControl panel;
        protected Jarmu jarmu;
    }
}
