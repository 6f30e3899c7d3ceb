using System;

namespace EldaTo.Hardware.HardwareKey
{
    /// <summary>
    /// These values are stored in DistributorID, and a TID carries them as 8 hex digits.
    /// </summary>
    public enum Distributor
    {
        None = 0,
        Eldato = 1
    }

    /// <summary>
    /// ID is 0 when no key is present. TIDclass relies on Decrypt returning the text given to
    /// Encrypt.
    /// </summary>
    public interface IHardwareKey : IDisposable
    {
        /// <summary>
        /// Is hardwarekey connected?
        /// </summary>
        bool IsFound { get; }

        /// <summary>
        /// unique value of IHDW key, equally 0 if failure
        /// </summary>
        UInt64 ID { get; }

        /// <summary>
        /// ID of dealer
        /// </summary>
        int DistributorID { get; }

        /// <summary>
        /// Encrypts the text
        /// </summary>
        byte[] Encrypt(string Text);

        /// <summary>
        /// Decrypts the data back into text
        /// </summary>
        string Decrypt(byte[] Data);

        /// <summary>
        /// Event is triggered when changes are made to protection key
        /// </summary>
        event EventHandler ChangedEvent;

    }
}
