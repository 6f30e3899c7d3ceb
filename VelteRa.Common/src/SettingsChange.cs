using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// One entry of the local SettingsChanges log.
    /// </summary>
    public class SettingsChange : DataModel
    {
    }
}
