// Stand-in for the exchange's web service: the shape of its seed file, exchange.json.
using System;
using System.Collections.Generic;
using DataTypes;
using ObdeRix;
using ObdeRix.Classes;

namespace ExchangeServer
{
	public class Seed
	{
		public string announcement;
		public double minStake;
		public List<string> rcpDevices = new List<string>();
		public List<UserAccount> users = new List<UserAccount>();
		public List<TreeNode> tree = new List<TreeNode>();
		public List<Market> markets = new List<Market>();
		public List<Bet> bets = new List<Bet>();
		public List<SettledMarket> ledger = new List<SettledMarket>();
	}

	public class UserAccount
	{
		public int id;
		public string username;
		public string password;
		public string name;
		public string accountType;
		public string exchangeId = "1";
		public decimal currencyRate = 1;
		public int isRCP;
		public double cash;
		public double credit;
		public int? parentId;
		public int active = 1;
		public int? debitAccountId;
		public int? cashAccountId;
		public string phone;
		public string city;

		public double Funds => cash + credit;
	}

	public class TreeNode
	{
		public string id;
		public string name;
		public NavEntryType type;
		public List<TreeNode> children = new List<TreeNode>();
	}

	public class Market
	{
		public string id;
		public int eventTypeId;
		public string eventId;
		public string eventName;
		public string marketName;
		public MarketBettingType bettingType;
		public string status = "OPEN";
		public bool bettingAllowed = true;
		public int betDelay;
		public int winners = 1;
		public DateTime start;
		public double totalMatched;
		public bool highlight;
		public List<MarketRunnerSeed> runners = new List<MarketRunnerSeed>();
		public Scoreboard scoreboard;
		public List<string> commentary;
	}

	public class MarketRunnerSeed
	{
		public long id;
		public string name;
		public string status = "ACTIVE";
		public Dictionary<string, string> metadata = new Dictionary<string, string>();
		// Price ladder, best first: [price, size] pairs.
		public List<double[]> back = new List<double[]>();
		public List<double[]> lay = new List<double[]>();
	}

	public class Bet
	{
		public long id;
		public int userId;
		public string marketId;
		public long selectionId;
		public Side side;
		public double price;
		public double size;
		public bool matched;
		public DateTime placed;
	}

	public class SettledMarket
	{
		public int userId;
		public int exchangeId;
		public string marketId;
		public string naration;
		public DateTime settled;
		public decimal wonLost;
		public List<ClientBet> bets = new List<ClientBet>();
	}

	public class Session
	{
		public string key;
		public int userId;
		public string deviceId;
		public string host;
	}
}
