/*
 * Shows a modal page listing one market's client bets along with a narration label. Setting
 * MarketId fetches that market's bets through the shared BookApi and appends them to the
 * ledgerstwo object, which is the page's binding context. Setting Naration writes straight to the
 * label.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObdeRix.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Hledgerdetail : ContentPage
    {
        public Hledgerdetail()
        {
            InitializeComponent();
            // Binding to the same instance that ledgerdetail fills lets appended bets show up
            // through the XAML bindings.
            BindingContext = Ledgerstwo;
            listView.HasUnevenRows = true;
        }
        ledgerstwo Ledgerstwo = new ledgerstwo();
        private string marketid;
        private string naration;
        public string MarketId
        {
            set
            {
                marketid = value;
                // The fetch starts here, but the setter returns before it finishes.
                ledgerdetail();
            }
            get
            {
                return marketid;
            }
        }
        public string Naration
        {
            set
            {
                naration = value;
                // The label is set directly rather than through a binding.
                narationlabel.Text = naration;
            }
            get
            {
                return naration;
            }            
        }
        
        public async Task ledgerdetail()
        {
            BookApi api = globals.api;
            
            // A market id of "0" skips the fetch, so the list stays as it was.
            if (marketid!="0")
            {
                List<ClientBet> bets = await api.GetClientBets(marketid);
                foreach(ClientBet bet in bets)
                {
                    // Bets are appended, not replaced, so setting MarketId twice shows both
                    // markets' bets.
                    Ledgerstwo.Ledgersdetail.Add(bet);
                }
            }
        }
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
