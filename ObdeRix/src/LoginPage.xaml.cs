/*
 * Signs a user in with two BookApi calls: one built with "1" resolves the username's exchange id,
 * then one built for that id logs in, and the api, id, user, username and password are kept in
 * globals. A country lookup started by the constructor can reveal btnDubai, which signs in the
 * same way. The username alone is remembered in the Xamarin.Auth account store under
 * globals.clientApp, and a successful sign-in pops this modal page.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix
{
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set only when the country lookup returns "AE"; it reaches globals.IsDubai in AfterLogin,
        /// or at once if the lookup fails.
        /// </summary>
        bool _IsDubai = false;

        /// <summary>
        /// False makes OnBackButtonPressed swallow the hardware back button so the page cannot be
        /// dismissed that way.
        /// </summary>
        public bool allowBack = true;
        public LoginPage()
        {
            InitializeComponent();
            
            // Not awaited, so the constructor continues and btnDubai may become visible after the page
            // is shown.
            CheckDubai();

            txtUsername.Text = LoadUsername();
            // A stored name means the user chose to be remembered before, so the switch is
            // restored to on.
            if (!string.IsNullOrEmpty(txtUsername.Text))
            {
                isRememberMe.IsToggled = true;
            }
                        

            btnLogin.Clicked += BtnLogin_Clicked;         
            btnDubai.Clicked += btnDubai_Clicked;
        }

        /// <summary>
        /// btnDubai runs exactly the same sign-in as btnLogin.
        /// </summary>
        private void btnDubai_Clicked(object sender, EventArgs e)
        {
            BtnLogin_Clicked(sender, e);
        }

        private async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            string username = txtUsername.Text;
            string password = txtPassword.Text;

            // An empty username returns with no alert; an empty password is still sent to
            // UserLogin.
            if (string.IsNullOrEmpty(username))
            {
                return;
            }

            // A disabled button raises no Clicked, so taps on btnLogin during the awaits start no
            // second sign-in.
            btnLogin.IsEnabled = false;
            btnLogin.Text = "Please Wait...";

            globals.api = new BookApi("1");
            try
            {
                // This id selects the BookApi used for login and, through AfterLogin, for the rest
                // of the session.
                globals.ExchangeId = await globals.api.GetClientExchange(username);

                globals.api = new BookApi(globals.ExchangeId);
                globals.user = await globals.api.UserLogin(username, password);
            }
            catch (Exception)
            {
            }

            btnLogin.IsEnabled = true;
            btnLogin.Text = "Login";

            // Exceptions above are swallowed, so the outcome is judged by globals.user alone.
            if (globals.user == null)
                await DisplayAlert("Login Error", "Username or password is invalid. Try again.", "OK");
            else
            {
                globals.username = username;
                globals.password = password;
                // Turning the switch off removes the stored name, so the field starts empty next
                // time.
                if (isRememberMe.IsToggled)
                    SaveUsername(username);
                else
                    DeleteUsername();

                await AfterLogin();
            }

        }
        async Task AfterLogin()
        {
            globals.IsDubai = _IsDubai;

            globals.api = new BookApi(globals.ExchangeId);
            await Navigation.PopModalAsync();
        }
                
        private void SaveUsername(string userName)
        {
            DeleteUsername();

            var account = new Account
            {
                Username = userName
            };

            var store = AccountStore.Create();
            store.Save(account, globals.clientApp);
        }
        private string LoadUsername()
        {
            var store = AccountStore.Create();
            // Only the first account for globals.clientApp is read; null when none is stored.
            var savedAccount = store.FindAccountsForService(globals.clientApp).FirstOrDefault();

            if (savedAccount != null)
                return savedAccount.Username;
            else return null;
        }
        private void DeleteUsername()
        {
            var store = AccountStore.Create();
            var savedAccount = store.FindAccountsForService(globals.clientApp).FirstOrDefault();

            if (savedAccount != null)
                store.Delete(savedAccount, globals.clientApp);
        }
        public async Task CheckDubai()
        {
            try
            {
                HttpClient client = new HttpClient();
                string contents = await client.GetStringAsync("https://get.geojs.io/v1/ip/country");

                // Tabs and line breaks are removed so a trailing newline in the response does not
                // spoil the comparison below.
                contents = Regex.Replace(contents, @"\t|\n|\r", "");
                contents.Trim();
                
                if (contents=="AE")
                {
                    _IsDubai = true;
                    btnDubai.IsVisible = true;
                }
            }
            catch (Exception)
            {
                // On any failure the flag as it stands is published to globals.IsDubai straight
                // away.
                globals.IsDubai = _IsDubai;
            }
            
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays open.
            if (allowBack)
                return base.OnBackButtonPressed();
            else
                return true;
        }
    }

    public class SmallButton : Button
    {
        public SmallButton()
        {
        }
    }
}
