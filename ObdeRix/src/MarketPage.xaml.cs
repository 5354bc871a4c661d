/*
 * Shows one betting market. loadMarket fetches the catalogue, and renderMarket builds a grid row
 * per runner with back and lay price buttons. Two repeating timers then poll prices every second
 * and the user's bets and funds every three seconds. Each runner's widgets are held in a
 * MarketRunnerControl, so refreshes write straight into the buttons built at render time, and taps
 * read the market and runner back out of a button's ClassId. Line markets returned with the price
 * poll get their own grid, rebuilt whenever their set of ids changes. Setting market to null (on
 * logout, a CLOSED status or leaving the page) makes both timer callbacks return false and stop.
 */
using ObdeRix.Classes;
using ObdeRix.Enums;
using DataTypes;
using DataTypes.Entities;
using Newtonsoft.Json;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;


namespace ObdeRix
{
	public partial class MarketPage : ContentPage
	{
		/// <summary>
		/// Id of the market being shown. It is compared with a liability button's ClassId so the
		/// same market is not reloaded, and it is cleared when the page is torn down.
		/// </summary>
		private string MarketId { get; set; }
		private string MenuPath { get; set; }
		Label dummy { get; set; }
		/// <summary>
		/// Catalogue of the shown market. Both timer callbacks check it, so setting it to null is
		/// what stops the polling.
		/// </summary>
		MarketCatalogueL market { get; set; }

		Grid gridHeader { get; set; }
		Grid grid { get; set; }
	

		/// <summary>
		/// Last size the page was laid out at. The render methods derive column widths from it, and
		/// OnSizeAllocated compares against it to detect a rotation.
		/// </summary>
		private double width;
		private double height;
		/// <summary>
		/// Height and font size of the price and size buttons built in createPriceCtrl and
		/// createSizeCtrl.
		/// </summary>
		private double priceLabelHeight = 20;
		private double sizeLabelHeight = 16;
		private double priceFontSize = 13;
		private double sizeFontSize = 10;

		/// <summary>
		/// Hex colours for back cells, lay cells and the event headings in the liabilities menu.
		/// </summary>
		string backColor = "#72bbef";
		string layColor = "#faa9ba";
		string headingBackground = "#0077B3";
		/// <summary>
		/// True unless a modal is being pushed from this page. While it is false, the Disappearing
		/// handler leaves the market state alone, so polling continues under the modal.
		/// </summary>
		private bool IsPageClosing = true;
		/// <summary>
		/// One control per runner of the main market, in the order of market.Runners. The create
		/// helpers always wire into the last entry, so each control must be appended before its row
		/// is built.
		/// </summary>
		List<MarketRunnerControl> _runnerControls = new List<MarketRunnerControl>();
		/// <summary>
		/// Truncation lengths for runner and better names in the unmatched-bets grid.
		/// setStringLengths resets them to suit the orientation.
		/// </summary>
		int runnerNameMaxLength = 17;
		int betterNameMaxLength = 12;
		int runnerNameLong = 28 ;
		/// <summary>
		/// Full matched-bets list, kept for the All Matched Bets page when more than ten exist.
		/// </summary>
		List<MUBet> _matchedBets { get; set; }
		/// <summary>
		/// Bet counts from the last render. The unmatched grid is rebuilt only when its count
		/// changes, and the matched count feeds CanUpdateMatchedOrders.
		/// </summary>
		int _ubetsCount = 0;
		int _mbetsCount = 0;
		/// <summary>
		/// Gate for both fetch methods. It is false while a market is being loaded, so timer ticks
		/// do not write into grids for the old market.
		/// </summary>
		private bool IsRefresh = false;

		/// <summary>
		/// Separate from the local lists of the same name inside refreshMarketBook and
		/// getMarketBets.
		/// </summary>
		List<string> marketIds = new List<string>();
		/// <summary>
		/// Ids of the open line markets currently rendered. getCurrentMarketIds also adds them to
		/// the bets request.
		/// </summary>
		List<string> lineMarketIds = new List<string>();
		/// <summary>
		/// Line markets listed here are skipped by addMarket.
		/// </summary>
		List<string> closedMarkets = new List<string>();
		/// <summary>
		/// Line-market runner controls, keyed by line market id. Each line market contributes only
		/// its first runner.
		/// </summary>
		Dictionary<string, MarketRunnerControl> lineRunners = new Dictionary<string, MarketRunnerControl>();
		/// <summary>
		/// Next free row in gridLineMarkets; clearLineMarkets resets it to 0.
		/// </summary>
		int lineRunnersIndex = 0;
		/// <summary>
		/// Counts calls to CanUpdateMatchedOrders, so matched bets are redrawn periodically even
		/// when their count is unchanged.
		/// </summary>
		long ordersReqCounter;
		/// <summary>
		/// Makes refresh() start the two timers only once, however often loadMarket runs while they
		/// are alive.
		/// </summary>
		bool IsTimerStarted = false;
		/// <summary>
		/// Runner chosen for the bet page. DisplayMarketPrices points it at the newly built control
		/// with the same RunnerID after a re-render.
		/// </summary>
		MarketRunnerControl _runnerSelected;
		/// <summary>
		/// Orientation of the last main-grid render; the line-market grid follows it.
		/// </summary>
		bool viewModePortrait = true;
		CommentryStrings _commentryHlp = new CommentryStrings();
		/// <summary>
		/// When true, updateHeader passes each commentary text to the commentary player.
		/// </summary>
		bool IsVoiceEnabled=false;

		/// <summary>
		/// Takes the market id, plus a menu path that loadMarket passes to GetMarket. loadMarket is
		/// async and returns at its first await, so the handlers below are wired before the market
		/// arrives. Book and reseller accounts get grids with a better-name column; other accounts
		/// get grids with a cancel button on unmatched bets.
		/// </summary>
		public MarketPage(string marketId, string menuPath)
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			MarketId = marketId;
			MenuPath = menuPath;
			comframe.IsVisible = false;

			loadMarket();
			this.Disappearing += PageClosing;
			btnMenu.Clicked += BtnMenu_Clicked;
			btnCloseit.Clicked += BtnCloseit_Clicked;
			btnHome.Clicked += BtnHome_Clicked;
			btnToggleCommentry.Clicked += BtnToggleCommentry_Clicked;
			// Logout clears the market first so both polling timers stop on their next tick. It
			// then hides the menu overlay and shows the login page.
			btnLogout.Clicked += delegate
			{
				MarketId = null;
				market = null;
				BtnCloseit_Clicked(null, null);
				showLoginPage();
			};

			if (globals.isBookAccount() || globals.isReseller())
			{
				gridBets.IsVisible = false;
				gridUBets.IsVisible = false;
				gridBookUBets.IsVisible = true;
				gridBookBets.IsVisible = true;
				// The RCP button is revealed only for book or reseller users whose isRCP is 1.
				if (globals.user.isRCP == 1)
				{
					btnRcp.IsVisible = true;
				}
			}
			else
			{
				gridBets.IsVisible = true;
				gridUBets.IsVisible = true;
				gridBookUBets.IsVisible = false;
				gridBookBets.IsVisible = false;
			}
		}

		/// <summary>
		/// Flips voice commentary and shows the new state on the button.
		/// </summary>
		private void BtnToggleCommentry_Clicked(object sender, EventArgs e)
		{
			IsVoiceEnabled = !IsVoiceEnabled;
			btnToggleCommentry.Text = IsVoiceEnabled ? "On":"Off";
		}

		private void BtnHome_Clicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		/// <summary>
		/// Clears the user, then polls checkLogin every second while the login page is shown
		/// modally. allowBack is set to false on the page before it is pushed.
		/// </summary>
		async void showLoginPage()
		{
			globals.user = null;
			Device.StartTimer(TimeSpan.FromSeconds(1), checkLogin);
			var page = new LoginPage();
		
			page.allowBack = false;
			await Navigation.PushModalAsync(page);
		}

