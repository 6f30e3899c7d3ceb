/*
 * Folder picker control that exposes the chosen path as the Folder dependency property, empty by
 * default. The browse button opens a folder dialog rooted at the desktop, with the text box
 * content preselected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VelteRa3 {
    /// <summary>
    /// Interaction logic for UIFolderInput.xaml
    /// </summary>
    public partial class UIFolderInput : UserControl {
        public UIFolderInput() {
            InitializeComponent();
        }

        public static readonly DependencyProperty FolderProperty = DependencyProperty.Register("Folder", typeof(string), typeof(UIFolderInput), new PropertyMetadata(""));
        public string Folder { get { return (string)GetValue(FolderProperty); } set { SetValue(FolderProperty, value); } }

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.RootFolder = Environment.SpecialFolder.Desktop;
            dlg.SelectedPath = tbFolder.Text;
            dlg.ShowDialog();
            // The ShowDialog result is ignored; after a cancel, SelectedPath still holds the
            // preselected text, so Folder takes that value.
            Folder = dlg.SelectedPath;
        }
    }
}
