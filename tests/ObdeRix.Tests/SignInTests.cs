/*
 * Checks signing in and out through the login page. A good sign-in opens the main page and sets
 * globals.user, globals.ExchangeId and a session at the exchange, while a bad one leaves the login
 * page with an alert. Remember-me is checked across a relaunch of the app within one session.
 */
using System.Linq;
using Xunit;

namespace ObdeRix.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInClosesLoginAndUsesTheUsersExchange()
        {
            using (var phone = new PhoneSession())
            {
                var screen = phone.SignIn("lcuser", "lc123");

                Assert.StartsWith("--- MainPage ---", screen);
                Assert.Contains("  Lee Cole", screen);
                Assert.Contains("[Home] btnSports", screen);
                // This user's exchange id is "2", and the exchange session records the matching
                // host. The session's device id and key match the app's own.
                Assert.Equal("2", globals.ExchangeId);
                var session = phone.Exchange.Sessions.Single();
                Assert.Equal("live-b.service.example", session.host);
                Assert.Equal(globals.DeviceID, session.deviceId);
                Assert.Equal(session.key, globals.user.PrivateKey);
            }
        }

        [Fact]
        public void WrongPasswordAlertsAndEmptyUsernameDoesNothing()
        {
            using (var phone = new PhoneSession())
            {
                var screen = phone.SignIn("punter", "wrong");

                Assert.Contains("ALERT Login Error: Username or password is invalid. Try again.", phone.Output);
                Assert.StartsWith("--- LoginPage ---", screen);
                Assert.Null(globals.user);

                // An empty username does nothing, and no session is opened at the exchange.
                screen = phone.SignIn("", "punter123");
                Assert.StartsWith("--- LoginPage ---", screen);
                Assert.Empty(phone.Exchange.Sessions);
            }
        }

        [Fact]
        public void RememberMeKeepsTheUsernameForTheNextStart()
        {
            using (var phone = new PhoneSession())
            {
                phone.Do("type txtUsername punter", "type txtPassword punter123");
                // Remember-me may already be on, since every session shares the same static data
                // directory, so it is only toggled when off.
                if (phone.Screen.Contains("isRememberMe: off"))
                    phone.Do("toggle isRememberMe");
                phone.Do("tap btnLogin", "wait 1");

                // A relaunch reads the saved setting, and the username comes back filled in.
                var screen = phone.Launch();
                Assert.Contains("txtUsername: \"punter\"", screen);
                Assert.Contains("isRememberMe: on", screen);

                // Signing in with remember-me off clears the saved username for the next launch.
                phone.Do("type txtPassword punter123", "toggle isRememberMe", "tap btnLogin", "wait 1");
                screen = phone.Launch();
                Assert.Contains("txtUsername: \"\"", screen);
                Assert.Contains("isRememberMe: off", screen);
            }
        }

        [Fact]
        public void LogoutBringsLoginBack()
        {
            using (var phone = new PhoneSession())
            {
                phone.SignIn("punter", "punter123");
                Assert.NotNull(globals.user);

                var screen = phone.Do("tap btnMenu", "tap btnLogout");

                Assert.StartsWith("--- LoginPage ---", screen);
                // Logout clears the signed-in user.
                Assert.Null(globals.user);
            }
        }
    }
}
