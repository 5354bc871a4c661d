// Stand-in for the Plugin.SimpleAudioPlayer package (not served by any registry here): only the
// members the app calls. Load finds the named sound in the app's Assets folder, copied beside the
// program; the speaker is a device, so Play prints the file it would play.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(string fileName);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        static readonly ISimpleAudioPlayer current = new SimpleAudioPlayer();

        public static ISimpleAudioPlayer Current => current;
    }

    class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        string loaded;

        public bool Load(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            loaded = File.Exists(path) ? fileName : null;
            return loaded != null;
        }

        public void Play()
        {
            if (loaded != null)
                Console.WriteLine("SOUND " + loaded);
        }
    }
}