		/// <summary>
		/// Timer callback. Returning true keeps polling until a user is set. Once one is, it pops a
		/// page, asks the main page to refresh the user and returns false to stop. If that throws,
		/// it returns true and tries again a second later.
		/// </summary>
		bool checkLogin()
		{
			if (globals.user == null)
			{
				return true;
			}
			try
			{
				Navigation.PopAsync();
				globals.mainPage.refreshUser();
				return false;
			}
			catch { }
			return true;
		}

		private void BtnCloseit_Clicked(object sender, EventArgs e)
		{
			overLay.IsVisible = false;
		}

		/// <summary>
		/// Opens the menu overlay. The placeholder label is added only on the first open. The
		/// liabilities list is rebuilt each time, so it reflects the current globals.liabilities.
		/// </summary>
		private void BtnMenu_Clicked(object sender, EventArgs e)
		{
			overLay.IsVisible = true;
			if (dummy == null)
			{
				dummy = new Label();
				overLay.Children.Add(dummy);
			}

			createLiabilitiesStack();
		}

		/// <summary>
		/// Builds the liabilities menu in two passes. The first collects distinct event names in
		/// first-seen order. The second maps each name back to an event type id and adds a heading,
		/// then one button per liability of that type. Each button's ClassId is
		/// ExchangeId.MarketId, e.g. exchange 1 and market 500 give "1.500", which
		/// BtnMarket_Clicked loads as the market id.
		/// </summary>
		private void createLiabilitiesStack()
		{
			slLiab.Children.Clear();
			var etyper = new EventTypeFinder();
			List<string> eventNames = new List<string>();
			foreach (var marketLiability in globals.liabilities)
			{
				var ename = etyper.getEventbyID(marketLiability.EventTypeId);

				if (!eventNames.Contains(ename))
				{
					eventNames.Add(ename);
				}
			}

			foreach (var ename in eventNames)
			{
				var eventId = etyper.getEventbyName(ename);
				var heading = new Label
				{
					Text = "  " + ename,
					BackgroundColor = Color.FromHex(headingBackground),
					TextColor = Color.White,
					FontSize = 15,
					FontAttributes = FontAttributes.Bold
				};

				slLiab.Children.Add(heading);

				foreach (var marketLiability in globals.liabilities)
				{
					if (eventId == marketLiability.EventTypeId)
					{
						var classId = string.Format("{0}.{1}", marketLiability.ExchangeId, marketLiability.MarketId);
						var button = new Button
						{
							ClassId = classId,
							BorderRadius = 0,
							BackgroundColor = Color.White,
							FontSize = 12
						};

						button.Clicked += BtnMarket_Clicked;

						// Accounts of type "4" see only the market names; all others also see the
						// liability, e.g. 1234567 shown as "( 1,234,567 )". With this all-#
						// pattern, a liability of zero formats as an empty string.
						if (globals.user.AccountType == "4")
						{
							button.Text = marketLiability.MarketName + " " + marketLiability.MarketSubName;
						}
						else
						{
							button.Text = marketLiability.MarketName + " " + marketLiability.MarketSubName + "  ( " + marketLiability.Liability.ToString("###,###,###,###") + " )";
						}

						slLiab.Children.Add(button);
					}
				}
			}
		}

