/*
 * Base for controls that edit a shared worksheet XML. The constructor calls the subclass's init
 * before the subclass constructor body runs. Checks stay disabled until Loaded enables them and
 * runs checkControls. XMLchanged detects edits by comparing the serialized text with a private
 * snapshot.
 */
using System.Windows;
using System.Windows.Controls;
using EldaTo.Xml;

namespace VelteRa3.Exams
{
	public abstract class UserControlWithXml : System.Windows.Controls.UserControl
	{
		protected XmlExtendedDocument XMLold = new XmlExtendedDocument();
		public XmlExtendedDocument XML = null;
		public bool checkEnabled = false;

		public UserControlWithXml()
		{
			this.Loaded += new RoutedEventHandler(UserControlWithXml_Loaded);
			checkEnabled = false;
			init();
		}

		#region abstract functions
		protected abstract void init();
		protected abstract void checkControls();

		protected abstract void checkContent();
		#endregion
		protected bool XMLchanged()
		{
			bool bReturn = false;
			if (XML != null && XMLold != null && XML.OuterXml != XMLold.OuterXml)
			{
				bReturn = true;
				// The snapshot is refreshed on each detected change, so a second call with no new
				// edits returns false.
				XMLold.LoadXml(XML.OuterXml);
			}
			return bReturn;
		}

		private void UserControlWithXml_Loaded(object sender, RoutedEventArgs e)
		{
			checkEnabled = true;
			checkControls();
		}

		protected string getNodeValue(string XPath)
		{
			string strReturn = "";
			try
			{
				strReturn = XML.SelectSingleNode(XPath).Value;
				if (strReturn == null)
					strReturn = "";
			}
			catch
			{
				// A null XML or a missing node gives an empty string.
				strReturn = "";
			}
			return strReturn;
		}

		protected bool setNodeValue(string XPath, string Value)
		{
			bool bReturn = false;
			try
			{
				bReturn = true;
				XML.AddNodeWithPath(XPath).Value = Value;
			}
			catch
			{
				bReturn = false;
			}
			return bReturn;
		}
	}
}
