/*
 * Plays live RTMP feeds through LibVLCSharp: each feed button sets a stream address from a channel
 * path and globals.user.BetterName, and Play tears down the current player before creating a fresh
 * LibVLC and MediaPlayer for the myvideo view. Stop detaches and disposes them in the background;
 * it runs when the page disappears and on each half-second timer tick while globals.Isapponsleep
 * is true. timerRound ties each timer to one appearance. Button_Clicked_4 closes the page by
 * popping the modal stack.
 */
using LibVLCSharp.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;

namespace ObdeRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class vedioplaying : ContentPage
    {
      
        /// <summary>
        /// Belongs to the current player; replaced by Play and handed to Stop for disposal.
        /// </summary>
        LibVLC _libvlc;
        string streamlink;
        /// <summary>
        /// Incremented on each disappearance and compared with the value the timer captured in
        /// OnAppearing.
        /// </summary>
        int timerRound = 0;
        public vedioplaying()
        {
            InitializeComponent();
            
            // Loads the native LibVLC libraries before Play creates any LibVLC instance.
            LibVLCSharp.Shared.Core.Initialize(null);
        }
        /// <summary>
        /// Returning true keeps the timer firing every 0.5 s while the page is shown; each tick stops
        /// playback while globals.Isapponsleep is true.
        /// </summary>
        private bool ontick()
        {
            if (globals.Isapponsleep == true)
            {
                Stop();
                return true;
            }
            else
            {
                return true;
            }
        }
        protected override void OnDisappearing()
        {
            Stop();
            // The running timer's captured round is now stale, so its next tick returns false and
            // the timer stops.
            timerRound++;
        }

        protected override void OnAppearing()
        {
            // Each appearance starts one timer; the next disappearance ends it.
            var round = timerRound;
            // The && short-circuits, so a stale timer returns false without calling ontick.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () => round == timerRound && ontick());
        }
        #region new vedio play

        public void Play()
        {
             // The previous player and LibVLC are released first, so switching feeds replaces the
             // player instead of adding one.
             Stop();
            _libvlc = new LibVLC(new string[] { });
            var media = new Media(_libvlc, streamlink, FromType.FromLocation);
           var mediaplayer = new MediaPlayer(_libvlc);
            myvideo.MediaPlayer = mediaplayer;
            myvideo.MediaPlayer.Play(media);
            media.Dispose();
        }

        public void Stop()
        {
            // The player is detached from the view before disposal, which runs on a thread-pool
            // task so the UI thread does not wait on it; its LibVLC goes with it.
            var oldplayer = myvideo.MediaPlayer;
            var oldlibvlc = _libvlc;
            // Clearing the fields before disposal means a Play right after builds new objects
            // rather than touching ones being disposed.
            myvideo.MediaPlayer = null;
            _libvlc = null;

            var _ = Task.Run(() =>
            {
                // The ?. makes this a no-op on the first Stop, when no player or LibVLC exists
                // yet.
                oldplayer?.Dispose();
                oldlibvlc?.Dispose();
            });
        }


        #endregion

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Each feed button differs only in the channel path; the query reads
            // globals.user.BetterName, so a user must be signed in before this page is used.
            streamlink = "rtmp://s1.videofeed.example/v/c1.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_2(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/c3.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }
        void Button_Clicked_1(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/c2.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_3(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/r1.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_4(System.Object sender, System.EventArgs e)
        {
            // Not awaited; OnDisappearing stops playback when the page is popped.
            Navigation.PopModalAsync();
        }

        void Button_Clicked_5(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/r2.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_6(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/s1.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_7(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/s2.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_8(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/t1.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }

        void Button_Clicked_9(System.Object sender, System.EventArgs e)
        {
            streamlink = "rtmp://s1.videofeed.example/v/t2.stream?user=" + globals.user.BetterName + "&p=mobile";
            Play();
        }
    }
}
