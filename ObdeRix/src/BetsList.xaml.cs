/*
 * Shows the matched bets in one of two lists chosen by account type, after colouring each bet by
 * side and rounding its stake.
 */
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

using LibVLCSharp.Shared;

namespace ObdeRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BetsList : ContentPage
	{
        public BetsList (List<MUBet> MatchedBets)
		{
			InitializeComponent();

            // Changes the caller's MUBet objects in place. A bettype of "B" gets the back colour
            // and any other value gets the lay colour. betsize is rounded to even, so 12.5 becomes
            // 12.
            for(int i=0; i<MatchedBets.Count; i++)
            {
                MatchedBets[i].color = (MatchedBets[i].bettype == "B" ? Color.FromHex("#72bbef") : Color.FromHex("#faa9ba"));
                MatchedBets[i].betsize = Math.Round(MatchedBets[i].betsize);
            }

            // Book and reseller accounts get the extended list; whichever list is not used is
            // hidden.
            if (globals.isBookAccount() || globals.isReseller())
            {
                listAllMatchedExt.ItemsSource = MatchedBets;
                listAllMatched.IsVisible = false;
            }
            else
            {
                listAllMatched.ItemsSource = MatchedBets;
                listAllMatchedExt.IsVisible = false;
            }

            this.btnCloseAllBets.Clicked += BtnCloseAllBets_Clicked;
        }

        /// <summary>
        /// Closes this page, which must have been pushed modally.
        /// </summary>
        private async void BtnCloseAllBets_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
