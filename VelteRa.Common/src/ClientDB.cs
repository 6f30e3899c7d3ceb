/*
 * Runs a local MongoDB server beside the application and writes settings-change records into it.
 * StartupAsync launches mongod from the application folder, with data one level up, unless a
 * server already answers. It then opens the veltera database and its collection. ShutdownAsync
 * asks the server to stop, kills a mongod process if it lingers, and checks again. IsRunning is
 * the flag both methods test, and SettingsChangeInsertAsync does nothing until StartupAsync has
 * completed.
 */
using MongoDB.Driver;
using EldaTo.Devices;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading.Tasks;
using EldaTo.Log;

namespace VelteRa.Common
{
	public static class ClientDB
	{
		private static MongoClient Client;
		private static IMongoDatabase Database;
		private static IMongoCollection<SettingsChange> SettingsChanges;

		public static bool IsRunning { get; private set; }

		public static async Task StartupAsync()
		{
			// Idempotent call, don't start if already started
			if (IsRunning) return;

			// Set paths
			string execPath = AppDomain.CurrentDomain.BaseDirectory + @"mongod.exe";
			string dataPath = AppDomain.CurrentDomain.BaseDirectory + @"..\data\";

			// Check if server is up
			if (!await Mongo.IsServerRunningAsync())
			{
				Log.Add("Server startup in progress...", LogLabel.DB, LogLabel.INFO);

				// Start server
				await Mongo.StartServerAsync(execPath, dataPath, false);

				// Wait for server to start listening
				if (!await Mongo.IsServerPingableAsync("localhost:27017"))
				{
					Log.Add("Server startup failed.", LogLabel.ERROR, LogLabel.DB, LogLabel.INFO);
					// Returning here keeps IsRunning false and the collection null, so inserts are
					// skipped and a later StartupAsync tries again.
					return;
				}
			}

			Log.Add("Server is up and running.", LogLabel.DB, LogLabel.INFO);
			Client = Mongo.GetConnection("localhost:27017");
			Database = Client.GetDatabase("veltera");

			// The collection name comes from nameof and is the text SettingsChanges, so renaming
			// the field changes which collection is written.
			SettingsChanges = Database.GetCollection<SettingsChange>(nameof(SettingsChanges));

			IsRunning = true;
		}

		public static async Task ShutdownAsync()
		{
			// Idempotent call, don't shutdown if not started
			if (!IsRunning) return;

			// Shutdown server
			bool gracefully = true;
			Log.Add($"Server is shutting down...", LogLabel.DB, LogLabel.INFO);

			await Mongo.StopServerAsync(Client);
			if (await Mongo.IsServerRunningAsync(777))
			{
				gracefully = false;
				Log.Add("Server shutdown failed, trying to kill...", LogLabel.WARNING, LogLabel.DB, LogLabel.INFO);

				// Force kill, ignore errors
				try
				{ System.Diagnostics.Process.GetProcessesByName("mongod")[0].Kill(); }
				catch { }
			}

			// Check if server actually shut down
			if (IsRunning = await Mongo.IsServerRunningAsync(777))
				Log.Add("Server is still running, WTF???", LogLabel.ERROR, LogLabel.DB, LogLabel.INFO);
			else
				Log.Add("Server exited {0}.", gracefully ? "gracefully" : "violently", LogLabel.DB, LogLabel.INFO);
		}

		/// <summary>
		/// Quietly skips the write while the collection is unset, with no error reported.
		/// </summary>
		public static async Task SettingsChangeInsertAsync(SettingsChange data) {
			if (SettingsChanges != null)
				await SettingsChanges.InsertOneAsync(data);
		}
	}
}
