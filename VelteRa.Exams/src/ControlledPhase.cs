/*
 * Empty abstract layer that test lane phases inherit from.
 */
namespace VelteRa.Exams
{
    public abstract class ControlledPhase : Phase
    {
    }
}
