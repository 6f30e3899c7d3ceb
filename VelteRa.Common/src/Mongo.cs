using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.Options;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using EldaTo.Log;
using EldaTo.Toolbox;
using static EldaTo.Toolbox.Util;

namespace VelteRa.Common;

#region MongoDB Class

/// <summary>
/// Provides static methods for managing a MongoDB server and connecting to it.
/// </summary>
public static class Mongo
{
    #region Local DB Startup and Shut-down.

    /// <summary>
    /// Starts a local MongoDB server.
    /// </summary>
    /// <param name="mongodPath">The path of the server directory.</param>
    /// <param name="dataPath">The database directory.</param>
    /// <param name="isAuthEnabled">Indicates if authentication should be enabled for MongoDB.</param>
    /// <returns>An empty string if the server was started, the error code otherwise.</returns>
    public static async Task<string> StartServerAsync(string mongodPath, string dataPath, bool isAuthEnabled)
    {
        // The returned error code shows which step failed: "5" for a general failure, "5.1" to
        // "5.3" for the checks below.
        string temp = "5";

        try
        {
            if (string.IsNullOrWhiteSpace(mongodPath))
            {
                temp = "5.1";
                throw new ArgumentNullException(nameof(mongodPath), "MongoDB local server path can not be empty.");
            }
            else if (string.IsNullOrWhiteSpace(dataPath))
            {
                temp = "5.2";
                throw new ArgumentNullException(nameof(dataPath), "MongoDB local database path can not be empty.");
            }
            else if (!File.Exists(mongodPath))
            {
                temp = "5.3";
                throw new FileNotFoundException("MongoDB local server not found.", mongodPath);
            }

            // dataPath is concatenated directly, so it must end with a backslash, otherwise "log"
            // is joined onto the last folder name.
            if (!Directory.Exists($@"{dataPath}log\"))
            {
                Directory.CreateDirectory($@"{dataPath}log\");
            }

            Process server = new() // Starts local database server.
            {
                StartInfo =
                {
                  FileName = mongodPath,
                  CreateNoWindow = true,
                  UseShellExecute = false,
                  Arguments = $@"{(isAuthEnabled ? "--auth " : null)}--dbpath ""{dataPath.TrimEnd('\\')}"" --logpath ""{dataPath}log\veltera.log.txt"" --journal"
                }
            };
            server.Start();
            // Success only means the process was launched; readiness is not awaited, so callers
            // should check with IsServerPingableAsync.
            await Task.Delay(0009);
            return ""; //Nincs hiba
        }
        catch (Exception ex)
        {
            Log.Add(ex, LogLabel.FULL, LogLabel.COMPACT);
            Log.Add($"Error during server startup.", LogLabel.ERROR, LogLabel.FULL, LogLabel.COMPACT);
            return temp;
        }
    }

    /// <summary>
    /// Stops a local MongoDB server.
    /// </summary>
    /// <param name="client">The client from where we can access the 'admin' database.</param>
    /// <returns>An empty task.</returns>
    public static async Task StopServerAsync(MongoClient client)
    {
        // Catches everything, because the shutdown command drops the connection and the driver
        // throws even when the shutdown worked.
        try
        {
            if (client != null)
            {
                IMongoDatabase adminDatabase = client.GetDatabase("admin");
                BsonDocument result = await adminDatabase.RunCommandAsync(
                    new JsonCommand<BsonDocument>("{ shutdown: 1 }"));
            }
        }
        catch
        { } // Exception got thrown when a server shuts down. So we don't log it.
    }

    /// <summary>
    /// Creates a client from where we can access the 'admin' database.
    /// </summary>
    /// <param name="DbPath">The path of the database.</param>
    /// <param name="username">The name of a DB user that have 'admin' role.</param>
    /// <param name="password">The password of the user.</param>
    /// <returns>A MongoClient instance if successful. Null, otherwise.</returns>
    public static MongoClient GetConnection(string DbPath, string username = null, string password = null)
    {
        try
        {
            #region MongoDB Attributes registration

            // Runs on every call; repeated calls register the provider and conventions again.
            BsonSerializer.RegisterSerializationProvider(new EnumCompositeSerializationProvider());

            string conventionName = "MongoConventions";
            ConventionPack pack = new ConventionPack() // Ignores null and extra elements rather than throwing an exception while loading.
            {
                new IgnoreIfDefaultConvention(true),
                new IgnoreExtraElementsConvention(true)
            };
            // The filter t => true applies these conventions to every type, not only this
            // application's models.
            ConventionRegistry.Register(conventionName, pack, t => true);

            string setterConventionName = "PublicSettersOnly";
            ConventionPack pack2 = new ConventionPack()
            {
                new PublicSetterConvention()
            };
            ConventionRegistry.Register(setterConventionName, pack2, t => true);

            // Builds class maps up front for every concrete DataModel subtype found in the loaded
            // assemblies.
            RegisterSubtypes(typeof(DataModel));

            #endregion


            // Credentials are escaped so characters such as '@' or ':' don't corrupt the URI; a
            // missing password becomes an empty string.
            return string.IsNullOrWhiteSpace(username) ?
                new MongoClient($"mongodb://{DbPath}/?directConnection=true") :
                new MongoClient($"mongodb://{Uri.EscapeDataString(username)}:{Uri.EscapeDataString(password ?? "")}@{DbPath}/?directConnection=true");
        }
        catch (Exception ex)
        {
            Log.Add($"Error connecting to database.", LogLabel.ERROR, LogLabel.FULL);
            Log.Add(ex, LogLabel.FULL);
            return null;
        }
    }

    /// <summary>
    /// Determines if the server is running on a given port and IP address,
    /// and sends byte information about the ping time.
    /// </summary>
    /// <param name="path">The DB Path.</param>
    /// <param name="timeout">The maximum time, the ping should wait.</param>
    /// <returns>Returns true, if the server is pingable.</returns>
    public static async Task<bool> IsServerPingableAsync(string path, int timeout = 0333)
    {
        // The ping is sent once; the loop below only waits on that single task instead of sending
        // it again.
        Task<BsonDocument> task = new MongoClient($"mongodb://{path}")
                              .GetDatabase("admin")
                              .RunCommandAsync(new JsonCommand<BsonDocument>("{ ping: 1 }"));
        bool ok = false;

        // Environment.TickCount wraps around after about 24.9 days, which can upset this
        // comparison.
        int deadline = Environment.TickCount + timeout;

        while (!ok && (Environment.TickCount <= deadline))
        {
            int start = Environment.TickCount;

            Log.Add(ExtendedASCII.GetBytes("{ ping: 1 }"), LogLabel.Client, LogLabel.FULL, LogLabel.COMPACT);

            // Each wait is capped at 999 ms; with the default 333 ms timeout there is a single
            // wait of 333 ms.
            if (await Task.WhenAny(task, Task.Delay(timeout > 0999 ? 0999 : timeout)) == task)
            {
                ok = true;
            }

            int end = Environment.TickCount;

            var details = $"{{ ping: {ok.ToString().ToLower()}, time: {end - start} }}";
            Log.Add(ExtendedASCII.GetBytes(details), LogLabel.Server, LogLabel.FULL, LogLabel.COMPACT);
        }

        return ok;
    }

    /// <summary>
    /// Repeatedly checks and waits for the Mongod Process to stop,
    /// return false, if the process is no longer running, true otherwise.
    /// </summary>
    /// <param name="timeoutOfWaitingForStop">The time to wait before returning.</param>
    public static async Task<bool> IsServerRunningAsync(int timeoutOfWaitingForStop = 0)
    {
        // With the default timeout of 0 the loop runs once: one 9 ms delay, then a single process
        // check.
        int start = Environment.TickCount;

        Process[] processes;

        do
        {
            await Task.Delay(0009);

            processes = Process.GetProcessesByName("mongod");

        } while ((Environment.TickCount < (start + timeoutOfWaitingForStop)) &&
                 (processes != null && processes.Any() && !processes.FirstOrDefault().HasExited));

        return processes != null && processes.Any() && !processes.FirstOrDefault().HasExited;
    }

    /// <summary>
    /// Registers MongoDB Serializer on a type.
    /// </summary>
    /// <param name="baseType">The Type, we want to get Serializer on.</param>
    static void RegisterSubtypes(Type baseType)
    {
        // Assemblies that can't be fully loaded contribute only the types that did load.
        var subtypes = AppDomain.CurrentDomain.GetAssemblies()
                                                .SelectMany(s => GetLoadableTypes(s))
                                                .Where(p => baseType.IsAssignableFrom(p) &&
                                                            p != baseType &&
                                                            !p.IsInterface &&
                                                            !p.IsAbstract);

        foreach (var subtype in subtypes)
        {
            // Checked first, because registering a class map that already exists throws.
            if (!BsonClassMap.IsClassMapRegistered(subtype))
            {
                BsonClassMap.LookupClassMap(subtype);
            }
        }
    }

    private static Type[] GetLoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null).ToArray();
        }
    }

