/*
 * Shows a modal list of score lines for one market, each paired with a position formatted by
 * globals.amountLocal, loaded once when the page is built. The close button dismisses the modal,
 * and load errors show as an alert instead of propagating.
 */
using System;
using System.Collections.Generic;
using DataTypes.Entities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LineBook : ContentPage
    {
        public String marketId { get; set; }

        public LineBook(String marketId)
        {
            InitializeComponent();
            this.marketId = marketId;
            btnCloseAllBets.Clicked += BtnCloseAllBets_Clicked;
            // reload is async void, so the constructor returns before data arrives and the list
            // fills in later.
            this.reload();
        }

        private async void reload()
        {
            // A null market id leaves the list empty without calling the API.
            if (marketId == null)
            {
                return;
            }
            var markets = new List<String>
            {
                this.marketId
            };

            var bookRows = new List<object>();
            try
            {
                var lineList = await globals.api.lineMarketsPosition(markets);
                // An empty result keeps the current ItemsSource, and only the first market
                // returned is read because one id was requested.
                if (lineList == null || lineList.Count == 0)
                {
                    return;
                }
                if (lineList[0].scoreLine != null && lineList[0].scoreLine != null)
                {
                    foreach (var l in lineList[0].scoreLine)
                    {
                        // Bindings on the list must use the property names score and position.
                        bookRows.Add(new { score = l.score, position = globals.amountLocal(l.position) });
                    }

                    lineBook.ItemsSource = bookRows;
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("Line Book", exc.Message, "OK");
            }
        }

        private async void BtnCloseAllBets_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
