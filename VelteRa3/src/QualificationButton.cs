using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// The exam buttons of the worksheet tile; the tile uses only the Button API of them.
    /// </summary>
    public class QualificationButton : Button
    {
    }
}
