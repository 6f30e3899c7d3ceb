/*
 * Edits the last VIZSGALAT entry of a work-sheet document in tabs built from the data sheets of
 * the fek, lenges and emisszio exam objects. The constructor fills a few empty attributes with
 * defaults, binds the shared document xml to the dpWorkSheet provider and builds the tabs. The OK
 * handler collects each exam's validation messages and detaches the provider. It then lets some
 * tab controls write their values, asks for confirmation when messages exist, removes empty nodes
 * and closes with result OK. Window_Closing vetoes every close until OK or Cancel clears
 * cancelClose.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Xml;
using EldaTo.Xml;
using VelteRa3.Utility;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    /// <summary>
    /// Interaction logic for WinExamData.xaml
    /// </summary>
    public partial class WinExamData : Window
    {
        /// <summary>
        /// One document shared by the data provider and every tab control, which receive it through
        /// their XML property.
        /// </summary>
        XmlExtendedDocument xml;
        /// <summary>
        /// vanHiba and hibalista are reset at the start of every OK click and filled by
        /// checkErrors.
        /// </summary>
        bool vanHiba;
        string hibalista;

        /// <summary>
        /// Adds one tab for each entry of exam.DataSheet, using the key as header text. A tab is
        /// skipped when one already hosts a control of exactly the same runtime type, so parts
        /// shared by several exams appear once. Every new control is wrapped in a ScrollViewer, and
        /// enableDataCheckOnTabs, disableDataCheckOnTabs and btnOK_Click rely on that wrapping.
        /// </summary>
        void loadTabs(IExam exam)
        {
            foreach (KeyValuePair<string,UserControlWithXml> part in exam.DataSheet())
            {
                bool found = false;
                foreach (TabItem t in tcTabs.Items)
                {
                    if (t.Content.GetType() == typeof(ScrollViewer) && (t.Content as ScrollViewer).Content.GetType() == part.Value.GetType())
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    var ti = new TabItem();
                    var sv = new ScrollViewer();
                    part.Value.XML = xml;
                    sv.Content = part.Value;
                    sv.HorizontalAlignment = HorizontalAlignment.Left;
                    sv.VerticalAlignment = VerticalAlignment.Top;
                    sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    ti.Content = sv;
                    HeaderedContentControl hc = new HeaderedContentControl();
                    hc.Content = part.Key;
                    hc.FontSize = 14;
                    ti.Header = hc;
                    tcTabs.Items.Add(ti);
                }
            }
        }

        FekMeres fek = new FekMeres();
        LengesMeres lenges = new LengesMeres();
        FutomuMeres futomu = new FutomuMeres();
        EmisszioMeres emisszio = new EmisszioMeres();
     

        /// <summary>
        /// Public result read by the caller after the window closes; it stays Cancel unless the OK
        /// path runs to its end.
        /// </summary>
        public System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
        /// <summary>
        /// While true, Window_Closing cancels every close request, including the title bar's close
        /// button.
        /// </summary>
        bool cancelClose = true;

        public WinExamData(XmlExtendedDocument Doc)
        {
            xml = Doc;
            xml.AddPossibleNodes(true);

            // An exception anywhere in these defaults is swallowed, so the window still opens with
            // the document as it is.
            try
            {
                // Defaults for the first TENGELY of the last VIZSGALAT: JELZES becomes "A" and
                // FEKERO_FELOSZTAS becomes "0" when they read as empty.
                if (xml.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@JELZES") == "")
                {
                    xml.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@JELZES", "A");
                }
                if (xml.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@FEKERO_FELOSZTAS") == "")
                {
                    xml.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/TENGELY[1]/@FEKERO_FELOSZTAS", "0");
                }
                // When MERESI_PROGRAM_KOD is empty it is derived from the EmiPrg value of
                // MunkalapErtelmezo, e.g. DieselWithOBD gives "6"; any unlisted value keeps the
                // starting "1".
                if (xml.GetAttributeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR/@MERESI_PROGRAM_KOD") == "")
                {
                    MunkalapErtelmezo me = new MunkalapErtelmezo(xml);

                    string mprogKod = "1";
                    switch (me.EmiPrg)
                    {
                        case EmissionProgram.PetrolNoCatalyst:
                            mprogKod = "1";
                            break;
                        case EmissionProgram.PetrolUnregulatedCatalyst:
                            mprogKod = "2";
                            break;
                        case EmissionProgram.PetrolRegulatedCatalyst:
                            mprogKod = "3";
                            break;
                        case EmissionProgram.PetrolWithOBD:
                            mprogKod = "4";
                            break;
                        case EmissionProgram.PetrolOnlyOBD:
                            mprogKod = "7";
                            break;
                        case EmissionProgram.Diesel:
                            mprogKod = "5";
                            break;
                        case EmissionProgram.DieselWithOBD:
                            mprogKod = "6";
                            break;
                        case EmissionProgram.DieselOnlyOBD:
                            mprogKod = "8";
                            break;
                        case EmissionProgram.ZeroEmission:
                            mprogKod = "9";
                            break;
                        default:
                            break;
                    }
                    ((XmlElement)xml.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/MOTOR")).AddAttribute("MERESI_PROGRAM_KOD", mprogKod);
                }
            }
            catch { }


            // InitializeComponent must run first, since dpWorkSheet is a resource defined in the
            // XAML.
            InitializeComponent();
            System.Windows.Data.XmlDataProvider dp = (XmlDataProvider)this.FindResource("dpWorkSheet");
            dp.Document = xml;


            // The call order sets the tab order; a part type already added by an earlier exam is
            // skipped by a later one.
            loadTabs(fek);
            loadTabs(lenges);
            loadTabs(emisszio);




            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            double screenAspect = screenWidth / screenHeight;

            // Keeps the grid in the screen's proportions: a width of 1280 on a 1920x1080 screen
            // (aspect about 1.78) gives a height of 720.
            gMain.Height = gMain.Width / screenAspect;
        }

        /// <summary>
        /// Asks the exam for its messages; an empty string means valid, otherwise
        /// "&lt;MeasureName&gt;:\n&lt;messages&gt;\n" is appended to hibalista and vanHiba is set.
        /// It never resets either field.
        /// </summary>
        private void checkErrors(IExam exam)
        {
            string exam_valid = exam.DataIsValid(xml);
            if (exam_valid != "")
            {
                vanHiba = true;
                hibalista += exam.MeasureName() + ":\n" + exam_valid + "\n";
            }
        }

        /// <summary>
        /// Both methods assume each tab holds a ScrollViewer around a UserControlWithXml, as
        /// loadTabs builds them, and toggle that control's checkEnabled.
        /// </summary>
        private void enableDataCheckOnTabs()
        {
            foreach (TabItem t in tcTabs.Items)
            {
                ((t.Content as ScrollViewer).Content as UserControlWithXml).checkEnabled = true;
            }
        }
        private void disableDataCheckOnTabs()
        {
            foreach (TabItem t in tcTabs.Items)
            {
                ((t.Content as ScrollViewer).Content as UserControlWithXml).checkEnabled = false;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                vanHiba = false;
                hibalista = "Az adatok hiányosak, vagy hibásak!\n\n";
                checkErrors(fek);
                checkErrors(lenges);
                checkErrors(emisszio);
                // Checks are turned off before the document is changed below and turned back on
                // wherever the window stays open.
                disableDataCheckOnTabs();

                XmlDataProvider dp = (XmlDataProvider)this.FindResource("dpWorkSheet");

                // The provider's document is kept so it can be bound again if the user cancels the
                // confirmation.
                XmlDocument tempXml = dp.Document;
                dp.Document = null;
                try
                {
                    // Trims the owner's IRANYITOSZAM attribute; if the attribute is not found, the
                    // null reference throws and the empty catch moves on.
                    var irszNode = xml.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@IRANYITOSZAM") as XmlAttribute;
                    irszNode.Value = irszNode.Value.Trim();
                } 
                catch {}

                // Tabs holding exactly UIVehicleData or UIBrakeData write their values into the
                // document here. This runs before the confirmation, so it happens even if the user
                // then cancels.
                foreach (TabItem t in tcTabs.Items)
                {
                    if (t.Content.GetType() == typeof(ScrollViewer))
                    {
                        if ((t.Content as ScrollViewer).Content.GetType() == typeof(UIVehicleData))
                        {
                            (((t.Content as ScrollViewer).Content) as UIVehicleData).saveGyartmanyKod();
                        }
                        if ((t.Content as ScrollViewer).Content.GetType() == typeof(UIBrakeData))
                        {
                            (((t.Content as ScrollViewer).Content) as UIBrakeData).saveTengelyek();
                        }
                    }
                }
                if (vanHiba)
                {
                    hibalista += "\nBiztosan rögzíti az adatokat?";
                    // Cancel in the prompt rebinds the document, re-enables checks and leaves the
                    // window open with result still Cancel.
                    if (MessageBox.Show(hibalista, "Hibás adatok", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                    {
                        dp.Document = tempXml;
                        enableDataCheckOnTabs();
                        return;
                    }
                }
                // Reached only when there were no messages or the user accepted them.
                xml.DeleteEmptyNodes();

                MunkalapDataValidator.IsValid(xml);
                result = System.Windows.Forms.DialogResult.OK;
                // Cleared before Close so Window_Closing lets the window close.
                cancelClose = false;
                Close();
            }
            catch (Exception ex)
            {
                // Any exception keeps the window open; the document is bound again so editing can
                // continue.
                ((XmlDataProvider)this.FindResource("dpWorkSheet")).Document = xml;
                MessageBox.Show("Hiba az adatokban, ellenőrizze a beviteli mezőket!\n\nHiba:\n" + ex.Message);
                enableDataCheckOnTabs();
            }
          
        }

        /// <summary>
        /// Detaches the provider and removes empty nodes as OK does, but runs no exam checks and
        /// leaves result as Cancel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            result = System.Windows.Forms.DialogResult.Cancel;
            disableDataCheckOnTabs();

            XmlDataProvider dp = (XmlDataProvider)this.FindResource("dpWorkSheet");
            dp.Document = null;
            xml.DeleteEmptyNodes();

            MunkalapDataValidator.IsValid(xml);

            cancelClose = false;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Vetoes the close while cancelClose is true.
            e.Cancel = cancelClose;
        }
      
    }
}
