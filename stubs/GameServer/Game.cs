// Game server stand-in, not the real server: a sample game's data and its spin (stops, window, line wins, features).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>One account's state in one game.</summary>
	public class Play
	{
		public int[] stops;
		public HashSet<int> stickies = new HashSet<int>(); // reel * rows + pos
		public int stickySpinsLeft;
		public int freeSpinsLeft;
		public int freeSpinsTotal;
	}

	public class SpinResult
	{
		public JArray instructions = new JArray();
		public long coins;
		public string claimToken;
		public long bonusCoins;
	}

	public class Game
	{
		public const int rows = 3;
		public const int freeSpinsAwarded = 5;
		public const int stickySpins = 3;
		// Row per reel, top row 0: middle, top, bottom, V, inverted V.
		public static readonly int[][] paylines = { new[] { 1, 1, 1, 1, 1 }, new[] { 0, 0, 0, 0, 0 }, new[] { 2, 2, 2, 2, 2 }, new[] { 0, 1, 2, 1, 0 }, new[] { 2, 1, 0, 1, 2 } };
		// Win multiplier (total win / bet) ranges asked by force.win, bigWin, megaWin.
		public static readonly long[][] tiers = { new long[] { 1, 2 }, new long[] { 5, 24 }, new long[] { 25, long.MaxValue } };

		public string id, name;
		public int numLines;
		public long[] bets;
		public bool stickyWilds, bonus;
		public JObject json;
		Dictionary<string, Dictionary<int, double>> paytables = new Dictionary<string, Dictionary<int, double>>();
		Dictionary<string, List<string[]>> reels = new Dictionary<string, List<string[]>>();
		List<string> payers;

		public Game(JObject p_data)
		{
			id = (string)p_data["id"];
			name = (string)p_data["name"];
			numLines = (int)p_data["numLines"];
			bets = p_data["bets"].ToObject<long[]>();
			stickyWilds = (bool?)p_data["stickyWilds"] ?? false;
			bonus = (bool?)p_data["bonus"] ?? false;
			JArray symbols = new JArray();
			foreach (JProperty symbol in ((JObject)p_data["symbols"]).Properties())
			{
				paytables[symbol.Name] = symbol.Value.ToObject<Dictionary<int, double>>();
				symbols.Add(new JObject { { "id", symbol.Name }, { "paytable", symbol.Value } });
			}
			JObject reelsJson = new JObject();
			foreach (JProperty set in ((JObject)p_data["reels"]).Properties())
			{
				reels[set.Name] = set.Value.Select(strip => ((string)strip).Split(' ')).ToList();
				reelsJson[set.Name] = new JArray(reels[set.Name].Select(strip => new JObject { { "symbols", new JArray(strip) } }));
			}
			// Free spins play on the base strips unless the data gives its own.
			if (!reels.ContainsKey("FS"))
			{
				reels["FS"] = reels["BG"];
				reelsJson["FS"] = reelsJson["BG"].DeepClone();
			}
			payers = paytables.Keys.Where(s => paytables[s].Count > 0 && reels["BG"].Any(strip => strip.Contains(s))).ToList();
			json = new JObject { { "id", id }, { "name", name }, { "bundleName", id }, { "numLines", numLines }, { "symbols", symbols }, { "reels", reelsJson } };
		}

		public List<string[]> Strips(string p_reelsName)
		{
			return p_reelsName != null && reels.ContainsKey(p_reelsName) ? reels[p_reelsName] : reels["BG"];
		}

		public int[] RandomStops(List<string[]> p_strips, Random p_random)
		{
			return p_strips.Select(strip => p_random.Next(strip.Length)).ToArray();
		}

		public SpinResult Spin(Play p_play, string p_reelsName, long p_bet, bool p_free, JObject p_force, Random p_random)
		{
			SpinResult result = new SpinResult();
			List<string[]> strips = Strips(p_reelsName);
			int[] stops = PickStops(strips, p_play, p_bet, p_force, p_random);
			p_play.stops = stops;
			string[][] window = Window(strips, stops, p_play.stickies);
			int scatters = Count(window, "S");

			// Each reel after the second scatter in view anticipates before it stops.
			JArray anticipation = new JArray();
			for (int r = 2, seen = Count(window.Take(2), "S"); r < window.Length; seen += Count(new[] { window[r] }, "S"), r++)
			{
				if (seen >= 2)
				{
					anticipation.Add(new JObject { { "reel", r }, { "steps", new JArray(new JObject { { "speedRatio", 1.5 }, { "time", 1.5 } }) } });
				}
			}
			result.instructions.Add(new JObject { { "type", "ReelStops" }, { "stops", new JArray(stops) }, { "anticipation", anticipation } });

			JArray stacks = Stacks(window);
			if (stacks.Count > 0)
			{
				result.instructions.Add(new JObject { { "type", "SuperStack" }, { "stacks", stacks } });
			}

			if (stickyWilds)
			{
				bool had = p_play.stickies.Count > 0;
				for (int r = 0; r < window.Length; r++)
				{
					for (int pos = 0; pos < rows; pos++)
					{
						if (window[r][pos] == "W") { p_play.stickies.Add(r * rows + pos); }
					}
				}
				if (p_play.stickies.Count > 0)
				{
					p_play.stickySpinsLeft = had ? p_play.stickySpinsLeft - 1 : stickySpins;
					bool release = p_play.stickySpinsLeft <= 0;
					JArray coordinates = new JArray(p_play.stickies.OrderBy(c => c).Select(c => new JObject { { "coord", Coord(c / rows, c % rows) }, { "symbol", "W" } }));
					result.instructions.Add(new JObject { { "type", "StickyWilds" }, { "coordinates", coordinates }, { "releaseStickies", release } });
					if (release) { p_play.stickies.Clear(); }
				}
			}

			JArray paths;
			result.coins = Evaluate(window, p_bet, out paths);
			if (paths.Count > 0)
			{
				result.instructions.Add(new JObject { { "type", "WinningLines" }, { "winningPaths", paths } });
			}
			JArray winningSymbols = new JArray(paths.SelectMany(path => path["path"]).Distinct(new JTokenEqualityComparer()));
			result.instructions.Add(new JObject { { "type", "TotalWin" }, { "coins", result.coins }, { "winningSymbols", winningSymbols }, { "feedbacks", new JArray() } });

			bool freeSpinsTriggered = scatters >= 3 || (!p_free && Flag(p_force, "freeSpins"));
			if (p_free || freeSpinsTriggered)
			{
				if (!p_free) { p_play.freeSpinsLeft = p_play.freeSpinsTotal = 0; }
				p_play.freeSpinsLeft += (p_free ? -1 : 0) + (freeSpinsTriggered ? freeSpinsAwarded : 0);
				p_play.freeSpinsTotal += freeSpinsTriggered ? freeSpinsAwarded : 0;
				result.instructions.Add(new JObject { { "type", "FreeSpins" }, { "spinsLeft", p_play.freeSpinsLeft }, { "total", p_play.freeSpinsTotal } });
			}

			if (bonus && (Count(window, "B") >= 3 || Flag(p_force, "bonus")))
			{
				result.instructions.Add(BonusGame(p_bet, p_random, result));
			}
			return result;
		}

		/// <summary>
		/// Pick'em round: the winning target's three locks open on picks 1, 4 and 5 (the winning
		/// pick); the last four entries are what the unpicked tiles reveal.
		/// </summary>
		JObject BonusGame(long p_bet, Random p_random, SpinResult p_result)
		{
			bool aWins = p_random.Next(2) == 0;
			string winner = aWins ? "a" : "b", other = aWins ? "b" : "a";
			int multiplier = 2 + p_random.Next(2);
			JObject prizes = new JObject { { "a", 10 * p_bet }, { "b", 5 * p_bet } };
			p_result.bonusCoins = (long)prizes[winner] * multiplier;
			p_result.claimToken = Guid.NewGuid().ToString("N");
			string[] keys = { winner, "x" + multiplier, other, winner, winner, other, "x" + (5 - multiplier), other, winner };
			JArray picks = new JArray(keys.Select((k, i) => i == 4 ? new JObject { { "k", k }, { "win", p_result.bonusCoins } } : new JObject { { "k", k } }));
			JObject data = new JObject { { "picks", picks }, { "name", name + " Pick'em" }, { "prizes", prizes }, { "grant", new JObject { { "coins", p_result.bonusCoins } } } };
			return new JObject { { "type", "BonusGame" }, { "data", data }, { "claimUrl", "games/" + id + "/actions/claim-bonus" }, { "claimToken", p_result.claimToken } };
		}

		int[] PickStops(List<string[]> p_strips, Play p_play, long p_bet, JObject p_force, Random p_random)
		{
			JArray window = p_force == null ? null : p_force["window"] as JArray;
			if (window != null && window.Count > 0)
			{
				return p_strips.Select((strip, r) => r < window.Count && window[r].HasValues ? Match(strip, window[r].ToObject<string[]>()) : p_random.Next(strip.Length)).ToArray();
			}
			JArray reelStops = p_force == null ? null : p_force["reelStops"] as JArray;
			if (reelStops != null && reelStops.Count > 0)
			{
				return p_strips.Select((strip, r) => r < reelStops.Count ? (((int)reelStops[r] % strip.Length) + strip.Length) % strip.Length : p_random.Next(strip.Length)).ToArray();
			}
			long[] tier = Flag(p_force, "megaWin") ? tiers[2] : Flag(p_force, "bigWin") ? tiers[1] : Flag(p_force, "win") ? tiers[0] : null;
			bool wild = Flag(p_force, "wild") && p_strips.Any(strip => strip.Contains("W"));
			if (tier == null && !wild)
			{
				return RandomStops(p_strips, p_random);
			}
			// Random stop sets, each aimed at one line win of a random symbol and length (and a wild
			// in view when asked), until the outcome fits the asked tier.
			for (int attempt = 0; attempt < 5000; attempt++)
			{
				int[] stops = RandomStops(p_strips, p_random);
				if (tier != null)
				{
					string symbol = payers[p_random.Next(payers.Count)];
					int[] line = paylines[p_random.Next(Math.Min(numLines, paylines.Length))];
					int length = Math.Min(p_strips.Count, 3 + p_random.Next(3));
					for (int r = 0; r < length; r++) { stops[r] = StopAt(p_strips[r], symbol, line[r], p_random); }
				}
				if (wild)
				{
					List<int> wildReels = Enumerable.Range(0, p_strips.Count).Where(r => p_strips[r].Contains("W")).ToList();
					int reel = wildReels[p_random.Next(wildReels.Count)];
					stops[reel] = StopAt(p_strips[reel], "W", p_random.Next(rows), p_random);
				}
				string[][] view = Window(p_strips, stops, p_play.stickies);
				JArray paths;
				long multiplier = Evaluate(view, p_bet, out paths) / p_bet;
				if ((!wild || Count(view, "W") > 0) && (tier == null || (multiplier >= tier[0] && multiplier <= tier[1])))
				{
					return stops;
				}
			}
			// None found: every reel's middle row shows the best paying symbol.
			string top = payers.OrderByDescending(s => paytables[s].Values.Max()).First();
			return p_strips.Select(strip => StopAt(strip, top, 1, p_random)).ToArray();
		}

		/// <summary>A stop that puts p_symbol on row p_row (random among its places), else a random stop.</summary>
		static int StopAt(string[] p_strip, string p_symbol, int p_row, Random p_random)
		{
			int[] places = Enumerable.Range(0, p_strip.Length).Where(i => p_strip[i] == p_symbol).ToArray();
			int place = places.Length > 0 ? places[p_random.Next(places.Length)] : p_random.Next(p_strip.Length);
			return ((place - p_row) % p_strip.Length + p_strip.Length) % p_strip.Length;
		}

		/// <summary>The stop whose window matches the wanted column (top to bottom) in the most rows.</summary>
		static int Match(string[] p_strip, string[] p_want)
		{
			return Enumerable.Range(0, p_strip.Length).OrderByDescending(s => Enumerable.Range(0, Math.Min(rows, p_want.Length)).Count(pos => p_want[pos] == p_strip[(s + pos) % p_strip.Length])).First();
		}

		/// <summary>window[reel][pos]: reel r shows strip[(stop + pos) % length], sticky cells show W.</summary>
		public static string[][] Window(List<string[]> p_strips, int[] p_stops, HashSet<int> p_stickies)
		{
			return p_strips.Select((strip, r) => Enumerable.Range(0, rows).Select(pos => p_stickies.Contains(r * rows + pos) ? "W" : strip[(p_stops[r] + pos) % strip.Length]).ToArray()).ToArray();
		}

		static int Count(IEnumerable<string[]> p_window, string p_symbol)
		{
			return p_window.Sum(column => column.Count(s => s == p_symbol));
		}

		static bool Flag(JObject p_force, string p_key)
		{
			return p_force != null && p_force[p_key] != null && p_force[p_key].Type == JTokenType.Boolean && (bool)p_force[p_key];
		}

		static JObject Coord(int p_reel, int p_pos)
		{
			return new JObject { { "reel", p_reel }, { "pos", p_pos } };
		}

		/// <summary>
		/// Line wins: the same symbol from reel 0 on at least 3 reels, wild W standing in for any
		/// paying symbol; coins = paytable[count] * bet, rounded half up as the pay table shows it.
		/// </summary>
		public long Evaluate(string[][] p_window, long p_bet, out JArray p_paths)
		{
			p_paths = new JArray();
			long total = 0;
			for (int l = 0; l < Math.Min(numLines, paylines.Length); l++)
			{
				string[] cells = p_window.Select((column, r) => column[paylines[l][r]]).ToArray();
				string first = cells.FirstOrDefault(s => s != "W") ?? "W";
				long best = 0; int bestCount = 0; string bestSymbol = null;
				foreach (string symbol in new[] { "W", first })
				{
					int count = cells.TakeWhile(s => s == symbol || (s == "W" && payers.Contains(symbol))).Count();
					double pay;
					if (paytables.ContainsKey(symbol) && paytables[symbol].TryGetValue(count, out pay))
					{
						long coins = (long)Math.Round(pay * p_bet, MidpointRounding.AwayFromZero);
						if (coins > best) { best = coins; bestCount = count; bestSymbol = symbol; }
					}
				}
				if (best > 0)
				{
					total += best;
					p_paths.Add(new JObject { { "win", best }, { "paylineIndex", l }, { "symbolId", bestSymbol }, { "path", new JArray(Enumerable.Range(0, bestCount).Select(r => Coord(r, paylines[l][r]))) } });
				}
			}
			return total;
		}

		/// <summary>Blocks of one symbol over at least 2 reels and 2 rows, largest first, not overlapping.</summary>
		static JArray Stacks(string[][] p_window)
		{
			var blocks = new List<int[]>(); // reel0, pos0, reel1, pos1
			for (int r0 = 0; r0 < p_window.Length; r0++)
				for (int r1 = r0 + 1; r1 < p_window.Length; r1++)
					for (int p0 = 0; p0 < rows; p0++)
						for (int p1 = p0 + 1; p1 < rows; p1++)
						{
							string symbol = p_window[r0][p0];
							bool same = true;
							for (int r = r0; r <= r1; r++)
								for (int pos = p0; pos <= p1; pos++)
									same &= p_window[r][pos] == symbol;
							if (same) { blocks.Add(new[] { r0, p0, r1, p1 }); }
						}
			JArray stacks = new JArray();
			var used = new HashSet<int>();
			foreach (int[] b in blocks.OrderByDescending(b => (b[2] - b[0] + 1) * (b[3] - b[1] + 1)))
			{
				var cells = Enumerable.Range(b[0], b[2] - b[0] + 1).SelectMany(r => Enumerable.Range(b[1], b[3] - b[1] + 1).Select(pos => r * rows + pos)).ToList();
				if (cells.Any(used.Contains)) { continue; }
				used.UnionWith(cells);
				stacks.Add(new JObject { { "symbolId", p_window[b[0]][b[1]] }, { "upperLeft", Coord(b[0], b[1]) }, { "lowerRight", Coord(b[2], b[3]) } });
			}
			return stacks;
		}
	}
}
