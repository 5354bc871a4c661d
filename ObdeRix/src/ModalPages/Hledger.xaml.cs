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

        public async Task  bookinstance()
        {
         
            var api = globals.api;
            ReportRange range = new ReportRange();
            range.ResellerId = "";
            range.from = fromdate.Date.ToString("M/d/yyyy")+" "+ fromtime.Time.ToString();
            range.to = todate.Date.ToString("M/d/yyyy") + " " +totime.Time.ToString();

            var servers = await api.GetCompleteLedger(range);
            decimal baln;
            baln = 0;
            foreach (var bk in servers)
            {
                decimal wlbal = bk.WonLost;
                baln = baln + wlbal;
                bk.balance=baln;

                listView.ItemsSource = servers;
            }


        }


        async void Searchbtn_Clicked(System.Object sender, System.EventArgs e)
        {
            listView.ItemsSource = null;
            try
            {
                await bookinstance();
            }
            catch (Exception exc)
            {
                await DisplayAlert("Ledger", exc.Message, "OK");
            }
        }

        void ListView_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var items = e.Item as LedgerItem;

            var ww = new Hledgerdetail();
            Navigation.PushModalAsync(ww);

            ww.narationn = items.Naration;
            ww.markitid = items.MarketId;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
