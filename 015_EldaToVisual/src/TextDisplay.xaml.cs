using System.Windows.Media;

namespace EldaTo.Visual
{
    public partial class TextDisplay : System.Windows.Controls.UserControl
    {
        public TextDisplay()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The caption and value share one colour; reading the property returns only the value text
        /// colour.
        /// </summary>
        public Brush TextColor
        {
            get { return tbText.Foreground; }
            set
            {
                tbText.Foreground = value;
                tbCaption.Foreground = value;
            }
        }

        /// <summary>
        /// The getter casts the fill, so it assumes rBackPlate always holds a SolidColorBrush, as
        /// the setter and the markup ensure.
        /// </summary>
        public bool Warning
        {
            get { return ((SolidColorBrush)this.rBackPlate.Fill).Color == Colors.Maroon; }
            set
            {
                if(value)
                {
                    this.rBackPlate.Fill = new SolidColorBrush(Colors.Maroon);
                }
                else
                {
                    this.rBackPlate.Fill = new SolidColorBrush(Colors.Black);
                }
            }
        }

        public string Caption
        {
            get { return tbCaption.Text; }
            set { tbCaption.Text = value; }
        }

        public string Value
        {
            get { return tbText.Text; }
            set { tbText.Text = value; }
        }

        #endregion Properties
    }
}
