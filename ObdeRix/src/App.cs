/*
 * Xamarin.Forms application root that shows a MainPage inside a NavigationPage and keeps a shared
 * flag telling whether the app is asleep.
 */
using Xamarin.Forms;

namespace ObdeRix
{
	public class App : Application 
    {
        
        public App() 
        {
            globals.mainPage = new MainPage();
            MainPage = new NavigationPage(globals.mainPage) { BackgroundColor = Color.White };
        }

        public void ShowLogin() 
        {
            // Replaces the root with a new MainPage that is neither stored in globals.mainPage nor
            // given the white background.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart() 
        {
            
        }

        protected override void OnSleep() 
        {
            globals.Isapponsleep = true;
        }

        protected override void OnResume() 
        {
            globals.Isapponsleep = false;
        }
	}
}
