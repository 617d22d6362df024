// Stand-in for Plugin.SimpleAudioPlayer (a device's speaker that cannot be had here): it keeps the
// loaded sound, and counts and prints each play.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);

        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerStandIn();
    }

    public class SimpleAudioPlayerStandIn : ISimpleAudioPlayer
    {
        byte[] _sound;

        public int PlayCount { get; private set; }

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                return false;
            }

            using (var copy = new MemoryStream())
            {
                audioStream.CopyTo(copy);
                _sound = copy.ToArray();
            }

            return true;
        }

        /// <summary>
        /// This stub makes no sound, unlike the plugin, which plays the loaded audio; it only
        /// counts and prints each play.
        /// </summary>
        public void Play()
        {
            if (_sound == null)
            {
                return;
            }

            PlayCount++;
            Console.WriteLine($"Audio: play ({_sound.Length} bytes), play #{PlayCount}");
        }
    }
}
