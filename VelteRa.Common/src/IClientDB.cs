/*
 * Declares the asynchronous store a client uses for its settings, customer, worksheets, vehicles
 * and global data, along with startup, shutdown and a connection check whose timeout defaults to
 * 500. Worksheets are looked up by code. The search methods cap their results through a nullable
 * maximum that defaults to 10.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelteRa.Common
{
    public interface IClientDB
    {
        bool IsRunning { get; }

        Task StartupAsync();
        Task ShutdownAsync();
        Task<bool> IsConnected(int timeout = 500);

        Task<Settings> SettingsReadAsync();
        Task<bool> SettingsUpsertAsync(Settings setting, string userId);

        Task<Customer> CustomerReadAsync();
        Task<bool> CustomerUpsertAsync(Customer customer);

        Task<Worksheet> GetWorksheetAsync(string code);
        Task<bool> InsertWorksheetAsync(Worksheet ws);
        Task<bool> UpdateWorksheetAsync(Worksheet ws);
        Task<bool> IsWorksheetClosedAsync(string code);
        Task<Dictionary<string, uint>> GetClosedWorksheetsByDate(int months);
        Task<List<Worksheet>> GetOpenedWorksheets();
        Task<List<Worksheet>> SearchWorksheetByLicenseNoAndVinAsync(string Code, string licenseNo, string vin, int? max = 10);

        Task<List<Vehicle>> SearchVehicleAsync(string licenseNo, string vin, int? max = 10);
        Task<Vehicle> GetVehicleAsync(string licenseNo);

        Task<GlobalData> GetGlobalData();
        Task<bool> UpdateGlobalData(GlobalData globalData);
    }
}
