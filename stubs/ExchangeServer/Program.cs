// Stand-in for the exchange's web service: the routes the app calls, on 127.0.0.1, served under
// any host and first path segment (the app reaches it as a proxy through http_proxy). Every call
// after sign-in must carry the session key in X-Authentication.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DataTypes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ObdeRix;

namespace ExchangeServer
{
	public static class Server
	{
		public static void Main(string[] args)
		{
			var app = Start(args.Length > 0 ? int.Parse(args[0]) : 5080, out _);
			Console.WriteLine("Exchange stand-in on " + Address(app));
			app.WaitForShutdownAsync().Wait();
		}

		/// <summary>Starts the service on a loopback port (0 picks a free one) with a fresh state.</summary>
		public static WebApplication Start(int port, out Exchange exchange)
		{
			var builder = WebApplication.CreateBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, port));
			var app = builder.Build();
			var state = exchange = new Exchange(Path.Combine(AppContext.BaseDirectory, "exchange.json"));

			// Requests come in absolute form through the proxy setting; whatever host and path
			// prefix an exchange's address has, the routes start at MainJson.svc or api.
			app.Use(async (context, next) =>
			{
				var path = context.Request.Path.Value ?? "";
				var start = new[] { "/MainJson.svc/", "/api/" }.Select(p => path.IndexOf(p, StringComparison.Ordinal)).Where(i => i >= 0).DefaultIfEmpty(-1).Min();
				if (start > 0)
					context.Request.Path = path.Substring(start);
				var open = context.Request.Path.StartsWithSegments("/MainJson.svc/UserLogin") || context.Request.Path.StartsWithSegments("/api/users/clientexchange");
				if (!open)
				{
					lock (state.Gate)
					{
						var key = context.Request.Headers["X-Authentication"].ToString();
						var session = state.Sessions.FirstOrDefault(s => s.key == key);
						if (session == null)
						{
							context.Response.StatusCode = 401;
							Write(context, new ApiException { status = false, message = "SESSION_INVALID" });
							return;
						}
						context.Items["user"] = state.User(session.userId);
					}
				}
				await next();
			});
			app.UseRouting();

			const string svc = "/MainJson.svc/";
			Map(app, "POST", "/api/users/clientexchange/{apiKey}", state, (c, u) => state.User(c.Request.Query["username"].ToString())?.exchangeId ?? "");
			app.MapPost(svc + "UserLogin", async context =>
			{
				var login = await Body<UserLoginObject>(context);
				lock (state.Gate)
				{
					var session = state.Login(login, context.Request.Host.Host);
					if (session == null)
					{
						context.Response.StatusCode = 400;
						Write(context, new ApiException { status = false, message = "Username or password is invalid" });
					}
					else
						Write(context, state.Better(state.User(session.userId), session));
				}
			});

			// Home: the sports tree, wallet, announcement and liabilities.
			Map(app, "GET", svc + "getSports", state, (c, u) => Exchange.Entries(state.State.tree));
			Map(app, "GET", svc + "getSport/{id}/{offset}", state, (c, u) => state.Children(NavEntryType.Sport, Arg(c, "id")));
			Map(app, "GET", svc + "getEvent/{id}", state, (c, u) => state.Children(NavEntryType.Event, Arg(c, "id")));
			Map(app, "GET", svc + "getGroup/{id}", state, (c, u) => state.Children(NavEntryType.Group, Arg(c, "id")));
			Map(app, "GET", svc + "getRace/{id}", state, (c, u) => state.Children(NavEntryType.Race, Arg(c, "id")));
			Map(app, "GET", svc + "GetWallet/{marketId}", state, (c, u) => state.Wallet(u, Arg(c, "marketId")));
			Map(app, "GET", svc + "getAnnouncement", state, (c, u) => new Announcement { anouncement = state.State.announcement });
			Map(app, "GET", svc + "GetMarketWiseLiabilities", state, (c, u) => state.Liabilities(u));

			// Markets and prices.
			Map(app, "GET", svc + "getMarket/{marketId}/{**menuPath}", state, (c, u) => Found(state.Market(Arg(c, "marketId")), state.Catalogue));
			Map<MarketBookRequest>(app, "POST", svc + "listMarketBooks", state, (c, u, request) => state.ListBooks(u, request));
			Map<List<string>>(app, "POST", "/api/markets/list", state, (c, u, ids) =>
				JsonConvert.SerializeObject(ids.Select(state.Market).Where(m => m != null).Select(state.LineCatalogue).ToList()));
			Map<List<string>>(app, "POST", "/api/markets/line/position", state, (c, u, ids) =>
				ids.Select(state.Market).Where(m => m != null).Select(m => new MarketScoreLine { scoreLine = state.LinePositions(u.id, m) }).ToList());
			Map(app, "GET", svc + "getSportHighlightMarkets", state, (c, u) => state.State.markets.Where(m => m.highlight).Select(state.Catalogue).ToList());
			Map<List<string>>(app, "POST", svc + "getMarketPrices", state, (c, u, ids) =>
				JsonConvert.SerializeObject(ids.Select(state.Market).Where(m => m != null).Select(state.PriceBook).ToList()));
			Map(app, "GET", svc + "getMarketBook/{marketId}", state, (c, u) =>
				Found(state.Market(Arg(c, "marketId")), m => JsonConvert.SerializeObject(new List<MarketBook> { state.PriceBook(m) })));
			Map(app, "GET", svc + "HasMarketPermission/{marketId}", state, (c, u) =>
				state.Market(Arg(c, "marketId")) != null && u.active == 1 && u.accountType == "2");

