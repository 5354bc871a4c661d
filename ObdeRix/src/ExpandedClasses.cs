/*
 * Converts and formats money amounts between a foreign and a local currency, and declares the
 * classes that are serialized as data contracts for bets, cancellations, wallet balances and
 * logins. CurrencyConverter keeps no state of its own: each instance method reads
 * globals.user.CurrencyRate again, so a rate change takes effect on the next call without
 * rebuilding the converter, while the static convertToLocalString uses globals.BaseRate instead.
 * The contract classes nest: ExchangePlaceInstruction and PlaceInstructionReport carry
 * PlaceInstruction items with a LimitOrder each, WalletInfo carries BetPos items and a
 * UKWalletAndPosition, and CancelExecutionReport carries CancelInstructionReport items that each
 * hold their CancelInstruction. MarketRunnerControl and the classes after it have no serialization
 * attributes and only hold UI controls or profile and ledger values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Auth;
using Plugin.SimpleAudioPlayer;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace ObdeRix
{
	public class CurrencyConverter
	{
		/// <summary>
		/// The rate multiplies in the foreign-to-local direction and divides in the
		/// local-to-foreign direction.
		/// </summary>
		double ConversionRate()
		{
			return Convert.ToDouble(globals.user.CurrencyRate);
		}

		/// <summary>
		/// Multiplies by the rate, then formats with N0 in the invariant culture, which gives comma
		/// grouping and no decimals: 12.5 at a rate of 80 gives 1000, returned as "1,000".
		/// </summary>
		public string ToLocal(double amount)// converts an amount from foriegn currency to local currency
		{
			return (amount  * ConversionRate()).ToString("N0", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Divides by the rate and rounds to two places with Math.Round's default to-even rounding:
		/// 10 at a rate of 3 gives 3.333…, returned as 3.33. A rate of zero gives infinity rather
		/// than an exception, because this is double division.
		/// </summary>
		public double ToForiegn(double amount)// converts local currency amount to foriegn currency
		{
			return Math.Round(amount / ConversionRate(), 2);
		}

		/// <summary>
		/// All four overloads use the same invariant N0 pattern, so fractions are rounded away and
		/// output looks the same on every device: 1234.56 becomes "1,235".
		/// </summary>
		public string format(double amount)
		{
			return amount.ToString("N0", CultureInfo.InvariantCulture);
		}

		public string format(decimal amount)
		{
			return amount.ToString("N0", CultureInfo.InvariantCulture);
		}

		public string format(int amount)
		{
			return amount.ToString("N0", CultureInfo.InvariantCulture);
		}

		public string format(long amount)
		{
			return amount.ToString("N0", CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// Prices of 20 and above are shown as whole numbers with at least two digits, and lower
		/// prices keep two decimals: 25.6 gives "26" and 3.456 gives "3.46". string.Format uses the
		/// current culture here, so the decimal separator can differ from the invariant format
		/// methods.
		/// </summary>
		public string formatPrice(double price)
		{
			if (price >= 20)
				return string.Format("{0:00}", price);
			else
				return string.Format("{0:0.00}", price);
		}

		/// <summary>
		/// Uses the current culture's group separator and rounds away any fraction: 12.5 at a base
		/// rate of 100 gives "1,250". Every digit placeholder is optional, so a product of zero
		/// comes out as an empty string, not "0".
		/// </summary>
		public static string convertToLocalString(decimal Amount)
		{
			string strResult = "0";
			// A decimal multiplication that overflows throws, and the catch turns that into "0".
			try
			{
				strResult = (Amount * globals.BaseRate).ToString("###,###,###,###");
			}
			catch
			{
				strResult = "0";
			}
			return strResult;
		}

		/// <summary>
		/// Same division as ToForiegn but without rounding: 1000 at a rate of 3 returns 333.333….
		/// </summary>
		public double ToDollars(double amount) // converts local currency amount to foriegn currency
		{
			return amount / ConversionRate();
		}
	}

	/// <summary>
	/// Does not derive from Exception, so it is only a deserialized status and message pair and
	/// cannot be thrown.
	/// </summary>
	[DataContract]
	public class ApiException
	{
		[DataMember]
		public bool status { get; set; }
		[DataMember]
		public string message { get; set; }
	}

	[DataContract]
	public class PlaceInstructionReport
	{
		public PlaceInstructionReport()
		{
			// Do nothing
		}

		[DataMember]
		public double AveragePriceMatched { get; set; }

		[DataMember]
		public string BetId { get; set; }

		[DataMember]
		public int ErrorCode { get; set; }

		[DataMember]
		public PlaceInstruction Instruction { get; set; }

		[DataMember]
		public DateTime PlacedDate { get; set; }

		[DataMember]
		public double SizeMatched { get; set; }

		[DataMember]
		public int Status { get; set; }
	}

	/// <summary>
	/// Every member except placeInstructions is a property; that one is a public field, which
	/// DataMember serializes too. It starts out null, so callers must assign a list before adding
	/// instructions.
	/// </summary>
	[DataContract]
	public sealed class ExchangePlaceInstruction
	{
		[DataMember]
		public decimal aLineId { get; set; }

		[DataMember]
		public int betterId { get; set; }

		[DataMember]
		public decimal bookshare { get; set; }

		[DataMember]
		public string cs { get; set; }

		[DataMember]
		public decimal EShare { get; set; }

		[DataMember]
		public int exchangeid { get; set; }

		[DataMember]
		public bool keepalive { get; set; }

		[DataMember]
		public string marketid { get; set; }

		[DataMember]
		public decimal originalbetsizewithoutbookshareapply { get; set; }

		[DataMember]
		public string systemid { get; set; }

		[DataMember]
		public List<PlaceInstruction> placeInstructions;
	}

	/// <summary>
	/// Handicap is nullable, so it can be left unset rather than sent as 0.
	/// </summary>
	[DataContract]
	public class PlaceInstruction
	{
		[DataMember]
		public OrderType OrderType { get; set; }
		[DataMember]
		public long SelectionId { get; set; }
		[DataMember]
		public double? Handicap { get; set; }
		[DataMember]
		public Side Side { get; set; }
		[DataMember]
		public LimitOrder LimitOrder { get; set; }
	}

	[DataContract]
	public class LimitOrder
	{
		[DataMember]
		public double Size { get; set; }
		[DataMember]
		public double Price { get; set; }
		[DataMember]
		public PersistenceType PersistenceType { get; set; }
	}

	/// <summary>
	/// Has [DataMember] attributes but no [DataContract], so DataContractJsonSerializer treats it
	/// as a plain type whose public read/write properties are all serialized.
	/// </summary>
	public class UKWalletAndPosition
	{
		[DataMember]
		public double Balance { get; set; }
		[DataMember]
		public int ExchangeId { get; set; }
		[DataMember]
		public double Liablity { get; set; }
		[DataMember]
		public double TotalLiablities { get; set; }
	}

	[DataContract]
	public class WalletInfo
	{
		/// <summary>
		/// Typed as object, so its content keeps no fixed shape after deserialization and callers
		/// must inspect or cast it.
		/// </summary>
		[DataMember]
		public object AUSWalletAndPosition { get; set; }
		[DataMember]
		public List<BetPos> BetPos { get; set; }
		[DataMember]
		public UKWalletAndPosition UKWalletAndPosition { get; set; }
		[DataMember]
		public Boolean BettingPermission { get; set; }
	}

	[DataContract]
	public class BetPos
	{
		[DataMember]
		public int SelectionId { get; set; }
		[DataMember]
		public double Value { get; set; }
		[DataMember]
		public double Value2 { get; set; }
	}

	[DataContract]
	public class UserLoginObject
	{
		[DataMember]
		public string Username { get; set; }
		[DataMember]
		public string Password { get; set; }
		[DataMember]
		public string SoftwareId { get; set; }
		[DataMember]
		public string DeviceId { get; set; }
		[DataMember]
		public double TimezoneOffset { get; set; }
	}

	/// <summary>
	/// MarketId is an int here while MUBet.marketId is a string, so matching a bet to its market
	/// needs a conversion.
	/// </summary>
	[DataContract]
	public class MatchUnMatchBets
	{
		[DataMember]
		public int MarketId { get; set; }
		[DataMember]
		public List<MUBet> MatchBets { get; set; }
		[DataMember]
		public List<MUBet> UnMatchBets { get; set; }
	}

	[DataContract]
	public class MUBet
	{
		/// <summary>
		/// Member casing differs across these classes (betid here, BetId elsewhere);
		/// DataContractJsonSerializer maps each JSON key to the name exactly as spelled.
		/// </summary>
		[DataMember]
		public long betid { get; set; }
		[DataMember]
		public string marketId { get; set; }
		[DataMember]
		public double betprice { get; set; }
		[DataMember]
		public double betsize { get; set; }
		[DataMember]
		public int betterid { get; set; }
		[DataMember]
		public string bettername { get; set; }
		[DataMember]
		public string bettype { get; set; }
		[DataMember]
		public double bookshare { get; set; }

		[DataMember]
		public int exchAmount { get; set; }

		[DataMember]
		public bool iskeepbet { get; set; }

		[DataMember]
		public int selectionid { get; set; }

		[DataMember]
		public string selectionname { get; set; }

		[DataMember]
		public object sh { get; set; }

		[DataMember]
		public Xamarin.Forms.Color color { get; set; }

	}

	/// <summary>
	/// BetId is a string here, while MUBet.betid is a long.
	/// </summary>
	[DataContract]
	public class CancelInstruction
	{
		[DataMember]
		public string BetId { get; set; }

		[DataMember]
		public double? SizeReduction { get; set; }
	}

	[DataContract]
	public class CancelExecutionReport
	{
		public CancelExecutionReport()
		{
			// Do nothing
		}

		[DataMember]
		public string CustomerRef { get; set; }

		[DataMember]
		public ExecutionReportStatus Status { get; set; }

		[DataMember]
		public ExecutionReportErrorCode ErrorCode { get; set; }

		[DataMember]
		public string MarketId { get; set; }

		[DataMember]
		public List<CancelInstructionReport> InstructionReports { get; set; }
	}

	[DataContract]
	public class CancelInstructionReport
	{
		public CancelInstructionReport()
		{
			// Do nothing
		}

		[DataMember]
		public InstructionReportStatus Status { get; set; }
		[DataMember]
		public InstructionReportErrorCode Errorcode { get; set; }
		[DataMember]
		public CancelInstruction Instruction { get; set; }
		[DataMember]
		public double SizeCancelled { get; set; }
		[DataMember]
		public DateTime CancelledDate { get; set; }

	}

	/// <summary>
	/// Holds one runner row's controls: three back and three lay price levels, each with a price
	/// button and a size button, plus labels for the runner name and two position values. It is not
	/// a data contract and is never serialized.
	/// </summary>
	public class MarketRunnerControl
	{
		public string MarketId { get; set; }
		public string MarketName { get; set; }
		public long RunnerID { get; set; }
		public string RunnerName { get; set; }
		public double handicap { get; set; }

		public Label Runner { get; set; }
		public Button BackPrice { get; set; }
		public Button BackSize { get; set; }
		public Button Back2Price { get; set; }
		public Button Back2Size { get; set; }
		public Button Back3Price { get; set; }
		public Button Back3Size { get; set; }
		public Button LayPrice { get; set; }
		public Button LaySize { get; set; }
		public Button Lay2Price { get; set; }
		public Button Lay2Size { get; set; }
		public Button Lay3Price { get; set; }
		public Button Lay3Size { get; set; }
		public Label Position { get; set; }
		public Label Position2 { get; set; }
		public Label PosSeparator { get; set; }
	}

	public class SHUsersList
	{
		public int BetterId { get; set; }
		public decimal HowMuch { get; set; }
		public string BetterName { get; set; }
		public int WithWhome { get; set; }
	}

	/// <summary>
	/// Several numeric-looking values (BetterId, Share, Commission, BetDelay) are strings, and
	/// Active and BettingAllowed are ints rather than bools, so callers must parse or compare them
	/// themselves.
	/// </summary>
	public class UserProfile
	{
		public string BetterId { get; set; }

		public string BetterName { get; set; }

		public string Password { get; set; }

		public string Phone { get; set; }

		public string City { get; set; }

		public string BetDelay { get; set; }

		public int Active { get; set; }

		public string AccountType { get; set; }

		public int BettingAllowed { get; set; }

		public string CurrencyType { get; set; }

		public string Commission { get; set; }

		public string ComAccountId { get; set; }

		public string Share { get; set; }

		public string ResellerId { get; set; }

		public string SubResellerId { get; set; }

		public string SubShare { get; set; }

		public bool BetInCricket { get; set; }

		public bool BetInFancy { get; set; }

		public bool BetInSoccer { get; set; }

		public bool BetInTennis { get; set; }

		public bool BetInRace { get; set; }

		public bool BetInRaceG2 { get; set; }

		public bool BetInPlace { get; set; }

		public bool BetInOthers { get; set; }
	}

	/// <summary>
	/// Debit and Credit are separate decimals, so one instruction can carry either or both.
	/// </summary>
	public class HawalaInstruction
	{
		public string UserId { get; set; }
		public string HawalaAccountId { get; set; }
		public decimal Debit { get; set; }
		public decimal Credit { get; set; }
		public string Narration { get; set; }
	}
}
