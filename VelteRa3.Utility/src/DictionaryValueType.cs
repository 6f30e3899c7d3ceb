/*
 * Defines three enum members with implicit values 0, 1 and 2.
 */
namespace VelteRa3.Utility {
public enum DictionaryValueType { MEGNEVEZES, KOD, KATEGORIA }
}
