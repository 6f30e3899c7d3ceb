/*
 * Names the phases of a measurement run, from Semmi to Befejezes.
 */
namespace VelteRa3.Exams
{
    public enum MeresiFazisTT
    {
        Semmi,
        Megszakitas,
        TengelyTerheles,
        Nullazas,
        Befejezes
    }
}
