/*
 * Names for log entries, and the event argument that carries one data log entry.
 */
namespace EldaTo.Log
{
    /// <summary>
    /// Labels of log entries; written into the entries by name.
    /// </summary>
    public enum LogLabel
    {
        /// <summary>
        /// Members that differ only in case, such as ERROR and Error, are separate values with
        /// separate names.
        /// </summary>
        appError, CheckOne, Capelec, Client, COMPACT, Data, DataAnswer, DataIn, DataOut, Database, DB, Debug, Device,
        Err, ERROR, Error, Exception, FULL, IMPORTANT, IN, Incomplete, INFO, Info, Information, Loading, MIFList,
        MIFParam, ModBus, OBFCM, OT, Rx_Bytes, SerialIn, SerialOut, Server, Texa, Trace, Tx, Tx_Bytes, UDP, WARNING,
        Warning, Wrn,
    }

    public class DataLogEventArgs : System.EventArgs
    {
        public DataLogEntry Log;
        public DataLogEventArgs(DataLogEntry log) { this.Log = log; }
    }
}
