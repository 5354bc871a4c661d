// Stand-in for the exchange's web service: its state, seeded from exchange.json, and the rules
// every answer is computed by (sessions, price ladders, order matching, positions, wallet,
// ledger and RCP transfers).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using DataTypes;
using DataTypes.Entities;
using Newtonsoft.Json;
using ObdeRix;
using ObdeRix.Classes;

namespace ExchangeServer
{
	public class Refusal : Exception
	{
		public Refusal(string message) : base(message) { }
	}

	public class Exchange
	{
		public readonly object Gate = new object();
		public readonly Seed State;
		public readonly List<Session> Sessions = new List<Session>();
		readonly Stopwatch clock = Stopwatch.StartNew();
		long nextBetId = 1000;

		public Exchange(string seedPath)
		{
			State = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath));
			if (State.bets.Count > 0)
				nextBetId = State.bets.Max(b => b.id) + 1;
		}

		public UserAccount User(int id) => State.users.FirstOrDefault(u => u.id == id);
		public UserAccount User(string username) => State.users.FirstOrDefault(u => u.username == username);
		public Market Market(string id) => State.markets.FirstOrDefault(m => m.id == id);

		public Session Login(UserLoginObject login, string host)
		{
			var user = User(login?.Username ?? "");
			if (user == null || user.password != login.Password)
				return null;
			var session = new Session { key = Guid.NewGuid().ToString("N"), userId = user.id, deviceId = login.DeviceId, host = host };
			Sessions.Add(session);
			if (user.isRCP == 1 && !string.IsNullOrEmpty(login.DeviceId) && !State.rcpDevices.Contains(login.DeviceId))
				State.rcpDevices.Add(login.DeviceId);
			return session;
		}

		public BetterInfo Better(UserAccount user, Session session) => new BetterInfo
		{
			BetterId = user.id,
			BetterName = user.name,
			AccountType = user.accountType,
			CurrencyRate = user.currencyRate,
			PrivateKey = session.key,
			isRCP = user.isRCP
		};

		#region Navigation

		public List<NavigationEntry> Children(NavEntryType type, string id)
		{
			var node = Find(State.tree, type, id);
			return node == null ? null : Entries(node.children);
		}

		public static List<NavigationEntry> Entries(List<TreeNode> nodes) =>
			nodes.Select(n => new NavigationEntry { id = n.id, name = n.name, type = n.type }).ToList();

		static TreeNode Find(List<TreeNode> nodes, NavEntryType type, string id)
		{
			foreach (var node in nodes)
			{
				if (node.type == type && node.id == id)
					return node;
				var found = Find(node.children, type, id);
				if (found != null)
					return found;
			}
			return null;
		}

		#endregion

		#region Positions and wallet

		// Profit or loss of the user's matched bets if each runner wins.
		public Dictionary<long, double> IfWin(int userId, Market market)
		{
			var result = market.runners.ToDictionary(r => r.id, r => 0.0);
			foreach (var bet in State.bets.Where(b => b.userId == userId && b.marketId == market.id && b.matched))
			{
				foreach (var runner in market.runners)
				{
					var wins = runner.id == bet.selectionId;
					var backProfit = wins ? bet.size * (bet.price - 1) : -bet.size;
					result[runner.id] += bet.side == Side.BACK ? backProfit : -backProfit;
				}
			}
			return result;
		}

		// Profit or loss of the user's matched bets on a line market for each score around their lines.
		public List<ScoreLine> LinePositions(int userId, Market market)
		{
			var bets = State.bets.Where(b => b.userId == userId && b.marketId == market.id && b.matched).ToList();
			var rows = new List<ScoreLine>();
			if (bets.Count == 0)
				return rows;
			var low = (int)Math.Floor(bets.Min(b => b.price)) - 3;
			var high = (int)Math.Ceiling(bets.Max(b => b.price)) + 3;
			for (var score = low; score <= high; score++)
			{
				double position = 0;
				foreach (var bet in bets)
				{
					var backWins = score >= bet.price;
					position += (bet.side == Side.BACK) == backWins ? bet.size : -bet.size;
				}
				rows.Add(new ScoreLine { score = score, position = position });
			}
			return rows;
		}

		// What the user stands to lose on a market: the worst outcome of matched bets plus what the
		// unmatched bets would risk.
		public double Exposure(int userId, Market market)
		{
			var worst = market.bettingType == MarketBettingType.LINE
				? Worst(LinePositions(userId, market))
				: IfWin(userId, market).Values.DefaultIfEmpty(0).Min();
			var unmatched = State.bets.Where(b => b.userId == userId && b.marketId == market.id && !b.matched)
				.Sum(b => b.side == Side.LAY && market.bettingType != MarketBettingType.LINE ? b.size * (b.price - 1) : b.size);
			return Math.Max(0, -worst) + unmatched;
		}

		static double Worst(List<ScoreLine> rows) => rows.Select(l => l.position ?? 0).DefaultIfEmpty(0).Min();

		public double TotalExposure(int userId) =>
			State.markets.Where(m => State.bets.Any(b => b.userId == userId && b.marketId == m.id)).Sum(m => Exposure(userId, m));

		public WalletInfo Wallet(UserAccount user, string marketId)
		{
			var market = Market(marketId);
			return new WalletInfo
			{
				BettingPermission = user.active == 1 && user.accountType == "2",
				BetPos = new List<BetPos>(),
				UKWalletAndPosition = new UKWalletAndPosition
				{
					Balance = user.Funds,
					ExchangeId = int.Parse(user.exchangeId),
					Liablity = market == null ? 0 : -Exposure(user.id, market),
					TotalLiablities = -TotalExposure(user.id)
				}
			};
		}

		// One row per market where the user, or an account under a book or reseller account, has bets.
		public List<MarketWiseLiabilities> Liabilities(UserAccount user)
		{
			var users = State.users.Where(u => u == user || (SeesOthers(user) && u.parentId == user.id)).Select(u => u.id).ToList();
			return State.markets.Where(m => State.bets.Any(b => users.Contains(b.userId) && b.marketId == m.id))
				.Select(m => new MarketWiseLiabilities
				{
					EventTypeId = m.eventTypeId,
					ExchangeId = int.Parse(user.exchangeId),
					MarketId = m.id.Substring(2),
					MarketName = m.eventName,
					MarketSubName = m.marketName,
					Liability = -users.Sum(id => Exposure(id, m))
				}).ToList();
		}

		static bool SeesOthers(UserAccount user) => user.id == 7 || user.accountType == "4" || user.accountType == "6";

		#endregion

		#region Orders

		public PlaceInstructionReport Place(UserAccount user, ExchangePlaceInstruction order)
		{
			var instruction = order?.placeInstructions?.FirstOrDefault();
			var market = Market(order?.marketid ?? "");
			if (instruction == null || market == null)
				throw new Refusal("Invalid order");
			var runner = market.runners.FirstOrDefault(r => r.id == instruction.SelectionId);
			if (user.active != 1 || user.accountType != "2")
				throw new Refusal("Betting is not allowed for this account");
			if (market.status != "OPEN" || !market.bettingAllowed)
				throw new Refusal("Market is not open for betting");
			if (runner == null || runner.status != "ACTIVE")
				throw new Refusal("Runner is not open for betting");
			var price = instruction.LimitOrder.Price;
			var size = instruction.LimitOrder.Size;
			if (size < State.minStake)
				throw new Refusal("Stake is below the minimum of " + State.minStake.ToString("N0", CultureInfo.InvariantCulture));
			if (price <= 1)
				throw new Refusal("Invalid price");

			var bestBack = runner.back.FirstOrDefault()?[0];
			var bestLay = runner.lay.FirstOrDefault()?[0];
			var matched = instruction.Side == Side.BACK ? bestBack.HasValue && price <= bestBack : bestLay.HasValue && price >= bestLay;
			var bet = new Bet
			{
				id = nextBetId++,
				userId = user.id,
				marketId = market.id,
				selectionId = runner.id,
				side = instruction.Side,
				price = matched ? (instruction.Side == Side.BACK ? bestBack.Value : bestLay.Value) : price,
				size = size,
				matched = matched,
				placed = DateTime.Now
			};
			State.bets.Add(bet);
			if (TotalExposure(user.id) > user.Funds)
			{
				State.bets.Remove(bet);
				throw new Refusal("Insufficient funds");
			}
			return new PlaceInstructionReport
			{
				BetId = bet.id.ToString(),
				AveragePriceMatched = matched ? bet.price : 0,
				SizeMatched = matched ? size : 0,
				Instruction = instruction,
				PlacedDate = bet.placed
			};
		}

		public CancelExecutionReport Cancel(UserAccount user, string marketId, List<CancelInstruction> instructions)
		{
			var report = new CancelExecutionReport { MarketId = marketId, Status = ExecutionReportStatus.SUCCESS, InstructionReports = new List<CancelInstructionReport>() };
			foreach (var instruction in instructions ?? new List<CancelInstruction>())
			{
				var bet = State.bets.FirstOrDefault(b => b.id.ToString() == instruction.BetId && b.userId == user.id && b.marketId == marketId && !b.matched);
				if (bet != null)
					State.bets.Remove(bet);
				else
					report.Status = ExecutionReportStatus.PROCESSED_WITH_ERRORS;
				report.InstructionReports.Add(new CancelInstructionReport
				{
					Instruction = instruction,
					Status = bet != null ? InstructionReportStatus.SUCCESS : InstructionReportStatus.FAILURE,
					Errorcode = bet != null ? InstructionReportErrorCode.OK : InstructionReportErrorCode.INVALID_BET_ID,
					SizeCancelled = bet?.size ?? 0,
					CancelledDate = DateTime.Now
				});
			}
			return report;
		}

		// The viewer's bets on the markets, and for a book or reseller account those of the accounts under it.
		public MatchUnMatchBets Bets(UserAccount viewer, List<string> marketIds)
		{
			var seesOthers = SeesOthers(viewer);
			var bets = State.bets
				.Where(b => marketIds.Contains(b.marketId) && (b.userId == viewer.id || (seesOthers && User(b.userId)?.parentId == viewer.id)))
				.OrderByDescending(b => b.placed).ThenByDescending(b => b.id)
				.Select(b => new
				{
					b.matched,
					bet = new MUBet
					{
						betid = b.id,
						marketId = b.marketId,
						betprice = b.price,
						betsize = b.size,
						betterid = b.userId,
						bettername = User(b.userId)?.name,
						bettype = b.side == Side.BACK ? "B" : "L",
						selectionid = (int)b.selectionId,
						selectionname = Market(b.marketId)?.runners.FirstOrDefault(r => r.id == b.selectionId)?.name
					}
				}).ToList();
			return new MatchUnMatchBets
			{
				MarketId = marketIds.Count > 0 ? int.Parse(marketIds[0].Substring(2)) : 0,
				MatchBets = bets.Where(b => b.matched).Select(b => b.bet).ToList(),
				UnMatchBets = bets.Where(b => !b.matched).Select(b => b.bet).ToList()
			};
		}

		#endregion

		#region Markets

		public MarketCatalogueL Catalogue(Market market) => new MarketCatalogueL
		{
			MarketId = market.id,
			MarketName = market.marketName,
			MarketStartTime = market.start,
			TotalMatched = market.totalMatched,
			Description = new MarketDescription { BettingType = market.bettingType },
			Event = new Event { Name = market.eventName },
			EventType = new EventType { Id = market.eventTypeId.ToString() },
			Runners = market.runners.Select(r => new RunnerCatalog
			{
				SelectionId = r.id,
				RunnerName = r.name,
				Metadata = r.metadata.Select(m => new RunnerMetadata { Key = m.Key, Value = m.Value }).ToList()
			}).ToList()
		};

		public string Commentary(Market market)
		{
			if (market.commentary == null || market.commentary.Count == 0)
				return null;
			return market.commentary[(int)(clock.Elapsed.TotalSeconds / 2) % market.commentary.Count];
		}

		public MarketData Book(UserAccount user, Market market)
		{
			var line = market.bettingType == MarketBettingType.LINE;
			var ifWin = IfWin(user.id, market);
			var lineRows = line ? LinePositions(user.id, market) : null;
			double? Level(List<double[]> ladder, int level, int part) => ladder.Count > level ? ladder[level][part] : (double?)null;
			return new MarketData
			{
				id = market.id,
				marketStatus = market.status,
				bettingAllowed = market.bettingAllowed,
				betDelay = market.betDelay,
				winners = market.winners,
				commentry = Commentary(market),
				linePosition = line ? new MarketScoreLine { scoreLine = lineRows } : null,
				runners = market.runners.Select(r => new MarketRunner
				{
					id = r.id.ToString(),
					status = r.status,
					price1 = Level(r.back, 0, 0), size1 = Level(r.back, 0, 1),
					price2 = Level(r.back, 1, 0), size2 = Level(r.back, 1, 1),
					price3 = Level(r.back, 2, 0), size3 = Level(r.back, 2, 1),
					lay1 = Level(r.lay, 0, 0), ls1 = Level(r.lay, 0, 1),
					lay2 = Level(r.lay, 1, 0), ls2 = Level(r.lay, 1, 1),
					lay3 = Level(r.lay, 2, 0), ls3 = Level(r.lay, 2, 1),
					ifWin = line ? Worst(lineRows) : ifWin[r.id]
				}).ToList()
			};
		}

		public MarketBookResponseExt ListBooks(UserAccount user, MarketBookRequest request)
		{
			var response = new MarketBookResponseExt { marketBooks = new List<MarketData>() };
			foreach (var market in (request?.marketIds ?? new List<string>()).Select(Market).Where(m => m != null))
			{
				response.marketBooks.Add(Book(user, market));
				if (request.checkLineMarkets)
				{
					foreach (var line in State.markets.Where(m => m.eventId == market.eventId && m.id != market.id && m.bettingType == MarketBettingType.LINE && m.status != "CLOSED"))
						response.marketBooks.Add(Book(user, line));
				}
				response.Scoreboard = response.Scoreboard ?? State.markets.FirstOrDefault(m => m.eventId == market.eventId && m.scoreboard != null)?.scoreboard;
			}
			return response;
		}

		public MarketBook PriceBook(Market market) => new MarketBook
		{
			MarketId = market.id,
			Runners = market.runners.Select(r => new Runner
			{
				SelectionId = r.id,
				ExchangePrices = new ExchangePrices
				{
					AvailableToBack = r.back.Select(p => new PriceSize { Price = p[0], Size = p[1] }).ToList(),
					AvailableToLay = r.lay.Select(p => new PriceSize { Price = p[0], Size = p[1] }).ToList()
				}
			}).ToList()
		};

		public MarketCatalogue LineCatalogue(Market market) => new MarketCatalogue
		{
			MarketId = market.id,
			Runners = market.runners.Select(r => new RunnerDescription { SelectionId = r.id, RunnerName = r.name }).ToList()
		};

		#endregion

		#region Ledger

		public List<LedgerItem> Ledger(UserAccount user, ReportRange range)
		{
			var from = ParseRangeDate(range?.from);
			var to = ParseRangeDate(range?.to);
			return State.ledger.Where(l => l.userId == user.id && l.settled >= from && l.settled <= to)
				.OrderBy(l => l.settled)
				.Select(l => new LedgerItem
				{
					ExchangeId = l.exchangeId,
					MarketId = l.marketId,
					Naration = l.naration,
					SetteldDate = l.settled.ToString("MMM dd yyyy h:mmtt", CultureInfo.InvariantCulture),
					WonLost = l.wonLost
				}).ToList();
		}

		// The app sends dates as M/d/yyyy followed by the time as hh:mm:ss.
		static DateTime ParseRangeDate(string text) =>
			DateTime.ParseExact(text ?? "", new[] { "M/d/yyyy H:mm:ss", "M/d/yyyy HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);

		public List<ClientBet> ClientBets(UserAccount user, string marketId) =>
			State.ledger.Where(l => l.userId == user.id && l.marketId == marketId).SelectMany(l => l.bets).ToList();

		#endregion

		#region RCP

		public bool IsSubAccount(UserAccount master, UserAccount user) => user != null && user.parentId == master.id;

		public List<SHUsersList> SubAccounts(UserAccount master) =>
			State.users.Where(u => IsSubAccount(master, u))
				.Select(u => new SHUsersList { BetterId = u.id, BetterName = u.name, HowMuch = (decimal)u.Funds, WithWhome = master.id }).ToList();

		public UserProfile Profile(UserAccount user) => new UserProfile
		{
			BetterId = user.id.ToString(),
			BetterName = user.name,
			AccountType = user.accountType,
			Active = user.active,
			BettingAllowed = user.active,
			Phone = user.phone,
			City = user.city,
			CurrencyType = user.currencyRate.ToString(CultureInfo.InvariantCulture),
			ResellerId = user.parentId?.ToString()
		};

		public void SaveProfile(UserAccount user, UserProfile profile)
		{
			user.active = profile.Active;
			user.name = string.IsNullOrEmpty(profile.BetterName) ? user.name : profile.BetterName;
			user.phone = profile.Phone;
			user.city = profile.City;
		}

		public List<double?> Balances(UserAccount user) => new List<double?> { user.cash, user.credit };

		// Moves an amount from the master's cash or credit account to a sub-account (deposit), or back
		// (withdraw). The cash account moves cash, the credit account credit.
		public bool Transfer(UserAccount master, HawalaInstruction instruction, bool deposit)
		{
			var user = User(int.TryParse(instruction?.UserId, out var userId) ? userId : -1);
			var account = User(int.TryParse(instruction?.HawalaAccountId, out var accountId) ? accountId : -1);
			var amount = (double)(instruction?.Credit ?? 0);
			if (!IsSubAccount(master, user) || account == null || amount <= 0
				|| (accountId != master.debitAccountId && accountId != master.cashAccountId))
				return false;
			var isCash = accountId == master.cashAccountId;
			if (deposit)
			{
				if (account.cash < amount)
					return false;
				account.cash -= amount;
				if (isCash) user.cash += amount; else user.credit += amount;
			}
			else
			{
				if ((isCash ? user.cash : user.credit) < amount)
					return false;
				if (isCash) user.cash -= amount; else user.credit -= amount;
				account.cash += amount;
			}
			return true;
		}

		#endregion
	}
}
