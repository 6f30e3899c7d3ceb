/*
 * Controls a local mongod server. It launches the executable with a data and log path, asks the
 * server to shut down through the admin database, builds clients for localhost port 27017, and
 * checks whether the server answers a ping or whether a mongod process is alive. StartServerAsync
 * catches its own failures and reports them only through MongoClientAT3.MongoErrors, as a code
 * string naming the step that failed. MongoClientAT3 calls these in order: a process check, a
 * start and a ping wait, then GetConnection. On shutdown it sends the stop command, followed by
 * process checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using EldaTo.Log;


using MongoDB;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;


namespace VelteRa.Common
{
    internal static class MongoAT3
    {

        public async static Task StartServerAsync(string mongodPath, string dataPath, bool isAuthEnabled)
        {
            // Stays "5" unless one of the checks below sets a finer code, so a failure while
            // creating the log folder or starting the process reports "5".
            string kod = "5";
            try
            {
                if (string.IsNullOrWhiteSpace(mongodPath))
                {
                    kod = "5.1";
                    throw new ArgumentNullException("mongodPath", "MongoDB local server path can not be empty.");
                }
                if (string.IsNullOrWhiteSpace(dataPath))
                {
                    kod = "5.2";
                    throw new ArgumentNullException("dataPath", "MongoDB local database path can not be empty.");
                }

                if (!File.Exists(mongodPath))
                {
                    kod = "5.3";
                    throw new FileNotFoundException("MongoDB local server not found.", mongodPath);
                }

                // dataPath must end with a backslash, because "log\" is appended directly:
                // "C:\x\data\" gives the log folder "C:\x\data\log\".
                if (!Directory.Exists(dataPath+ "log\\"))
                {
                    Directory.CreateDirectory(dataPath+ "log\\");
                }

                Process proc = new Process();
                proc.StartInfo.FileName = mongodPath;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = false;
                // --dbpath gets the path with its trailing backslashes trimmed, e.g. "C:\x\data",
                // and --logpath points to veltera.log.txt inside the log folder. --auth is added
                // only when isAuthEnabled is true.
                proc.StartInfo.Arguments = (isAuthEnabled? "--auth " : null) +
                    "--dbpath \"" + dataPath.TrimEnd('\\') + "\" --logpath \"" + dataPath + "log\\veltera.log.txt\" --journal";
                proc.Start();

                // Returns after a short pause without waiting for the server to accept
                // connections. Readiness is checked separately by IsServerPingableAsync.
                await Task.Delay(9);
            }
            catch(Exception ex)
            {
                Log.Add(ex, LogLabel.Debug, LogLabel.Database);
                Log.Add("Error during server startup.", LogLabel.Error, LogLabel.Debug, LogLabel.Database);

                // Exceptions never leave this method. The step code is stored where the startup
                // sequence can read it.
                MongoClientAT3.MongoErrors = kod;
            }
        }

        public async static Task StopServerAsync(MongoClient client)
        {
            try
            {
                // A null client is skipped, and any error from the shutdown command is ignored, so
                // callers confirm the stop by watching the process, as ShutdownAsync does.
                if (client != null)
                {
                    var database = client.GetDatabase("admin");
                    await database.RunCommandAsync(new JsonCommand<BsonDocument>("{ shutdown: 1 }"));
                }
            }
            catch { }
        }

        public static MongoClient GetConnection(string username = null, string password = null)
        {
            bool hasLogin = true;
            if (string.IsNullOrWhiteSpace(username))
            {
                hasLogin = false;
            }
            try
            {
                // Enums are stored as strings, members holding default values are left out when
                // writing, and unknown fields are ignored when reading. The filter t => true
                // applies this to every type.
                var pack = new ConventionPack
                {
                    new EnumRepresentationConvention(BsonType.String),
                    new IgnoreIfDefaultConvention(true),
                    new IgnoreExtraElementsConvention(true)
                };
                ConventionRegistry.Register("MongoConventions", pack, t => true);


                // Credentials go into the connection string only when a username is given, so a
                // password without a username is dropped.
                if (hasLogin)
                {
                    return new MongoClient("mongodb://" + username + ":" + password + "@localhost:27017/?directConnection=true");
                }
                else
                {
                    return new MongoClient("mongodb://localhost:27017/?directConnection=true");
                }
            }
            catch (Exception ex)
            {
                Log.Add("Error connecting to database.", LogLabel.Error, LogLabel.Debug);
                Log.Add(ex, LogLabel.Debug);
                return null;
            }

        }

        /// <summary>
        /// Sends a single ping and waits for it in slices until it completes or the deadline
        /// passes.
        /// </summary>
        public async static Task<bool> IsServerPingableAsync(int timeout = 333)
        {
            var mongoClient = new MongoClient("mongodb://localhost:27017");
            var database = mongoClient.GetDatabase("admin");
            var pingTask = database.RunCommandAsync(new JsonCommand<BsonDocument>("{ ping: 1 }"));
            bool isRunning = false;
            // The deadline uses the requested timeout, while each wait slice is capped at 999 ms.
            // With 5555, the loop can wait through about six slices before giving up.
            int deadline = Environment.TickCount + timeout;
            if (timeout > 999)
            {
                timeout = 999;
            }
            while (!isRunning && Environment.TickCount <= deadline)
            {
                int start = Environment.TickCount;
                Log.Add(EldaTo.Toolbox.Util.ExtendedASCII.GetBytes("{ ping: 1 }"), LogLabel.Data, LogLabel.Debug, LogLabel.Database);
                // The same ping task is awaited in every round, so a late answer still ends the
                // loop in a later slice. Each round logs the request, and then the outcome with
                // the elapsed milliseconds.
                if (await Task.WhenAny(pingTask, Task.Delay(timeout)) == pingTask)
                {
                    isRunning = true;
                }
                int end = Environment.TickCount;
                string dataJson = "{ ping: " + isRunning.ToString().ToLower() + ", time: " + (end - start).ToString() + " }";
                Log.Add(EldaTo.Toolbox.Util.ExtendedASCII.GetBytes(dataJson), LogLabel.DataAnswer, LogLabel.Debug, LogLabel.Database);
            }

            return isRunning;
        }

        /// <summary>
        /// With the default timeout, the loop body runs once after a 9 ms pause. With a positive
        /// timeout, it keeps polling until no mongod process is found, the first one has exited, or
        /// the time runs out. Only the first process in the returned array is inspected.
        /// </summary>
        public async static Task<bool> IsServerRunningAsync(int timeoutOfWaitingForStop = 0)
        {
            int start = Environment.TickCount;
            Process[] mongoProcesses;
            do
            {
                await Task.Delay(9);
                mongoProcesses = Process.GetProcessesByName("mongod");
            } while (Environment.TickCount < start + timeoutOfWaitingForStop && mongoProcesses != null && mongoProcesses.Length > 0 && !mongoProcesses[0].HasExited);
            return mongoProcesses != null && mongoProcesses.Length > 0 && !mongoProcesses[0].HasExited;
        }

    }
}
