/*
 * A modal page that takes a price and stake for one runner and side and submits them as a single
 * limit order. The constructor sets the runner label, button text and colour by side, then sets up
 * the price stepper. For markets listed in globals.lineMarketIds, the stepper is hidden and the
 * price is typed into txtOrderPrice. For other markets, StepperPrice_ValueChanged snaps every
 * stepper value onto the PriceIncrements ladder and remembers it in m_prevPriceValue. Placing a
 * bet parses the price and stake text, wraps one PlaceInstruction in an ExchangePlaceInstruction
 * and awaits globals.api.PlaceOrder; the page closes itself when a report comes back.
 * renderBetPage and the create* helpers build a layout in code whose price and size buttons bind
 * to MarketRunnerControl properties.
 */
using DataTypes;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BetPage : ContentPage
    {
        /// <summary>
        /// Entries for the code-built grid in renderBetPage; the XAML page reads and writes its own
        /// orderPrice and orderSize controls instead.
        /// </summary>
        public Entry _orderPrice;
        private Entry _orderSize;
        /// <summary>
        /// Last price accepted by the stepper handler, rounded to two decimals. It starts at 0, so
        /// the first off-ladder value is compared with 0: a first value of 1.234 rounds to 1.23,
        /// and if that is not on the ladder the delta is 1.23 and GetValidPriceValue(1.23, true)
        /// picks the price.
        /// </summary>
        private decimal m_prevPriceValue;

        public Side side { get; set; }
        public string eventTypeId { get; set; }
        public string marketId { get; set; }
        /// <summary>
        /// Sent as the selection id of the order instruction in btnPlaceBet_Clicked.
        /// </summary>
        public long runnerId { get; set; }

        /// <summary>
        /// Heights, font sizes, width and hex colours for the code-built price and size buttons;
        /// backColor and layColor also tint the runner label by side.
        /// </summary>
        private double priceLabelHeight = 34;
        private double sizeLabelHeight = 30;
        private double priceFontSize = 14;
        private double sizeFontSize = 10;
        private string backColor = "#72bbef";
        private string layColor = "#faa9ba";
        private double priceSizeWidth = 60;

        /// <summary>
        /// Supplies the market and runner names for renderBetPage and the handicap for the order;
        /// createPriceCtrl and createSizeCtrl store their level-1 buttons in it.
        /// </summary>
        public MarketRunnerControl _runnerData = new MarketRunnerControl();

        /// <summary>
        /// InitializeComponent must run first because every XAML control used below is created
        /// there. A side other than BACK or LAY leaves the XAML button text and label colour
        /// unchanged.
        /// </summary>
        public BetPage(string marketId, string runnerName, string price, Side betSide)
        {
            InitializeComponent();

            this.marketId = marketId;
            this.side = betSide;

            lblRunner.Text = " " + runnerName;

            if (this.side == Side.BACK)
            {
                btnPlaceBet.Text = "Bet";
                lblRunner.BackgroundColor = Color.FromHex(backColor);
            }
            else if (this.side == Side.LAY)
            {
                btnPlaceBet.Text = "Lay";
                lblRunner.BackgroundColor = Color.FromHex(layColor);
            }


            // need to disable slider for line market, only 1 increments needed
            if (globals.lineMarketIds != null && globals.lineMarketIds.Contains(marketId))
            {
                // Line markets use whole-number prices from 1 to 410. Maximum is set before Value
                // below, so a starting price above the stepper's default range is not clamped.
                stepperPrice.Increment = 1;
                stepperPrice.Maximum = 410;
                stepperPrice.Minimum = 1;
                stepperPrice.IsVisible = false;
                orderPrice.IsVisible = false;
                // Only this typed entry is shown for line markets; btnPlaceBet_Clicked copies its
                // text into orderPrice before parsing.
                txtOrderPrice.IsVisible = true;
                orderPrice.Text = price.ToString();
                txtOrderPrice.Text = price.ToString();
            }
            else
            {
                // The snapping handler is attached only for non-line markets.
                stepperPrice.ValueChanged += this.StepperPrice_ValueChanged;
            }

            try
            {
                // For non-line markets this set raises StepperPrice_ValueChanged when the value
                // changes, which snaps the price and writes orderPrice. Price text that cannot be
                // parsed is ignored, and the stepper keeps its XAML value.
                stepperPrice.Value = Convert.ToDouble(price);
            }
            catch (Exception)
            {
            }

            // The three plus buttons share one handler and the six preset buttons share another;
            // each handler reads the tapped button through sender.
            btnPlaceBet.Clicked += this.btnPlaceBet_Clicked;
            btnCancel.Clicked += this.BtnCancel_Clicked;
            btnPlus1.Clicked += this.BtnPlus_Clicked;
            btnPlus2.Clicked += this.BtnPlus_Clicked;
            btnPlus3.Clicked += this.BtnPlus_Clicked;
            btnPreset1.Clicked += this.BtnPreset_Clicked;
            btnPreset2.Clicked += this.BtnPreset_Clicked;
            btnPreset3.Clicked += this.BtnPreset_Clicked;
            btnPreset4.Clicked += this.BtnPreset_Clicked;
            btnPreset5.Clicked += this.BtnPreset_Clicked;
            btnPreset6.Clicked += this.BtnPreset_Clicked;
        }

        /// <summary>
        /// The tapped button's own text is the stake: a button labelled 500 sets orderSize to
        /// amountFormat(500). Text that does not parse as a number throws, and the tap is silently
        /// ignored.
        /// </summary>
        private void BtnPreset_Clicked(object sender, EventArgs e)
        {
            try
            {
                double x = Convert.ToDouble((sender as Button).Text);
                orderSize.Text = globals.amountFormat(x);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The increment comes from the button's ClassId, not its text. With a stake of "1000" and
        /// ClassId "100", the stake becomes amountFormat(1100). Null stake text converts to 0, and
        /// non-numeric stake text throws, so the tap does nothing.
        /// </summary>
        private void BtnPlus_Clicked(object sender, EventArgs e)
        {
            try
            {
                string xAmt = (sender as Button).ClassId;
                double newAmt = Convert.ToDouble(orderSize.Text) + Convert.ToDouble(xAmt);
                orderSize.Text = globals.amountFormat(newAmt);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Keeps orderPrice and the stepper in step. Line markets show whole numbers only; all
        /// other markets are forced onto a valid ladder price.
        /// </summary>
        private void StepperPrice_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (globals.lineMarketIds != null && globals.lineMarketIds.Contains(marketId))
            {
                orderPrice.Text = e.NewValue.ToString("0");
                // Value already equals NewValue, so this set raises no further ValueChanged.
                stepperPrice.Value = e.NewValue;
            }
            else
            {
                // Rounding to two decimals lets the delta checks below compare hundredths exactly.
                decimal newPriceValue = Math.Round(Convert.ToDecimal(e.NewValue), 2);
                PriceIncrements _priceIncrements = new PriceIncrements();
                // An index of -1 means the value is not on the ladder and has to be moved onto it.
                if (_priceIncrements.GetValidPriceValueIndexNumber(newPriceValue) == -1)
                {
                    if (newPriceValue != m_prevPriceValue)
                    {
                        decimal delta = newPriceValue - m_prevPriceValue;
                        // A change of exactly one hundredth counts as a single step, so the price
                        // moves to the next ladder value next to the last accepted one. For
                        // example, from 2.00 up to 2.01 it becomes GetHigherPriceValue(2.00).
                        if (delta == 0.01M)
                        {
                            this.m_prevPriceValue = _priceIncrements.GetHigherPriceValue(m_prevPriceValue);
                            newPriceValue = m_prevPriceValue;
                        }
                        else if (delta == -0.01M)
                        {
                            this.m_prevPriceValue = _priceIncrements.GetLowerPriceValue(m_prevPriceValue);
                            newPriceValue = m_prevPriceValue;
                        }
                        else if (delta >= 0.01M)
                        {
                            this.m_prevPriceValue = _priceIncrements.GetValidPriceValue(newPriceValue, true);
                            newPriceValue = m_prevPriceValue;
                        }
                        else
                        {
                            this.m_prevPriceValue = _priceIncrements.GetValidPriceValue(newPriceValue, false);
                            newPriceValue = m_prevPriceValue;
                        }
                    }
                }
                else
                {
                    // A value already on the ladder is accepted as it is.
                    this.m_prevPriceValue = newPriceValue;
                }
                // Setting Value to the snapped price re-enters this handler with that price. If
                // that price is on the ladder, it is simply stored and the recursion ends there.
                orderPrice.Text = this.m_prevPriceValue.ToString("0.00");
                stepperPrice.Value = Convert.ToDouble(this.m_prevPriceValue);
            }
        }

        /// <summary>
        /// Replaces the page content with a grid built in code. The market name spans the top row.
        /// The runner row holds the name and the level-1 back and lay stacks. The stake entry,
        /// price entry, place button and cancel button follow in column 0.
        /// </summary>
        private void renderBetPage()
        {


            Grid gridInfo = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(this.priceSizeWidth,GridUnitType.Absolute)},
                    new ColumnDefinition { Width = new GridLength(this.priceSizeWidth,GridUnitType.Absolute)}
                }
            };

            Label labelMarketName = new Label
            {
                Text = _runnerData.MarketName,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            };
            // The left/right/top/bottom overload spans columns 0 to 3, that is all three columns
            // of the first row.
            gridInfo.Children.Add(labelMarketName, 0, 3, 0, 1);


            Label lblRunnerName = new Label { Text = _runnerData.RunnerName, TextColor = Color.FromHex("#000"), BackgroundColor = Color.White, VerticalTextAlignment = TextAlignment.Center, FontSize = 14, FontAttributes = FontAttributes.Bold };
            gridInfo.Children.Add(lblRunnerName, 0, 1);

            gridInfo.Children.Add(createRunnerView(1, Side.BACK), 1, 1);

            gridInfo.Children.Add(createRunnerView(1, Side.LAY), 2, 1);

            // The code-built stake entry starts at 1000.
            _orderSize = new Entry { Text = "1000", Keyboard = Keyboard.Numeric };
            gridInfo.Children.Add(_orderSize, 0, 2);
            gridInfo.Children.Add(_orderPrice, 0, 3);

            Button place = new Button { Text = "Place Bet" };
            place.Clicked += this.btnPlaceBet_Clicked;
            gridInfo.Children.Add(place, 0, 4);

            Button cancel = new Button { Text = "Cancel" };
            cancel.Clicked += this.BtnCancel_Clicked;
            gridInfo.Children.Add(cancel, 0, 5);

            this.Content = gridInfo;
        }


        /// <summary>
        /// Closes the modal without animation, so the page must have been pushed modally.
        /// </summary>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(false);
        }

        /// <summary>
        /// The bar fills linearly over 10000 ms as a busy indicator, and the button is disabled to
        /// block repeat taps. Either the parse failure below or the finally block in PlaceOrderExch
        /// enables it again.
        /// </summary>
        private void btnPlaceBet_Clicked(object sender, EventArgs e)
        {
            progressPlaceBet.IsVisible = true;
            progressPlaceBet.Progress = 0; //reset progressbar
            progressPlaceBet.ProgressTo(1, 10000, Easing.Linear);
            btnPlaceBet.IsEnabled = false;

            if (txtOrderPrice.IsVisible)
                orderPrice.Text = txtOrderPrice.Text;
            double price, size;
            // When parsing fails, the busy state is undone and the conversion message is shown;
            // the alert is not awaited, so the handler returns at once.
            try
            {
                price = Convert.ToDouble(orderPrice.Text);
                size = Convert.ToDouble(orderSize.Text);
            }
            catch (Exception exc)
            {
                btnPlaceBet.IsEnabled = true;
                progressPlaceBet.IsVisible = false;
                DisplayAlert("ObdeRix Error", exc.Message, "OK");
                return;
            }
            PersistenceType persistanceType = PersistenceType.LAPSE;
            var pInst = getPlaceInstruction(runnerId, this._runnerData.handicap, this.side, persistanceType, price, size);

            // PlaceOrderExch is async void, so this handler returns before the order completes,
            // and the button stays disabled until that method's finally block runs.
            this.PlaceOrderExch(pInst);
        }

        /// <summary>
        /// Wraps the instructions in the exchange request. cs carries the price text exactly as
        /// shown on the page, and the other request fields are fixed values.
        /// </summary>
        private async void PlaceOrderExch(List<PlaceInstruction> pI)
        {
            int exchangeId = 1;
            ExchangePlaceInstruction placeOrderRequest = new ExchangePlaceInstruction();
            placeOrderRequest.originalbetsizewithoutbookshareapply = decimal.Zero;
            placeOrderRequest.aLineId = decimal.Zero;
            placeOrderRequest.EShare = decimal.Zero;
            placeOrderRequest.marketid = marketId;
            placeOrderRequest.bookshare = 50M;
            placeOrderRequest.cs = orderPrice.Text;
            placeOrderRequest.bookshare = 40M;
            placeOrderRequest.keepalive = false;
            placeOrderRequest.systemid = string.Empty;
            placeOrderRequest.exchangeid = exchangeId;
            placeOrderRequest.placeInstructions = pI;

            
            try
            {
                // A null report keeps the page open with an alert so the user can try again; any
                // report closes the modal. Exceptions from the call are shown as alerts as well.
                PlaceInstructionReport placeOrderResponse = await globals.api.PlaceOrder(placeOrderRequest);

                if (placeOrderResponse == null)
                {
                    await DisplayAlert("ObdeRix Error", "Bet was not placed", "OK");
                }
                else
                {
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("ObdeRix Error", exc.Message, "OK");
            }
            finally
            {
                // Runs on every path, including after the page has been popped.
                btnPlaceBet.IsEnabled = true;
                progressPlaceBet.IsVisible = false;
            }
        }

        /// <summary>
        /// Always returns a one-element list holding a single LIMIT instruction whose limit order
        /// carries the persistence type, price and size.
        /// </summary>
        private List<PlaceInstruction> getPlaceInstruction(long selectionId, double handicap, Side side, PersistenceType persistanceType, double price, double size)
        {
            List<PlaceInstruction> instrList = new List<PlaceInstruction>();
            PlaceInstruction instruction = new PlaceInstruction();
            instruction.OrderType = OrderType.LIMIT;
            instruction.SelectionId = selectionId;
            instruction.Handicap = handicap;
            instruction.Side = side;

            LimitOrder order = new LimitOrder();
            order.PersistenceType = persistanceType;
            order.Price = price;
            order.Size = size;
            instruction.LimitOrder = order;
            instrList.Add(instruction);
            return instrList;
        }

        /// <summary>
        /// Stacks a price button above a size button, tinted by side; index selects ladder level 1
        /// to 3.
        /// </summary>
        private StackLayout createRunnerView(int index, Side side)
        {
            StackLayout layView = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = side == Side.BACK ? Color.FromHex(backColor) : Color.FromHex(layColor)
            };
            layView.Children.Add(createPriceCtrl(index, side));
            layView.Children.Add(createSizeCtrl(index, side));
            return layView;

        }

        /// <summary>
        /// Binds the button text to the property named by side and level, so (2, LAY) binds
        /// Lay2Price. Only level 1 is also stored on _runnerData, and an index outside 1 to 3
        /// returns an unbound button.
        /// </summary>
        private Button createPriceCtrl(int index, Side side)
        {
            Button priceCtrl = new Button
            {
                BackgroundColor = side == Side.BACK ? Color.FromHex(backColor) : Color.FromHex(layColor),
                HeightRequest = priceLabelHeight,
                FontSize = priceFontSize,
                FontAttributes = FontAttributes.Bold
            };
            if (side == Side.BACK)
            {
                switch (index)
                {
                    case 1:
                        _runnerData.BackPrice = priceCtrl;
                        priceCtrl.SetBinding(Button.TextProperty, "BackPrice");
                        break;
                    case 2:
                        priceCtrl.SetBinding(Button.TextProperty, "Back2Price");
                        break;
                    case 3:
                        priceCtrl.SetBinding(Button.TextProperty, "Back3Price");
                        break;
                }

            }
            else
            {
                switch (index)
                {
                    case 1:
                        _runnerData.LayPrice = priceCtrl;
                        priceCtrl.SetBinding(Button.TextProperty, "LayPrice");
                        break;
                    case 2:
                        priceCtrl.SetBinding(Button.TextProperty, "Lay2Price");
                        break;
                    case 3:
                        priceCtrl.SetBinding(Button.TextProperty, "Lay3Price");
                        break;
                }
            }

            return priceCtrl;
        }

        /// <summary>
        /// Follows the same side and level pattern as createPriceCtrl, binding to the size
        /// properties, with a flat border and smaller font.
        /// </summary>
        private Button createSizeCtrl(int index, Side side)
        {
            Button sizeCtrl = new Button
            {
                Text = string.Empty,
                BackgroundColor = side == Side.BACK ? Color.FromHex(backColor) : Color.FromHex(layColor),
                HeightRequest = sizeLabelHeight,
                FontSize = sizeFontSize,
                BorderWidth = 0,
                BorderRadius = 0
            };
            if (side == Side.BACK)
            {
                switch (index)
                {
                    case 1:
                        _runnerData.BackSize = sizeCtrl;
                        sizeCtrl.SetBinding(Button.TextProperty, "BackSize");
                        break;
                    case 2:
                        sizeCtrl.SetBinding(Button.TextProperty, "Back2Size");
                        break;
                    case 3:
                        sizeCtrl.SetBinding(Button.TextProperty, "Back3Size");
                        break;
                }

            }
            else
            {
                switch (index)
                {
                    case 1:
                        _runnerData.LaySize = sizeCtrl;
                        sizeCtrl.SetBinding(Button.TextProperty, "LaySize");
                        break;
                    case 2:
                        sizeCtrl.SetBinding(Button.TextProperty, "Lay2Size");
                        break;
                    case 3:
                        sizeCtrl.SetBinding(Button.TextProperty, "Lay3Size");
                        break;
                }
            }

            return sizeCtrl;
        }
    }
}
