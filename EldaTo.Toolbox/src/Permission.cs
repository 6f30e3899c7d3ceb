namespace EldaTo.Toolbox
{
    /// <summary>
    /// Access level of a user; compared as a number (higher is more).
    /// </summary>
    public enum Permission
    {
        NotAuthorized = 0,
        Distributor = 200,
        Explicit = 250,
    }
}
