/*
 * Access flags for a file mapping view; [Flags] lets them be combined bitwise.
 */
using System;

namespace EldaToWiFiInterface
{
    [Flags]
    internal enum MMFileAccess : uint
    {
        FileMapCopy = 0x0000001,
        FileMapWrite = 0x0000002,
        FileMapRead = 0x0000004,
        FileMapAllAccess = 0x001f,
        FileMapExecute = 0x0000020
    }
}
