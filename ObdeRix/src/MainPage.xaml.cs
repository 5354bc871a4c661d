/*
 * Runs the app's main screen: it forces a login, then lets the user drill through sports listings
 * served by globals.api. The constructor opens a modal LoginPage and polls globals.user once a
 * second. When a user appears, DisplayNavigation loads sports, funds, liabilities and
 * announcements, and starts a 10-second refresh of funds and liabilities. Tapped list entries go
 * through NavigationLoadingHandler, which records them in _navigationHistory and swaps in the next
 * level of the list, or opens a MarketPage for a match. An overlay shows news or liabilities
 * grouped by event type, and the back button closes it or walks back through the history.
 */
using ObdeRix;
using DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Placeholder label, added to the overlay on its first display only; the null check in
        /// renderOverLay keeps it from being added twice.
        /// </summary>
        private Label dummy { get; set; }

      
        /// <summary>
        /// Hex colour used for the event-type heading rows in the liabilities overlay.
        /// </summary>
        string headingBackground = "#0077B3";


        /// <summary>
        /// Passed to every MarketPage this page opens; nothing in this class reassigns it.
        /// </summary>
        string _menuPath = "{none}";
        /// <summary>
        /// Guards DisplayNavigation so that repeated logins do not start extra 10-second refresh
        /// timers.
        /// </summary>
        bool IsFundsTimerStarted = false;


        /// <summary>
        /// Holds the non-match entries the user has opened, newest on top. The constructor pushes
        /// null as a root marker, which stands for the top-level sports list, and
        /// OnBackButtonPressed relies on it.
        /// </summary>
        Stack<NavigationEntry> _navigationHistory = new Stack<NavigationEntry>();


        /// <summary>
        /// Wires the button and list handlers, marks the root of the history, and ends by showing
        /// the login modal, so nothing loads until a user is set.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            this.Title = "ObdeRix";

            NavigationPage.SetHasNavigationBar(this, false);

            globals.api = new BookApi("1",false);
            btnSports.Clicked += btnSports_Clicked;
            listNavigation.ItemTapped += navItemTapped;

            btnSports.BackgroundColor = Color.FromHex("#0077B3");
            btnSports.TextColor = Color.White;
            btnHighlights.BackgroundColor = Color.FromHex("#0077B3");
            btnHighlights.TextColor = Color.White;


            // default
            _navigationHistory.Push(null);
            btnMenu.Clicked += BtnMenu_Clicked;
            btnCloseit.Clicked += BtnCloseit_Clicked;
            btnledger.Clicked += btnledger_Clicked;


            btnLogout.Clicked += BtnLogout_Clicked;
            btnShowLogin.Clicked += (object sender, EventArgs args) =>
            {
                showLoginPage();
            };
            btnRcp.Clicked += BtnRcp_Clicked;
            // Must come after the null root push, since a login eventually triggers navigation
            // that depends on the history.
            showLoginPage();
        }

       
  

        private async void BtnRcp_Clicked(object sender, EventArgs e)
        {
            var rcpLogin = new ObdeRix.ModalPages.RcpLogin();
            await Navigation.PushModalAsync(rcpLogin);
        }
      

        async void showLoginPage()
        {
            // Reuses the close handler with null arguments just to hide the overlay.
            BtnCloseit_Clicked(null, null);

            // Clearing the user first makes checkLogin keep polling until the LoginPage sets a new
            // one. Each call starts its own 1-second poll, which stops on the first tick after a
            // user exists.
            globals.user = null;
            Device.StartTimer(TimeSpan.FromSeconds(1), checkLogin);
            LoginPage login = new LoginPage();
            await Navigation.PushModalAsync(login);
        }

        void verifyLogin()
        {
            if (globals.user == null)
            {

                showLoginPage();

            }
        }

        /// <summary>
        /// Timer callback: returning false stops the timer once a user is set, and true keeps it
        /// polling.
        /// </summary>
        bool checkLogin()
        {
            if (globals.user != null)
            {
                DisplayNavigation();
                return false;
            }
            return true;
        }

        private void BtnLogout_Clicked(object sender, EventArgs e)
        {
            showLoginPage();
        }

        private void BtnCloseit_Clicked(object sender, EventArgs e)
        {
            overLay.IsVisible = false;
        }

        private void btnledger_Clicked(object sender, EventArgs e)
        {
            overLay.IsVisible = false;

            var hledger = new ObdeRix.ModalPages.Hledger();
            Navigation.PushModalAsync(hledger);
        }

        /// <summary>
        /// Reuses the overlay for the liabilities list and hides the announcement label, which
        /// getAnnouncements may have left showing.
        /// </summary>
        private void BtnMenu_Clicked(object sender, EventArgs e)
        {

            lblNews.IsVisible = false;
            renderOverLay();
            createLiabilitiesStack();
        }

        private void renderOverLay()
        {
            overLay.IsVisible = true;
            if(dummy == null)
            {
                dummy = new Label();
                overLay.Children.Add(dummy);
            }
           
        }

        /// <summary>
        /// Rebuilds the liabilities list as one heading per distinct event type, each followed by a
        /// button per bet of that type. With null liabilities it returns before clearing, so any
        /// earlier list stays on screen.
        /// </summary>
        private void createLiabilitiesStack()
        {
            if (globals.liabilities == null)
            {
                return;
            }
            slLiab.Children.Clear();

            var eventMatcher = new EventTypeFinder();
            var headingList = new List<string>();
            // First pass collects the distinct heading names in the order they first appear among
            // the bets.
            foreach (var bet in globals.liabilities)
            {
                var headingTitle = eventMatcher.getEventbyID(bet.EventTypeId);
                if (!headingList.Contains(headingTitle))
                {

                    headingList.Add(headingTitle);
                }

            }
            foreach (var headingTitle in headingList)
            {
                // Maps the name back to an id so that the second pass can pick the bets belonging
                // to this heading.
                var eventId = eventMatcher.getEventbyName(headingTitle);
                var heading = new Label() { Text = "  " + headingTitle };
                heading.BackgroundColor = Color.FromHex(headingBackground);
                heading.TextColor = Color.White;
                heading.FontSize = 15;
                heading.FontAttributes = FontAttributes.Bold;
                slLiab.Children.Add(heading);
                foreach (var bet in globals.liabilities)
                {
                    if (eventId == bet.EventTypeId)
                    {
                        // For example, ExchangeId 1 and MarketId 2 give "1.2", which
                        // BtnMarket_Clicked later passes on as the match id.
                        var combomarker = string.Format("{0}.{1}", bet.ExchangeId, bet.MarketId);
                        var button = new Button() { ClassId = combomarker,CornerRadius=0, BackgroundColor=Color.White,FontSize=12 };
                        button.Clicked += BtnMarket_Clicked;
                       

                        // Reads globals.user, so this expects a logged-in user. Account type "4"
                        // sees market names without liability amounts.
                        if (globals.user.AccountType == "4")
                        {
                            button.Text = bet.MarketName + " " + bet.MarketSubName;
                        }
                        else
                        {
                            // The custom format groups thousands and drops decimals, so 1234567
                            // shows as "1,234,567". A zero liability formats as an empty string,
                            // leaving "(  )".
                            button.Text = bet.MarketName + " " + bet.MarketSubName + "  ( " + bet.Liability.ToString("###,###,###,###") + " )";
                        }

                        slLiab.Children.Add(button);

                    }
                }

            }
        }

        private void BtnMarket_Clicked(object sender, EventArgs e)
        {
            
            var marketInfo = (sender as Button).ClassId;
            

            // A Match entry makes NavigationLoadingHandler open a MarketPage and leaves the
            // history unchanged.
            var marketLink = new DataTypes.NavigationEntry() { id = marketInfo, type = NavEntryType.Match };
            
            overLay.IsVisible = false;
            NavigationLoadingHandler(marketLink);


        }

        void DisplayLogin()
        {
            overLay.IsVisible = false;
            btnSports.IsVisible = false;
            listNavigation.IsVisible = false;
            gridInfo.IsVisible = false;

        }

        async void Login(object sender, EventArgs e)
        {
            if (globals.user == null)
            {

                await DisplayAlert("Login Error", "Username or password is invalid. Try again.", "OK");


            }
            else
            {

                DisplayNavigation();



            }
        }

        /// <summary>
        /// Shows the logged-in controls and starts every data load. These async void calls run
        /// concurrently and each updates its own labels when it finishes.
        /// </summary>
        void DisplayNavigation()
        {
            btnShowLogin.IsVisible = false;
            btnSports.IsVisible = true;
            listNavigation.IsVisible = true;
            gridInfo.IsVisible = true;
            
            if (globals.user.isRCP == 1)
            {
                btnRcp.IsVisible = true;
            }
            else
            {
                btnRcp.IsVisible = false;
            }
            refreshUser();

            getSports();
            getFunds();
            getLiabilities();
            getAnnouncements();
            // The flag keeps this to one timer for the page's lifetime, even across logout and
            // login.
            if (!IsFundsTimerStarted)
            {
                IsFundsTimerStarted = true;
                Device.StartTimer(TimeSpan.FromSeconds(10), refreshFunds);
            }
        }
        public void refreshUser()
        {
            lblUsername.Text = "  " + globals.user.BetterName;
        }

        /// <summary>
        /// Returning true keeps the 10-second timer running indefinitely.
        /// </summary>
        bool refreshFunds()
        {
            getFunds();
            getLiabilities();
            return true;
        }

        async void getFunds()
        {
            if (globals.user == null)
            {
                return;
            }

            try
            {
                var funds = await globals.api.GetWallet("0");
                if (funds.UKWalletAndPosition == null)
                {
                    return;
                }
                // Shows Balance plus TotalLiablities: a Balance of 1000 with TotalLiablities of
                // 250 displays the formatted amount of 1250. Any failure leaves the labels
                // unchanged.
                lblBalance.Text = globals.amountFormat(funds.UKWalletAndPosition.Balance + funds.UKWalletAndPosition.TotalLiablities);
                lblLiab.Text = globals.amountFormat(funds.UKWalletAndPosition.TotalLiablities);
                globals.wallet = funds.UKWalletAndPosition;
            } catch (Exception)
            {
            }
            
        }

        async void getAnnouncements()
        {
            try
            {
                var news = await globals.api.GetNews();

                lblNews.Text = news.anouncement;
                lblNews.IsVisible = true;
                // The overlay opens automatically with the announcement text whenever the news
                // loads.
                renderOverLay();
            }
            catch (Exception)
            {
            }

        }

        async void getLiabilities()
        {
            if (globals.user == null)
            {
                return;
            }
            try
            {
                // Only stores the bets. The overlay list is rebuilt from them the next time the
                // menu button is pressed.
                globals.liabilities = await globals.api.GetAllBets();

            }
            catch (Exception)
            {
            }
           

        }
        private void btnSports_Clicked(object sender, EventArgs e)
        {
            verifyLogin();
            // getSports resets this text to "Home" whether the load succeeds or fails.
            btnSports.Text = "Loading...";
            getSports();
        }

        private void navItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Runs before the null check, so a tap while logged out reopens the login modal and
            // still processes the item.
            verifyLogin();
            if (e == null)
            {
                return;   // has been set to null, do not 'process' tapped event
            }
            DataTypes.NavigationEntry menuItem = (DataTypes.NavigationEntry)e.Item;

            NavigationLoadingHandler(menuItem);

        }

        private async void NavigationLoadingHandler(NavigationEntry navItem)
        {
            // Match entries open a separate page rather than replacing the list, so they are kept
            // out of the back history.
            if (navItem.type != NavEntryType.Match)
            {
                _navigationHistory.Push(navItem);
            }
            if (navItem.type == NavEntryType.Sport)
            {
                getSport(navItem);
            }
            else if (navItem.type == NavEntryType.Event)
            {
                getEvent(navItem);
            }
            else if (navItem.type == NavEntryType.Group)
            {
                getGroup(navItem);
            }
            else if (navItem.type == NavEntryType.Race)
            {
                getRace(navItem);
            }
            else if (navItem.type == NavEntryType.Match)
            {
                // Unlike the other branches, this pushes a page, so the device back button will
                // first pop MarketPage rather than reach this page's history handling.
                await Navigation.PushAsync(new MarketPage(navItem.id, _menuPath));
            }
         

        }

        /// <summary>
        /// The only loader that reports failures to the user. The others swallow exceptions and
        /// keep the current list.
        /// </summary>
        async void getSports()
        {
            try
            {
                var sports = await globals.api.GetSports();
                listNavigation.ItemsSource = sports;
                btnSports.Text = "Home";
            }
            catch (Exception exc)
            {
                btnSports.Text = "Home";
                await DisplayAlert("ObdeRix Error", exc.Message, "OK");
            }
            
        }

        async void getSport(NavigationEntry navItem)
        {
            try
            {
                var sports = await globals.api.GetSport(navItem);
                listNavigation.ItemsSource = sports;
            }
            catch (Exception)
            {

            }

        }

        async void getEvent(NavigationEntry navItem)
        {
            try
            {
                var events = await globals.api.GetEvent(navItem);
                listNavigation.ItemsSource = events;
            }
            catch (Exception)
            {
            }
        }

        async void getGroup(NavigationEntry navItem)
        {
            try
            {
                var group = await globals.api.GetGroup(navItem);
                listNavigation.ItemsSource = group;
            }
            catch (Exception)
            {
            }
            

        }
        async void getRace(NavigationEntry navItem)
        {
            try
            {
                var race = await globals.api.GetRace(navItem);
                listNavigation.ItemsSource = race;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Returning true consumes the back press. Returning false lets the platform handle it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (overLay.IsVisible)
            {
                overLay.IsVisible = false;
                return true;
            }

            // Only the root marker remains, so there is nowhere to go back to inside this page.
            if(_navigationHistory.Count == 1)
            {
               
                // no earlier entry, return default
                return false;
            } else if (_navigationHistory.Count > 0)
            {
                // Drops the current entry. The entry beneath it is popped next and then re-pushed
                // by NavigationLoadingHandler. For example, [null, SportA, EventB] becomes [null,
                // SportA] with SportA reloaded.
                _navigationHistory.Pop();

                var lastPosition = _navigationHistory.Pop();
                
                if (lastPosition == null)
                {
                   
                    // Puts the root marker back so the stack never empties, then reloads the
                    // top-level sports list.
                    _navigationHistory.Push(null);
                    getSports();
                }
                else
                {

                    NavigationLoadingHandler(lastPosition);
                }

                return true;
            } else
            {
                return false;
            }
        }

        private async void btnHighlights_Clicked(object sender, EventArgs e)
        {
            var highlights = new ObdeRix.ModalPages.Highlights();
            // Pushed onto the navigation stack, while the video page opens as a modal.
            await Navigation.PushAsync(highlights);
        }
        private async void btnVideo_Clicked(object sender, EventArgs e)
        {
            var vedio = new vedioplaying();
            await Navigation.PushModalAsync(vedio);
        }
    }
}
