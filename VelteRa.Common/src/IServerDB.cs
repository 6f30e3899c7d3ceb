/*
 * Declares the server-side store, which connects either with defaults or with an explicit path,
 * name and password. It creates, reads, searches and updates customers, settings, tokens,
 * mandates, worksheets, vehicles and global data. Create and global-data update methods report a
 * bool, customer updates report a SaveResult, and settings updates pair a SaveResult with an int.
 * Tokens are validated to an int, and fingerprints are saved against a token, returning a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelteRa.Common
{
    public interface IServerDB
    {
        void Connect();
        void Connect(string path, string name, string psw);
        Task<bool> IsConnected(int timeout = 500);

        Task<bool> DbCreateCustomerAsync(Customer customer);
        Task<bool> DbCreateSettingsAsync(Settings setting);
        Task<bool> DbCreateTokenAsync(Token token);
        Task<bool> DbCreateMandateAsync(Mandate mandate);
        Task<bool> DbCreateGlobalData(GlobalData globalData);
        Task<bool> DbCreateGlobalUser(EldaTo.Toolbox.User user);

        Task<Customer> DbGetCustomerByCodeAsync(string code);
        Task<List<Customer>> DbGetCustomersAsync(int maxResult);
        Task<long> DbGetCustomerCountAsync();
        Task<bool> DbGetIsCustomerCodeExistsAsync(string code);
        Task<List<Customer>> SearchCustomersAsync(string term, int maxResults);

        Task<Settings> DbGetSettingsByCodeAsync(string code);
        Task<List<Settings>> DbGetAllSettingsAsync();
        Task<List<Settings>> SearchSettingsAsync(string code, bool showAll);

        Task<List<Token>> DbGetTokensByCodeAsync(string code);
        Task<List<Token>> DbGetAllTokenAsync();

        Task<List<Mandate>> DbGetMandateByCodeAsync(string code, bool showAll = true);
        Task<List<Mandate>> DbGetAllMandateAsync();

        Task<Worksheet> DbGetWorkSheetAsync(string code);

        /// <summary>
        /// Unlike the client store's search, which takes the licence number and vin separately,
        /// this search takes a single text.
        /// </summary>
        Task<List<Vehicle>> SearchVehicleAsync(string searchText, int? max = 10);
        Task<Vehicle> GetVehicleAsync(string licenseNo);

        Task<GlobalData> DbGetGlobalData();

        Task<SaveResult> DbUpdateCustomerAsync(Customer customer);
        Task<(SaveResult, int)> DbUpdateSettingsAsync(string userId, Settings settings);
        Task<string> SaveFingerprintAsync(string fingerprint, string token);
        Task<Customer> DbGetCustomerByClientCodeAsync(string code);
        Task<string> getSoftwareVersionOfClientByClientCode(string code);
        Task<bool> DbUpdateGlobalData(GlobalData globalData);
        Task<int> DbValidateTokenAsync(Token token);
    }
}
