namespace EldaToWiFiInterface
{
    /// <summary>
    /// Win32 PAGE_* protection of a new file mapping (CreateFileMapping flProtect).
    /// </summary>
    internal enum MMFileProtection : uint
    {
        PageReadOnly = 0x02,
        PageReadWrite = 0x04,
        PageWriteCopy = 0x08
    }
}
