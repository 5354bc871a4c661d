/*
 * Shows a page of highlighted markets fetched from globals.api, sorted by total matched amount and
 * split into three grids by event type id. Each market gets a tappable name label spanning one row
 * and a row of six back/lay price buttons below it. The buttons for each market are stored in a
 * MarketRunnerControl in _runnerControls, which RenderMarketPrices later looks up by market id to
 * fill in prices. Two repeating timers refresh prices every five seconds and reload the market
 * list every two minutes. A round counter lets timers from an earlier visit to the page stop
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObdeRix;
using DataTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Highlights : ContentPage
    {
        /// <summary>
        /// Sorted by TotalMatched, highest first; stays null until the first successful load, which
        /// OnSizeAllocated and OnAppearing check before rendering or starting timers.
        /// </summary>
        List<MarketCatalogueL> markets;
        double priceLabelHeight = 20;
        double priceFontSize = 11;
        /// <summary>
        /// Last page size seen, compared in OnSizeAllocated so the grids are rebuilt only when the
        /// size really changes; SetupGrids also overwrites these from Width and Height.
        /// </summary>
        double width;
        double height;
        /// <summary>
        /// Guards against starting a second pair of timers while one pair is running;
        /// OnDisappearing clears it.
        /// </summary>
        bool IsTimerStarted = false;
        /// <summary>
        /// Generation counter: each timer captures its value when started and stops itself once
        /// OnDisappearing has incremented it.
        /// </summary>
        int timerRound = 0;


        /// <summary>
        /// Hex background colors for back cells and lay cells, chosen per side in createRunnerView.
        /// </summary>
        string backColor = "#72bbef", layColor = "#faa9ba";

        /// <summary>
        /// One entry per rendered market, in render order, rebuilt on every render; createPriceCtrl
        /// binds buttons to the last entry, and RenderMarketPrices finds entries by MarketId.
        /// </summary>
        List<MarketRunnerControl> _runnerControls = new List<MarketRunnerControl>();



        public Highlights()
        {
            InitializeComponent();
            SetValue(NavigationPage.HasNavigationBarProperty, false);
            // Not awaited, so the constructor returns at once and the grids are filled when the
            // API call completes.
            LoadMarkets();
        }

        /// <summary>
        /// Two-minute timer callback: starts a reload without waiting for it and returns true so
        /// the timer keeps repeating.
        /// </summary>
        bool ReloadHighlights()
        {
            LoadMarkets();
            return true;
        }

        public async Task LoadMarkets()
        {
            // A null result returns early, keeping the previous markets and layout; otherwise the
            // list is replaced and every grid is rebuilt.
            var highlights = await globals.api.ListHighlights();
            if (highlights == null)
                return;
            markets = highlights.OrderByDescending(x => x.TotalMatched).ToList();
            renderPortraitNew();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called
            // Before the first load there is nothing to lay out, and the size is not recorded, so
            // the first allocation after loading still differs and triggers a render.
            if (markets == null)
                return;
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;
                renderPortraitNew();
            }
        }


        /// <summary>
        /// Rebuilds all three grids from empty with one name column and six price columns. For
        /// example, at width 400 the name column is 400*0.16-15 = 49 and each price column is
        /// 400*0.14 = 56, giving 385 in total. The ten auto-height rows fit five markets at two
        /// rows each.
        /// </summary>
        void SetupGrids()
        {
            height = Height;
            width = Width;

            var BackLayWidth = width * 0.14;
            var RunnerWidth = width * 0.16 - 15;

            gridTennis.Children.Clear();
            gridSoccer.Children.Clear();
            gridCricket.Children.Clear();

            gridTennis.ColumnDefinitions.Clear();
            gridSoccer.ColumnDefinitions.Clear();
            gridCricket.ColumnDefinitions.Clear();

            gridTennis.RowDefinitions.Clear();
            gridSoccer.RowDefinitions.Clear();
            gridCricket.RowDefinitions.Clear();

            gridTennis.ColumnDefinitions.Add(new ColumnDefinition() { Width = RunnerWidth });
            gridSoccer.ColumnDefinitions.Add(new ColumnDefinition() { Width = RunnerWidth });
            gridCricket.ColumnDefinitions.Add(new ColumnDefinition() { Width = RunnerWidth });
            for (int i = 0; i < 6; i++)
            {
                gridTennis.ColumnDefinitions.Add(new ColumnDefinition() { Width = BackLayWidth  });
                gridSoccer.ColumnDefinitions.Add(new ColumnDefinition() { Width = BackLayWidth });
                gridCricket.ColumnDefinitions.Add(new ColumnDefinition() { Width = BackLayWidth });
            }

            for (int i = 0; i < 10; i++)
            {
                gridTennis.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                gridSoccer.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                gridCricket.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }

        }
        /// <summary>
        /// Each market uses two rows of its sport's grid: the name label at row index, spanning all
        /// seven columns, and the six price cells at index+1. Each sport's counter steps by two, so
        /// the second soccer market gets rows 2 and 3.
        /// </summary>
        void renderPortraitNew()
        {
            SetupGrids();

            Grid grid = null;
            var index = 0;
            var soccerIndex = 0;
            var tennisIndex = 0;
            var cricketIndex = 0;

            _runnerControls.Clear();

            foreach (var m in markets)
            {

                // Ids "1", "2" and "4" each map to their own grid and row counter.
                switch (m.EventType.Id)
                {
                    case "1":
                        grid = gridSoccer;
                        index = soccerIndex;
                        soccerIndex += 2;
                        break;
                    
                    case "2":
                        grid = gridTennis;
                        index = tennisIndex;
                        tennisIndex += 2;
                        break;
                    
                    case "4":
                        grid = gridCricket;
                        index = cricketIndex;
                        cricketIndex += 2;
                        break;
                }

                var runnerControl = new MarketRunnerControl
                {
                    MarketId = m.MarketId,
                    RunnerName = m.Event.Name
                };
                // Must be added before the createRunnerView calls below, because createPriceCtrl
                // attaches each button to the last entry in _runnerControls.
                _runnerControls.Add(runnerControl);
                //Label MarketName
                Label marketLabel = CreateMarketLabel(m.MarketId, m.Event.Name);
                grid.Children.Add(marketLabel, 0, index);
                Grid.SetColumnSpan(marketLabel, 7);

                // Columns 1-2 hold back/lay for slot 1, columns 3-4 for slot 3 and columns 5-6 for
                // slot 2, so in RenderMarketPrices the third runner's prices land in the middle
                // pair.
                grid.Children.Add(createRunnerView(1, Side.BACK), 1, index + 1);
                grid.Children.Add(createRunnerView(1, Side.LAY), 2, index + 1);
                grid.Children.Add(createRunnerView(3, Side.BACK), 3, index + 1);
                grid.Children.Add(createRunnerView(3, Side.LAY), 4, index + 1);
                grid.Children.Add(createRunnerView(2, Side.BACK), 5, index + 1);
                grid.Children.Add(createRunnerView(2, Side.LAY), 6, index + 1);

            }

            // Only the first render of a visit starts timers; later renders from resizes or the
            // two-minute reload reuse the running ones.
            if (!IsTimerStarted)
            {
                IsTimerStarted = true;
                Refresh();
            }
        }

        /// <summary>
        /// Both timers capture the current round. Because of the short-circuit &amp;&amp;, a timer
        /// from an older round neither refreshes nor reloads, and returns false to end itself on
        /// its next tick.
        /// </summary>
        void Refresh()
        {
            //start timer... they stop when the page disappears and start again when it appears
            var round = timerRound;
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                return round == timerRound && RefreshMarketBook();
            });

            Device.StartTimer(TimeSpan.FromMinutes(2), () =>
            {
                return round == timerRound && ReloadHighlights();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // If markets are not loaded yet, renderPortraitNew starts the timers once loading
            // completes.
            if (markets != null && !IsTimerStarted)
            {
                IsTimerStarted = true;
                Refresh();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsTimerStarted = false;
            // Invalidates both running timers; they stop on their next tick rather than at once.
            timerRound++;
        }

        /// <summary>
        /// Five-second timer callback. With no user or no markets it returns false, which ends this
        /// timer. Since IsTimerStarted stays true, the timer starts again only after the page
        /// disappears and reappears.
        /// </summary>
        bool RefreshMarketBook()
        {
            if (globals.user == null)
                return false;

            var MarketIds = markets.Select(x => x.MarketId).ToList();
            if (MarketIds != null && MarketIds.Count > 0)
            {
                // Started without waiting, so the timer tick returns true immediately while prices
                // arrive later.
                ListMarketBooks(MarketIds);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exceptions and empty results are swallowed, leaving the previously shown prices in
        /// place.
        /// </summary>
        async void ListMarketBooks(List<string> MarketIds)
        {
            try
            {
                var MarketBooks = await globals.api.ListMarketBooks(MarketIds);
                if (MarketBooks == null || MarketBooks.Count <= 0)
                    return;
                RenderMarketPrices(MarketBooks);
            }
            catch { }

        }

        /// <summary>
        /// Matches each book to its rendered market by MarketId and skips books with no control.
        /// Runner 0 fills BackPrice/LayPrice, runner 1 fills Back2/Lay2 and runner 2 fills
        /// Back3/Lay3, each using the top entry of its back and lay ladders.
        /// </summary>
        void RenderMarketPrices(List<MarketBook> MarketBooks)
        {
            foreach (var book in MarketBooks)
            {
                var runnerControl = _runnerControls.Find(x => x.MarketId == book.MarketId);
                if (runnerControl == null)
                    continue;
                // Each runner has its own try block. A book with only two runners throws at
                // Runners[2], so Back3/Lay3 keep their old text while the first two pairs still
                // update.
                try
                {
                    var runner_1 = book.Runners[0];
                    runnerControl.BackPrice.Text = runner_1.ExchangePrices.AvailableToBack[0].Price.ToString();
                    runnerControl.LayPrice.Text = runner_1.ExchangePrices.AvailableToLay[0].Price.ToString();
                }
                catch { }

                try
                {
                    var runner_2 = book.Runners[1];
                    runnerControl.Back2Price.Text = runner_2.ExchangePrices.AvailableToBack[0].Price.ToString();
                    runnerControl.Lay2Price.Text = runner_2.ExchangePrices.AvailableToLay[0].Price.ToString();
                }
                catch { }

                try
                {
                    var runner_3 = book.Runners[2];
                    runnerControl.Back3Price.Text = runner_3.ExchangePrices.AvailableToBack[0].Price.ToString();
                    runnerControl.Lay3Price.Text = runner_3.ExchangePrices.AvailableToLay[0].Price.ToString();
                }
                catch { }
            }
        }

        SmallButton CreateMarketButton(string MarketId, string MarketName)
        {
            var marketButton = new SmallButton
            {
                Text = MarketName,
                TextColor = Color.FromHex("#000"),
                BackgroundColor = Color.Transparent
            };
            marketButton.ClassId = MarketId;
            marketButton.FontSize = 12;
            marketButton.FontAttributes = FontAttributes.Bold;
            marketButton.FontFamily = "Times New Roman";
            marketButton.Clicked += RunnerName_Clicked;
            return marketButton;
        }

        async void RunnerName_Clicked(object sender, EventArgs e)
        {
            // The market id travels in the button's ClassId, set by CreateMarketButton.
            string MarketId = (sender as Button).ClassId;
            await Navigation.PushAsync(new MarketPage(MarketId, "0"));
        }

        /// <summary>
        /// Builds the bold market name label. Tapping it opens MarketPage for this market, with the
        /// market id captured by the command lambda. ClassId also carries the id.
        /// </summary>
        Label CreateMarketLabel(string MarketId, string MarketName)
        {
            var marketLabel = new Label
            {
                Text = MarketName
            };
            marketLabel.ClassId = MarketId;
            marketLabel.TextColor = Color.FromHex("#000");
            marketLabel.BackgroundColor = Color.White;
            marketLabel.VerticalTextAlignment = TextAlignment.Start;
            marketLabel.FontSize = 13;
            marketLabel.FontAttributes = FontAttributes.Bold;
            marketLabel.VerticalOptions = LayoutOptions.End;
            marketLabel.FontFamily = "Times New Roman";
            marketLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => Runner_Clicked(MarketId))
            });
            return marketLabel;
        }

        /// <summary>
        /// Tap handler for market labels; any navigation failure is swallowed, so a failed tap
        /// simply does nothing.
        /// </summary>
        async void Runner_Clicked(string MarketId)
        {
            try
            {
                await Navigation.PushAsync(new MarketPage(MarketId, "0"));
            }
            catch
            {

            }
        }

        StackLayout createRunnerStack(string marketName)
        {

            var runnerStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            var runnerLabel = new Label
            {
                Text = marketName,
                TextColor = Color.FromHex("#000"),
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.End,
                FontFamily = "Times New Roman"
            };

            var runnerFrame = new Frame();
            runnerFrame.VerticalOptions = LayoutOptions.CenterAndExpand;
            runnerFrame.Content = runnerLabel;
            runnerFrame.HasShadow = false;
            runnerFrame.OutlineColor = Color.FromHex("#000");

            var runnerPosition = new Label
            {
                Text = "",
                TextColor = Color.Green,
                BackgroundColor = Color.White,
                FontSize = 11,
                VerticalTextAlignment = TextAlignment.Center
            };

            var runnerPosition2 = new Label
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
                IsVisible = false
            };

            MarketRunnerControl runnerControl = new MarketRunnerControl();
            runnerControl.Position = runnerPosition;
            runnerControl.Position2 = runnerPosition2;
            runnerControl.Runner = runnerLabel;
            runnerControl.PosSeparator = posSeparator;

            SmallButton bookButton = new SmallButton
            {
                Text = "Book",
                FontSize = 10,
                TextColor = Color.FromHex("#FFF"),
                BackgroundColor = Color.Transparent,
                HeightRequest = 11,
                WidthRequest = 65,
                CornerRadius = 0,
                BorderColor = Color.Black,
                BorderWidth = 1,
                FontFamily = "Times New Roman"
            };

            bookButton.ClassId = runnerControl.MarketId;


            StackLayout stack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            stack.Children.Add(runnerPosition);
            stack.Children.Add(posSeparator);
            stack.Children.Add(runnerPosition2);

            runnerStack.Children.Add(runnerLabel);
            runnerStack.Children.Add(stack);

            return runnerStack;
        }

        StackLayout createRunnerStack(RunnerDescription runner, string cloth_number)
        {

            var runnerStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            var runnerLabel = new Label
            {
                Text = string.Format("{0} {1}", cloth_number, runner.RunnerName),
                TextColor = Color.FromHex("#000"),
                BackgroundColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.End,
                FontFamily = "Times New Roman"
            };

            runnerLabel.ClassId = runner.SelectionId.ToString();

            var runnerFrame = new Frame();
            runnerFrame.VerticalOptions = LayoutOptions.CenterAndExpand;
            runnerFrame.Content = runnerLabel;
            runnerFrame.HasShadow = false;
            runnerFrame.OutlineColor = Color.FromHex("#000");

            var runnerPosition = new Label
            {
                Text = "",
                TextColor = Color.Green,
                BackgroundColor = Color.White,
                FontSize = 11,
                VerticalTextAlignment = TextAlignment.Center
            };

            var runnerPosition2 = new Label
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
                IsVisible = false
            };

            StackLayout stack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            stack.Children.Add(runnerPosition);
            stack.Children.Add(posSeparator);
            stack.Children.Add(runnerPosition2);

            runnerStack.Children.Add(runnerLabel);

            return runnerStack;
        }

        /// <summary>
        /// Wraps one price button in a stack whose background marks the side: backColor for BACK,
        /// layColor otherwise.
        /// </summary>
        StackLayout createRunnerView(int index, Side side)
        {
            var runnerview = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = side == Side.BACK ? Color.FromHex(backColor) : Color.FromHex(layColor),
                Orientation = StackOrientation.Vertical
            };

            runnerview.Children.Add(createPriceCtrl(index, side));

            return runnerview;
        }

        /// <summary>
        /// Binds the new button to the most recently added control, so it must run while that
        /// market's entry is last in _runnerControls. Index 1 to 3 selects the runner slot; any
        /// other index returns a button that is not stored. ClassId carries the market id.
        /// </summary>
        Button createPriceCtrl(int index, Side side)
        {
            var runnerControl = _runnerControls[_runnerControls.Count - 1];

            var priceCtrl = new SmallButton
            {
                Text = string.Empty,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#000"),
                HeightRequest = priceLabelHeight,
                FontSize = priceFontSize,
                ClassId = runnerControl.MarketId,
                CornerRadius = 0,
                VerticalOptions = LayoutOptions.Start
            };

            // The side picks between the Back and Lay fields, so each slot receives exactly one
            // button per side.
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
    }
}
