// Stand-in for the LibVLCSharp.Forms package (not served by any registry here): only the members
// the app calls. The view holds the real LibVLCSharp MediaPlayer, which plays on the machine's
// libvlc; there is no screen to draw on, so no renderer is set up.
using LibVLCSharp.Shared;
using Xamarin.Forms;

namespace LibVLCSharp.Forms.Shared
{
    public class MediaPlayerElement : View
    {
        public MediaPlayer MediaPlayer { get; set; }
    }

    public static class LibVLCSharpFormsRenderer
    {
        public static void Init()
        {
        }
    }
}
