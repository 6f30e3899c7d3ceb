/*
 * Lists four axle wheel positions: LeftRight, Left, Center and Right.
 */
namespace VelteRa.Exams.Visual
{
    public enum AxleWheels
    {
        LeftRight,
        Left,
        Center,
        Right
    }
}