		/// <summary>
		/// Switches to the chosen market unless it is already shown. Counts are zeroed and both bet
		/// grids cleared so the next poll redraws them for the new market. IsRefresh stays false
		/// until loadMarket has rendered.
		/// </summary>
		private void BtnMarket_Clicked(object sender, EventArgs e)
		{
			overLay.IsVisible = false;
			var classid = (sender as Button).ClassId;
			if (MarketId != classid)
			{
				_ubetsCount = 0;
				_mbetsCount = 0;
				clearUnMatchedBets();
				clearMatchedBets();
				IsRefresh = false;
				MarketId = classid;
				loadMarket();
			}
		}
		/// <summary>
		/// Shows the scoreboard frame whenever team1 is set. A positive target with a non-empty
		/// team2 shows team2's runs, wickets and overs, with the target and required rate.
		/// Otherwise team1's innings is shown and the target fields are blanked. A target that
		/// Convert.ToDecimal cannot parse throws, is swallowed, and leaves the labels as they were.
		/// </summary>
		private void Hscoreboard(ObdeRix.Classes.Scoreboard scoreboard)
		{
			try
			{
				if (!string.IsNullOrEmpty(scoreboard.team1))
				{
					comframe.IsVisible = true;
					if (Convert.ToDecimal(scoreboard.target) > 0 && scoreboard.team2 != "")
					{
						mark.Text = scoreboard.team2.ToString();
						score.Text = scoreboard.t2_runs + "-" + scoreboard.t2_wickets + " (" + scoreboard.t2_overs + " )";
						thisover.Text = scoreboard.LastOverLabel;
						RRRR.Text = "CRR " + scoreboard.t2_crr;
						fo.Text = scoreboard.recent_string;
						targett.Text = "T " + scoreboard.target + " (RR:" + scoreboard.rrr + " )";
						ofballs.Text = scoreboard.ToWin;
					}
					else if (scoreboard.team1 != null)
					{
						mark.Text = scoreboard.team1.ToString();
						score.Text = scoreboard.t1_runs + "-" + scoreboard.t1_wickets + " (" + scoreboard.t1_overs + " )";
						thisover.Text = scoreboard.LastOverLabel;
						RRRR.Text = "CRR " + scoreboard.t1_crr;
						fo.Text = scoreboard.recent_string;
						targett.Text = "";
						ofballs.Text = "";
					}
				}
				else
				{
					comframe.IsVisible = false;
				}


			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Refreshes the header from globals.user and globals.wallet. The balance label shows
		/// Balance plus TotalLiablities through amountFormat, e.g. 800 and 200 give the formatted
		/// 1000. refreshOrders calls this every three seconds.
		/// </summary>
		private void showFunds()
		{
			if (globals.user != null)
			{
				lblUsername.Text = "  " + globals.user.BetterName;
				lblBalance.Text = globals.amountFormat(globals.wallet.Balance + globals.wallet.TotalLiablities);
				lblLiab.Text = globals.amountFormat(globals.wallet.TotalLiablities);
			}
		}

		/// <summary>
		/// Fetches the catalogue for MarketId and MenuPath. On success it resets the rendered
		/// line-market ids and, for a LINE market, seeds globals.lineMarketIds with this market. It
		/// then renders and opens the refresh gate. The timers start only if none are running. A
		/// null reply shows an alert and leaves the previous state untouched.
		/// </summary>
		async void loadMarket()
		{
			market = await globals.api.GetMarket(MarketId, MenuPath);
			if (market != null)
			{
				lineMarketIds.Clear();

				if (market.Description.BettingType == MarketBettingType.LINE)
				{
					globals.lineMarketIds = new List<string>();
					globals.lineMarketIds.Add(market.MarketId);
				}

				renderMarket();

				IsRefresh = true;
				if (!IsTimerStarted)
				{
					IsTimerStarted = true;
					refresh();
				}
			}
			else
			{
				await DisplayAlert("Alert", "Market loading failed", "OK");
			}
		}

		/// <summary>
		/// True only when a market is loaded and its betting type is LINE.
		/// </summary>
		bool IsLineMarket()
		{
			return (market != null && market.Description.BettingType == MarketBettingType.LINE);
		}

		void setBettingPermission(bool isBetAllowed)
		{
			if (isBetAllowed)
			{
				txtBetAllowed.Text = "Betting Open";
			}
			else
			{
				txtBetAllowed.Text = "Betting Closed";
			}
		}

		/// <summary>
		/// Captures the current size and picks name truncation lengths. It renders portrait when
		/// the page is taller than wide, otherwise landscape, and records the choice for the
		/// line-market grid. Exceptions are swallowed, leaving whatever was built so far.
		/// </summary>
		void renderMarket()
		{
			try
			{
				height = Height;
				width = Width;
				setStringLengths();

				if (Height > Width)
				{
					renderPortraitNew();
					viewModePortrait = true;
				}
				else
				{ 
					renderLandscapeNew();
					viewModePortrait = false;
				}
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Portrait layout: a name column, then one back and one lay column showing only the best
		/// price. Widths are 60% of the width minus 20, then 20% each, e.g. width 400 gives 220, 80
		/// and 80. _runnerControls is replaced, so every runner gets a fresh control before its
		/// cells are created.
		/// </summary>
		private void renderPortraitNew()
		{
			gridRunners.Children.Clear();
			gridRunners.ColumnDefinitions.Clear();
			gridRunners.RowDefinitions.Clear();
			double c0 = width * 0.60 - 20;
			double cN = width * 0.20;
			txtMarketName.Text = string.Format(" {0} - {1}", market.Event.Name, market.MarketName);
			txtStartTime.Text = Convert.ToDateTime(market.MarketStartTime).ToString();

			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(c0) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			var i = 0;
			_runnerControls = new List<MarketRunnerControl>();
			foreach (var runner in market.Runners)
			{
				gridRunners.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				// A CLOTH_NUMBER metadata entry becomes a prefix such as "3.". fixClothNumber
				// drops it when the name already carries a number.
				var meta = runner.Metadata.Find(x => x.Key == "CLOTH_NUMBER");
				var cloth_number = meta == null ? string.Empty : meta.Value + ".";
				cloth_number = fixClothNumber(runner.RunnerName, cloth_number);
				var runnerControl = new MarketRunnerControl {
					MarketId = market.MarketId,
					RunnerID = runner.SelectionId,
					RunnerName=runner.RunnerName,
					handicap = runner.Handicap
				};
				_runnerControls.Add(runnerControl);

				// The runner control must already be in _runnerControls here, because each create
				// helper wires its widgets into the last entry.
				gridRunners.Children.Add(createRunnerStack(runner, cloth_number), 0, i);
				gridRunners.Children.Add(createRunnerView(1, Side.BACK), 1, i);
				gridRunners.Children.Add(createRunnerView(1, Side.LAY), 2, i);
				i++;
			}
		}

		/// <summary>
		/// Landscape layout: a name column, then three back and three lay columns. They are ordered
		/// third, second and best back, then best, second and third lay, so the best prices sit in
		/// the middle. Widths are 40% minus 10, then six of 10%, e.g. width 800 gives 310 and six
		/// of 80.
		/// </summary>
		private void renderLandscapeNew()
		{
			gridRunners.Children.Clear();
			gridRunners.ColumnDefinitions.Clear();
			gridRunners.RowDefinitions.Clear();
			double c0 = width * 0.40 - 10;
			double cN = width * 0.10;
			txtMarketName.Text = string.Format(" {0} - {1}", market.Event.Name, market.MarketName);
			txtStartTime.Text = Convert.ToDateTime(market.MarketStartTime).ToString();

			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(c0) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridRunners.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			var i = 1;
			_runnerControls = new List<MarketRunnerControl>();
			foreach (var runner in market.Runners)
			{
				gridRunners.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				var meta = runner.Metadata.Find(x => x.Key == "CLOTH_NUMBER");
				var cloth_number = meta == null ? string.Empty : meta.Value + ".";
				cloth_number = fixClothNumber(runner.RunnerName, cloth_number);
				var runnerControl = new MarketRunnerControl {
					MarketId = market.MarketId,
					RunnerID = runner.SelectionId,
					RunnerName=runner.RunnerName,
					handicap = runner.Handicap
				};
				_runnerControls.Add(runnerControl);

				gridRunners.Children.Add(createRunnerStack(runner, cloth_number), 0, i);
				gridRunners.Children.Add(createRunnerView(3, Side.BACK), 1, i);
				gridRunners.Children.Add(createRunnerView(2, Side.BACK), 2, i);
				gridRunners.Children.Add(createRunnerView(1, Side.BACK), 3, i);
				gridRunners.Children.Add(createRunnerView(1, Side.LAY), 4, i);
				gridRunners.Children.Add(createRunnerView(2, Side.LAY), 5, i);
				gridRunners.Children.Add(createRunnerView(3, Side.LAY), 6, i);
				i++;
			}
		}

		/// <summary>
		/// Returns an empty prefix when the runner name already begins with digits, a dot and
		/// whitespace. For example, cloth "3." with the name "Red Star" stays "3.", giving "3. Red
		/// Star". The name "3. Red Star" clears it, so the number is not shown twice.
		/// </summary>
		private string fixClothNumber(string runnerName, string cloth_number)
		{
			string expression = @"^\d+\.\s";

			if (System.Text.RegularExpressions.Regex.IsMatch(runnerName, expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
			{
				cloth_number = string.Empty;
			}
			return cloth_number;
		}

		/// <summary>
		/// Allows longer names in landscape: 50/25/50 characters instead of 17/12/28. It uses the
		/// live Height and Width, matching renderMarket's orientation test.
		/// </summary>
		private void setStringLengths()
		{
			if (Height > Width)
			{
				runnerNameMaxLength = 17;
				betterNameMaxLength = 12;
				runnerNameLong = 28;
			}
			else
			{
				runnerNameMaxLength = 50;
				betterNameMaxLength = 25;
				runnerNameLong = 50;
			}
		}

		/// <summary>
		/// Builds the name cell for a main-market runner: a bold name label above a row holding a
		/// green and a red position label, split by a hidden " / ". These labels are stored on the
		/// newest control in _runnerControls for DisplayMarketPrices to fill. The Book button is
		/// added only when the shown market is a LINE market; its ClassId carries the market id for
		/// the LineBook page.
		/// </summary>
		StackLayout createRunnerStack(RunnerCatalog runner, string cloth_number)
		{
			var runnerStack = new StackLayout (){
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};
			runnerStack.BackgroundColor = Color.White;
			runnerStack.VerticalOptions = LayoutOptions.FillAndExpand;

			var runnerLabel = new Label 
			{
				Text = string.Format("{0} {1}", cloth_number, runner.RunnerName),
				ClassId = runner.SelectionId.ToString(),
				TextColor = Color.FromHex("#000"),
				BackgroundColor = Color.White,
				VerticalTextAlignment = TextAlignment.Start,
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.End,
				FontFamily = "Times New Roman"
			};
			var frame = new Frame {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Content = runnerLabel,
				HasShadow = false,
				OutlineColor = Color.FromHex("#000")
			};
			var posLabel = new Label
			{
				Text = "",
				TextColor = Color.Green,
				BackgroundColor = Color.White,
				FontSize = 11,
				VerticalTextAlignment = TextAlignment.Center
			};
			var posLabel2 = new Label
			{
				Text = "",
				TextColor = Color.Red,
				BackgroundColor = Color.White,
				FontSize = 11,
				VerticalTextAlignment = TextAlignment.Center
			};

			var posSeparator = new Label
			{
				Text = " / ",
				TextColor = Color.Black,
				BackgroundColor = Color.White,
				FontSize = 11,
				VerticalTextAlignment = TextAlignment.Center,
				IsVisible=false
			};


			var runnerControl = _runnerControls[_runnerControls.Count - 1];
			runnerControl.Position = posLabel;
			runnerControl.Position2 = posLabel2;
			runnerControl.Runner = runnerLabel;
			runnerControl.PosSeparator = posSeparator;

			var bookButton = new SmallButton
			{
				Text = "Book",
				FontSize = 10,
				TextColor = Color.FromHex("#FFF"),
				BackgroundColor = Color.Transparent,
				ClassId = runnerControl.MarketId,
				HeightRequest = 11,
				WidthRequest = 65,
				CornerRadius =0,
				BorderColor = Color.Black,
				BorderWidth = 1,
				FontFamily = "Times New Roman"
			};
			bookButton.Clicked += btnShowBook_Clicked;

			var posStack = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Horizontal
			};
			posStack.BackgroundColor = Color.White;
			posStack.VerticalOptions = LayoutOptions.FillAndExpand;

			if (IsLineMarket())
			{
				posStack.Children.Add(bookButton);
			}
			posStack.Children.Add(posLabel);
			posStack.Children.Add(posSeparator);
			posStack.Children.Add(posLabel2);

			runnerStack.Children.Add(runnerLabel);
			runnerStack.Children.Add(posStack);

			return runnerStack;
		}

		/// <summary>
		/// Line-market version of the name cell, used by addMarket. It wires into the entry that
		/// lineRunners.Last() yields, which addMarket expects to be the one it just inserted. It
		/// always shows the Book button.
		/// </summary>
		StackLayout createRunnerStack(RunnerDescription runner, string cloth_number)
		{
			var runnerStack = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};
			runnerStack.BackgroundColor = Color.White;
			runnerStack.VerticalOptions = LayoutOptions.FillAndExpand;

			var runnerLabel = new Label
			{
				Text = string.Format("{0} {1}", cloth_number, runner.RunnerName),
				ClassId = runner.SelectionId.ToString(),
				TextColor = Color.FromHex("#000"),
				BackgroundColor = Color.White,
				VerticalTextAlignment = TextAlignment.Start,
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.End,
				FontFamily = "Times New Roman"
			};
			var frame = new Frame
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Content = runnerLabel,
				HasShadow = false,
				OutlineColor = Color.FromHex("#000")
			};
			var posLabel = new Label
			{
				Text = "",
				TextColor = Color.Green,
				BackgroundColor = Color.White,
				FontSize = 11,
				VerticalTextAlignment = TextAlignment.Center
			};
			var posLabel2 = new Label
			{
				Text = "",
				TextColor = Color.Red,
				BackgroundColor = Color.White,
				FontSize = 11,
				VerticalTextAlignment = TextAlignment.Center
			};

			var posSeparator = new Label
			{
				Text = " / ",
				TextColor = Color.Black,
				BackgroundColor = Color.White,
				FontSize = 11,
				VerticalTextAlignment = TextAlignment.Center,
				IsVisible=false
			};

			var runnerControl = lineRunners.Last().Value;
			runnerControl.Position = posLabel;
			runnerControl.Position2 = posLabel2;
			runnerControl.Runner = runnerLabel;
			runnerControl.PosSeparator = posSeparator;

			var bookButton = new SmallButton
			{
				Text = "Book",
				FontSize = 10,
				TextColor = Color.Black,
				BackgroundColor = Color.Transparent,
				ClassId = runnerControl.MarketId,
				HeightRequest = 25,
				WidthRequest = 65,
				CornerRadius = 0,
				FontFamily = "Times New Roman",
				BorderWidth=1,
				BorderColor = Color.Black
			};
			bookButton.Clicked += btnShowBook_Clicked;

			var posStack = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Horizontal
			};
			posStack.BackgroundColor = Color.White;
			posStack.VerticalOptions = LayoutOptions.FillAndExpand;

			posStack.Children.Add(bookButton);
			posStack.Children.Add(posLabel);
			posStack.Children.Add(posSeparator);
			posStack.Children.Add(posLabel2);

			runnerStack.Children.Add(runnerLabel);
			runnerStack.Children.Add(posStack);

			return runnerStack;
		}

		/// <summary>
		/// Builds one price cell: a price button above a size button, on a back or lay background.
		/// index picks the depth (1 best, 2 and 3 deeper). isLine picks whether the widgets go to
		/// the newest line-market control or the newest main control.
		/// </summary>
		StackLayout createRunnerView(int index, Side side, bool isLine=false)
		{
			var stackView = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};

			stackView.BackgroundColor = side == Side.BACK ? Color.FromHex(backColor) : Color.FromHex(layColor);
			stackView.Children.Add(createPriceCtrl(index, side, isLine));
			stackView.Children.Add(createSizeCtrl(index, side, isLine));

			return stackView;
		}


		/// <summary>
		/// Creates the price button with ClassId "marketId-runnerId", which runnerBack_Clicked and
		/// runnerLay_Clicked split on '-'. The button is stored in the control field for its side
		/// and depth. An index outside 1 to 3 leaves it unreferenced.
		/// </summary>
		Button createPriceCtrl(int index, Side side, bool isLine)
		{
			MarketRunnerControl runnerControl = null;
			if (isLine)
			{
				runnerControl = lineRunners.Last().Value;
			}
			else
			{
				runnerControl = _runnerControls[_runnerControls.Count - 1];
			}

			var priceCtrl = new SmallButton
			{
				Text = string.Empty,
				BackgroundColor = Color.Transparent,
				TextColor = Color.FromHex("#000"),
				HeightRequest = priceLabelHeight,
				FontSize = priceFontSize,
				FontAttributes = FontAttributes.Bold,
				ClassId = runnerControl.MarketId + "-" + runnerControl.RunnerID,
				CornerRadius = 0,
				VerticalOptions = LayoutOptions.Start
			};

			if (side == Side.BACK)
			{
				priceCtrl.Clicked += runnerBack_Clicked;
			}
			else
			{
				priceCtrl.Clicked += runnerLay_Clicked;
			}

			if (side == Side.BACK)
			{
				switch (index)
				{
					case 1:
						runnerControl.BackPrice = priceCtrl;
						break;
					case 2:
						runnerControl.Back2Price = priceCtrl;
						break;
					case 3:
						runnerControl.Back3Price = priceCtrl;
						break;
				}
			}
			else
			{
				switch (index)
				{
					case 1:
						runnerControl.LayPrice = priceCtrl;
						break;
					case 2:
						runnerControl.Lay2Price = priceCtrl;
						break;
					case 3:
						runnerControl.Lay3Price = priceCtrl;
						break;
				}
			}

			return priceCtrl;
		}

		/// <summary>
		/// Same as createPriceCtrl for the size button beneath the price. Tapping either button
		/// opens the bet page for the same side.
		/// </summary>
		Button createSizeCtrl(int index, Side side, bool isLine)
		{
			MarketRunnerControl runnerControl = null;
			if (isLine)
			{
				runnerControl = lineRunners.Last().Value;
			}
			else
			{
				runnerControl = _runnerControls[_runnerControls.Count - 1];
			}

			var sizeCtrl = new SmallButton
			{
				Text = string.Empty,
				BackgroundColor = Color.Transparent,
				TextColor = Color.FromHex("#000"),
				HeightRequest = sizeLabelHeight,
				FontSize = sizeFontSize,
				BorderWidth = 0,
				BorderRadius = 0,
				ClassId = runnerControl.MarketId + "-" + runnerControl.RunnerID
			};

			if (side == Side.BACK)
			{
				sizeCtrl.Clicked += runnerBack_Clicked;
			}
			else
			{
				sizeCtrl.Clicked += runnerLay_Clicked;
			}

			if (side == Side.BACK)
			{
				switch (index)
				{
					case 1:
						runnerControl.BackSize = sizeCtrl;
						break;
					case 2:
						runnerControl.Back2Size = sizeCtrl;
						break;
					case 3:
						runnerControl.Back3Size = sizeCtrl;
						break;
				}
			}
			else
			{
				switch (index)
				{
					case 1:
						runnerControl.LaySize = sizeCtrl;
						break;
					case 2:
						runnerControl.Lay2Size = sizeCtrl;
						break;
					case 3:
						runnerControl.Lay3Size = sizeCtrl;
						break;
				}
			}

			return sizeCtrl;
		}


		/// <summary>
		/// Splits the ClassId on '-' into market id and runner id, e.g. "1.500-77" gives "1.500"
		/// and 77, and opens a back bet.
		/// </summary>
		private void runnerBack_Clicked(object sender, EventArgs e)
		{
			var classId = (sender as Button).ClassId;
			var classIds = classId.Split('-');
			var mId = classIds[0];
			var rId = Convert.ToInt64(classIds[1]);
			showBetPage(mId, Side.BACK, rId);
		}

		/// <summary>
		/// Same as runnerBack_Clicked, but opens a lay bet.
		/// </summary>
		private void runnerLay_Clicked(object sender, EventArgs e)
		{
			var classId = (sender as Button).ClassId;
			var classIds = classId.Split('-');
			var mId = classIds[0];
			var rId = Convert.ToInt64(classIds[1]);
			showBetPage(mId, Side.LAY, rId);
		}

		/// <summary>
		/// Device.StartTimer repeats each callback while it returns true: prices every second, bets
		/// and funds every three seconds.
		/// </summary>
		void refresh()
		{
			Device.StartTimer(TimeSpan.FromSeconds(1), refreshMarketBook);
			Device.StartTimer(TimeSpan.FromSeconds(3), refreshOrders);
		}

		/// <summary>
		/// Price timer tick. A missing user with a loaded market sends the user to log in and stops
		/// this timer. Otherwise it requests the book with profit and loss and line-market
		/// checking, and keeps ticking. Once market is null it clears IsTimerStarted, so a later
		/// loadMarket can start fresh timers.
		/// </summary>
		bool refreshMarketBook()
		{
			if (globals.user == null && market != null)
			{
				showLoginPage();
				return false;
			}
			if(market!=null)
			{
				var marketIds = new List<string>();
				marketIds.Add(market.MarketId);
				var bookReq = new MarketBookRequest
				{
					marketIds = marketIds,
					includeProfitLoss = true,
					requestId = "0",
					checkLineMarkets = true
				};
				listMarketBooks(bookReq);
				return true;
			}

			IsTimerStarted = false;
			return false;
		}

		/// <summary>
		/// Fetches books and updates the page. The first book is treated as the shown market. When
		/// more than one comes back, those with a linePosition are line markets; they are
		/// reconciled, then repriced. A single book means there are no line markets, so their grid
		/// is cleared. Empty replies and errors change nothing.
		/// </summary>
		async void listMarketBooks(MarketBookRequest bookReq)
		{
			if (!IsRefresh) return;
			try
			{
				var mBooks = await globals.api.ListMarketBooks(bookReq);
				if (mBooks == null) return;
				if (mBooks.marketBooks == null || mBooks.marketBooks.Count == 0) return;
				Hscoreboard(mBooks.Scoreboard);
				DisplayMarketPrices(mBooks.marketBooks[0]);
				updateHeader(mBooks.marketBooks[0]);

				if (mBooks.marketBooks.Count > 1)
				{
					var lineMarkets = new List<MarketData>();
					foreach (var book in mBooks.marketBooks)
					{
						if (book.linePosition != null)
						{
							lineMarkets.Add(book);
						}
					}

					if (lineMarkets.Count > 0)
					{
						lblLineMarkets.IsVisible = true;
						handleLineMarkets(lineMarkets);
						renderLineMarketBooks(lineMarkets);
					}
				}
				else
				{
					clearLineMarkets();
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Updates status, bet delay, winners, countdown and commentary. A CLOSED status drops the
		/// market and the controls, which ends both timers and makes DisplayMarketPrices return
		/// early.
		/// </summary>
		void updateHeader(MarketData marketBook)
		{
			setBettingPermission(marketBook.bettingAllowed);
			txtStatus.Text = " " + marketBook.marketStatus;

			if (marketBook.marketStatus == MarketStatus.CLOSED.ToString())
			{
				MarketId = null;
				market = null;
				_runnerControls = null;
				return;
			}
			txtDelay.Text = string.Format(" Bet Delay: {0}", marketBook.betDelay);
			txtWinners.Text = string.Format("Winners: {0}", marketBook.winners);

			// Countdown to the market start, formatted with the invariant "G" pattern and cut at
			// the last '.'. For example, 0:01:05:30.1234567 becomes 0:01:05:30. After the start
			// the span is negative and gains a leading '-'.
			var ts = Convert.ToDateTime(market.MarketStartTime).ToLocalTime() - DateTime.Now;
			var cNotation = ts.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
			cNotation = cNotation.Substring(0, cNotation.LastIndexOf("."));
			txtCountDown.Text = string.Format(" {0}", cNotation);

			// Commentary is shown whenever present. With voice on, it is sent to the player on
			// every tick that carries it.
			if (marketBook.commentry != null)
			{
				slCommentry.IsVisible = true;
				txtCommentry.Text = marketBook.commentry;
				if (IsVoiceEnabled)
				{
					_commentryHlp.PlayCommentry(marketBook.commentry);
				}
			}
			else
			{
				slCommentry.IsVisible = false;
			}
		}

		MarketData Test_LineMarket()
		{
			var lineMarket = new MarketData
			{
				id = "1.148913286",
				marketStatus = "OPEN",
				linePosition = new MarketScoreLine(),
				runners = new List<MarketRunner>()
			};

			lineMarket.runners.Add(new MarketRunner
			{
				id = "123123",
				price1 = 265,
				size1 = 1000,
				lay1 = 266,
				ls1 = 1000
			});

			return lineMarket;
		}

		/// <summary>
		/// Writes each runner's prices into the widgets built at render time, matching by RunnerID
		/// as text. Depths 2 and 3 are filled only when Back2Price exists, which is the case after
		/// a landscape render. The first position label shows ifWin. ifLose, when present, goes in
		/// the second, with the separator shown if it formats to non-empty text. Positive values
		/// are green; zero and negative are red.
		/// </summary>
		void DisplayMarketPrices(DataTypes.Entities.MarketData marketBook)
		{
			if (market == null || _runnerControls == null) return;

			foreach (var runner in marketBook.runners)
			{
				var runnerControl = _runnerControls.Find(rc => rc.RunnerID.ToString() == runner.id);
				if (runnerControl == null) return;
				// A re-render replaces the controls, so _runnerSelected is pointed at the current
				// control for the same runner.
				if(_runnerSelected!=null && _runnerSelected.RunnerID == runnerControl.RunnerID)
				{
					_runnerSelected = runnerControl;
				}

				if (runner.status == RunnerStatus.WINNER.ToString())
				{
					markWinner(runnerControl);
				}

				runnerControl.BackPrice.Text = runner.price1.ToString();
				runnerControl.BackSize.Text = globals.amountShortFormat(runner.size1);
				runnerControl.LayPrice.Text = runner.lay1.ToString();
				runnerControl.LaySize.Text = globals.amountShortFormat(runner.ls1);

				if (runnerControl.Back2Price != null)
				{
					runnerControl.Back2Price.Text = runner.price2.ToString();
					runnerControl.Back2Size.Text = globals.amountShortFormat(runner.size2);
					runnerControl.Back3Price.Text = runner.price3.ToString();
					runnerControl.Back3Size.Text = globals.amountShortFormat(runner.size3);
					runnerControl.Lay2Price.Text = runner.lay2.ToString();
					runnerControl.Lay2Size.Text = globals.amountShortFormat(runner.ls2);
					runnerControl.Lay3Price.Text = runner.lay3.ToString();
					runnerControl.Lay3Size.Text = globals.amountShortFormat(runner.ls3);
				}

				runnerControl.Position.Text = string.Format(" {0}",globals.amountFormat(runner.ifWin));
				runnerControl.Position.TextColor = (runner.ifWin > 0) ? Color.Green : Color.Red;
				if (runner.ifLose.HasValue)
				{
					var posN = globals.amountFormat(runner.ifLose);
					runnerControl.PosSeparator.IsVisible = !string.IsNullOrEmpty(posN);
					runnerControl.Position2.Text = posN;
					runnerControl.Position2.TextColor = runner.ifLose > 0 ? Color.Green : Color.Red;
				}
			}
		}

		/// <summary>
		/// Rebuilds the label text from RunnerName rather than appending to the current text, so
		/// repeated ticks do not stack the " (WIN)" suffix.
		/// </summary>
		void markWinner(MarketRunnerControl runnerControl)
		{
			runnerControl.Runner.Text = string.Format("{0} (WIN)", runnerControl.RunnerName);
			runnerControl.Runner.TextColor = Color.FromHex("#2F8C09");
		}

		/// <summary>
		/// Publishes the ids of line markets not CLOSED to globals.lineMarketIds. It rebuilds the
		/// line grid only when that set differs from what is rendered.
		/// </summary>
		private void handleLineMarkets(List<MarketData> lineMarkets)
		{
			try
			{
				var markets = new List<string>();
				foreach (var lineMarket in lineMarkets)
				{
					if (lineMarket.marketStatus != MarketStatus.CLOSED.ToString())
					{
						markets.Add(lineMarket.id);
					}
				}
				globals.lineMarketIds = markets;

				//re-create line markets.
				if (IsLineReRenderRequired(markets))
				{
					lineMarketIds = markets;
					clearLineMarkets();
					listNRenderLineMarkets(lineMarketIds);
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// True when the id sets differ: a count change, or any current id missing from the new
		/// list. For example, current [a,b] with new [b,a] gives false, while new [a,c] or [a]
		/// gives true.
		/// </summary>
		bool IsLineReRenderRequired(List<string> newMarketIds)
		{
			var reRenderRequired = false;
			if (lineMarketIds.Count == newMarketIds.Count)
			{
				foreach (var id in lineMarketIds)
				{
					if (!newMarketIds.Contains(id))
					{
						reRenderRequired = true;
						break;
					}
				}
			}
			else
			{
				reRenderRequired = true;
			}

			return reRenderRequired;
		}

		/// <summary>
		/// Line markets are rendered only under a "Match Odds" market whose event type id is "4".
		/// The catalogues are fetched, the grid is reset for the current orientation, and rows are
		/// added in the reverse of the reply's order.
		/// </summary>
		async void listNRenderLineMarkets(List<string> newMarketIds)
		{
			try
			{
				if (market.MarketName != "Match Odds" || market.EventType.Id != "4") return;
			
				var lmarkets = await globals.api.ListMarkets(newMarketIds);
				if (lmarkets != null && lmarkets.Count > 0)
				{
					SetupLineMarketGrid();
					lmarkets.Reverse();
					foreach (var m in lmarkets)
					{
						addMarket(m);
					}
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Reprices line-market rows using only each book's first runner. Books without a rendered
		/// row, or without runners, are skipped. Meeting a CLOSED book ends the loop, so books
		/// after it keep their previous prices for this tick.
		/// </summary>
		void renderLineMarketBooks(List<MarketData> books)
		{
			if (books == null || books.Count == 0)
			{
				marketIds.Clear();
				return;
			}
			try
			{
				foreach (var book in books)
				{
					if (lineRunners.ContainsKey(book.id))
					{
						var runnerControl = lineRunners[book.id];
						if(book.runners == null || book.runners.Count == 0)
						{
							continue;
						}

						var runner = book.runners[0];

						if(book.marketStatus == MarketStatus.CLOSED.ToString())
						{
							break;
						}
						runnerControl.BackPrice.Text = runner.price1.ToString();
						runnerControl.BackSize.Text = globals.amountShortFormat(runner.size1);
						runnerControl.LayPrice.Text = runner.lay1.ToString();
						runnerControl.LaySize.Text = globals.amountShortFormat(runner.ls1);

						if (runnerControl.Back2Price != null)
						{
							runnerControl.Back2Price.Text = runner.price2.ToString();
							runnerControl.Back2Size.Text = globals.amountShortFormat(runner.size2);
							runnerControl.Back3Price.Text = runner.price3.ToString();
							runnerControl.Back3Size.Text = globals.amountShortFormat(runner.size3);
							runnerControl.Lay2Price.Text = runner.lay2.ToString();
							runnerControl.Lay2Size.Text = globals.amountShortFormat(runner.ls2);
							runnerControl.Lay3Price.Text = runner.lay3.ToString();
							runnerControl.Lay3Size.Text = globals.amountShortFormat(runner.ls3);
						}

						runnerControl.Position.Text = string.Format(" {0}", globals.amountFormat(runner.ifWin));
						runnerControl.Position.TextColor = (runner.ifWin > 0) ? Color.Green : Color.Red;
						if (runner.ifLose.HasValue)
						{
							var posN = globals.amountFormat(runner.ifLose);
							runnerControl.PosSeparator.IsVisible = !string.IsNullOrEmpty(posN);
							runnerControl.Position2.Text = posN;
							runnerControl.Position2.TextColor = runner.ifLose > 0 ? Color.Green : Color.Red;
						}
					}
				}
			}
			catch(Exception) { }
		}
		
		/// <summary>
		/// Resets the line-market grid with columns that match the main grid's orientation, so
		/// addMarket places cells in the same columns.
		/// </summary>
		void SetupLineMarketGrid()
		{
			if (viewModePortrait)
			{
				SetupPortraitLineGrid();
			}
			else
			{
				SetupLandscapeLineGrid();
			}
		}

		/// <summary>
		/// Portrait line grid, with the same widths as renderPortraitNew: 60% minus 20, then 20%
		/// and 20%.
		/// </summary>
		void SetupPortraitLineGrid()
		{
			try
			{
				gridLineMarkets.Children.Clear();
				gridLineMarkets.ColumnDefinitions.Clear();
				gridLineMarkets.RowDefinitions.Clear();
				double c0 = width * 0.60 - 20;
				double cN = width * 0.20;


				gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(c0) });
				gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
				gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			}
			catch(Exception)
			{ }
		}

		/// <summary>
		/// Landscape line grid, with the same widths as renderLandscapeNew: 40% minus 10, then six
		/// of 10%.
		/// </summary>
		void SetupLandscapeLineGrid()
		{
			gridLineMarkets.Children.Clear();
			gridLineMarkets.ColumnDefinitions.Clear();
			gridLineMarkets.RowDefinitions.Clear();
			double c0 = width * 0.40 - 10;
			double cN = width * 0.10;

			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(c0) });
			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
			gridLineMarkets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(cN) });
		}

		/// <summary>
		/// Adds one row for a line market unless it is in closedMarkets or already in lineRunners,
		/// so repeated calls for the same id add nothing. The control is inserted into lineRunners
		/// before the cells are created, because the create helpers with isLine true look it up
		/// there.
		/// </summary>
		private void addMarket(MarketCatalogue market)
		{
			try
			{
				if (closedMarkets.Contains(market.MarketId))
				{
					return;
				}

				if (!lineRunners.ContainsKey(market.MarketId))
				{
					var runner = market.Runners[0];
					gridRunners.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
					var runnerControl = new MarketRunnerControl { MarketId = market.MarketId, RunnerID = runner.SelectionId,RunnerName=runner.RunnerName,handicap=runner.Handicap };
					lineRunners.Add(market.MarketId, runnerControl);

					gridLineMarkets.Children.Add(createRunnerStack(runner, ""), 0, lineRunnersIndex);
					if (viewModePortrait)
					{
						gridLineMarkets.Children.Add(createRunnerView(1, Side.BACK,true), 1, lineRunnersIndex);
						gridLineMarkets.Children.Add(createRunnerView(1, Side.LAY,true), 2, lineRunnersIndex);
					}
					else
					{
						gridLineMarkets.Children.Add(createRunnerView(3, Side.BACK,true), 1, lineRunnersIndex);
						gridLineMarkets.Children.Add(createRunnerView(2, Side.BACK,true), 2, lineRunnersIndex);
						gridLineMarkets.Children.Add(createRunnerView(1, Side.BACK,true), 3, lineRunnersIndex);
						gridLineMarkets.Children.Add(createRunnerView(1, Side.LAY,true), 4, lineRunnersIndex);
						gridLineMarkets.Children.Add(createRunnerView(2, Side.LAY,true), 5, lineRunnersIndex);
						gridLineMarkets.Children.Add(createRunnerView(3, Side.LAY,true), 6, lineRunnersIndex);
					}

					lineRunnersIndex++;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Empties the line grid and its controls and restarts row numbering at 0. lineMarketIds is
		/// left unchanged.
		/// </summary>
		void clearLineMarkets()
		{
			gridLineMarkets.Children.Clear();
			lineRunners.Clear();
			lineRunnersIndex = 0;
		}

		/// <summary>
		/// True when the matched count changed since the last render, or when the counter is a
		/// multiple of 20; the counter starts at 0 and rises by one per call. With the three-second
		/// timer, an unchanged list is still redrawn about once a minute, e.g. at counter values 0,
		/// 20 and 40.
		/// </summary>
		bool CanUpdateMatchedOrders(int matchedOrdersCount)
		{
			var updateReq = false;
			if (matchedOrdersCount != _mbetsCount || ordersReqCounter % 20 == 0)
			{
				updateReq = true;
			}

			ordersReqCounter++;
			return updateReq;
		}

		/// <summary>
		/// Bets-and-funds timer tick. It keeps running while a market is loaded and stops once the
		/// market is null or a call throws.
		/// </summary>
		private bool refreshOrders()
		{
			try
			{
				if (market != null)
				{
					getMarketBets();
					showFunds();
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Fetches matched and unmatched bets for the shown market and its line markets, then
		/// redraws the grids. market is checked again after the await because the page may have
		/// closed in the meantime.
		/// </summary>
		private async void getMarketBets()
		{
			if (!IsRefresh) return;
			try
			{
				var marketIds = getCurrentMarketIds();
				var listRes = await globals.api.listMarketBets(marketIds);
				if (market == null) { return; }

				if (listRes == null) { return; }
				if (listRes.MatchBets != null)
				{
					lblMatchedBets.Text = string.Format(" Matched Bets ({0})", listRes.MatchBets.Count);
				}

				if (listRes.UnMatchBets != null)
				{
					lblUnMatchedBets.Text = string.Format(" UnMatched Bets ({0})", listRes.UnMatchBets.Count);
				}

				// With no unmatched bets the grid is cleared. Otherwise it is rebuilt from row 1,
				// but only when the count differs from the last render.
				if (listRes.UnMatchBets == null || listRes.UnMatchBets.Count == 0)
				{
					clearUnMatchedBets();
					_ubetsCount = 0;
				}
				else if (listRes.UnMatchBets.Count != _ubetsCount)
				{
					clearUnMatchedBets();

					var uBetIndex = 1;
					foreach (var ubet in listRes.UnMatchBets)
					{
						renderUBet(uBetIndex, ubet);
						uBetIndex++;
					}
					_ubetsCount = listRes.UnMatchBets.Count;
				}

				if (listRes.MatchBets == null || listRes.MatchBets.Count == 0)
				{
					clearMatchedBets();
					_mbetsCount = 0;
					return;
				}

				// At most ten matched bets are drawn, in rows 1 to 10. With more, the full list is
				// kept and a button goes one row below. For example, 15 bets give rows 1 to 10
				// plus the button at row 11, since the index stops at 10 and is then incremented
				// once.
				if(CanUpdateMatchedOrders(listRes.MatchBets.Count))
				{
					clearMatchedBets();

					var mBetIndex = 1;
					foreach (var mbet in listRes.MatchBets)
					{
						renderMBet(mBetIndex, mbet);
						if (mBetIndex == 10) break;
						mBetIndex++;
					}
					_mbetsCount = listRes.MatchBets.Count;

					if (listRes.MatchBets.Count > 10)
					{
						mBetIndex++;
						_matchedBets = listRes.MatchBets;
						renderShowAllMatched(mBetIndex);
					}
				}

			
			}
			catch
			{
			}
		}

		/// <summary>
		/// Converts market ids to integers by dropping their first two characters, e.g. "1.500"
		/// becomes 500. The shown market comes first, followed by each distinct line market id.
		/// </summary>
		private List<int> getCurrentMarketIds()
		{
			var marketIds = new List<int>();

			var mId = Convert.ToInt32(market.MarketId.Substring(2));
			marketIds.Add(mId);

			if (lineMarketIds != null && lineMarketIds.Count > 0)
			{
				foreach (var lmid in lineMarketIds)
				{
					var lId = Convert.ToInt32(lmid.Substring(2));
					if (!marketIds.Contains(lId))
					{
						marketIds.Add(lId);
					}
				}
			}
			return marketIds;
		}

		/// <summary>
		/// Adds the button below the matched bets, spanning all four columns of the book grid or
		/// three of the regular grid.
		/// </summary>
		void renderShowAllMatched(int rowIndex)
		{
			var showAllMatchedBtn = new Button
			{
				Text = "All Matched Bets",
				BorderRadius = 0,
				FontSize = 12,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.FromHex("#2CA8A9"),
				TextColor = Color.Black,
				HeightRequest = 25
			};
			showAllMatchedBtn.Clicked += ShowAllMatched_Clicked;

			if (globals.isBookAccount() || globals.isReseller())
			{
				gridBookBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				gridBookBets.Children.Add(showAllMatchedBtn, 0, rowIndex);
				Grid.SetColumnSpan(showAllMatchedBtn, 4);
			}
			else
			{
				gridBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				gridBets.Children.Add(showAllMatchedBtn, 0, rowIndex);
				Grid.SetColumnSpan(showAllMatchedBtn, 3);
			}

			gridBookBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			gridBookBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			gridBookBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			gridBookBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		}

		/// <summary>
		/// Opens the full matched list modally. IsPageClosing is false during the push, so
		/// Disappearing keeps this page's state; it becomes true again once the push completes.
		/// </summary>
		async private void ShowAllMatched_Clicked(object sender, EventArgs e)
		{
			var pg = new BetsList(_matchedBets);
			IsPageClosing = false;
			await Navigation.PushModalAsync(pg);
			IsPageClosing = true;
		}

		/// <summary>
		/// Opens the line book for the market id in the button's ClassId, with the same
		/// IsPageClosing guard.
		/// </summary>
		async private void btnShowBook_Clicked(object sender, EventArgs e)
		{
			var pg = new ModalPages.LineBook((sender as Button).ClassId);
			IsPageClosing = false;
			await Navigation.PushModalAsync(pg);
			IsPageClosing = true;
		}

		/// <summary>
		/// Clears the unmatched grid of whichever kind the account uses, rows included, so
		/// renderUBet can start again at row 1.
		/// </summary>
		private void clearUnMatchedBets()
		{
			if (globals.isBookAccount() || globals.isReseller())
			{
				gridBookUBets.Children.Clear();
				gridBookUBets.RowDefinitions.Clear();
			}
			else
			{
				gridUBets.Children.Clear();
				gridUBets.RowDefinitions.Clear();
			}
		}

		/// <summary>
		/// Clears the matched grid of whichever kind the account uses, rows included, before
		/// renderMBet refills it.
		/// </summary>
		private void clearMatchedBets()
		{
			if (globals.isBookAccount() || globals.isReseller())
			{
				gridBookBets.Children.Clear();
				gridBookBets.RowDefinitions.Clear();
			}
			else
			{
				gridBets.Children.Clear();
				gridBets.RowDefinitions.Clear();
			}
		}

		/// <summary>
		/// Adds one unmatched bet row. A bettype of "B" gets the back colour; anything else gets
		/// the lay colour. Book and reseller grids show name, price, size and better name. Other
		/// grids show name, price, size and a cancel button whose ClassId is "marketId-betid".
		/// </summary>
		private void renderUBet(int rowIndex, MUBet bet)
		{
			var bgColor = bet.bettype == "B" ? backColor : layColor;

			if (globals.isBookAccount() || globals.isReseller())
			{
				gridBookUBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				gridBookUBets.Children.Add(new Label
				{
					Text = globals.safeSubString(bet.selectionname, runnerNameMaxLength),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Times New Roman"
				}, 0, rowIndex);

				gridBookUBets.Children.Add(new Label
				{
					Text = string.Format("{0}", bet.betprice),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Times New Roman"
				}, 1, rowIndex);

				gridBookUBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.amountFormat(bet.betsize)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Times New Roman"
				}, 2, rowIndex);

				gridBookUBets.Children.Add(new Label
				{
					Text = globals.safeSubString(bet.bettername, betterNameMaxLength),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 3, rowIndex);
			}
			else
			{
				gridUBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				gridUBets.Children.Add(new Label
				{
					Text = globals.safeSubString(bet.selectionname, runnerNameLong),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Times New Roman"
				}, 0, rowIndex);

				gridUBets.Children.Add(new Label
				{
					Text = string.Format("{0}", bet.betprice),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Times New Roman"
				}, 1, rowIndex);

				gridUBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.amountFormat(bet.betsize)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					FontFamily = "Times New Roman"
				}, 2, rowIndex);
				var cancelBtn = new Button
				{
					Text = "x",
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					BorderRadius = 0,
					HeightRequest = 30,
					FontSize = 10,
					ClassId = string.Format("{0}-{1}", bet.marketId, bet.betid)
				};
				cancelBtn.Clicked += CancelButton_Clicked;
				gridUBets.Children.Add(cancelBtn, 3, rowIndex);
			}
		}

		/// <summary>
		/// Same row layout for matched bets, but with no cancel button. Truncation is fixed: 17 and
		/// 12 characters in book grids, and 27 for the selection in regular grids.
		/// </summary>
		private void renderMBet(int rowIndex, MUBet bet)
		{
			var bgColor = bet.bettype == "B" ? backColor : layColor;

			if (globals.isBookAccount() || globals.isReseller())
			{
				gridBookBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				gridBookBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.safeSubString(bet.selectionname, 17)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 0, rowIndex);

				gridBookBets.Children.Add(new Label
				{
					Text = string.Format("{0}", bet.betprice),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 1, rowIndex);

				gridBookBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.amountFormat(bet.betsize)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 2, rowIndex);

				gridBookBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.safeSubString(bet.bettername, 12)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 3, rowIndex);
			}
			else
			{
				gridBets.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

				gridBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.safeSubString(bet.selectionname, 27)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 0, rowIndex);

				gridBets.Children.Add(new Label
				{
					Text = string.Format("{0}", bet.betprice),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 1, rowIndex);

				gridBets.Children.Add(new Label
				{
					Text = string.Format("{0}", globals.amountFormat(bet.betsize)),
					BackgroundColor = Color.FromHex(bgColor),
					TextColor = Color.Black,
					FontFamily = "Times New Roman"
				}, 2, rowIndex);
			}
		}

		/// <summary>
		/// Opens the bet slip; only accounts whose AccountType is "2" can proceed. The runner is
		/// looked up among the main-market controls, then in lineRunners by market id; a missing
		/// key throws and is swallowed. An empty price aborts for a LINE market and otherwise
		/// defaults to "1.01".
		/// </summary>
		private async void showBetPage(string marketId, Side side, long runnerId)
		{
			try
			{
				if (globals.user.AccountType != "2")
				{
					return;
				}

				_runnerSelected = _runnerControls.Find(x => x.RunnerID == runnerId);
				if (_runnerSelected == null)
				{
					_runnerSelected = lineRunners[marketId];
				}

				string price = (side == Side.BACK) ? _runnerSelected.BackPrice.Text : _runnerSelected.LayPrice.Text;
				if (string.IsNullOrEmpty(price))
				{
					if (IsLineMarket())
					{
						return;
					}
					else
					{
						price = "1.01";
					}
				}

				BetPage page = new BetPage(marketId, _runnerSelected.RunnerName, price, side);
        page.runnerId = runnerId;
				IsPageClosing = false;
				await Navigation.PushModalAsync(page);
				IsPageClosing = true;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Re-renders when the size changes after a market has loaded; a square size keeps the old
		/// layout. Clearing lineMarketIds makes IsLineReRenderRequired true on the next price tick,
		/// so line markets are rebuilt in the new orientation. The new controls stay blank until
		/// that tick fills them.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (market == null) return;

			if (this.width != width || this.height != height)
			{
				this.width = width;
				this.height = height;
				if (this.width > this.height)
				{
					renderLandscapeNew();
					viewModePortrait = false;
				}
				else if (this.height > this.width)
				{
					renderPortraitNew();
					viewModePortrait = true;
				}

				lineMarketIds.Clear();
			}
		}

		/// <summary>
		/// Handler for tapping an unmatched bet in a list. After the user confirms, it cancels that
		/// bet in the shown market. The reply is not inspected; the next bets poll shows the
		/// outcome.
		/// </summary>
		public async void cancelBet_Tapped(object sender, ItemTappedEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			if (!(e.Item is MUBet))
			{
				return;
			}

			var confirm = await DisplayAlert("Cancel Bet", "Do you want to cancel this bet?", "Yes", "No");

			if (confirm)
			{
				var betToCancel = (MUBet)e.Item;
				var cancelIns = getCancelIns(betToCancel.betid.ToString());
				var cancelRes = await globals.api.CancelOrders(market.MarketId, cancelIns);
			}
		}

		/// <summary>
		/// Cancels the bet named in the button's ClassId, split on '-' into market id and bet id.
		/// An empty bet id sends nothing.
		/// </summary>
		private async void CancelButton_Clicked(object sender, EventArgs e)
		{
			var classid = (sender as Button).ClassId;
			var classids = classid.Split('-');
			var marketId = classids[0];
			var betId = classids[1];
			if (!string.IsNullOrEmpty(betId))
			{
				var instruct = getCancelIns(betId);
				var cancelRes = await globals.api.CancelOrders(marketId, instruct);
			}
		}

		/// <summary>
		/// Builds a one-element instruction list for the bet, with SizeReduction left null.
		/// </summary>
		List<CancelInstruction> getCancelIns(string betId)
		{
			List<CancelInstruction> inss = new List<CancelInstruction>();
			var ins = new CancelInstruction();
			ins.BetId = betId;
			ins.SizeReduction = null;
			inss.Add(ins);
			return inss;
		}

		void PlayCommentry()
		{
			var player = CrossSimpleAudioPlayer.Current;
			player.Load("wide.wav");
			player.Play();
		}


		/// <summary>
		/// Disappearing handler. Unless a modal is being pushed, it drops the market so both timers
		/// stop at their next tick, and releases the controls and the page content.
		/// </summary>
		protected void PageClosing(object sender, EventArgs e)
		{
			if (IsPageClosing)
			{
				MarketId = null;
				market = null;
				_runnerControls = null;
				Content = null;
			}
		}

		/// <summary>
		/// Opens the RCP login modal, guarding IsPageClosing like the other modals.
		/// </summary>
		private async void btnRcp_Clicked(object sender, EventArgs e)
		{
			IsPageClosing = false;
			var pg = new ObdeRix.ModalPages.RcpLogin();
			await Navigation.PushModalAsync(pg);
			IsPageClosing = true;
		}

		/// <summary>
		/// Opens the video page modally with the same IsPageClosing guard, so polling continues
		/// underneath.
		/// </summary>
		private async void btnVideo_Clicked(object sender, EventArgs e)
		{
			IsPageClosing = false;
			var pg = new ObdeRix.vedioplaying();
			await Navigation.PushModalAsync(pg);
			IsPageClosing = true;
		}

		/// <summary>
		/// Opens the ledger modal with the same IsPageClosing guard.
		/// </summary>
		private async void Btnldgr_Clicked(object sender, EventArgs e)
		{
			IsPageClosing = false;
			var pg = new ObdeRix.ModalPages.Hledger();
			await Navigation.PushModalAsync(pg);
			IsPageClosing = true;
		}
	}
}
