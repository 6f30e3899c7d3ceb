/*
 * Defines four members valued 0 to 3, so Ignore is the default.
 */
namespace VelteRa3.Utility {
public enum ServiceError { Ignore, Normal, Severe, Critical }
}
