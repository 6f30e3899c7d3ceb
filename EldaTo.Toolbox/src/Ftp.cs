using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// FTP libary
    /// </summary>
    public static class Ftp
    {
        /// <summary>
        /// Async download file from FTP
        /// </summary>
        public static async Task DownloadFileAsync(string fileName,string downloadUrl, string user, string password) => File.WriteAllBytes(fileName, (await DownloadAsync(downloadUrl, user, password)).ToArray());

        /// <summary>
        /// Async download string from FTP
        /// </summary>
        public static async Task<string> DownloadStringAsync(string downloadUrl, string user, string password) => Encoding.UTF8.GetString((await DownloadAsync(downloadUrl, user, password)).ToArray());

        /// <summary>
        /// Async download stream from FTP
        /// </summary>
        public static async Task<MemoryStream> DownloadAsync(string downloadUrl, string user, string password)
        {
            var client = new WebClient() { Credentials = new NetworkCredential(user, password) };
            // The whole file is held in memory before the stream is returned. The stream wraps the
            // downloaded array at position 0, so callers can read it at once, and an empty remote
            // file gives a zero-length stream.
            return new MemoryStream(await client.DownloadDataTaskAsync(new Uri(downloadUrl)));
        }

        /// <summary>
        /// Async upload file to FTP
        /// </summary>
        public static async Task UploadAsync(byte[] data, string uploadUrl, string user, string password)
        {
            var client = new WebClient() { Credentials = new NetworkCredential(user, password) };
            // The data is sent as the whole file content. Upload failures surface as a
            // WebException when the task is awaited.
            await client.UploadDataTaskAsync(uploadUrl, data);
        }

        /// <summary>
        /// Download file from FTP
        /// </summary>
        public static void DownloadFile(string fileName,string downloadUrl, string user, string password) => File.WriteAllBytes(fileName, Download(downloadUrl, user, password).ToArray());

        /// <summary>
        /// Download string from FTP
        /// </summary>
        public static string DownloadString(string downloadUrl, string user, string password) => Encoding.UTF8.GetString(Download(downloadUrl, user, password).ToArray());

        /// <summary>
        /// Download stream from FTP
        /// </summary>
        public static MemoryStream Download(string downloadUrl, string user, string password)
        {
            var client = new WebClient() { Credentials = new NetworkCredential(user, password) };
            // A failed login or a missing file surfaces as a WebException.
            return new MemoryStream(client.DownloadData(downloadUrl));
        }

        /// <summary>
        /// Upload to FTP
        /// </summary>
        public static void Upload(byte[] data, string uploadUrl, string user, string password)
        {
            var client = new WebClient() { Credentials = new NetworkCredential(user, password) };
            // This blocks until the server has taken all bytes, or throws a WebException.
            client.UploadData(uploadUrl, data);
        }
    }
}
