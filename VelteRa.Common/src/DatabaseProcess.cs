/*
 * Declares the asynchronous storage contracts the program codes against. IClientDb covers a store
 * with StartupAsync and ShutdownAsync, settings, a single customer record, worksheets, vehicles
 * and global data. IServerDb covers many customers plus settings, tokens, mandates, fingerprints
 * and client version lookups. Settings, customers, vehicles and global data appear on both sides.
 */
using EldaTo.Log;
using EldaTo.Toolbox;

using System.Threading.Tasks;
using System.Collections.Generic;


namespace VelteRa.Common
{
    public interface IClientDb
    {
        bool IsRunning { get; }
        /// <summary>
        /// Unlike IsRunning, MongoErrors can be set by callers as well as read.
        /// </summary>
        string MongoErrors { get; set; }

        Task StartupAsync();
        Task ShutdownAsync();

        /// <summary>
        /// The timeout defaults to 500, the same default as IServerDb.IsConnected.
        /// </summary>
        Task<bool> IsConnected(int timeout = 500);

        /// <summary>
        /// Nullable results here and on later members mean callers must handle null before use.
        /// </summary>
        Task<Settings?> SettingsReadAsync();
        /// <summary>
        /// userId is required on every call, while uploadToServer defaults to false.
        /// </summary>
        Task<bool> SettingsUpsertAsync(Settings setting, string userId, bool uploadToServer = false);
        
        Task<Customer?> CustomerReadAsync();
        Task<bool> CustomerUpsertAsync(Customer customer);
        
        Task<Worksheet?> GetWorksheetAsync(string code);
        Task<bool> InsertWorksheetAsync(Worksheet ws);
        Task<bool> UpdateWorksheetAsync(Worksheet ws);
        Task<bool> IsWorksheetClosedAsync(string code);
        Task<Dictionary<string, uint>> GetClosedWorksheetsByDate(int months);
        Task<List<Worksheet>> GetOpenedWorksheets();

        /// <summary>
        /// max is a nullable int defaulting to 10, so callers may also pass null explicitly; the
        /// worksheet and vehicle searches on both interfaces share this default.
        /// </summary>
        Task<List<Worksheet>> SearchWorksheetByLicenseNoAndVinAsync(string Code, string licenseNo, string vin, int? max = 10);
        Task<List<Vehicle>?> SearchVehicleAsync(string licenseNo, string vin, int? max = 10);
        Task<Vehicle?> GetVehicleAsync(string licenseNo);
        Task<GlobalData> GetGlobalData();
        Task<bool> UpdateGlobalData(GlobalData globalData);
    }

    public interface IServerDb
    {
        void Connect();
        /// <summary>
        /// Both Connect overloads are synchronous, unlike every other member of IServerDb.
        /// </summary>
        void Connect(string path, string name, string psw);

        Task<bool> IsConnected(int timeout = 500);

        Task<bool> DbCreateCustomerAsync(Customer customer);
        Task<bool> DbCreateSettingsAsync(Settings setting);
        Task<bool> DbCreateTokenAsync(Token token);
        Task<bool> DbCreateMandateAsync(Mandate mandate);

        Task<bool> DbCreateGlobalData(GlobalData globalData);
        Task<bool> DbCreateGlobalUser(User user);
        Task<Customer?> DbGetCustomerByCodeAsync(string code);
        Task<List<Customer>?> DbGetCustomersAsync(int maxResult);
        Task<long> DbGetCustomerCountAsync();
        Task<bool> DbGetIsCustomerCodeExistsAsync(string code);
        Task<List<Customer>?> SearchCustomersAsync(string term, int maxResults);

        Task<Settings?> DbGetSettingsByCodeAsync(string code);
        Task<List<Settings>?> DbGetAllSettingsAsync();
        Task<List<Settings>?> SearchSettingsAsync(string code, bool showAll);

        Task<List<Token>?> DbGetTokensByCodeAsync(string code);
        Task<List<Token>?> DbGetAllTokenAsync();

        /// <summary>
        /// showAll defaults to true here, while SearchSettingsAsync requires the caller to pass it.
        /// </summary>
        Task<List<Mandate>?> DbGetMandateByCodeAsync(string code, bool showAll = true);
        Task<List<Mandate>?> DbGetAllMandateAsync();

        Task<Worksheet?> DbGetWorkSheetAsync(string code);

        Task<List<Vehicle>?> SearchVehicleAsync(string searchText, int? max = 10);
        Task<Vehicle?> GetVehicleAsync(string licenseNo);

        Task<GlobalData> DbGetGlobalData();

        Task<SaveResult> DbUpdateCustomerAsync(Customer customer);
        /// <summary>
        /// Returns a SaveResult paired with an int, whereas DbUpdateCustomerAsync returns the
        /// SaveResult alone.
        /// </summary>
        Task<(SaveResult, int)> DbUpdateSettingsAsync(string userId, Settings settings);

        Task<string> SaveFingerprintAsync(string fingerprint, string token);
        Task<Customer?> DbGetCustomerByClientCodeAsync(string code);
        Task<string> getSoftwareVersionOfClientByClientCode(string code);
        Task<bool> DbUpdateGlobalData(GlobalData globalData);
        Task<int> DbValidateTokenAsync(Token token);
    }
}
