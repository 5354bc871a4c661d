/*
 * Builds a login modal that fills in saved credentials from globals and tries to log in as soon as
 * it is built. Each attempt fetches the user's tab rights and then asks whether this device is
 * enabled. Only when the device check passes and at least one rights entry came back is the first
 * entry stored in globals.RCPTabs and the RcpUsers modal pushed. The button is disabled during the
 * attempt and restored in finally, even on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RcpLogin : ContentPage
    {
        public RcpLogin()
        {
            InitializeComponent();
            txtUsername.Text = globals.username;
            txtPassword.Text = globals.password;
            btnLogin.Clicked += BtnLogin_Clicked;

            // Auto-login with saved credentials; the handler ignores both arguments, so null
            // EventArgs is harmless.
            BtnLogin_Clicked(btnLogin, null);
        }

        private async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            String username = txtUsername.Text;
            String pass = txtPassword.Text;

            // Only the username is checked; an empty password is still sent to the API.
            if (String.IsNullOrEmpty(username))
            {
                return;
            }
            btnLogin.IsEnabled = false;
            btnLogin.Text = "Please Wait...";
            try
            {
                // Rights are fetched before the device check, so an error here skips that check
                // and goes to the alert.
                List<ShareHolderTabViewRights> tabs = await globals.api.RCPViewTabs(username, pass);

                if (await IsRcpEnabledForSystem())
                {
                    if (tabs != null && tabs.Count > 0)
                    {

                        // Only the first rights entry is kept.
                        globals.RCPTabs = tabs[0];


                        RcpUsers modalRCPUsers = new RcpUsers();
                        await Navigation.PushModalAsync(modalRCPUsers);
                    }
                    else
                    {
                        await DisplayAlert("RCP Login", "RCP not allowed. Contact support.", "OK");
                    }
                }
                else
                {
                    await DisplayAlert("RCP Login", "RCP not allowed. Contact support.", "OK");
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("RCP Login", exc.Message, "OK");
            }
            finally
            {
                btnLogin.IsEnabled = true;
                btnLogin.Text = "Login";
            }
        }
        private async Task<bool> IsRcpEnabledForSystem()
        {
            // The check is keyed on globals.DeviceID, not on the user.
            return await globals.api.RCPEnabledForSystem(globals.DeviceID);
        }
    }
}
