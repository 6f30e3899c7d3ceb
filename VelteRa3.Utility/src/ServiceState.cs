/*
 * Unknown is -1, so an unset ServiceState defaults to NotFound (0), not Unknown.
 */
namespace VelteRa3.Utility {
public enum ServiceState { Unknown = -1, NotFound = 0, Stop = 1, Run = 2, Stopping = 3, Starting = 4 }
}
