/*
 * Lets the user pick a folder. The browse button opens a Windows Forms folder dialog that starts
 * at the text box's current path, and the chosen path is written into the Folder dependency
 * property, which defaults to an empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UIFolderInput.xaml
    /// </summary>
    public partial class UIFolderInput : UserControl
    {
        public static readonly DependencyProperty FolderProperty =
            DependencyProperty.Register("Folder", typeof(string), typeof(UIFolderInput), new PropertyMetadata(""));

        public string Folder
        {
            get { return (string)GetValue(FolderProperty); }
            set { SetValue(FolderProperty, value); }
        }

        public UIFolderInput()
        {
            InitializeComponent();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();

            folderBrowserDialog1.RootFolder = Environment.SpecialFolder.Desktop;
            // The dialog is preselected with the path currently shown in tbFolder.
            folderBrowserDialog1.SelectedPath = tbFolder.Text;
            // The dialog result is not checked. On cancel, SelectedPath keeps the value taken from
            // tbFolder.Text, so Folder receives that path.
            folderBrowserDialog1.ShowDialog();

            Folder = folderBrowserDialog1.SelectedPath;
        }
    }
}
