using System.Windows;

namespace ELBELIA.Alta.Messaging
{
    public class TitleBarMessage
    {
        public string Title { get; set; } //Should contain the title string to be set on the title bar
        public bool RequestTitle { get; set; } //Used to request a reply back with the current title.

        private static string
            _lastTitle; //There are static member variables. The first stores the last global title so we can recompute if we change the tail end

        /// <summary>
        /// The postfix is appended to every title sent through SetTitleBar. Null means no postfix
        /// is added.
        /// </summary>
        private static string _titleBarPostfix;

        /// <summary>
        /// Setting the postfix immediately resends the last title with it attached. Before any
        /// title has been set, that message's title is the postfix alone.
        /// </summary>
        public static string TitleBarPostfix
        {
            get => _titleBarPostfix;
            set
            {
                _titleBarPostfix = value;
                SetTitleBar(_lastTitle);
            }
        }

        public TitleBarMessage(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Request form. Title stays null.
        /// </summary>
        public TitleBarMessage()
        {
            RequestTitle = true; //This is a request for the title.
        }

        /// <summary>
        /// Stores the text without the postfix, so repeated postfix changes replace the suffix
        /// instead of stacking. Sends the message on the default messenger and returns it.
        /// </summary>
        public static TitleBarMessage SetTitleBar(string titleBarText)
        {
            var titleWithPostfix = _titleBarPostfix != null ? titleBarText + _titleBarPostfix : titleBarText;
            _lastTitle = titleBarText;

            var result = new TitleBarMessage(titleWithPostfix);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(result);
            return result;
        }
    }
}
