namespace VelteRa3.Utility
{
    /// <summary>
    /// The numeric values increase with access rights, so levels can be compared by size.
    /// </summary>
    public enum UserLevel
    {
        Guest = 10,
        Distrib = 20,
        Admin = 30
    }
}
