/*
 * Runs a side-slip measurement on the track tester. Prepare configures and enables the track
 * driver, then queues one OldalCsuszas phase per axle. Each data packet from the driver is posted
 * to the synchronization context, where it drives the active phase and turns the rig's hardware
 * buttons into keyboard presses. SaveAndQuit and Escape both disable the driver before handing
 * over to the base class. SaveAndQuit writes the per-axle wheel alignment values only if some axle
 * was measured.
 */
using System;
using System.Xml;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using System.Threading;
using System.Windows.Input;

namespace VelteRa3.Exams
{
    public class FutomuMeresVezerlo : MeresVezerlo
    {

        protected ITrackTesterDriver trackDrv = new PveTrackTesterDriver();

        public FutomuMeresVezerlo(XmlDocument munkalap, XmlDocument konfig, XmlDocument szotar)
            : base(munkalap, konfig, szotar)
        { }

        protected override void Prepare()
        {
            base.Prepare();
            // The plate length is stored on the vehicle before any phase is created, so the phases
            // can read it from jarmu.
            jarmu.csuszolapHossz = konfig.GetValueAsInt32("KONFIG/LOKALIS/MERES/VIZSGASOR/OLDALCSUSZASMERO/LAPHOSSZ/@ERTEK");
            trackDrv.Config = konfig.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/OLDALCSUSZASMERO");
            // The handler is subscribed before Enable so that no early packet is missed.
            trackDrv.TrackDataReceived += new TrackDataReceivedEventHandler(trackDrv_TrackDataReceived);
            trackDrv.Enable();
            foreach (Tengely tengely in jarmu.tengelyek.Values)
            {
                AddMeresiFazis(new OldalCsuszas(trackDrv, rfDrv, jarmu, tengely));
            }
        }

        void trackDrv_TrackDataReceived(object sender, TrackDataReceivedEventArgs e)
        {
            // The work is wrapped and posted to Context, so the phase logic and the key injection
            // run asynchronously on that context rather than in the driver's callback.
            SendOrPostCallback method = o =>
                {
                    try
                    {
                        // A failure in the phase is logged and does not stop the button handling
                        // below.
                        aktivFazis.Vezerles(e.TrackData);
                    }
                    catch (Exception ex)
                    {
                        EldaTo.Log.Log.Add(ex);
                    }

                    // Packets without DinData skip button handling.
                    if (e.TrackData.DinData != null)
                    {
                        // Key.System means no key. A key is raised only when a button changes from
                        // released to pressed. The released flags start false, so a button already
                        // held at the first packet gives no key until it has been let go once. If
                        // several buttons are newly pressed in one packet, Start/Stop overrides
                        // Next, which overrides Back.
                        Key key = Key.System;
                        if (e.TrackData.DinData.ButtonBackPressed)
                        {
                            if (ButtonBackReleased)
                            {
                                ButtonBackReleased = false;
                                key = Key.Left;
                            }
                        }
                        else
                        {
                            ButtonBackReleased = true;
                        }

                        if (e.TrackData.DinData.ButtonNextPressed)
                        {
                            if (ButtonNextReleased)
                            {
                                ButtonNextReleased = false;
                                key = Key.Right;
                            }
                        }
                        else
                        {
                            ButtonNextReleased = true;
                        }

                        if (e.TrackData.DinData.ButtonStartStopPressed)
                        {
                            if (ButtonStartStopReleased)
                            {
                                ButtonStartStopReleased = false;
                                key = Key.Space;
                            }
                        }
                        else
                        {
                            ButtonStartStopReleased = true;
                        }
                        // The key is injected as a PreviewKeyDown through the WPF InputManager,
                        // and only when a presentation source is active.
                        if (key != Key.System && Keyboard.PrimaryDevice.ActiveSource != null)
                        {
                            var e1 = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key);
                            e1.RoutedEvent = Keyboard.PreviewKeyDownEvent;
                            InputManager.Current.ProcessInput(e1);
                        }
                    }

                };
            Context.Post(method, e);
        }

        /// <summary>
        /// These remember whether each button was seen released in the last packet, for the edge
        /// detection above.
        /// </summary>
        private bool ButtonBackReleased;
        private bool ButtonNextReleased;
        private bool ButtonStartStopReleased;

        protected override void Escape()
        {
            trackDrv.Disable();
            base.Escape();
        }

        protected override void SaveAndQuit()
        {
            // The driver is disabled first so that no more packets reach the phases while the
            // worksheet is written.
            trackDrv.Disable();
            bool adatRogzitendo = false;

            foreach (Tengely tengely in jarmu.tengelyek.Values)
            {
                if (tengely.kerekOsszetartasMegmerve)
                {
                    adatRogzitendo = true;
                }
            }

            if (adatRogzitendo)
            {

                // Unlike the diagnostic controllers, this record always gets a full date-time KELT
                // and a fixed MERES_TIPUS.
                XmlElement eMeres = XmlUtil.AddElement(munkalap.DocumentElement, "VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/FUTOMU/MERES");
                XmlUtil.AddAttribute(eMeres, "MERES_TIPUS", "Nem hatósági");
                XmlUtil.AddAttribute(eMeres, "KELT", DateTime.Now.ToString(@"yyyy-MM-ddTHH:mm:ss"));

                foreach (Tengely tengely in jarmu.tengelyek.Values)
                {

                    if (tengely.kerekOsszetartasMegmerve)
                    {
                        XmlElement eTengely = XmlUtil.AddElement(eMeres, "TENGELY");
                        XmlUtil.AddAttribute(eTengely, "JELZES", tengely.jelzes.ToString());
                        // The decimal comma is replaced with ".", so a value such as 1,5 is
                        // written as "1.5".
                        XmlUtil.AddAttribute(eTengely, "MERT", tengely.kerekOsszetartas.ToString().Replace(',', '.'));
                    }
                }
            }
            else
            {
                // If no axle was measured, the worksheet is cleared and nothing is added.
                munkalap = null;
            }
            base.SaveAndQuit();
        }
    }
}
