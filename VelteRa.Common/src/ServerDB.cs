using MongoDB.Bson;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Driver;
using EldaTo.Log;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace VelteRa.Common
{
	/// <summary>
	/// Connect must be called before any query method; until then the collection fields are null.
	/// </summary>
	public static class ServerDB
	{
		/// <summary>
		/// MongoClient can't be null-ed or it will cause unhandled exception in Connect method. Use IsConnected to test.
		/// </summary>
		private static MongoClient Client;
		/// <summary>
		/// Database references don't cause exceptions when used when client is not connected. Use Client.Cluster.Settings.Freeze if necessary.
		/// </summary>
		private static IMongoDatabase Database;

		#region Collections
		private static IMongoCollection<Token> Tokens;
		private static IMongoCollection<Mandate> Mandates;
		private static IMongoCollection<Settings> Settings;
		private static IMongoCollection<Customer> Customers;
		#endregion

		public static void Connect(string username, string password)
		{
			var pack = new ConventionPack
			{
				new EnumRepresentationConvention(MongoDB.Bson.BsonType.String),
				new IgnoreIfDefaultConvention(true),
				new IgnoreExtraElementsConvention(true)
			};
			// Registering applies to every type (filter always true), so enums are stored as
			// strings, default values are omitted and unknown fields are ignored when reading.
			ConventionRegistry.Register("MongoConventions", pack, t => true);

			// Credentials are escaped so characters like '@' or ':' in them cannot break the
			// connection string; null becomes empty.
			Client = new MongoClient($"mongodb://{Uri.EscapeDataString(username ?? "")}:{Uri.EscapeDataString(password ?? "")}@localhost:27017");
			Database = Client.GetDatabase("veltera");

			Tokens = Database.GetCollection<Token>("Token");
			Mandates = Database.GetCollection<Mandate>("Mandate");
			Settings = Database.GetCollection<Settings>("Settings");
			Customers = Database.GetCollection<Customer>("Customer");
		}

		/// <summary>
		/// Does a client database operation that fails if not connected. Relevant parameters: Client.Cluster.Settings.ConnectTimeout | .SocketTimeout > Null).
		/// </summary>
		/// <param name="timeout">Approximate max waiting time in ms, mostly better to use the client options.</param>
		public static async Task<bool> IsConnectedAsync(int timeout = 500)
		{
			// Sanity check
			if (Client == null || Client.GetDatabase("admin") == null) return false;

			// Loop until timeout
			int deadline = Environment.TickCount + timeout;
			bool ok = false;
			// Each attempt waits up to the full timeout, so the total wait can reach about twice
			// the timeout. Exceptions are swallowed and the loop retries until the deadline.
			while (!ok && Environment.TickCount <= deadline)
			{
				try
				{
					// Ping returns immediately even if not connected (or? if it was previously or some other thing), so need to play games (whoops)...
					var task = Client.GetDatabase("admin").RunCommandAsync(new JsonCommand<BsonDocument>("{ ping: 1 }"));
					// A ping that does not finish within the timeout counts as not connected, even
					// though the command may keep running.
					if (await Task.WhenAny(task, Task.Delay(timeout)) == task)
					{
						await task;
						ok = true;
					}
				}
				catch
				{
				}
			}

			return ok;
		}

		/// <summary>
		/// Prefix matches come first; substring matches fill the rest up to maxResults, skipping
		/// codes already listed. With maxResults 10 and 4 prefix hits, at most 6 more are added.
		/// Only Code, Name and Billing.City are loaded.
		/// </summary>
		public static async Task<List<Customer>> FindCustomersBySearchTermWithProjectionAsync(string term, int maxResults)
		{
			var pr = Builders<Customer>.Projection
				.Include(x => x.Code)
				.Include(x => x.Name)
				.Include(x => x.Billing.City);
			var fo = new FindOptions<Customer, Customer> { Projection = pr, Limit = maxResults };

			// Get customers that start with the search term
			var fi = Builders<Customer>.Filter.Where(x =>
				x.Code.ToLower().StartsWith(term.ToLower()) ||
				x.Name.ToLower().StartsWith(term.ToLower()) ||
				x.Billing.City.ToLower().StartsWith(term.ToLower()));
						
			var customersStartWith = await (await Customers.FindAsync(fi, fo)).ToListAsync();

			// Get customers that *contain* the search term
			var filterContains = Builders<Customer>.Filter.Where(x =>
				x.Code.ToLower().Contains(term.ToLower()) ||
				x.Name.ToLower().Contains(term.ToLower()) ||
				x.Billing.City.ToLower().Contains(term.ToLower()));
			
			// The substring query also returns every prefix match again, which is why duplicates
			// are filtered by Code below.
			var customersContains = await (await Customers.FindAsync(filterContains, fo)).ToListAsync();
			// Add previous results to list
			foreach (var c in customersContains)
				if (customersStartWith.Count < maxResults && customersStartWith.Find(x => x.Code == c.Code) == null)
					customersStartWith.Add(c);

			// Return combined list
			return customersStartWith;
		}

		public static async Task<Customer> FindCustomerByCodeAsync(string code)
		{
			// SingleOrDefaultAsync throws if more than one customer has the same code.
			var customer = await (await Customers.FindAsync(x => x.Code == code)).SingleOrDefaultAsync();
			return customer;
		}

		public static async Task<bool> ReplaceCustomerByCodeAsync(Customer customer)
		{
			// Matches on Code, so the code itself cannot be changed this way. An acknowledged
			// result is true even when no document matched.
			var replace = await Customers.ReplaceOneAsync(Builders<Customer>.Filter.Eq(x => x.Code, customer.Code), customer);
			return replace.IsAcknowledged;
		}

		public static async Task InsertCustomerAsync(Customer customer)
		{
			await Customers.InsertOneAsync(customer);
		}

		public static async Task<long> CountCustomerAsync()
		{
			var count = await Customers.CountDocumentsAsync(FilterDefinition<Customer>.Empty);
			return count;
		}

		public static async Task<bool> IsCustomerCodeExistsAsync(string code)
		{
			var count = await Customers.CountDocumentsAsync(x => x.Code == code);
			return count > 0;
		}

		public static async Task<List<Token>> FindTokensByCodeAsync(string code)
		{
			var list = await (await Tokens.FindAsync(x => x.Code == code)).ToListAsync();
			return list;
		}

		public static async Task InsertTokenAsync(Token token)
		{
			await Tokens.InsertOneAsync(token);
		}

		public static async Task<List<Mandate>> FindMandatesByCodeAsync(string code, bool showAll)
		{
			// showAll keeps every mandate with an expiry after DateTime.MinValue; otherwise only
			// those not yet expired.
			var list = await (await Mandates.FindAsync(x => x.Code == code && x.Expired > (showAll ? DateTime.MinValue : DateTime.Now))).ToListAsync();
			return list;
		}

		public static async Task InsertMandateAsync(Mandate mandate)
		{
			await Mandates.InsertOneAsync(mandate);
		}

		public static async Task<List<Settings>> FindSettingsByCodeWithProjectionAsync(string code, bool showAll)
		{
			var pr = Builders<Settings>.Projection
				.Include(x => x.Code)
				.Include(x => x._ver)
				.Include(x => x.Uploaded);
			var filter1 = Builders<Settings>.Filter.Where(x => x.Code == code);
			// Without showAll only settings uploaded in the last 30 days are returned, and only
			// Code, _ver and Uploaded are loaded.
			var filter2 = Builders<Settings>.Filter.Where(x => x.Uploaded > (showAll ? DateTime.MinValue : DateTime.Now - TimeSpan.FromDays(30)));
			var filter = Builders<Settings>.Filter.And(filter1, filter2);
			var fo = new FindOptions<Settings, Settings> { Projection = pr };

			var setts = await (await Settings.FindAsync(filter, fo)).ToListAsync();
			return setts;
		}
	}
}
