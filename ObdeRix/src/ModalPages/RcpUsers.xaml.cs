/*
 * Modal page that loads the RCP user list from the shared API into a list view, reloads it when
 * the button is pressed, and opens a profile page for a tapped user.
 */
using System;
using System.Collections.Generic;
using ObdeRix.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RcpUsers : ContentPage
    {
        public RcpUsers()
        {
            InitializeComponent();
            btnUsers.BackgroundColor = Color.FromHex("#0077B3");
            btnUsers.TextColor = Color.White;

            btnUsers.Clicked += btnUsers_Clicked;
            listUsers.ItemTapped += ListUsers_ItemTapped;
            ListUsers();
        }

        private void btnUsers_Clicked(object sender, System.EventArgs e)
        {
            // The label shows "Loading..." until ListUsers finishes, and both its success and
            // failure paths set it back to "Refresh".
            btnUsers.Text = "Loading...";
            ListUsers();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Errors from the API call are caught
        /// here and shown as an alert instead of reaching the caller, and each click starts another
        /// fetch.
        /// </summary>
        public async void ListUsers()
        {
            try
            {
                List<SHUsersList> shUsers = await globals.api.RCPUsers();

                listUsers.ItemsSource = shUsers;

                btnUsers.Text = "Refresh";
            }
            catch (Exception ex)
            {
                btnUsers.Text = "Refresh";
                await DisplayAlert("RCP Users", ex.Message, "OK");
            }
        }

        private void ListUsers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null) return;

            // Items are assumed to be SHUsersList, the type that ListUsers assigns as ItemsSource.
            var item = (SHUsersList)e.Item;

            RenderUserProfile(item);
        }

        private async void RenderUserProfile(SHUsersList shUser)
        {
            // The profile opens as a modal on top of this page.
            RcpUserProfile profile = new RcpUserProfile(shUser);

            await Navigation.PushModalAsync(profile);
        }
    }
}
