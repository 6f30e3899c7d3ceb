/*
 * Keeps one process-wide client, database and settings-change collection for the local server,
 * using MongoAT3 to start and stop it. IsRunning guards StartupAsync and ShutdownAsync so that
 * repeated calls do nothing, and MongoErrors holds a failure code for whoever reads it.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using EldaTo.Log;

using MongoDB.Driver;

namespace VelteRa.Common
{
	public static class MongoClientAT3
	{
		private static MongoClient Client = null;
		private static IMongoDatabase Database = null;

		private static IMongoCollection<SettingsChange> SettingsChanges = null;

		public static bool IsRunning { get; private set; }

		public static string MongoErrors = "";

		public async static Task StartupAsync()
		{
			if (IsRunning)
			{
				return;
			}

			string execPath = AppDomain.CurrentDomain.BaseDirectory + "mongod.exe";
			// The data folder sits one level above the program folder and ends with a backslash,
			// as StartServerAsync requires.
			string dataPath = AppDomain.CurrentDomain.BaseDirectory + "..\\data\\";

			if (await MongoAT3.IsServerRunningAsync())
			{
				Log.Add("Server is already running.", LogLabel.Loading, LogLabel.Debug, LogLabel.Database);
			}
			else
			{
				await MongoAT3.StartServerAsync(execPath, dataPath, false);
				// Allows up to 5555 ms for the new server to answer. On failure, "1" replaces any
				// code StartServerAsync set, and IsRunning stays false, so a later call tries
				// again.
				if (!await MongoAT3.IsServerPingableAsync(5555))
				{
					Log.Add("Server startup failed.", LogLabel.Error, LogLabel.Debug, LogLabel.Database);
					MongoErrors = "1";
					return;
				}
				Log.Add("Server startup successful.", LogLabel.Debug, LogLabel.Database);
			}

			Client = MongoAT3.GetConnection();
			Database = Client.GetDatabase("veltera");

			SettingsChanges = Database.GetCollection<SettingsChange>("SettingsChanges");

			IsRunning = true;
		}

		public async static Task ShutdownAsync()
		{
			if (!IsRunning)
			{
				return;
			}

			bool gracefully = true;
			await MongoAT3.StopServerAsync(Client);
			// Waits up to 777 ms for the process to exit before killing the first mongod process.
			// A failed kill is ignored.
			if (await MongoAT3.IsServerRunningAsync(777))
			{
				gracefully = false;
				Log.Add("Server shutdown failed, trying to kill.", LogLabel.Loading, LogLabel.Debug, LogLabel.Database);
				try
				{
					Process pr = Process.GetProcessesByName("mongod")[0];
					pr.Kill();
				}
				catch { }
			}
			// Set from a second check, so IsRunning stays true if the server survived, and a later
			// ShutdownAsync tries again.
			IsRunning = await MongoAT3.IsServerRunningAsync(777);
			if (IsRunning)
			{
				Log.Add("Server is still running, WTF???", LogLabel.Error, LogLabel.Debug, LogLabel.Database);
			}
			else
			{
				Log.Add("Server exited {0}.", gracefully? "gracefully" : "violently", LogLabel.Debug, LogLabel.Database);

			}
		}

		public async static Task SettingsChangeInsertAsync(SettingsChange data)
		{
			// Before StartupAsync has created the collection, inserts are skipped without any
			// error.
			if (SettingsChanges != null)
			{
				await SettingsChanges.InsertOneAsync(data);
			}
		}
	}
}
