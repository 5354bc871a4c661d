/*
 * A modal page that shows one user's name, active flag and balance, and lets the operator switch
 * the user on or off and post deposits or withdrawals against either a debit account or a cash
 * account. The constructor starts three async loads that are not awaited: the user record, the
 * user's balance and the master balance. Each load fills its labels when its API call returns and
 * drops any exception. The deposit and withdraw handlers check the typed amount and pick an
 * account from a Credit/Cash switch. They divide the amount by globals.user.CurrencyRate, send the
 * instruction and, on success, reload both balances.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RcpUserProfile : ContentPage
    {
        /// <summary>
        /// Set by LoadUser and null until that fetch completes, so the update button does nothing
        /// before then.
        /// </summary>
        UserProfile user;
        /// <summary>
        /// Master balance as returned by the API, before currency conversion. Because it starts at
        /// 0, any positive deposit fails the limit check in btnDeposit_Clicked until getSHbalance
        /// has succeeded.
        /// </summary>
        double? DebitAccountBalance = 0;
        public RcpUserProfile(SHUsersList User)
        {
            InitializeComponent();
            btnUpdate.Clicked += BtnUpdate_Clicked;
            // These are async void calls, so they run concurrently and may finish in any order.
            LoadUser(User);
            LoadBalance(User.BetterId.ToString());
            getSHbalance();
        }
        public async void getSHbalance()
        {
            // Leaves the label unchanged when there are no RCP tab settings.
            if (globals.RCPTabs == null) return;
            try
            {
                DebitAccountBalance = await globals.api.RcpDebitAccountBalance(globals.RCPTabs.DebitAccountId.ToString());
                lblAvailableBalance.Text = " Master Balance: " + globals.amountLocal(DebitAccountBalance);
            }
            catch {}
        }
        private async void LoadUser(SHUsersList User)
        {
            try
            {
                user = await globals.api.RcpGetUser(User.BetterId.ToString());
                RenderUser();
            }
            catch {}
        }
        private async void LoadBalance(string userId)
        {
            try
            {
                List<double?> balance = await globals.api.RcpUserBalance(userId);
                RenderBalance(balance);
            }
            catch {}
        }
        private void RenderUser()
        {
            lblUsername.Text = user.BetterName;
            IsActive.IsToggled = user.Active==1;
        }
        private void RenderBalance(List<double?> balance)
        {
            // Shows the sum of the first two entries, e.g. [120.5, 30] gives "150.5". If either
            // entry is null, the nullable sum is null and the label becomes empty. A list with
            // fewer than two entries throws, and LoadBalance's catch absorbs that.
            lblBalance.Text = (balance[0] + balance[1]).ToString();
        }
        async void BtnUpdate_Clicked(object sender, EventArgs e)
        {
            if (user == null) return;
            // Convert.ToInt32 maps true to 1 and false to 0, which matches the Active == 1 test in
            // RenderUser.
            user.Active = Convert.ToInt32( IsActive.IsToggled);
            try
            {
                await globals.api.RcpUpdateUser(user.BetterId, user);
            }
            catch (Exception exc)
            {
                await DisplayAlert("User update", exc.Message, "OK");
                // Returning here keeps the success alert from also appearing.
                return;
            }
            await DisplayAlert("User update", "User updated successfully!", "OK");

        }
        /// <summary>
        /// Only updates the label. The same switch also selects the account and the narration in
        /// btnDeposit_Clicked and Deposit.
        /// </summary>
        void IsCreditD_Toggled(object sender, ToggledEventArgs e)
        {
            if (IsCreditD.IsToggled)
            {
                lblIsCreditD.Text = "Credit";
            }
            else
            {
                lblIsCreditD.Text = "Cash";
            }
        }
        void IsCreditW_Toggled(object sender, ToggledEventArgs e)
        {
            if (IsCreditW.IsToggled)
            {
                lblIsCreditW.Text = "Credit";
            }
            else
            {
                lblIsCreditW.Text = "Cash";
            }
        }
        async void btnDeposit_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtDAmount.Text))
            {
                await DisplayAlert("User Hawala Error", "Please enter deposit amount!" , "OK");
                return;
            }
            double amt = 0;
            try
            {
                // Text that isn't a number for the current culture makes the handler return
                // silently, with no alert.
                amt = Convert.ToDouble(txtDAmount.Text);
            }
            catch { return; }
            double conv = Convert.ToDouble(globals.user.CurrencyRate);
            // The local amount is checked against the master balance converted to local units,
            // e.g. balance 100 at rate 3 allows up to 300.
            if (amt > (DebitAccountBalance *conv))
            {
                await DisplayAlert("User Hawala Error", "Account balance exceeds the max limit!", "OK");
                return;
            }
            // Switch on means the debit account; switch off means the cash account.
            int? debAcc = globals.RCPTabs.DebitAccountId;
            if (IsCreditD.IsToggled == false)
            {
                debAcc = globals.RCPTabs.CashAccID;
            }
            bool ret = await Deposit(amt, debAcc);
            string msg = "";
            if (ret)
            {
                msg = "Deposit successful";
                txtDAmount.Text = "";
                // Refreshes both balances so the labels show the posted movement.
                LoadBalance(user.BetterId.ToString());
                getSHbalance();
            }
            else
                msg = "Unknown error";
            await DisplayAlert("User Hawala", msg , "OK");
        }
        async private System.Threading.Tasks.Task<bool> Deposit(double amountLocal, int? debAccID)
        {
            bool result = false;
            // Converts the local amount back to base units, e.g. 300 at rate 3 becomes 100.
            Decimal amt = Convert.ToDecimal(amountLocal) / globals.user.CurrencyRate;
            try
            {
                // The same converted amount goes into both Debit and Credit; only the account and
                // the narration differ by mode.
                HawalaInstruction instr = new HawalaInstruction
                {
                    UserId = user.BetterId,
                    Debit = amt,
                    Credit = amt,
                    HawalaAccountId = debAccID.ToString(),
                    Narration = IsCreditD.IsToggled ? "Credit" : "Deposit"
                };
                result = await globals.api.RcpHawalaPlus(instr);
            }
            catch (Exception) { }
            // False both when the API returns false and when it throws, and the caller shows
            // either case as "Unknown error".
            return result;
        }
        async void btnWithdraw_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtWAmount.Text))
            {
                await DisplayAlert("User Hawala Error", "Please enter withdraw amount!", "OK");
                return;
            }
            double amt = 0;
            try
            {
                amt = Convert.ToDouble(txtWAmount.Text);
            }
            catch { return; }
            // The account is chosen the same way as for deposits, but from IsCreditW.
            int? debAcc = globals.RCPTabs.DebitAccountId;
            if (IsCreditW.IsToggled == false)
            {
                debAcc = globals.RCPTabs.CashAccID;
            }
            bool ret = await Withdraw(amt, debAcc);
            string msg = "";
            if (ret)
            {
                msg = "Withdraw successful";
                txtWAmount.Text = "";
                LoadBalance(user.BetterId.ToString());
                getSHbalance();
            }
            else
                msg = "Unknown error";
            await DisplayAlert("User Hawala", msg, "OK");
        }
        async private System.Threading.Tasks.Task<bool> Withdraw(double amountLocal, int? debAccID)
        {
            bool result = false;
            Decimal amt = Convert.ToDecimal(amountLocal) / globals.user.CurrencyRate;
            try
            {
                HawalaInstruction instr = new HawalaInstruction
                {
                    UserId = user.BetterId,
                    Debit = amt,
                    Credit = amt,
                    HawalaAccountId = debAccID.ToString(),
                    Narration = IsCreditW.IsToggled ? "Credit reduced" : "Withdraw"
                };
                // Sends the withdrawal call, the counterpart of RcpHawalaPlus in Deposit.
                result = await globals.api.RcpHawalaMinus(instr);
            }
            catch (Exception) { }
            return result;
        }
    }
}
