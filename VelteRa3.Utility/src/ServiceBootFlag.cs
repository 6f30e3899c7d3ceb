/*
 * Defines five members numbered 0 to 4 in order, so Start is the default.
 */
namespace VelteRa3.Utility {
public enum ServiceBootFlag { Start, SystemStart, AutoStart, DemandStart, Disabled }
}
