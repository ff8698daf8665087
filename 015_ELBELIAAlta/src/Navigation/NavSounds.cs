/*
 * Plays a system sound for a navigation event unless Disable is set. Forward and Backward share
 * the same beep, and any other enum value falls back to that beep too. End blocks the calling
 * thread by sleeping after each of its three chimes.
 */
using System.Threading;
using System.Media;


namespace ELBELIA.Alta.Navigation
{
    public static class NavSounds
    {
        public enum Sound
        {
            Forward,
            Backward,
            ChangeDirection,
            End
        }

        /// <summary>
        /// Static and global: setting this to true silences every later call to Play, from any
        /// caller, until it is reset.
        /// </summary>
        public static bool Disable { get; set; }

        public static void Play(Sound sound)
        {
            if (Disable)
            {
                return;
            }

            switch (sound)
            {
                case Sound.Forward:
                case Sound.Backward:
                    PlayForward();
                    break;
                case Sound.ChangeDirection:
                    PlayChangeDirection();
                    break;
                case Sound.End:
                    PlayEnd();
                    break;
                default:
                    PlayForward();
                    break;
            }
        }

        private static void PlayForward()
        {
            SystemSounds.Beep.Play();
        }

        private static void PlayChangeDirection()
        {
            SystemSounds.Exclamation.Play();
        }

        private static void PlayEnd()
        {
            // Each of the three chimes is followed by a 150 ms sleep, so this holds the caller for
            // about 450 ms.
            for (int i = 0; i < 3; i++)
            {
                SystemSounds.Exclamation.Play();
                Thread.Sleep(150);
            }
        }
    }
}
