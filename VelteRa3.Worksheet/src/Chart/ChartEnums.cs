/*
 * Alignment values are -1, 0 and 1 so layout code can multiply by them as signs; Range values are
 * degrees passed to RotateTransform.
 */
namespace VelteRa3.Worksheet.Chart
{
    public enum HorizontalAlign : int
    {
        Left = -1,
        Center = 0,
        Right = 1,
    }

    public enum VerticalAlign : int
    {
        Top = -1,
        Center = 0,
        Bottom = 1,
    }

    public enum Orientation : int
    {
        UpDown = 0,
        LeftRight = 1,
    }

    public enum Range : int
    {
        Degree0 = 0,
        Degree90 = 90,
        Degree180 = 180,
        Degree270 = 270,
    }
}
