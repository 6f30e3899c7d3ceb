/*
 * Gives three choices for when countdown text shows: never, only during a countdown, or always.
 */
namespace VelteRa.Exams.Visual
{
    public enum CountdownTextVisibility
    {
        Never,
        OnlyDuringCountown,
        Always
    }
}
