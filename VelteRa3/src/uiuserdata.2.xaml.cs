/*
 * WPF control for editing user records held in an XML document. When the data context becomes an
 * XML node, a UserProvider is built over that node's owner document and handed to the
 * dpUserProvider resource. Choosing a user loads its passwords into the password boxes and
 * rebuilds the grid, with one checker column per workstation. Edits call Changed on the selected
 * user, and the save button checks required fields first. A photo can be dropped or picked, then
 * is redrawn at the image control's size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.IO;
using VelteRa3.Config;
using System.Drawing;

namespace VelteRa3
{
	/// <summary>
	/// Interaction logic for UIUserData.xaml
	/// </summary>
	public partial class UIUserData : UserControl
	{
		private UserProvider Provider;

		public UIUserData()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Set just before each password is assigned from code, so the next DataChanged call clears
		/// it and skips Changed once.
		/// </summary>
		bool ForcedDataChange = false;
		/// <summary>
		/// Becomes true on the first non-navigation key in a password box, and tells the save
		/// button to copy both boxes back to the user.
		/// </summary>
		bool PasswordChanged = false;

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only an XML node that belongs to a document creates a provider; any other context
			// leaves the previous provider in place.
			if (!(DataContext is System.Xml.XmlNode))
				return;
			if (((System.Xml.XmlNode)DataContext).OwnerDocument == null)
				return;
			System.Xml.XmlDocument root = ((System.Xml.XmlNode)DataContext).OwnerDocument;
			Provider = new UserProvider(root);

			((ObjectDataProvider)FindResource("dpUserProvider")).ObjectInstance = Provider;
		}

		public void UIFunctionChecker_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Provider.SelectedUser.Changed();
		}

		private void cbUserek_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Both assignments set the flag first, so an assignment that leaves it unused does not
			// suppress a later real edit.
			ForcedDataChange = true;
			tbJelszo.Password = Provider.SelectedUser.Password;

			ForcedDataChange = true;
			tbJelszoIsmet.Password = Provider.SelectedUser.PasswordAgain;

			// A freshly loaded user counts as untouched until a password key is pressed.
			PasswordChanged = false;

			GridViewColumn gridViewFunctionColumn = new GridViewColumn();
			Binding bFunctionBinding = new Binding("Key");

			bFunctionBinding.Converter = new FunkcioNevListaConverter();

			gridViewFunctionColumn.Header = "Funkció";
			gridViewFunctionColumn.DisplayMemberBinding = bFunctionBinding;

			gvKussLista.Columns.Clear();
			gvKussLista.Columns.Add(gridViewFunctionColumn);

			DataTemplate cellTemplate;
			FrameworkElementFactory CellFactory;

			int i = 0;
			var myDictionary = ConfigProvider.Resources.Workstations();
			foreach (string WorkstationName in myDictionary.Values)
			{
				gridViewFunctionColumn = new GridViewColumn();
				// Column i binds to Value[i] in the order the workstation values are enumerated,
				// so the third workstation gets Value[2].
				bFunctionBinding = new Binding("Value[" + i + "]");
				bFunctionBinding.Mode = BindingMode.TwoWay;

				CellFactory = new FrameworkElementFactory(typeof (UIFunctionChecker));
				gridViewFunctionColumn.Header = WorkstationName;
				CellFactory.SetBinding(UIFunctionChecker.IsForbiddenProperty, bFunctionBinding);
                CellFactory.SetValue(UIFunctionChecker.MarginProperty, new Thickness(2));
				// A click in any cell marks the selected user as changed.
				CellFactory.AddHandler(UIFunctionChecker.MouseDownEvent, new MouseButtonEventHandler(UIFunctionChecker_MouseDown));

				cellTemplate = new DataTemplate();
				cellTemplate.VisualTree = CellFactory;
				gridViewFunctionColumn.CellTemplate = cellTemplate;

				gvKussLista.Columns.Add(gridViewFunctionColumn);

				i++;
			}
		}

		private void btnUj_Click(object sender, RoutedEventArgs e)
		{
			Provider.NewUser();
		}

		private void btnRogzit_Click(object sender, RoutedEventArgs e)
		{
            // Empty login name, empty name or a zero right level stops the save with a message.
            if(Provider.SelectedUser.LoginName == "" || Provider.SelectedUser.Name == "" || Provider.SelectedUser.RightLevel == 0)
            {
                MessageBox.Show(
                    "A következő adatok megadása kötelező:"+
                    "\n\n"+
                    "felhasználónév"+
                    "\n"+
                    "név"+
                    "\n"+
                    "jogosultsági szint"
                    );

                return;
            }

			// Unless a password key was pressed, the stored passwords are kept and the boxes are
			// not copied.
			if(PasswordChanged)
	        {
                Provider.SelectedUser.Password = tbJelszo.Password;
                Provider.SelectedUser.PasswordAgain = tbJelszoIsmet.Password;
                PasswordChanged = false;
	        }

			string Result = Provider.Save();
			// An empty result string means nothing is shown.
			if (Result != "")
                MessageBox.Show(Result);
        }

		private void btnTorol_Click(object sender, RoutedEventArgs e)
		{
			string Result = Provider.Delete();
			if (Result != "")
                MessageBox.Show(Result);
		}

		private void DataChanged(object sender, RoutedEventArgs e)
		{
			// Consumes the flag so that a value set from code is not counted as a user edit.
			if (ForcedDataChange)
			{
				ForcedDataChange = false;
				return;
			}

			Provider.SelectedUser.Changed();
		}

		private void tbJelszo_KeyDown(object sender, KeyEventArgs e)
		{
			System.Collections.Generic.List<Key> AllowedKeys = new System.Collections.Generic.List<Key>(new Key[]
			{
				Key.Tab,
				Key.Left,
				Key.Right,
				Key.Up,
				Key.Down,
				Key.Enter
			});

			// The first key other than Tab, arrows or Enter clears both boxes once, so both
			// passwords must be typed again.
			if(!AllowedKeys.Contains(e.Key))
				if(PasswordChanged == false)
				{
					PasswordChanged = true;
					tbJelszo.Password = "";
					tbJelszoIsmet.Password = "";
				}
			
		}

		private void gFoto_Drop(object sender, DragEventArgs e)
		{
			string[] fileList = e.Data.GetData(DataFormats.FileDrop, true) as string[];

			if(fileList != null && fileList.Length > 0)
			{
				// Only the first dropped file is read.
				string FileName = fileList[0];
				ReadImage(imgFoto, FileName);
			}
			e.Handled = true;
		}

		private void ReadImage(System.Windows.Controls.Image image, string FileName)
		{
			System.Drawing.Bitmap loadedBMP;
			try
			{
				loadedBMP = new System.Drawing.Bitmap(FileName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return;
			}
			using (System.Drawing.Bitmap originalBMP = loadedBMP)
			{
				// The whole source is stretched onto a bitmap of the control's width and height,
				// so aspect ratio is not kept: an 800 by 600 photo in a 100 by 100 control scales
				// each axis differently.
				using(Bitmap newBMP = new Bitmap((int)image.Width, (int)image.Height))
				{
					RectangleF newRect = new RectangleF(0, 0, newBMP.Width, newBMP.Height);
					RectangleF origRect = new RectangleF(0, 0, originalBMP.Width, originalBMP.Height);

				// Graphics object to do the work   
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBMP))
					{  
			  			g.DrawImage(originalBMP, newRect, origRect, GraphicsUnit.Pixel);
					}

              					MemoryStream ms = new MemoryStream();

             					newBMP.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
              					// Saving leaves the stream at its end, so it is rewound to let
              					// decoding start from the first byte.
              					ms.Seek(0, SeekOrigin.Begin);

			               		BitmapImage bitmap = new BitmapImage();
               						bitmap.BeginInit();
               						bitmap.StreamSource = ms;
                
               						bitmap.EndInit();
					image.Source = bitmap;
				}
			}
		}

		private void imgFoto_MouseDown(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			ofd.ShowDialog();
			string FileName = ofd.FileName;
			// A cancelled dialog leaves the name empty, and then nothing is loaded.
			if(FileName != null)
				if(FileName.Length > 0)
				{
					ReadImage(imgFoto, FileName);
				}
		}
	}
}
