/*
 * Lets the user edit the users stored in the XML document behind the DataContext node, through a
 * UserProvider that is exposed as the dpUserProvider resource. Selecting a user fills both
 * password boxes and rebuilds the function grid: a name column plus one forbidden-flag column per
 * configured workstation. ForcedDataChange keeps those programmatic password writes from marking
 * the user as changed, and PasswordChanged makes the first real keystroke clear both boxes. The
 * typed passwords are copied to the user only when Save is pressed. A photo can be dropped or
 * picked; it is stretched to the Image control's size and re-encoded as JPEG.
 */
using VelteRa3.Config;
using EldaTo.Toolbox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using wf= System.Windows.Forms;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UIUserData.xaml
    /// </summary>
    public partial class UIUserData : UserControl
    {
        UserProvider Provider;
        /// <summary>
        /// Set before each programmatic write to a password box; the next DataChanged call clears
        /// it and skips marking the user as changed.
        /// </summary>
        bool ForcedDataChange;
        /// <summary>
        /// True once the user has started typing a new password, so that saving copies the boxes
        /// into the user.
        /// </summary>
        bool PasswordChanged;

        public UIUserData()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any context that is not an XmlNode with an owner document leaves the current
            // Provider in place.
            if (!(DataContext is XmlNode))
                return;

            if (((XmlNode)DataContext).OwnerDocument == null)
                return;

            XmlDocument doc = ((XmlNode)DataContext).OwnerDocument;
            Provider = new UserProvider(doc);
             ((ObjectDataProvider)FindResource("dpUserProvider")).ObjectInstance = Provider;
        }

        public void UIFunctionChecker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Provider.SelectedUser.Changed();
        }

        private void cbUserek_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ForcedDataChange = true;
            tbJelszo.Password = Provider.SelectedUser.Password;

            ForcedDataChange = true;
            tbJelszoIsmet.Password = Provider.SelectedUser.PasswordAgain;

            // A new selection starts with the stored passwords, so saving without typing keeps
            // them.
            PasswordChanged = false;
            #region License colums
            GridViewColumn colFunkcioNev = new GridViewColumn();
            // Each row item has a Key (the function, shown through the converter) and a Value
            // indexed by workstation.
            Binding binding = new Binding("Key");
            binding.Converter = new FunkcioNevListaConverter();
            colFunkcioNev.Header = null;
            colFunkcioNev.DisplayMemberBinding = binding;
            gvKussLista.Columns.Clear();
            gvKussLista.Columns.Add(colFunkcioNev);
           
            DataTemplate colValueTemplate;
            FrameworkElementFactory cb;

            int iWorkstation = 0;
            // iWorkstation follows the order in which Workstations().Values is enumerated, so
            // column i binds Value[i]; the third workstation binds "Value[2]".
            foreach(string workstations in ConfigProvider.Resources.Workstations().Values)
            {
                colFunkcioNev = new GridViewColumn();
                binding = new Binding("Value[" + iWorkstation.ToString() + "]");
                binding.Mode = BindingMode.TwoWay;
              
                // HELP for creating this template: http://forums.wincustomize.com/39014/tutorials-and-articles/wpf-power-of-databindings-datatemplate-with-calc-100-beginner-level/3507
                cb = new FrameworkElementFactory(typeof(UIFunctionChecker));
                colFunkcioNev.Header = workstations;
                cb.SetBinding(UIFunctionChecker.IsForbiddenProperty, binding);
                cb.SetValue(CheckBox.MarginProperty, new Thickness(2));
                // A click on a checker marks the selected user as changed.
                cb.AddHandler(CheckBox.MouseDownEvent, new MouseButtonEventHandler(UIFunctionChecker_MouseDown));

                colValueTemplate = new DataTemplate();
                colValueTemplate.VisualTree = cb;
                colFunkcioNev.CellTemplate = colValueTemplate;
                gvKussLista.Columns.Add(colFunkcioNev);

                ++iWorkstation;
            }
            #endregion
        }

        
        private void btnUj_Click(object sender, RoutedEventArgs e)
        {
            Provider.NewUser();
        }

        private void btnRogzit_Click(object sender, RoutedEventArgs e)
        {
            // A RightLevel of 0 counts as missing, and a password made only of whitespace is
            // rejected.
            if (Provider.SelectedUser.LoginName == "" || Provider.SelectedUser.Name == "" || Provider.SelectedUser.RightLevel == 0 || string.IsNullOrWhiteSpace(tbJelszo.Password))
            {
                MessageBox.Show("A következő adatok megadása kötelező:\n\nfelhasználónév\njelszó\nnév\njogosultsági szint");
                return;
            }
            // Without typing, the user's stored Password and PasswordAgain stay as they were.
            if (PasswordChanged )
            {
                Provider.SelectedUser.Password = tbJelszo.Password;
                Provider.SelectedUser.PasswordAgain = tbJelszoIsmet.Password;
                PasswordChanged = false;
            }

            string errorMessage = Provider.Save();

            if (errorMessage != "")
                MessageBox.Show(errorMessage);
        }

        private void btnTorol_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = Provider.Delete();
            if (errorMessage != "")
                MessageBox.Show(errorMessage);
        }

        private void DataChanged(object sender, RoutedEventArgs e)
        {
            if (ForcedDataChange)
            {
                ForcedDataChange = false;
                return;
            }
            Provider.SelectedUser.Changed();
        }

        private void tbJelszo_KeyDown(object sender, KeyEventArgs e)
        {
            List<Key> ignoreKeys = new List<Key> 
            {
                Key.Tab, Key.Left,Key.Right, Key.Up,Key.Down, Key.Return
            };

            // Navigation, Tab and Return keys do not count as typing; the first other key clears
            // both boxes so that both passwords are retyped, and it does this only once until the
            // flag is reset.
            if (!ignoreKeys.Contains(e.Key) && !PasswordChanged)
            {
                PasswordChanged = true;
                tbJelszo.Password = "";
                tbJelszoIsmet.Password = "";
            }
        }

        private void gFoto_Drop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
            if (files != null && files.Length != 0)
            {
                // Only the first dropped file is used.
                string imageSource = files[0];
                ReadImage(imgFoto, imageSource);
            }
            e.Handled = true;
        }

        void ReadImage(Image image, string FileName)
        {
            System.Drawing.Image source;
            try
            {
                source = new System.Drawing.Bitmap(FileName);
            }
            catch (ArgumentException)
            {
                // The file is not a readable image, so the current photo is kept.
                return;
            }
            using (System.Drawing.Image img = source)
            {
                // The whole source is stretched into the control's Width by Height without keeping
                // its aspect ratio; for example, a 400×300 photo drawn into a 100×100 control is
                // squeezed horizontally.
                using (System.Drawing.Image newImage = new System.Drawing.Bitmap((int)image.Width, (int)image.Height))
                {
                    System.Drawing.RectangleF frameOnNewPicture = new System.Drawing.RectangleF(0, 0, newImage.Width, newImage.Height);
                    System.Drawing.RectangleF frameOnActualPicture = new System.Drawing.RectangleF(0, 0, img.Width, img.Height);


                    using (System.Drawing.Graphics newGraphics = System.Drawing.Graphics.FromImage(newImage))
                    {
                        newGraphics.DrawImage(img, frameOnNewPicture, frameOnActualPicture, System.Drawing.GraphicsUnit.Pixel);
                    }


                    // The stream is not disposed because the BitmapImage takes it as its source.
                    MemoryStream memory = new MemoryStream();
                    newImage.Save(memory, System.Drawing.Imaging.ImageFormat.Jpeg);
                    // Rewound so the BitmapImage decodes from the start of the saved JPEG.
                    memory.Seek(0, System.IO.SeekOrigin.Begin);
                    System.Windows.Media.Imaging.BitmapImage bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
                    bitmapimage.BeginInit();
                    bitmapimage.StreamSource = memory;
                    bitmapimage.EndInit();

                    image.Source = bitmapimage;
                }
            }
        }

        private void imgFoto_MouseDown(object sender, MouseButtonEventArgs e)
        {
            wf.OpenFileDialog f = new wf.OpenFileDialog();
            f.ShowDialog();

            string imageSource = f.FileName;
            // A cancelled dialog leaves FileName empty, so the current photo is kept.
            if (imageSource != null && imageSource.Length > 0)
            {
                ReadImage(imgFoto, imageSource);
            }
        }
        
    }
}
