/*
 * Checks the RCP pages open to a reseller: the user list, a user's profile with its active switch,
 * and deposits and withdrawals from cash or credit. Results are checked in two places, the printed
 * screen and the exchange's own records. Alerts are read from the console output that PhoneSession
 * keeps. The seeded reseller shows a master balance of 1,000,000, and Sam Sub a balance of 15,000.
 */
using Xunit;

namespace ObdeRix.Tests
{
    public class RcpTests
    {
        /// <summary>
        /// Signs in as the reseller, opens the RCP user list and the given user's profile, then
        /// waits for it to load.
        /// </summary>
        static string OpenProfile(PhoneSession phone, int user)
        {
            phone.SignIn("reseller", "resell123");
            phone.Do("tap btnRcp", "pick listUsers " + user);
            return phone.Do("wait 1");
        }

        [Fact]
        public void RcpSignInOpensUsersOnlyForAnRcpUserWithTabs()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("book", "book123");
                // A book account is refused: the RcpLogin page stays and an alert is printed.
                Assert.StartsWith("--- RcpLogin ---", phone.Do("tap btnRcp"));
                Assert.Contains("ALERT RCP Login: RCP not allowed. Contact support.", phone.Output);

                phone.Do("back", "tap btnMenu", "tap btnLogout");
                phone.SignIn("reseller", "resell123");
                Assert.StartsWith("--- RcpUsers ---", phone.Do("tap btnRcp"));
                // The reseller's RCP sign-in records this device's id at the exchange.
                Assert.Contains(globals.DeviceID, phone.Exchange.State.rcpDevices);
            }
        }

        [Fact]
        public void UsersAreListedRefreshedAndOpened()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("reseller", "resell123");
                phone.Do("tap btnRcp");
                Assert.Equal(new[] { "  [0] Pat Punter", "  [1] Sam Sub", "  [2] Tia Sub" }, phone.Lines("listUsers:"));

                lock (phone.Exchange.Gate)
                    phone.Exchange.User("tia").name = "Tia Renamed";
                // btnUsers reloads the list, so the rename made on the exchange shows.
                phone.Do("tap btnUsers");
                Assert.Equal("  [2] Tia Renamed", phone.Lines("listUsers:")[2]);

                Assert.StartsWith("--- RcpUserProfile ---", phone.Do("pick listUsers 2"));
            }
        }

        [Fact]
        public void ProfileShowsTheUserAndSavesActive()
        {
            using (var phone = new PhoneSession())
            {
                OpenProfile(phone, 1);
                Assert.Equal(new[] { "Sam Sub", "  Balance: ", "15000", "  Active: ", "IsActive: on", "[Update] btnUpdate", " Master Balance: 1,000,000" },
                    phone.Lines("  User: ", "Deposit: "));

                // Switching IsActive off and saving sets the user inactive on the exchange.
                phone.Do("toggle IsActive", "tap btnUpdate");
                Assert.Contains("ALERT User update: User updated successfully!", phone.Output);
                Assert.Equal(0, phone.Exchange.User("sam").active);

                phone.Do("back");
                // With the network cut, opening a profile and saving must fail without the app
                // crashing.
                phone.Network(false);
                phone.Do("pick listUsers 2", "wait 1", "tap btnUpdate");
                phone.Network(true);
                Assert.DoesNotContain("CRASH", phone.Output);
            }
        }

        [Fact]
        public void DepositFromCashOrCredit()
        {
            using (var phone = new PhoneSession())
            {
                OpenProfile(phone, 1);
                phone.Do("tap btnDeposit");
                Assert.Contains("ALERT User Hawala Error: Please enter deposit amount!", phone.Output);
                // A non-numeric amount must not crash the app.
                phone.Do("type txtDAmount abc", "tap btnDeposit");
                Assert.DoesNotContain("CRASH", phone.Output);

                // A cash deposit of 1,000 lifts the balance from 15,000 to 16,000. The user's cash
                // becomes 6,000 and the cashbox user's cash 299,000.
                phone.Do("type txtDAmount 1000", "tap btnDeposit", "wait 1");
                Assert.Contains("ALERT User Hawala: Deposit successful", phone.Output);
                Assert.Equal("16000", phone.Lines("  Balance: ")[0]);
                Assert.Equal(6000, phone.Exchange.User("sam").cash);
                Assert.Equal(299000, phone.Exchange.User("cashbox").cash);

                // A credit deposit of 2,000 comes from the master: the balance becomes 18,000, the
                // master 998,000 and the user's credit 12,000.
                phone.Do("toggle IsCreditD", "type txtDAmount 2000", "tap btnDeposit", "wait 1");
                Assert.Equal(new[] { "18000" }, phone.Lines("  Balance: ", "  Active"));
                Assert.Contains(" Master Balance: 998,000", phone.Screen);
                Assert.Equal(12000, phone.Exchange.User("sam").credit);

                // A deposit this large is refused, and the master's cash stays at 998,000.
                phone.Do("type txtDAmount 2000000", "tap btnDeposit");
                Assert.Contains("ALERT User Hawala Error: Account balance exceeds the max limit!", phone.Output);
                Assert.Equal(998000, phone.Exchange.User("master").cash);
            }
        }

        [Fact]
        public void WithdrawBackToCashOrCredit()
        {
            using (var phone = new PhoneSession())
            {
                OpenProfile(phone, 1);
                phone.Do("tap btnWithdraw");
                Assert.Contains("ALERT User Hawala Error: Please enter withdraw amount!", phone.Output);

                // A credit withdrawal of 4,000 gives a balance of 15,000 − 4,000 = 11,000, and the
                // master goes up to 1,004,000.
                phone.Do("toggle IsCreditW", "type txtWAmount 4000", "tap btnWithdraw", "wait 1");
                Assert.Contains("ALERT User Hawala: Withdraw successful", phone.Output);
                Assert.Equal(new[] { "11000" }, phone.Lines("  Balance: ", "  Active"));
                Assert.Contains(" Master Balance: 1,004,000", phone.Screen);

                // A cash withdrawal of 9,000 fails with an unknown error, and the user's cash
                // stays at 5,000.
                phone.Do("toggle IsCreditW", "type txtWAmount 9000", "tap btnWithdraw");
                Assert.Contains("ALERT User Hawala: Unknown error", phone.Output);
                Assert.Equal(5000, phone.Exchange.User("sam").cash);
            }
        }
    }
}
