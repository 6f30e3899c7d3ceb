/*
 * Four enumerations used across the namespace; Status fills both fields of StatusChangedEventArgs,
 * and each enum's first member is its default value.
 */
namespace EldaTo.OBFCM
{
    public enum AccessBy
    {
        None,
        CalleVik,
        EldaTo
    }

    public enum ObdType
    {
        None,
        Cap4220,
        Cap4250,
        EldaTo,
        TexaRC3,
        IxdalinESA
    }
    
    public enum Severity
    {
        Exc,
        Err,
        Wrn,
        Inf,
        Deb,
        TX_,
        RX_
    }

    public enum Status
    {
        Idle,
        Connecting,
        ProtocolSearching,
        DataReading
    }
}
