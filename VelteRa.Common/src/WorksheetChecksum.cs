/*
 * Value type grouping a vehicle version, vehicle time and measures checksum.
 */
using System;

namespace VelteRa.Common
{
    public struct WorksheetChecksum
    {
        public int VehicleVersion;
        public DateTime VehicleTime;
        public uint MeasuresChecksum;
    }
}
