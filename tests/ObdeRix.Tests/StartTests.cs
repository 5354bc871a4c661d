/*
 * Launches the app through Phone and checks the rendered screen text. Login shows first, above
 * MainPage at the root of the navigation stack; going back reveals MainPage, and tapping Login
 * reopens the login page.
 */
using System.IO;
using System.Runtime.InteropServices;
using Android;
using ObdeRix;
using Xunit;

namespace ObdeRix.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherStartsMainActivityWithLoginOnTop()
        {
            var screen = Phone.Launch();

            Assert.StartsWith("--- LoginPage ---", screen);
            Assert.Contains("txtUsername: \"", screen);
            Assert.Contains("isRememberMe: ", screen);
            Assert.Contains("[Login] btnLogin", screen);
            Assert.IsType<MainPage>(Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack[0]);
            // The expected ID is the trimmed contents of /etc/machine-id, a space, then the OS
            // description, so this assertion needs that file to be readable.
            Assert.Equal(File.ReadAllText("/etc/machine-id").Trim() + " " + RuntimeInformation.OSDescription, globals.DeviceID);

            // Back pops LoginPage and exposes the MainPage underneath it.
            screen = Phone.Do("back");
            Assert.StartsWith("--- MainPage ---", screen);
            Assert.Contains("[Login] btnShowLogin", screen);
            Assert.StartsWith("--- LoginPage ---", Phone.Do("tap Login"));
        }
    }
}
