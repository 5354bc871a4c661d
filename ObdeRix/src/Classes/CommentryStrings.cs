/*
 * Maps ball-by-ball commentary texts to audio file names and plays the matching sound through the
 * shared SimpleAudioPlayer instance. The constructor fills the dictionary once. GetCorrectString
 * only translates, while PlayCommentry translates and plays but skips a key equal to the last one
 * it played, so a repeated commentary state does not replay its sound.
 */
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;

namespace ObdeRix.Classes
{
    public class CommentryStrings
    {
        Dictionary<string, string> commentryStringsDict = new Dictionary<string, string>();
        public CommentryStrings()
        {
            commentryStringsDict.Add("Ball Chaloo!!", "ballrunning.wav");
            commentryStringsDict.Add("No Run", "norun.wav");
            commentryStringsDict.Add("Single", "1run.wav");
            commentryStringsDict.Add("Double", "2run.wav");
            commentryStringsDict.Add("3 Runs", "3run.wav");
            commentryStringsDict.Add("Four", "4run.wav");
            commentryStringsDict.Add("Six", "New6Run.wav");
            commentryStringsDict.Add("Wide", "wide.wav");
            commentryStringsDict.Add("Out", "wicket.wav");
            commentryStringsDict.Add("No Ball", "noball.wav");
            commentryStringsDict.Add("Not Out", "notout.wav");
            commentryStringsDict.Add("Wide + Four", "4+Wide.wav");
            commentryStringsDict.Add("Review", "Review.wav");
            commentryStringsDict.Add("Match Delay", "MatchDelay.wav");
            commentryStringsDict.Add("Sorry", "Sorry.wav");
            commentryStringsDict.Add("Third Empire", "3rdEmpire.wav");
            commentryStringsDict.Add("Rain", "BadWeather.wav");
        }

        /// <summary>
        /// Null or empty input is returned as given, a known text yields its file name, and any
        /// unknown text yields an empty string.
        /// </summary>
        public string GetCorrectString(string oldValue)
        {
            if (String.IsNullOrEmpty(oldValue))
                return oldValue;
            if (commentryStringsDict.ContainsKey(oldValue))
                return commentryStringsDict[oldValue];

            return String.Empty;
        }

        /// <summary>
        /// Last known key passed to PlayCommentry, kept across calls to suppress repeats.
        /// </summary>
        string _lastString;

        public void PlayCommentry(string commentryAudioFileKey)
        {
            // Unknown keys are ignored entirely, and a null key throws from ContainsKey.
            if (commentryStringsDict.ContainsKey(commentryAudioFileKey))
            {
                if (_lastString != commentryAudioFileKey)
                {
                    var commentryAudioFile = commentryStringsDict[commentryAudioFileKey];
                    if (!String.IsNullOrEmpty(commentryAudioFile))
                    {
                        var player = CrossSimpleAudioPlayer.Current;
                        player.Load(commentryAudioFile);
                        player.Play();
                    }
                }
                // Set only for known keys, so unknown text in between does not reset it: "Four",
                // "xyz", "Four" plays the sound once.
                _lastString = commentryAudioFileKey;
            }
        }


    }
}
