/*
 * Defines two members with explicit values, so FingerPrint (0) is the default.
 */
namespace VelteRa3.Utility {
public enum SearchType { FingerPrint = 0, ProductLicense = 1 }
}
