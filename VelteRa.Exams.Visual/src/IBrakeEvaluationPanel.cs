namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Brake evaluation view of a test lane exam; no exam sets or calls it yet.
    /// </summary>
    public interface IBrakeEvaluationPanel
    {
    }
}
