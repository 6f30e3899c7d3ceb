/*
 * Lists the Obfcm OBD types, with None as the default value 0.
 */
namespace VelteRa3.Exams
{
    public enum ObfcmObdType { None, Cap4220, Cap4250, EldaTo};
}
