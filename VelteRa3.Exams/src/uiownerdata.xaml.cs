using VelteRa;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace VelteRa3.Exams
{
  /// <summary>
  /// Interaction logic for UiOwnerData.xaml
  /// </summary>
  public partial class UIOwnerData : UserControlWithXml
  {
    public UIOwnerData()
    {
    }
    #region Inicializálás

    protected override void init()
    {
      InitializeComponent();
    }

    #endregion

    #region Felhasználói felület kezelése

    // Ezt a metódust MINDEN olyan eseménykezelő végén meghívjuk (eleinte inicializáljuk), ami bizonyos esetben 
    // módosíthatja a felhasználói felület megjelenését. 
    // A felhasználói felület megjelenítéséhez felhasznált elemek engedélyezés / tiltás és látszás / elrejtés tulajdonságát itt 
    // kell beállítani.
    // A metódus több helyen is meghívódhat egymás után, úgyhogy akadályozzuk meg a rekurziót.
    protected override void checkControls()
    {
      // checkEnabled stays false while the body runs, so nested calls return at once.
      if (!checkEnabled) return;
      checkEnabled = false;

      checkEnabled = true;
    }

    #endregion

    #region Tartalom kezelése

    // A metódus akkor hívódik meg, ha az XML tartalma megváltozott.
    // Azaz minden olyan helyen kell meghívni, ahol az XML tartalma megváltozhat.
    // Célszerű a checkControls metódustól eltérően lehetőség szerint csak egyszer meghívni
    // és nem hibaüzenetekkel dolgozni (mert sokszor hívódik meg).
    // Itt történik a felhasználói felületen megjelenített adatok frissítése.
    // A metódus több helyen is meghívódhat egymás után, úgyhogy akadályozzuk meg a rekurziót.
    protected override void checkContent()
    {
      if (!checkEnabled) return;
      checkEnabled = false;

      try
      {
        // Normalises the postcode: spaces are removed and the result is cut to its first 4
        // characters. For example, "1 0 5 5 9" becomes "1055".
        string irsz = getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@IRANYITOSZAM");
        if (irsz != "")
        {
          irsz = irsz.Replace(" ", "");
          while (irsz.Length > 4) irsz = irsz.Remove(irsz.Length - 1);
        }

        // The value is written back only when normalising changed it. Without this check, each
        // write would trigger another TextChanged pass. The caret is then moved to the end of the
        // trimmed text.
        if (irsz != getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@IRANYITOSZAM"))
        {
          setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/TULAJDONOS/@IRANYITOSZAM", irsz);
          this.tbIranyitoszam.SelectionStart = irsz.Length;
        }
      }
      catch { }

      // Reached even after an exception, because the catch swallows it. This re-enables later
      // checks.
      checkEnabled = true;
    }
    #endregion

    private void tbIranyitoszam_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Runs only when the XML changed and no check is already in progress.
      if (XMLchanged() && checkEnabled)
      {
        checkControls();
        checkContent();
      }
    }
  }
}
