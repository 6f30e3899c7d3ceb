/*
 * Lists four bar button icons: None, Abort, Finish and StartPhase.
 */
namespace VelteRa.Exams.Visual
{
    public enum BarButtonIcon
    {
        None,
        Abort,
        Finish,
        StartPhase
    }
}
