/*
 * Reports a change of the active harvest button, giving the names of the previous and the current
 * buttons.
 */
namespace ELBELIA.Plugins.Services
{
    public class HarvestScreenChangedEventArgs
    {
        #region Fields

        private readonly HarvestButton _current;
        private readonly HarvestButton _previous;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Either argument may be null.
        /// </summary>
        public HarvestScreenChangedEventArgs(HarvestButton previous, HarvestButton current)
        {
            _previous = previous;
            _current = current;
        }

        #endregion Constructors

        #region Properties

        public string OldValue
        {
            get
            {
                // Yields null when no previous button was given; NewValue likewise yields null
                // when no current button was given.
                return _previous != null
                    ? _previous.Name
                    : null;
            }
        }

        public string NewValue
        {
            get
            {
                return _current != null
                    ? _current.Name
                    : null;
            }
        }

        #endregion Properties
    }
}
