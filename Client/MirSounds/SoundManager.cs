namespace Client.MirSounds
{
    public enum SoundList
    {
        None,
        ButtonA,
    }

    /// <summary>The sound device's stand-in: it keeps the volumes and plays nothing.</summary>
    public static class SoundManager
    {
        public static void PlaySound(SoundList sound)
        {
        }
    }
}
