/*
 * Shows one axle's brake results as text, with each constructor argument written into its own text
 * block. The four OK flags and the qualification decide which values are drawn in bold. A false
 * flag makes its value bold. A qualification other than "alkalmas" also makes the qualification
 * bold.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UcBrakeAxle.xaml
    /// </summary>
    public partial class UcBrakeAxle : UserControl
    {
        public UcBrakeAxle(string axle, string P0, string PC, string PN,
            string Fbmax, string Fjmax, string Fb, string Fj, string E, bool EOK, string Fsz, bool FszOK, string Ob, bool ObOK, string Oj, bool OjOK, string qualification)
        {
            InitializeComponent();
            tblAxle_.Text = axle;
            tblP0___.Text = P0;
            tblPC___.Text = PC;
            tblPN___.Text = PN;

            tblFbmax.Text = Fbmax;
            tblFjmax.Text = Fjmax;
            tblFb___.Text = Fb;
            tblFj___.Text = Fj;

            tblE____.Text = E;
            // Bold marks a value whose flag is false; a true flag keeps it at normal weight.
            tblE____.FontWeight = (EOK ? FontWeights.Normal : FontWeights.Bold);

            tblFsz__.Text = Fsz;
            tblFsz__.FontWeight = (FszOK ? FontWeights.Normal : FontWeights.Bold);

            tblOb___.Text = Ob;
            tblOb___.FontWeight = (ObOK ? FontWeights.Normal : FontWeights.Bold);
            tblOj___.Text = Oj;
            tblOj___.FontWeight = (OjOK ? FontWeights.Normal : FontWeights.Bold);

            tblQuali.Text = qualification;
            // The qualification must not be null, because ToLower is called on it. Lower-casing
            // makes "Alkalmas" count as a match too, so it stays normal weight.
            tblQuali.FontWeight = (qualification.ToLower() == "alkalmas" ? FontWeights.Normal : FontWeights.Bold);
        }
    }
}
