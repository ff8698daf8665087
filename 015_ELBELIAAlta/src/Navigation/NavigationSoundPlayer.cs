namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Plays the navigator's cues through <see cref="NavSounds"/>, so NavSounds.Disable silences it
    /// as well.
    /// </summary>
    public class NavigationSoundPlayer
    {
        public virtual void Play(NavSounds.Sound sound)
        {
            NavSounds.Play(sound);
        }
    }
}
