// Stand-in for the account sync server: accounts and the progress sent to them are kept in sync_server.json under
// Application.persistentDataPath; nothing goes over the network. The first login with an e-mail registers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace SyncSdk
{
	public static class SyncServer
	{
		public class Account { public string password, token, data; }

		static string file => Path.Combine(Application.persistentDataPath, "sync_server.json");
		public static Dictionary<string, Account> Accounts() =>
			File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, Account>>(File.ReadAllText(file)) : new Dictionary<string, Account>();
		static void Write(Dictionary<string, Account> all) { Directory.CreateDirectory(Path.GetDirectoryName(file)); File.WriteAllText(file, JsonConvert.SerializeObject(all, Formatting.Indented)); }

		// the account's token, or null when the e-mail or password is empty or the password is wrong
		public static string Login(string email, string password)
		{
			if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return null;
			var all = Accounts();
			if (!all.TryGetValue(email, out Account a))
			{
				all[email] = a = new Account { password = password, token = Guid.NewGuid().ToString("N") };
				Write(all);
			}
			return a.password == password ? a.token : null;
		}
		public static bool Save(string token, string data)
		{
			var all = Accounts();
			Account a = all.Values.FirstOrDefault(x => x.token == token);
			if (a == null) return false;
			a.data = data;
			Write(all);
			return true;
		}
		public static string Load(string token) => Accounts().Values.FirstOrDefault(x => x.token == token)?.data;
	}
}
