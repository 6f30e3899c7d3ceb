/*
 * Enumerates the parameter conversion kinds named here; None is first, so it is the default zero
 * value.
 */
using System;

namespace VelteRa3.Utility
{
    public enum ParamConverterType
    {
        None,
        Boolean,
        Float,
        Date,
        DllName,
        MillisecToSec,
        FekLengSorrend,
        Lenyomas,
        MotorOldal,
        Meghajto,
        TempGyorsitasElemzes,
        Padtipus
    }
}
