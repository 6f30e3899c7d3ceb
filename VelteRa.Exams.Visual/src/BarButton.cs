using EldaTo.Localize;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Represents a button to be contained in a ButtonBar object.
    /// </summary>
    public class BarButton : INotifyPropertyChanged
    {
        /// <summary>
        /// Event trigger for property change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ImageSource _ImageSource = null;
        /// <summary>
        /// Image to display on the button.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return _ImageSource; }
            set { if (_ImageSource != value) { _ImageSource = value; Notify("ImageSource"); } }
        }

        private string _Text = null;
        /// <summary>
        /// Text to display on the zoomed caption of the button.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            // Changing Text after ButtonBar.AddButton does not update the caption already built
            // from it.
            set { if (_Text != value) { _Text = value; Notify("Text"); } }
        }

        /// <summary>
        /// Buttons start inactive, so IsActive must be set to true before presses raise
        /// ButtonPressed.
        /// </summary>
        private bool _IsActive = false;
        /// <summary>
        /// If true, pressing this button raises the ButtonPressed event of the containing ButtonBar. 
        /// Disabling this may be useful for buttons used to indicate status only.
        /// </summary>
        public bool IsActive
        {
            get { return _IsActive; }
            set { if (_IsActive != value) { _IsActive = value; Notify("IsActive"); } }
        }

        private FrameworkElement _Caption = null;
        /// <summary>
        /// Defines the caption that is displayed when this button is selected.
        /// </summary>
        public FrameworkElement Caption
        {
            get { return _Caption; }
            // Set by ButtonBar.AddButton, which then animates this element's opacity and margin.
            set { if (_Caption != value) { _Caption = value; Notify("Caption"); } }
        }

        /// <summary>
        /// User defined data to associate with this button.
        /// </summary>
        public object Tag { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BarButton() { }

        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="image"></param>
        /// <param name="text"></param>
        /// <param name="phase"></param>
        public BarButton(ImageSource image, string text, object phase) : this()
        {
            this.ImageSource = image;
            // Tag can only be set through a constructor.
            this.Tag = phase;
            this.Text = text;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="text"></param>
        /// <param name="phase"></param>
        public BarButton(BarButtonIcon icon, string text, object phase) : this(null, text, phase)
        {
            string imagePath = null;
            string tooltip = null;

            switch (icon)
            {
                // The localized text is used only when no text was passed.
                case BarButtonIcon.None: imagePath = "6.png"; tooltip = Loki.Localize("str:ButtonBarTest"); break;
                case BarButtonIcon.Abort: imagePath = "abort.png"; tooltip = Loki.Localize("str:ButtonBarAbort"); break;
                case BarButtonIcon.Finish: imagePath = "finish.png"; tooltip = Loki.Localize("str:ButtonBarFinish"); break;
                case BarButtonIcon.StartPhase: imagePath = "start.png"; break;
                // For an unlisted icon both values stay null. No image is loaded, and a null text
                // stays null, although ButtonBar.AddButton requires a non-null Text.
                default: break; //unknown is null
            }

            if (Text == null)
            {
                //Default captions:
                this.Text = tooltip;
            }

            if (imagePath != null)
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();

                    // The path is relative, made from the images folder and the file name.
                    image.UriSource = new System.Uri(@"images\" + imagePath, System.UriKind.Relative);
                    image.EndInit();
                    this.ImageSource = image;
                }
                catch (System.Exception ex)
                {
                    // A failure is logged and the button keeps a null image.
                    EldaTo.Log.Log.Add(ex);
                }
            }
        }
    }
}
