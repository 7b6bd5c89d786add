// Stand-in for the sound device: SoundManager keeps the volumes and plays nothing.
using System;

namespace Client.MirSounds
{
    public enum SoundList
    {
        None,
        ButtonA,
    }

    public static class SoundManager
    {
        /// <summary>The playing music, or null.</summary>
        public static MusicStandIn Music;

        /// <summary>
        /// The music volume on the device's scale, -3000 (silent) to 0 (full), kept in
        /// Settings.MusicVolume as 0 to 100.
        /// </summary>
        public static int MusicVol
        {
            get { return Settings.MusicVolume * 30 - 3000; }
            set { Settings.MusicVolume = (byte)((Math.Max(-3000, Math.Min(0, value)) + 3000) / 30); }
        }

        public static void PlaySound(SoundList sound)
        {
        }

        public static void PlayMusic()
        {
            Music = new MusicStandIn();
            Music.SetVolume(MusicVol);
        }
    }

    /// <summary>Stands in for a playing track: it keeps the volume it is given and prints it.</summary>
    public sealed class MusicStandIn
    {
        public int Volume { get; private set; }

        public void SetVolume(int volume)
        {
            Volume = volume;
            Console.WriteLine("Music volume: " + volume);
        }
    }
}