    #endregion
}
#endregion

#region PublicSetterConvention

/// <summary>
/// Removes serialization from the properties that have only private or protected setters or have no setter at all.
/// </summary>
public class PublicSetterConvention : ConventionBase,  IClassMapConvention
{
    /// <summary>
    /// Keeps only properties with a public setter, so get-only values are not written to documents.
    /// </summary>
    public void Apply(BsonClassMap classMap)
    {
        foreach (var memberMap in classMap.DeclaredMemberMaps
                                          .Where(m => m.MemberInfo is PropertyInfo property && property.GetSetMethod(false) == null)
                                          .ToList())
        {
            classMap.UnmapMember(memberMap.MemberInfo);
        }
    }
}
#endregion

#region ENUM útközi szerializációk

/// <summary>
/// Writes enums as text such as "Left (1)", which stays readable and still keeps the numeric value.
/// </summary>
public class GenericEnumCompositeSerializer<TEnum> : SerializerBase<TEnum> where TEnum : struct, Enum
{
    public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, TEnum value)
    {
        context.Writer.WriteString(value.ToString() + " (" + Convert.ToInt32(value).ToString() + ")");
    }

    public override TEnum Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
    {
        return (TEnum)Enum.ToObject
          (
            typeof(TEnum),
            int.Parse(context.Reader.ReadString().Split(' ').Last().Trim('(', ')'))
          );
    }
}

public class EnumCompositeSerializationProvider : IBsonSerializationProvider
{
    public IBsonSerializer GetSerializer(Type type)
    {
        if (type.IsEnum)
        {
            return (IBsonSerializer)Activator.CreateInstance(typeof(GenericEnumCompositeSerializer<>).MakeGenericType(type));
        }
        // Returning null lets the next provider supply serializers for non-enum types.
        return null;
    }
}

#endregion
