/*
 * Modal page offering four channel buttons and a Back button. They are laid out in one row for
 * landscape, or in the middle of three rows for portrait. The buttons are rebuilt whenever the
 * allocated size actually changes, and each channel button passes its ClassId to PlayVideo, which
 * selects the matching RTSP stream address.
 */
using LibVLCSharp.Shared;
using LibVLCSharp.Forms.Shared;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdeRix.ModalPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class testPage : ContentPage
    {
        /// <summary>
        /// Stream addresses are built when the page is constructed, so globals.user must already be
        /// set by then. BetterName is inserted as-is into the query string.
        /// </summary>
        readonly string ch01 = "rtsp://media.example:1935/v/c1.stream?user=" + globals.user.BetterName + "&p=mobile";
        readonly string ch02 = "rtsp://media.example:1935/v/c2.stream?user=" + globals.user.BetterName + "&p=mobile";
        readonly string ch03 = "rtsp://media.example:1935/v/c3.stream?user=" + globals.user.BetterName + "&p=mobile";
        readonly string ch04 = "rtsp://media.example:1935/v/c4.stream?user=" + globals.user.BetterName + "&p=mobile";

        public testPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var button = (sender as Button);

            // ClassId carries the channel number set in ParepareChannelButtons.
            string ChannelId = button.ClassId;

            PlayVideo(ChannelId);
        }

        private async void PlayVideo(string ChannelId)
        {
            // Only "1" to "4" select a stream, and a null or any other id selects nothing.
            if (ChannelId != null)
            {

                switch (ChannelId)
                {                    
                    case "1":
                        string final = ch01;
                        break;

                    case "2":
                        string final2 = ch02;
                        break;

                    case "3":
                        string final3 = ch03;
                        break;

                    case "4":
                        string final4 = ch04;
                        break;

                    default:
                        break;
                }
                
            }
        }

        protected override void OnAppearing()
        {
        }

        /// <summary>
        /// Back closes this page with PopModalAsync, so the page must have been pushed modally.
        /// </summary>
        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Last allocated size, kept so the layout is rebuilt only on a real change, since
        /// OnSizeAllocated can be called repeatedly with the same size.
        /// </summary>
        double width = 0;
        double height = 0;
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                // An 800x400 size selects landscape and 400x800 selects portrait. A square size
                // such as 400x400 matches neither, so the existing buttons stay.
                if (this.width > this.height)
                {
                    RenderLandscape();
                }
                else if (this.height > this.width)
                {
                    RenderPortrait();
                }
            }
        }

        void RenderPortrait()
        {
            // Children are cleared first because ParepareChannelButtons creates new buttons on
            // every call, and without this each rotation would stack another set.
            gridButtons.Children.Clear();
            gridButtons.RowDefinitions.Clear();

            // Three equal star rows with the buttons in the middle one leave equal empty space
            // above and below.
            gridButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            ParepareChannelButtons(1);
        }

        void RenderLandscape()
        {
            gridButtons.Children.Clear();
            gridButtons.RowDefinitions.Clear();

            gridButtons.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            ParepareChannelButtons(0);
        }

        /// <summary>
        /// Creates five new buttons and places them in columns 0 to 4 of the given row.
        /// </summary>
        private void ParepareChannelButtons(int row)
        {
            Button btnCh01 = new Button { Text = "Ch 1" };
            btnCh01.ClassId = "1";
            btnCh01.BackgroundColor = Color.CadetBlue;
            btnCh01.TextColor = Color.White;
            btnCh01.Clicked += Button_Clicked;

            Button btnCh02 = new Button { Text = "Ch 2" };
            btnCh02.ClassId = "2";
            btnCh02.BackgroundColor = Color.CadetBlue;
            btnCh02.TextColor = Color.White;
            btnCh02.Clicked += Button_Clicked;

            Button btnCh03 = new Button { Text = "Ch 3" };
            btnCh03.ClassId = "3";
            btnCh03.BackgroundColor = Color.CadetBlue;
            btnCh03.TextColor = Color.White;
            btnCh03.Clicked += Button_Clicked;

            Button btnCh04 = new Button { Text = "Ch 4" };
            btnCh04.ClassId = "4";
            btnCh04.BackgroundColor = Color.CadetBlue;
            btnCh04.TextColor = Color.White;
            btnCh04.Clicked += Button_Clicked;

            Button btnDone = new Button { Text = "Back" };
            btnDone.BackgroundColor = Color.Red;
            btnDone.TextColor = Color.White;
            btnDone.Clicked += Button_Clicked_1;

            gridButtons.Children.Add(btnCh01, 0, row);
            gridButtons.Children.Add(btnCh02, 1, row);
            gridButtons.Children.Add(btnCh03, 2, row);
            gridButtons.Children.Add(btnCh04, 3, row);
            gridButtons.Children.Add(btnDone, 4, row);
        }
    }
}
