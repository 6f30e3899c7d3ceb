/*
 * Drives a scale window that either measures per-axle loads or, when nullazas is set, records zero
 * readings of both sides. mertFazis moves from Megszakitas to TengelyTerheles or Nullazas and then
 * to Befejezes through btnNext_Click and btnBack_Click. btnAction_Click toggles meresFolyamatban
 * and runs fazisStart or fazisStop. leptetes arms a one-second timer whose tick replays those
 * clicks, so the window advances by itself. Driver callbacks, posted to the UI thread, fill
 * 1000-slot sample stacks; when a phase completes they call btnAction_Click, and fazisStop
 * averages the last 500 samples. At Befejezes the loads go into resultXML or the zero values into
 * an ini file.
 */
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using EldaTo.Xml;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelteRa3.Exams
{
	public partial class WinWeight : Window
	{
		/// <summary>
		/// Captured in the constructor, so the window must be built on the UI thread; every driver
		/// callback posts its work through it, so fields and controls are touched only there.
		/// </summary>
		private SynchronizationContext Context;

		public XmlExtendedDocument resultXML = new XmlExtendedDocument();
		/// <summary>
		/// Set only by munkalapbaBeiras; Window_Closing nulls resultXML when it is false, so a
		/// caller sees a result only after a successful write.
		/// </summary>
		private bool resultXmlModified;

		/// <summary>
		/// stackSzamlalo is incremented before each write, so samples land in slots 1 to 999 and
		/// slot 0 is never filled; averaging reads only slots 500 to 999.
		/// </summary>
		private int[] tengelyTerhelesStack = new int[1000];
		private int[] tengelyTerhelesStackBal = new int[1000];
		private int[] tengelyTerhelesStackJobb = new int[1000];
		private int stackSzamlalo;

		/// <summary>
		/// Per-axle averages indexed by mertTengely; the ten slots match the ten Labels the
		/// constructor expects in wpSummary.
		/// </summary>
		private int[] tengelyTerheles = new int[10];
		private int[] tengelyTerhelesBal = new int[10];
		private int[] tengelyTerhelesJobb = new int[10];

		/// <summary>
		/// Stays 2 when the worksheet attribute can't be read or converted.
		/// </summary>
		private int tengelySzam = 2;

		/// <summary>
		/// Decremented per sample and reset to 20 once it drops to zero or below, so labels and
		/// drawing refresh on every 20th sample.
		/// </summary>
		private int rajzolasSzamlalo;

		private MeresiFazisTT mertFazis = MeresiFazisTT.Megszakitas;

		private IWeightTesterDriver drv;
		private IBrakeTesterDriver fekDrv;
		private RFDriver rfDrv;
		/// <summary>
		/// Tick count of the last RF press; the next data packet consumes it, counting it as a
		/// start/stop press only if it is under 500 ticks old.
		/// </summary>
		private int rfStartStopButtonPressed = 0;

		private System.Windows.Forms.Timer startTimer = new System.Windows.Forms.Timer();
		private bool meresFolyamatban;
		private int mertTengely = 0;
		private bool fazisMegmerve;
		private bool kellLeptetes;
		private bool ismetles;
		private bool leptetesInditasNelkul;

		private bool nullazas;

		private bool befekezesEngedelyezett = false;

		private Brush eredetiGombHatter;
		/// <summary>
		/// Set to 100 whenever the weight and brake drivers are swapped and decremented by each
		/// packet from either driver; start/stop presses are ignored until it reaches zero.
		/// </summary>
		int elsoAdatokVisszaszamlalo;

		public WinWeight(XmlExtendedDocument workSheet, bool nullazas)
		{
			InitializeComponent();

			Context = SynchronizationContext.Current;

			this.nullazas = nullazas;

			// In zeroing mode the worksheet is never read, so resultXML stays empty and all
			// summary labels are hidden.
			if(nullazas)
			{
				lWeightLeft.Content = "";
				lWeightRight.Content = "";
				lWeightAxle.Visibility = Visibility.Hidden;
				gAxleDrawing.Visibility = Visibility.Hidden;
				lAxleCaption.Visibility = Visibility.Hidden;
				tbWeightSum.Visibility = Visibility.Hidden;
			}
			else
			{
				resultXML.LoadXml(workSheet.OuterXml);

				try
				{
					tengelySzam = Convert.ToInt32(workSheet.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@TENGELYSZAM"));
				}
				catch
				{

				}
			}

			gAxle.Visibility = Visibility.Hidden;

			startTimer.Tick += startTimer_Tick;

			eredetiGombHatter = btnAction.Background;

			lDone.Visibility = Visibility.Hidden;

			// Hides summary labels from index tengelySzam upward; for example, with tengelySzam 3,
			// labels A to C stay visible.
			for(int i = 0; i < 10; i++)
			{
				if(i < tengelySzam && !nullazas)
				{
					tengelyTerhelesBal[i] = 0;
					tengelyTerhelesJobb[i] = 0;
					tengelyTerheles[i] = 0;
				}
				else
				{
					(wpSummary.Children[i] as Label).Visibility = Visibility.Hidden;
				}
			}

			mertTengely = 0;

			drv = new PveWeightTesterDriver();
			drv.Config = Config.ConfigProvider.Instance.Converted.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/TENGELYTERHELES_MERO");
			(drv as PveWeightTesterDriver).WeightDataReceived += drv_WeightDataReceived;
			drv.Enable();

			// Braking on the scale is allowed only when BEFEKEZES/@ERTEK starts with t in any
			// case.
			befekezesEngedelyezett = (drv.Config as XmlExtendedElement).GetAttributeValue("BEFEKEZES/@ERTEK").ToLower().StartsWith("t");

			gombFeliratok();

			// The brake driver is configured here but enabled only when a brake test starts from
			// the weight handler.
			fekDrv = new PveBrakeTesterDriver();

			fekDrv.Config = Config.ConfigProvider.Instance.Converted.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD");
			(fekDrv as PveBrakeTesterDriver).MechType
				= PveBrakeTesterDriver.MechTypes.PveLengesMero;

			fekDrv.BrakeDataReceived += fekDrv_BrakeDataReceived;
			fekDrv.BrakingFinished += fekDrv_BrakingFinished;

			try
			{
				// The RF remote is created only if this setting converts to true; any failure
				// leaves rfDrv null, which Window_Closing checks.
				if(Convert.ToBoolean(Config.ConfigProvider.Instance.Converted.SelectSingleNode("KONFIG/LOKALIS/GEP/TAVIRANYITO/HARMADIK_GENERACIOS/@ERTEK").Value))
				{
					rfDrv = new RFDriver();
					rfDrv.ButtonPressed += rfDrv_ButtonPressed;
					rfDrv.Enable();
				}
			}
			catch
			{

			}

			// One second later the tick calls btnNext_Click (Megszakitas to TengelyTerheles or
			// Nullazas) and then btnAction_Click, so measuring starts unattended.
			leptetes(false, false);
		}

		private void rfDrv_ButtonPressed(object sender, EldaTo.Hardware.Drivers.ButtonPressedEventArgs e)
		{
			rfStartStopButtonPressed = App.TickCount;
		}

		private void gombFeliratok()
		{
			switch(mertFazis)
			{
				case MeresiFazisTT.Megszakitas:
					lBtnBack.Content = "";
					btnAction.Content = "Megszakítás";
					if(nullazas)
						lBtnNext.Content = "Nullázás";
					else
						lBtnNext.Content = "Tengelyterhelés";
					break;
				case MeresiFazisTT.TengelyTerheles:
					lBtnBack.Content = "Megszakítás";
					btnAction.Content = "Tengelyterhelés";
					lBtnNext.Content = "Befejezés";
					break;
				case MeresiFazisTT.Nullazas:
					lBtnBack.Content = "Megszakítás";
					btnAction.Content = "Nullázás";
					lBtnNext.Content = "Befejezés";
					break;
				case MeresiFazisTT.Befejezes:
					if(nullazas)
						lBtnBack.Content = "Nullázás";
					else
						lBtnBack.Content = "Tengelyterhelés";

					btnAction.Content = "Befejezés";
					lBtnNext.Content = "";
					break;
			}

			// While measuring, both navigation buttons are disabled and the action button turns
			// red.
			if(meresFolyamatban)
			{
				btnBack.IsEnabled = false;
				btnNext.IsEnabled = false;
				btnAction.Background = new SolidColorBrush(Colors.Red);
			}
			else
			{
				btnBack.IsEnabled = true;
				btnNext.IsEnabled = true;
				btnAction.Background = eredetiGombHatter;
			}
		}

		/// <summary>
		/// ismetles true makes the tick skip the phase step, so the same phase runs again;
		/// inditasNelkul true makes it skip starting, so it only steps the phase.
		/// </summary>
		private void leptetes(bool ismetles, bool inditasNelkul)
		{
			this.ismetles = ismetles;
			this.leptetesInditasNelkul = inditasNelkul;

			startTimer.Interval = 1000;
			startTimer.Start();
		}

		/// <summary>
		/// Stopping first makes each leptetes call fire exactly once.
		/// </summary>
		private void startTimer_Tick(object sender, EventArgs e)
		{
			startTimer.Stop();
			if(!ismetles)
				btnNext_Click(this, new RoutedEventArgs());

			if(!leptetesInditasNelkul)
				btnAction_Click(this, new RoutedEventArgs());
		}

		private void fazisStart()
		{
			switch(mertFazis)
			{
				case MeresiFazisTT.Megszakitas:
					{
						resultXML = null;
						Close();
						break;
					}
				case MeresiFazisTT.Befejezes:
					{
						// The zero values of slot 0 are written to the ini beside the executable
						// only when both sides are non-zero; otherwise btnAction_Click is
						// scheduled again.
						if(nullazas)
						{
							// Kiirom a beallitasba
							if(tengelyTerhelesBal[0] != 0 && tengelyTerhelesJobb[0] != 0)
							{
								IniFile iniFile = new IniFile(System.IO.Path.ChangeExtension(System.Windows.Forms.Application.ExecutablePath, ".ini"));
								iniFile.WriteValue("Nullázás", "TengelyTerhelésBal", tengelyTerhelesBal[0]);
								iniFile.WriteValue("Nullázás", "TengelyTerhelésJobb", tengelyTerhelesJobb[0]);
								Close();
							}
							else
							{
								leptetes(true, false);
							}
						}
						else
						{
							// munkalapbaBeiras returns false if any axle average is zero, and the
							// window then stays open.
							if(munkalapbaBeiras())
								Close();
							else
								leptetes(true, false);
						}

						break;
					}
				case MeresiFazisTT.TengelyTerheles:
					{
						stackSzamlalo = 0;
						lDone.Visibility = Visibility.Hidden;
						gAxle.Visibility = Visibility.Visible;
						// Code point 65 plus the axle index gives the letter: axle 0 shows A, axle
						// 1 shows B.
						lAxle.Content = char.ConvertFromUtf32(mertTengely + 65);
						break;
					}
				case MeresiFazisTT.Nullazas:
					{
						stackSzamlalo = 0;
						lDone.Visibility = Visibility.Hidden;
						break;
					}
			}

			// Clearing this lets the data handler collect samples for the new phase.
			fazisMegmerve = false;
		}

		private void fazisStop()
		{
			// fazisMegmerve is set only by the data handler, so a manual stop before a phase
			// completes just hides gAxle and discards the samples.
			if(fazisMegmerve)
			{
				switch(mertFazis)
				{
					case MeresiFazisTT.Megszakitas:
						{
							resultXML = null;
							Close();
							break;
						}
					case MeresiFazisTT.TengelyTerheles:
						{
							lWeightLeft.Content = "0 kg";
							lWeightRight.Content = "0 kg";
							lWeightAxle.Content = "0 kg";

							rWeightLeft.Height = 2;
							rWeightRight.Height = 2;
							gAxle.Visibility = Visibility.Hidden;

							lAxle.Content = "";

							gAxleDrawing.Opacity = 0.2;

							int osszeg = 0;
							for(int i = 500; i < 1000; i++)
								osszeg += tengelyTerhelesStack[i];
							// Integer average of the last 500 samples; if each is 3000, the sum is
							// 1,500,000 and 1,500,000 / 500 gives 3000 kg.
							tengelyTerheles[mertTengely] = osszeg / 500;

							(wpSummary.Children[mertTengely] as Label).Content = char.ConvertFromUtf32(mertTengely + 65) + ": " + tengelyTerheles[mertTengely] + " kg";

							if(kellLeptetes)
							{
								// With tengelySzam 2, finishing axle 0 moves to axle 1 and re-runs
								// the phase; finishing axle 1 falls through to the total.
								if(mertTengely < tengelySzam - 1)
								{
									mertTengely++;
									leptetes(true, false);
								}
								else
								{
									bool vanTengelyTerheles = true;
									int ossz = 0;
									for(int i = 0; i < tengelySzam; i++)
									{
										if(tengelyTerheles[i] == 0)
											vanTengelyTerheles = false;
										else
											ossz += tengelyTerheles[i];
									}

									// The total is shown only when no axle average is zero.
									if(vanTengelyTerheles)
									{
										tbWeightSum.Text = "Jármű összsúly " + ossz + " kg";
									}

									// Moves on to Befejezes without starting, so writing waits for
									// a btnAction_Click.
									leptetes(false, true);
								}
							}
							break;
						}
					case MeresiFazisTT.Nullazas:
						{
							lWeightLeft.Content = "";
							lWeightRight.Content = "";

							gAxle.Visibility = Visibility.Visible;
							lAxle.Visibility = Visibility.Hidden;
							lAxleCaption.Visibility = Visibility.Hidden;

							lDone.Visibility = Visibility.Visible;

							int osszegBal = 0;
							int osszegJobb = 0;
							for(int i = 500; i < 1000; i++)
							{
								osszegBal += tengelyTerhelesStackBal[i];
								osszegJobb += tengelyTerhelesStackJobb[i];
							}
							// In zeroing mode mertTengely stays 0, so the values land in slot 0,
							// where fazisStart's Befejezes reads them.
							tengelyTerhelesBal[mertTengely] = osszegBal / 500;
							tengelyTerhelesJobb[mertTengely] = osszegJobb / 500;

							if(kellLeptetes)
							{
								leptetes(false, true);
							}
							break;
						}
				}
			}
			else
			{
				gAxle.Visibility = Visibility.Hidden;
			}

			fazisMegmerve = false;
		}

		/// <summary>
		/// Megszakitas has no case here, so Back leaves it unchanged.
		/// </summary>
		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			startTimer.Stop();
			switch(mertFazis)
			{
				case MeresiFazisTT.TengelyTerheles:
					mertFazis = MeresiFazisTT.Megszakitas;
					break;
				case MeresiFazisTT.Nullazas:
					mertFazis = MeresiFazisTT.Megszakitas;
					break;
				case MeresiFazisTT.Befejezes:
					if(nullazas)
						mertFazis = MeresiFazisTT.Nullazas;
					else
						mertFazis = MeresiFazisTT.TengelyTerheles;
					break;
			}
			gombFeliratok();
		}

		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			startTimer.Stop();
			switch(mertFazis)
			{
				case MeresiFazisTT.Megszakitas:
					if(nullazas)
						mertFazis = MeresiFazisTT.Nullazas;
					else
					    mertFazis = MeresiFazisTT.TengelyTerheles;
					break;
				case MeresiFazisTT.TengelyTerheles:
					mertFazis = MeresiFazisTT.Befejezes;
					break;
				case MeresiFazisTT.Nullazas:
					mertFazis = MeresiFazisTT.Befejezes;
					break;
			}
			gombFeliratok();
		}

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            startTimer.Stop();
            if(meresFolyamatban)
				fazisStop();
            else
            {
	            // Only a real button click restarts at axle A; calls from the timer and the data
	            // handler pass this and keep the current axle.
	            if(sender == btnAction)
	            	mertTengely = 0;
				
				fazisStart();
			}
			
            // The toggle happens after fazisStart or fazisStop, so those see the previous
            // meresFolyamatban value.
            meresFolyamatban = !meresFolyamatban;
            gombFeliratok();
        }

		private void drv_WeightDataReceived(object sender, SuspensionDataReceivedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback((o) =>
			{
				// An RF press marks this packet's start/stop flag only if it is under 500 ticks
				// old; either way the press is consumed.
				if(rfStartStopButtonPressed != 0)
				{
					if(rfStartStopButtonPressed > App.TickCount - 500)
						e.SuspensionData.DinData.ButtonStartStopPressed = true;

					rfStartStopButtonPressed = 0;
				}

				if(elsoAdatokVisszaszamlalo > 0)
				{
					elsoAdatokVisszaszamlalo--;
				}

				// Samples are taken only while measuring and before the phase is marked complete.
				if(meresFolyamatban && !fazisMegmerve)
			{
				rajzolasSzamlalo--;
				switch(mertFazis)
				{
					case MeresiFazisTT.TengelyTerheles:
						{
							// Ha rajta all a jarmu, elindul a stack
							if(e.SuspensionData.Side[Side.Left].Weight + e.SuspensionData.Side[Side.Right].Weight > 200)
							{
								// A full stack shows lDone and waits; the vehicle must then leave
								// the scale to finish the phase.
								if(stackSzamlalo == 999)
								{
									if(lDone.Visibility == Visibility.Hidden)
									{
										lDone.Visibility = Visibility.Visible;
									}

									// A start/stop press with a full stack swaps to the brake
									// driver; disabling drv stops weight packets until
									// fekDrv_BrakingFinished enables it again; the two sleeps
									// block the UI thread for 400 ms.
									if(befekezesEngedelyezett && e.SuspensionData.DinData.ButtonStartStopPressed && !fekDrv.IsEnabled && elsoAdatokVisszaszamlalo == 0)
									{
											drv.Disable();
											lBraking.Visibility = Visibility.Visible;

											Thread.Sleep(200);
											elsoAdatokVisszaszamlalo = 100;
											fekDrv.Enable();
											Thread.Sleep(200);
											fekDrv.Braking();
									}
								}
								else
								{
									stackSzamlalo++;
									tengelyTerhelesStackBal[stackSzamlalo] = e.SuspensionData.Side[Side.Left].Weight;
									tengelyTerhelesStackJobb[stackSzamlalo] = e.SuspensionData.Side[Side.Right].Weight;
									tengelyTerhelesStack[stackSzamlalo] = tengelyTerhelesStackBal[stackSzamlalo] + tengelyTerhelesStackJobb[stackSzamlalo];
								}

								// A rajz pulzalasa
								if(rajzolasSzamlalo == 0 && gAxleDrawing.Opacity < 1)
									gAxleDrawing.Opacity = gAxleDrawing.Opacity + 0.1;
							}
							else
							{
								// Ha lekerul a gep, a stack es a logika visszaall alapbol
								if(stackSzamlalo == 999)
								{
									// Leaving with a full stack completes the axle; leaving
									// earlier resets the count, so the 999 samples must be
									// uninterrupted.
									fazisMegmerve = true;
									kellLeptetes = true;
									btnAction_Click(this, new RoutedEventArgs());
								}
								else
								{
									stackSzamlalo = 0;
								}

								// A rajz vissza allitasa
								if(rajzolasSzamlalo == 0 && gAxleDrawing.Opacity > 0.2)
									gAxleDrawing.Opacity = gAxleDrawing.Opacity - 0.1;
							}

							// A rajz kiiratasa
							if(rajzolasSzamlalo == 0)
							{
								lWeightLeft.Content = e.SuspensionData.Side[Side.Left].Weight + " kg";
								lWeightRight.Content = e.SuspensionData.Side[Side.Right].Weight + " kg";
								lWeightAxle.Content = (e.SuspensionData.Side[Side.Left].Weight + e.SuspensionData.Side[Side.Right].Weight) + " kg";

								// Bar height is weight divided by 300; for example, 6000 kg gives
								// 20.
								rWeightLeft.Height = Math.Abs(e.SuspensionData.Side[Side.Left].Weight / 300.0);
								rWeightRight.Height = Math.Abs(e.SuspensionData.Side[Side.Right].Weight / 300.0);
							}
							break;
						}
					case MeresiFazisTT.Nullazas:
						{
							// Zeroing has no load threshold: it takes WeightAnalog from 999
							// packets and then finishes at once.
							if(stackSzamlalo == 999)
							{
								if(lDone.Visibility == Visibility.Hidden)
								{
									lDone.Visibility = Visibility.Visible;
								}

								fazisMegmerve = true;
								kellLeptetes = true;
								btnAction_Click(this, new RoutedEventArgs());
							}
							else
							{
								stackSzamlalo++;
								tengelyTerhelesStackBal[stackSzamlalo] = e.SuspensionData.Side[Side.Left].WeightAnalog;
								tengelyTerhelesStackJobb[stackSzamlalo] = e.SuspensionData.Side[Side.Right].WeightAnalog;
								tengelyTerhelesStack[stackSzamlalo] = tengelyTerhelesStackBal[stackSzamlalo] + tengelyTerhelesStackJobb[stackSzamlalo];
							}

							if(rajzolasSzamlalo == 0)
							{
								lWeightLeft.Content = e.SuspensionData.Side[Side.Left].WeightAnalog.ToString();
								lWeightRight.Content = e.SuspensionData.Side[Side.Right].WeightAnalog.ToString();
							}
							break;
						}
				}
				if(rajzolasSzamlalo <= 0)
					rajzolasSzamlalo = 20;
			}
			});
			Context.Post(cb, e);
		}

		private void fekDrv_BrakeDataReceived(object sender, EldaTo.Hardware.Drivers.BrakeDataReceivedEventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback((o) =>
			{
				if(rfStartStopButtonPressed != 0)
				{
					if(rfStartStopButtonPressed > App.TickCount - 500)
						e.BrakeData.DinData.ButtonStartStopPressed = true;

					rfStartStopButtonPressed = 0;
				}

				if(elsoAdatokVisszaszamlalo > 0)
				{
					elsoAdatokVisszaszamlalo--;
				}

				// A start/stop press after the 100-packet hold ends braking through
				// fekDrv_BrakingFinished.
				if(e.BrakeData.DinData.ButtonStartStopPressed && elsoAdatokVisszaszamlalo == 0)
					fekDrv_BrakingFinished(this, new EventArgs());
			});
			Context.Post(cb, e);
		}

		private void fekDrv_BrakingFinished(object sender, EventArgs e)
		{
			SendOrPostCallback cb = new SendOrPostCallback((o) =>
			{
				// After the brake driver is stopped and disabled, the weight driver returns with
				// the counter at 100, so the next 100 packets can't start braking again; the
				// sleeps block the UI thread.
				fekDrv.Stop();

				Thread.Sleep(200);
				fekDrv.Disable();

				lBraking.Visibility = Visibility.Hidden;

				Thread.Sleep(50);
				elsoAdatokVisszaszamlalo = 100;
				drv.Enable();
			});
			Context.Post(cb, e);
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Any close without a successful munkalapbaBeiras hands back null.
			if(!resultXmlModified)
				resultXML = null;

			if(rfDrv != null)
				rfDrv.Disable();

			fekDrv.Disable();
			drv.Disable();

			e.Cancel = false;
		}

		/// <summary>
		/// Writes only if every axle average is non-zero. It appends a new MERES under the last
		/// VIZSGALAT with the total, fixed type and rating, and today's date at midnight, plus one
		/// TENGELY per axle lettered A, B and so on. With tengelySzam 3 and axle C at 0, nothing is
		/// written and false is returned.
		/// </summary>
		private bool munkalapbaBeiras()
		{
			bool vanTengelyTerheles = true;
			int ossz = 0;
			for(int i = 0; i < tengelySzam; i++)
			{
				if(tengelyTerheles[i] == 0)
					vanTengelyTerheles = false;
				else
					ossz += tengelyTerheles[i];
			}

			if(vanTengelyTerheles)
			{
				XmlExtendedElement el = resultXML.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/TENGELYTERHELES/MERES[new()]") as XmlExtendedElement;
				el.AddNodeWithPath("@STATIKUS_TERHELES", ossz.ToString());
				el.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
				el.AddNodeWithPath("@MINOSITES", "Alkalmas");
				el.AddNodeWithPath("@KELT", DateTime.Now.ToString("yyyy-MM-dd") + "T00:00:00");

				for(int i = 0; i < tengelySzam; i++)
				{
					XmlExtendedElement el2 = el.AddNodeWithPath("TENGELY[new()]") as XmlExtendedElement;
					el2.AddNodeWithPath("@JELZES", char.ConvertFromUtf32(i + 65));
					el2.AddNodeWithPath("@STATIKUS_TERHELES", tengelyTerheles[i].ToString());
				}

				resultXmlModified = true;
			}

			return vanTengelyTerheles;
		}
	}
}
