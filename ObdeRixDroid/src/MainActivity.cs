/*
 * Android launcher activity that starts the LibVLCSharp renderer and Xamarin.Forms, keeps the
 * screen awake, stores a device identifier in globals and then loads the Forms App. CheckDubai
 * separately sets a global flag from a network country lookup.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using LibVLCSharp.Forms.Shared;

using Android.Provider;
using Android.Views;
using Android.Content.Res;

namespace ObdeRix.Droid
{
	/// <summary>
	/// Listing orientation and screen-size changes keeps rotation from recreating the activity, so
	/// OnCreate does not run again.
	/// </summary>
	[Activity(
		Label = "ObdeRix",
		Icon = "@drawable/icon",
		MainLauncher = true,
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : FormsApplicationActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            LibVLCSharpFormsRenderer.Init();

            Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);//keepscreenon

            Forms.Init(this, bundle);

            // Runs before LoadApplication so globals.DeviceID is already filled when App is
            // constructed.
            getDeviceInfo();
			LoadApplication(new App());
		}

        public void CheckDubai()
        {
            try
            {
                string country = new System.Net.WebClient().DownloadString("https://get.geojs.io/v1/ip/country");
                // Strips tabs and line breaks so a reply like "AE\n" still equals "AE"; any
                // failure leaves IsDubai unchanged.
                country = System.Text.RegularExpressions.Regex.Replace(country, @"\t|\n|\r", "");
                country = country.Trim();
                if (country == "AE")
                {
                    globals.IsDubai = true;
                }
            }
            catch (Exception) { }
        }

        private void getDeviceInfo() {

			try {
				// Joins id and model with one space; only Java exceptions are caught, leaving
				// DeviceID unset.
				globals.DeviceID = string.Format("{0} {1}", Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, Plugin.DeviceInfo.CrossDeviceInfo.Current.Model);
			}
			catch (Java.Lang.Exception) {
			}
        }


	}
}
