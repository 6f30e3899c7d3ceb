/*
 * Turns a click on one of its named rectangles into a number held in the Location dependency
 * property, which defaults to 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace VelteRa3.Exams
{
    public partial class UILocationOfOBD : UserControl
    {
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Int32), typeof(UILocationOfOBD), new PropertyMetadata(0));
        public Int32 Location
        {
            get
            {
                return (Int32)GetValue(LocationProperty);
            }
            set
            {
                SetValue(LocationProperty, value);
            }
        }
        public UILocationOfOBD()
        {
            InitializeComponent();
        }

        private void r_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(Rectangle))
            {
                // The name minus its first character becomes the value: "r12" sets 12; a rest that
                // isn't a number from 0 to 255 makes Convert.ToByte throw.
                Location = Convert.ToByte((sender as Rectangle).Name.Remove(0, 1));
            }
        }
    }
}
