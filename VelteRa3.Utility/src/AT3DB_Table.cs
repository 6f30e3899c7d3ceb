/*
 * Defines seven enum members, implicitly numbered 0 through 6 in declaration order, so Konfig is
 * the default.
 */
namespace VelteRa3.Utility {
public enum AT3DB_Table { Konfig, Munkalap, Szotar, Kat, Symbol, VelteRa3, KokirConv }
}
