// Game server stand-in, not the real server: HTTP on loopback, accounts in memory, lobby, bundles, offer banners, games, store and claims.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class Account
	{
		public long id;
		public string accessToken, deviceId, facebookId;
		public long balance = 100000, xp, xpForNextLevel = 1000;
		public int level = 1;
		public bool facebookGrantClaimed;
		public long[] missions = new long[3];
		public Dictionary<string, Play> plays = new Dictionary<string, Play>();

		public Play Play(string p_gameId)
		{
			if (!plays.ContainsKey(p_gameId)) { plays[p_gameId] = new Play(); }
			return plays[p_gameId];
		}
	}

	public class Server
	{
		public const long missionsGrant = 10000, facebookGrant = 5000;
		static readonly string[] missionTypes = { "SPIN", "WIN", "BET" };

		/// <summary>Requests whose X-API-Version is below this get status 405.</summary>
		public string minimumClientVersion = "1.0.0";
		/// <summary>Targets of the SPIN (spins), WIN (coins won) and BET (total bet) missions.</summary>
		public long[] missionMax = { 10, 1000, 1000 };
		public readonly List<Account> accounts = new List<Account>();

		readonly string dataPath = Path.Combine(AppContext.BaseDirectory, "GameServerData");
		readonly object gate = new object();
		// A test may seed it, so its spins come out the same each run.
		public Random random = new Random();
		readonly List<Game> games = new List<Game>();
		readonly Dictionary<string, Tuple<Account, long>> claims = new Dictionary<string, Tuple<Account, long>>();
		JArray products;
		HttpListener listener;

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5757;
			Start(port);
			Console.WriteLine("Game server stand-in listening on http://localhost:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>Loads the sample data and listens on http://localhost:p_port/ on a background thread.</summary>
		public static Server Start(int p_port)
		{
			Server server = new Server();
			foreach (JObject game in JArray.Parse(File.ReadAllText(Path.Combine(server.dataPath, "games.json"))))
			{
				server.games.Add(new Game(game));
			}
			server.products = JArray.Parse(File.ReadAllText(Path.Combine(server.dataPath, "products.json")));
			server.listener = new HttpListener();
			server.listener.Prefixes.Add("http://localhost:" + p_port + "/");
			server.listener.Start();
			new Thread(server.Loop) { IsBackground = true, Name = "GameServer" }.Start();
			return server;
		}

		public void Stop()
		{
			listener.Close();
		}

		void Loop()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(context); }
				catch (Exception e)
				{
					Console.WriteLine("GameServer: " + e);
					try { Send(context, 500, Error("internal")); } catch (Exception) { }
				}
			}
		}

		void Handle(HttpListenerContext p_context)
		{
			HttpListenerRequest request = p_context.Request;
			string path = request.Url.AbsolutePath.Trim('/');
			string version = request.Headers["X-API-Version"];
			Version client, minimum = Version.Parse(minimumClientVersion);
			if (version != null && (!Version.TryParse(version, out client) || client < minimum))
			{
				Send(p_context, 405, Error("clientUpdate"));
				return;
			}
			if (path.StartsWith("bundles/"))
			{
				SendFile(p_context, Path.Combine(dataPath, "bundles", Path.GetFileName(path)));
				return;
			}
			if (path.StartsWith("imgs.example/campaigns/V2/"))
			{
				// Offer banners: one blank placeholder per language held, whatever the offer.
				string[] parts = path.Split('/');
				if (parts.Length != 5) { Send(p_context, 404, Error("notFound")); return; }
				SendFile(p_context, Path.Combine(dataPath, "banners", Path.GetFileName(parts[3]) + ".png"));
				return;
			}
			byte[] bytes;
			using (MemoryStream stream = new MemoryStream()) { request.InputStream.CopyTo(stream); bytes = stream.ToArray(); }
			// UTF-8 as the protocol says; a body sent as raw UTF-16 is read too.
			string body = bytes.Length > 1 && bytes[1] == 0 ? Encoding.Unicode.GetString(bytes) : Encoding.UTF8.GetString(bytes);
			JObject data;
			try { data = body.Trim().Length > 0 ? JObject.Parse(body) : new JObject(); }
			catch (Exception) { Send(p_context, 400, Error("badRequest")); return; }
			string authorization = request.Headers["Authorization"] ?? string.Empty;
			string token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : authorization;
			JObject reply;
			lock (gate) { reply = Route(path, data, token); }
			Send(p_context, reply == null ? 404 : 200, reply ?? Error("notFound"));
		}

		JObject Route(string p_path, JObject p_data, string p_token)
		{
			if (p_path == "accounts")
			{
				Account created = new Account { id = accounts.Count + 1, accessToken = Guid.NewGuid().ToString("N"), deviceId = (string)p_data["deviceId"] };
				accounts.Add(created);
				JObject reply = Welcome(created);
				reply.AddFirst(new JProperty("accessToken", created.accessToken));
				return reply;
			}
			Account account = accounts.Find(a => a.accessToken == p_token);
			if (account == null)
			{
				return Error("unauthorized");
			}
			switch (p_path)
			{
				case "mine/actions/login":
					return Welcome(account);
				case "mine/actions/connect-to-facebook":
					if (string.IsNullOrEmpty((string)p_data["fbId"])) { return Error("missingFbId"); }
					account.facebookId = (string)p_data["fbId"];
					return new JObject { { "account", AccountJson(account) }, { "connectToFacebook", FacebookJson(account) } };
				case "bonuses/connect-to-facebook/actions/claim":
					if (account.facebookId == null) { return Error("notConnected"); }
					if (!account.facebookGrantClaimed)
					{
						account.facebookGrantClaimed = true;
						account.balance += facebookGrant;
					}
					return new JObject { { "account", AccountJson(account) }, { "connectToFacebook", FacebookJson(account) } };
				case "bonuses/missions/actions/claim":
					if (!MissionsComplete(account))
					{
						return new JObject { { "error", Code("missionsNotComplete") }, { "dailyMissions", MissionsJson(account) } };
					}
					account.balance += missionsGrant;
					account.missions = new long[missionTypes.Length];
					return new JObject { { "account", AccountJson(account) }, { "dailyMissions", MissionsJson(account) } };
				case "store":
					return new JObject { { "store", new JObject { { "products", new JArray(products.Where(p => (bool?)p["offer"] != true).Select(Product)) } } } };
				case "store/actions/validate":
					JToken product = products.FirstOrDefault(p => (string)p["productId"] == (string)p_data["productId"]);
					if (product == null || string.IsNullOrEmpty((string)p_data["receipt"])) { return Error("invalidPurchase"); }
					account.balance += (long)product["coinValue"];
					return new JObject { { "grant", new JObject { { "coins", product["coinValue"] } } }, { "account", AccountJson(account) } };
			}
			string[] parts = p_path.Split('/');
			Game game = parts.Length >= 2 && parts[0] == "games" ? games.Find(g => g.id == parts[1]) : null;
			if (game == null)
			{
				return null;
			}
			if (parts.Length == 2)
			{
				return OpenGame(account, game);
			}
			if (parts.Length == 4 && parts[2] == "actions" && parts[3] == "spin")
			{
				return Spin(account, game, p_data);
			}
			if (parts.Length == 4 && parts[2] == "actions" && parts[3] == "claim-bonus")
			{
				string claimToken = (string)p_data["claimToken"] ?? string.Empty;
				if (!claims.ContainsKey(claimToken) || claims[claimToken].Item1 != account) { return Error("invalidClaim"); }
				account.balance += claims[claimToken].Item2;
				claims.Remove(claimToken);
				return new JObject { { "account", AccountJson(account) } };
			}
			return null;
		}

		JObject OpenGame(Account p_account, Game p_game)
		{
			Play play = p_account.Play(p_game.id);
			// The client opens a fresh machine: no stickies carried in.
			play.stickies.Clear();
			play.stops = play.stops ?? p_game.RandomStops(p_game.Strips("BG"), random);
			JArray instructions = new JArray
			{
				new JObject { { "type", "SetBet" }, { "available", new JArray(p_game.bets) }, { "maxBet", p_game.bets.Max() }, { "defaultBetIndex", 0 } },
				new JObject { { "type", "ReelStops" }, { "stops", new JArray(play.stops) }, { "anticipation", new JArray() } }
			};
			return new JObject { { "game", p_game.json.DeepClone() }, { "instructions", instructions } };
		}

		JObject Spin(Account p_account, Game p_game, JObject p_data)
		{
			long bet = (long?)p_data["totalBet"] ?? 0;
			// Any listed bet, or the whole balance (the client's all-in spin).
			if (!p_game.bets.Contains(bet) && (bet <= 0 || bet != p_account.balance))
			{
				return Error("invalidBet");
			}
			Play play = p_account.Play(p_game.id);
			bool free = play.freeSpinsLeft > 0;
			if (!free)
			{
				if (p_account.balance < bet) { return Error("insufficientFunds"); }
				p_account.balance -= bet;
				p_account.xp += bet;
				while (p_account.xp > p_account.xpForNextLevel)
				{
					p_account.xp -= p_account.xpForNextLevel;
					p_account.xpForNextLevel *= 2;
					p_account.level++;
				}
			}
			SpinResult result = p_game.Spin(play, (string)p_data["reelsName"], bet, free, p_data["force"] as JObject, random);
			p_account.balance += result.coins;
			if (result.claimToken != null)
			{
				claims[result.claimToken] = Tuple.Create(p_account, result.bonusCoins);
			}
			JObject reply = new JObject { { "instructions", result.instructions }, { "account", AccountJson(p_account) } };
			bool changed = Progress(p_account, 0, 1) | Progress(p_account, 1, result.coins) | Progress(p_account, 2, free ? 0 : bet);
			if (changed)
			{
				JObject missions = MissionsJson(p_account);
				result.instructions.Add(new JObject { { "type", "DailyMissions" }, { "dailyMissions", missions } });
				reply["dailyMissions"] = missions.DeepClone();
			}
			return reply;
		}

		bool Progress(Account p_account, int p_mission, long p_add)
		{
			long old = p_account.missions[p_mission];
			p_account.missions[p_mission] = Math.Min(missionMax[p_mission], old + p_add);
			return p_account.missions[p_mission] != old;
		}

		bool MissionsComplete(Account p_account)
		{
			return Enumerable.Range(0, missionTypes.Length).All(i => p_account.missions[i] >= missionMax[i]);
		}

		JObject MissionsJson(Account p_account)
		{
			JArray missions = new JArray(missionTypes.Select((type, i) => new JObject { { "type", type }, { "progress", new JObject { { "value", p_account.missions[i] }, { "max", missionMax[i] } } } }));
			return new JObject
			{
				{ "missions", missions },
				{ "progress", Enumerable.Range(0, missionTypes.Length).Count(i => p_account.missions[i] >= missionMax[i]) },
				{ "grant", new JObject { { "coins", missionsGrant } } },
				{ "allMissionsComplete", MissionsComplete(p_account) },
				{ "secondsUntilReady", 86400 }
			};
		}

		JObject Welcome(Account p_account)
		{
			JObject iapProducts = new JObject();
			foreach (JToken product in products) { iapProducts[(string)product["itemId"]] = Product(product); }
			return new JObject
			{
				{ "account", AccountJson(p_account) },
				{ "lobby", new JObject { { "games", new JArray(games.Select(g => new JObject { { "id", g.id }, { "name", g.name }, { "bundleName", g.id } })) } } },
				{ "bundles", new JArray(games.Select(g => new JObject { { "gameId", g.id }, { "bundleName", g.id }, { "url", "bundles/" + g.id + ".json" }, { "version", 1 } })) },
				{ "iapProducts", new JObject { { "products", iapProducts } } },
				{ "dailyMissions", MissionsJson(p_account) },
				{ "connectToFacebook", FacebookJson(p_account) },
				{ "periodicBonus", new JObject { { "secondsUntilReady", 3600 } } }
			};
		}

		static JObject Product(JToken p_product)
		{
			JObject product = (JObject)p_product.DeepClone();
			product.Remove("offer");
			return product;
		}

		static JObject AccountJson(Account p_account)
		{
			return new JObject
			{
				{ "id", p_account.id }, { "balance", p_account.balance }, { "xp", p_account.xp },
				{ "xpForNextLevel", p_account.xpForNextLevel }, { "level", p_account.level }, { "facebookId", p_account.facebookId }
			};
		}

		static JObject FacebookJson(Account p_account)
		{
			return new JObject { { "grant", new JObject { { "coins", p_account.facebookGrantClaimed ? 0 : facebookGrant } } } };
		}

		static JObject Code(string p_code)
		{
			return new JObject { { "code", p_code } };
		}

		static JObject Error(string p_code)
		{
			return new JObject { { "error", Code(p_code) } };
		}

		/// <summary>A data file as it is, or 404 when there is none.</summary>
		static void SendFile(HttpListenerContext p_context, string p_file)
		{
			if (!File.Exists(p_file)) { Send(p_context, 404, Error("notFound")); return; }
			Send(p_context, 200, File.ReadAllBytes(p_file));
		}

		static void Send(HttpListenerContext p_context, int p_status, JObject p_reply)
		{
			Send(p_context, p_status, Encoding.UTF8.GetBytes(p_reply.ToString(Newtonsoft.Json.Formatting.None)));
		}

		static void Send(HttpListenerContext p_context, int p_status, byte[] p_body)
		{
			p_context.Response.StatusCode = p_status;
			p_context.Response.ContentType = "application/json; charset=utf-8";
			p_context.Response.ContentLength64 = p_body.Length;
			p_context.Response.OutputStream.Write(p_body, 0, p_body.Length);
			p_context.Response.Close();
		}
	}
}
