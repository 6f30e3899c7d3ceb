namespace EldaTo.DataBase
{
    /// <summary>
    /// BaseX client for servers of version 8.0 and later. The login of OldBaseX already answers
    /// both the older and the newer greeting, so nothing differs.
    /// </summary>
    public class NewBaseX : OldBaseX
    {
        public NewBaseX(string host, int port, string database, string user, string password)
            : base(host, port, database, user, password)
        {
        }
    }
}
