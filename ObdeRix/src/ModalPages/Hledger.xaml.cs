/*
 * Shows ledger entries for a chosen date and time window, each with a running balance. Search
 * clears the list, awaits the load and shows any exception message in an alert. Tapping an entry
 * opens a detail modal with its narration and market id, and the other button closes this modal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObdeRix.Classes;
using DataTypes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Hledger : ContentPage
    {
        public Hledger()
        {
            InitializeComponent();
            listView.HasUnevenRows = true;
        }

        public async Task  loadLedger()
        {
         
            var api = globals.api;
            ReportRange range = new ReportRange();
            range.ResellerId = "";
            // Joins the picked date in M/d/yyyy form with the time picker's TimeSpan text,
            // separated by a space.
            range.from = fromdate.Date.ToString("M/d/yyyy")+" "+ fromtime.Time.ToString();
            range.to = todate.Date.ToString("M/d/yyyy") + " " +totime.Time.ToString();

            var ledger = await api.GetCompleteLedger(range);
            // Running total: WonLost values 10 and -4 give balances 10 and 6.
            decimal balance = 0;
            foreach (var item in ledger)
            {
                balance = balance + item.WonLost;
                item.balance=balance;

                listView.ItemsSource = ledger;
            }


        }


        async void Searchbtn_Clicked(System.Object sender, System.EventArgs e)
        {
            // Cleared first, so an empty result leaves the list blank.
            listView.ItemsSource = null;
            try
            {
                await loadLedger();
            }
            catch (Exception exc)
            {
                await DisplayAlert("Ledger", exc.Message, "OK");
            }
        }

        void ListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var item = e.Item as LedgerItem;

            var detail = new Hledgerdetail();
            Navigation.PushModalAsync(detail);

            detail.Naration = item.Naration;
            detail.MarketId = item.MarketId;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
