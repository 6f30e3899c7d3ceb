/*
 * Holds Hungarian user-facing messages, looked up by a fixed English key. Most keys come in groups
 * of four per data frame kind (VIN, base, the three plug-in hybrid frames, MIL and DTC): received,
 * processed, processing error, and nothing proper received. Other keys cover setup checks, port
 * and connection steps and thread shutdown. A few values carry composite format placeholders such
 * as {0}, so they must be filled with string.Format and the right number of arguments before
 * display.
 */
using System.Collections.Generic;

namespace EldaTo.OBFCM
{
    /// <summary>
    /// Static class, so the dictionary is built once when the type is first touched and is shared
    /// by every caller.
    /// </summary>
    public static class Language
    {
        #region " HUNGARIAN "

        /// <summary>
        /// Built with a collection initializer, which calls Add for each pair, so a duplicate key
        /// throws while the type initializes and makes the whole class unusable. Keys use the
        /// default ordinal, case-sensitive comparer, and reading a missing key through the indexer
        /// throws KeyNotFoundException. OpeningPortForObdReader needs three format arguments, while
        /// UnableToOpenTheSerialPort and ProtocolFound need one each. Giving fewer arguments than
        /// the highest placeholder index makes string.Format throw FormatException.
        /// </summary>
        public static Dictionary<string, string> Hungarian = new Dictionary<string, string>()
        {
            { "AccessLevelIsNotSet", "Hozzáférési szint nincs beállítva." },
            { "MeasureAlreadyInProgress", "Egy kiolvasás már folyamatban van." },
            { "DeviceTypeIsNotSet", "Készülék típus nincs beállítva." },
            { "DeviceTypeIsNotAvailableForGainedAccessLevel", "Nem választható ez az OBD olvasó ezen a hozzáférési szinten." },
            { "SerialPortNameIsNotSet", "Nincs beállítva kommunikációs port." },
            { "SerialPortBaudIsNotSet", "Nincs beállítva a kommunikáció sebessége." },
            { "OpeningPortForObdReader", "Kommunikációs port ({0}@{1}) nyitása a {2} OBD olvasónak..." },
            { "UnableToOpenTheSerialPort", "Nem nyitható meg a kommunikációs port ({0})." },
            { "PortOpened", "Kommunikációs port megnyitva." },
            { "ConnectionEstablished", "Kapcsolat felépítve." },
            { "ProtocolFound", "Protokoll azonosítva ({0})." },
            { "UnableToReadAnyDataFromTheVehicle", "Nem olvasható ki adat a járműből." },
            { "DataReadedFromTheVehicle", "Adatok kiolvasva a járműből." },
            { "CommunicationProtocolCannotBeFound", "Kommunikációs protokoll nem található." },
            { "UnableToConnectToTheDevice", "Nem lehet kapcsolódni az OBD olvasóhoz." },
            { "PortClosed", "Kommunikációs port lezárva." },
            { "CommThreadEnded", "Kommunikációs szál leállt." },
            { "MainThreadEnded", "Kiolvasó szál leállt." },
            { "VinDataFrameReceived", "VIN adatok kiolvasva." },
            { "VinDataFrameProcessed", "VIN adatok feldolgozva." },
            { "ErrorDuringProcessingVinDataFrame", "Hiba a VIN adatok feldolgozása közben." },
            { "NoProperVinDataFrameReceived", "Nem olvasható ki VIN adat a járműből." },
            { "BaseDataFrameReceived", "Alapadatok kiolvasva." },
            { "BaseDataFrameProcessed", "Alapadatok feldolgozva." },
            { "BaseDataFrameProcessedMissingLifetimeFuel", "Alapadatok feldolgozva. Hiányzó élettartam fogyasztási adat helyettesítve a részleges fogyasztási adattal." },
            { "ErrorDuringProcessingBaseDataFrame", "Hiba az alapadatok feldolgozása közben." },
            { "NoProperBaseDataFrameReceived", "Nem olvasható ki alapadat a járműből." },
            { "ExtendedDataFrame1Received", "Plug-in hibrid adatok első csomagja kiolvasva." },
            { "ExtendedDataFrame1Processed", "Plug-in hibrid adatok első csomagja feldolgozva." },
            { "ErrorDuringProcessingExtendedDataFrame1", "Hiba a plug-in hibrid adatok első csomagjának feldolgozása közben." },
            { "NoProperExtendedDataFrame1Received", "Nem olvasható ki a plug-in hibrid adatok első csomagja a járműből." },
            { "ExtendedDataFrame2Received", "Plug-in hibrid adatok második csomagja kiolvasva." },
            { "ExtendedDataFrame2Processed", "Plug-in hibrid adatok második csomagja feldolgozva." },
            { "ErrorDuringProcessingExtendedDataFrame2", "Hiba a plug-in hibrid adatok második csomagjának feldolgozása közben." },
            { "NoProperExtendedDataFrame2Received", "Nem olvasható ki a plug-in hibrid adatok második csomagja a járműből." },
            { "ExtendedDataFrame3Received", "Plug-in hibrid adatok harmadik csomagja kiolvasva." },
            { "ExtendedDataFrame3Processed", "Plug-in hibrid adatok harmadik csomagja feldolgozva." },
            { "ErrorDuringProcessingExtendedDataFrame3", "Hiba a plug-in hibrid adatok harmadik csomagjának feldolgozása közben." },
            { "NoProperExtendedDataFrame3Received", "Nem olvasható ki a plug-in hibrid adatok harmadik csomagja a járműből." },
            { "MilDataFrameReceived", "MIL adatok kiolvasva." },
            { "MilDataFrameProcessed", "MIL adatok feldolgozva." },
            { "ErrorDuringProcessingMilDataFrame", "Hiba a MIL adatok feldolgozása közben." },
            { "NoProperMilDataFrameReceived", "Nem olvasható ki MIL adat a járműből." },
            { "DtcDataFrameReceived", "DTC adatok kiolvasva." },
            { "DtcDataFrameProcessed", "DTC adatok feldolgozva." },
            { "ErrorDuringProcessingDtcDataFrame", "Hiba a DTC adatok feldolgozása közben." },
            { "NoProperDtcDataFrameReceived", "Nem olvasható ki DTC adat a járműből." },
        };

        #endregion
    }
}