			// Orders.
			Map<ExchangePlaceInstruction>(app, "POST", svc + "NGPlaceSingleOrder", state, (c, u, order) => state.Place(u, order));
			Map<List<int>>(app, "POST", svc + "ListMatchUnMatchBets", state, (c, u, ids) => state.Bets(u, ids.Select(i => "1." + i).ToList()));
			Map(app, "GET", svc + "GetMatchUnMatchBets/{marketId}", state, (c, u) => state.Bets(u, new List<string> { Arg(c, "marketId") }));
			Map<List<CancelInstruction>>(app, "POST", svc + "NGCancelBets/{marketId}", state, (c, u, cancels) => state.Cancel(u, Arg(c, "marketId"), cancels));

			// Ledger.
			Map<ReportRange>(app, "POST", svc + "GetCompleteLedger", state, (c, u, range) => state.Ledger(u, range));
			Map(app, "GET", svc + "GetClientBets/{marketId}", state, (c, u) => state.ClientBets(u, Arg(c, "marketId")));

			// RCP.
			Map(app, "GET", svc + "isRcpEnabledForSystem/{**deviceId}", state, (c, u) => state.State.rcpDevices.Contains(Arg(c, "deviceId")));
			Map<UserLoginObject>(app, "POST", "/api/rcp/tabs", state, (c, u, login) =>
			{
				var user = state.User(login?.Username ?? "");
				var tabs = new List<ShareHolderTabViewRights>();
				if (user != null && user.password == login.Password && user.isRCP == 1 && user.debitAccountId.HasValue)
					tabs.Add(new ShareHolderTabViewRights { DebitAccountId = user.debitAccountId, CashAccID = user.cashAccountId });
				return tabs;
			});
			Map(app, "GET", "/api/rcp/users", state, (c, u) => state.SubAccounts(u));
			Map(app, "GET", "/api/rcp/users/{id}", state, (c, u) => Found(SubAccount(state, u, c), state.Profile));
			Map<UserProfile>(app, "PUT", "/api/rcp/users/{id}", state, (c, u, profile) => Found(SubAccount(state, u, c), sub =>
			{
				state.SaveProfile(sub, profile);
				return state.Balances(sub);
			}));
			Map(app, "GET", "/api/rcp/users/balance/{id}", state, (c, u) => Found(SubAccount(state, u, c), state.Balances));
			Map(app, "GET", "/api/rcp/balance/{masterId}", state, (c, u) =>
			{
				var id = int.TryParse(Arg(c, "masterId"), out var masterId) ? masterId : -1;
				return id == u.debitAccountId || id == u.cashAccountId ? state.User(id)?.Funds : null;
			});
			Map<HawalaInstruction>(app, "POST", "/api/rcp/balance/deposit", state, (c, u, instruction) => state.Transfer(u, instruction, true));
			Map<HawalaInstruction>(app, "POST", "/api/rcp/balance/withdraw", state, (c, u, instruction) => state.Transfer(u, instruction, false));

			app.StartAsync().Wait();
			return app;
		}

		public static string Address(WebApplication app) =>
			app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

		static UserAccount SubAccount(Exchange state, UserAccount master, HttpContext context)
		{
			var user = state.User(int.TryParse(Arg(context, "id"), out var id) ? id : -1);
			return state.IsSubAccount(master, user) ? user : null;
		}

		static object Found<T>(T item, Func<T, object> answer) where T : class => item == null ? null : answer(item);

		static string Arg(HttpContext context, string name) => Uri.UnescapeDataString(context.Request.RouteValues[name]?.ToString() ?? "");

		static void Map(WebApplication app, string method, string pattern, Exchange state, Func<HttpContext, UserAccount, object> answer) =>
			Map<object>(app, method, pattern, state, (c, u, body) => answer(c, u));

		// Answers a route from the state, one request at a time; a missing answer is 404 and a
		// refused order a 400 whose body is an ApiException with the reason.
		static void Map<TBody>(WebApplication app, string method, string pattern, Exchange state, Func<HttpContext, UserAccount, TBody, object> answer)
		{
			app.MapMethods(pattern, new[] { method }, async context =>
			{
				var body = typeof(TBody) == typeof(object) ? default : await Body<TBody>(context);
				lock (state.Gate)
				{
					try
					{
						var result = answer(context, context.Items["user"] as UserAccount, body);
						if (result == null)
							context.Response.StatusCode = 404;
						else
							Write(context, result);
					}
					catch (Refusal refusal)
					{
						context.Response.StatusCode = 400;
						Write(context, new ApiException { status = false, message = refusal.Message });
					}
				}
			});
		}

		static async Task<T> Body<T>(HttpContext context)
		{
			using (var reader = new StreamReader(context.Request.Body))
				return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
		}

		static void Write(HttpContext context, object value)
		{
			context.Response.ContentType = "application/json";
			context.Response.WriteAsync(JsonConvert.SerializeObject(value)).Wait();
		}
	}
}
