/*
 * Moves a gauge pin and its shadow sideways to show a value clamped to the range -100 to 100.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EldaTo.Visual
{
    /// <summary>
    /// Interaction logic for HorizontalGauge.xaml
    /// </summary>
    public partial class HorizontalGauge : UserControl
    {
        double pinValue;
        public HorizontalGauge()
        {
            InitializeComponent();
        }

        public void SetPinValue(double value)
        {
            if (value < -100) value = -100;
            if (value > 100) value = 100;
            pinValue = value;
            // Each unit shifts 1.8 horizontally, so 50 moves both by 90, and 150 is clamped to 100
            // and moves by 180.
            TranslateTransform pinTransform = new TranslateTransform(pinValue * 1.8, 0);
            pPin.RenderTransform = pinTransform;
            pPinShadow.RenderTransform = pinTransform;
        }
    }
}
