/*
 * Code-behind for a license-entry lightbox that launches hyperlinks as external processes and
 * steers keyboard focus across a serial box and two unlock code boxes. Loading focuses the serial
 * box, and each unlock box's text-change handler moves focus to the next field still missing input
 * once its own box holds four characters.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Navigation;
using System.Windows;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for LicenseLightbox.xaml
    /// </summary>
    public partial class LicenseLightbox : UserControl, IView
    {
        public LicenseLightbox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Acts only when the sender is a Hyperlink with a NavigateUri, passing the URI's string
        /// form to Process.Start; any other sender is left unhandled.
        /// </summary>
        void HandleNavigateRequest(object sender, RequestNavigateEventArgs e)
        {
            var hyperlink = sender as Hyperlink;

            if (hyperlink != null && hyperlink.NavigateUri != null)
            {
                Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.ToString()));
                // Marking the event handled stops it from routing further once the link has been
                // started.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks run in order and the first gap gets focus: a blank second code, then a second
        /// code not exactly four characters long, whose text is selected so typing replaces it,
        /// then a blank serial.
        /// </summary>
        void OnUnlockCodeTextChange(object sender, TextChangedEventArgs e)
        {
            if (UnlockCode1.Text != null && UnlockCode1.Text.Length == 4)
            {
                if ( string.IsNullOrWhiteSpace(UnlockCode2.Text) )
                {
                    UnlockCode2.Focus();
                    return;
                }

                if (UnlockCode2.Text != null && UnlockCode2.Text.Length != 4)
                {
                    UnlockCode2.Focus();
                    UnlockCode2.SelectAll();
                    return;
                }

                if (string.IsNullOrWhiteSpace(SerialTextBox.Text))
                {
                    SerialTextBox.Focus();
                    return;
                }

                // Reaching here means the second code is non-blank and exactly four characters
                // long, so for "ABCD" the caret goes to index 3, before its last character.
                if (!String.IsNullOrEmpty(UnlockCode2.Text))
                {
                    UnlockCode2.CaretIndex = UnlockCode2.Text.Length - 1;
                }
            }
        }

        /// <summary>
        /// Mirrors the first handler with fewer checks: the first code's length isn't tested and no
        /// caret is moved, so only blank fields get focus.
        /// </summary>
        void OnUnlockCode2TextChange(object sender, TextChangedEventArgs e)
        {
            if (UnlockCode2.Text != null && UnlockCode2.Text.Length == 4)
            {
                // if we don't have something in the unlock1
                if ( string.IsNullOrWhiteSpace(UnlockCode1.Text) )
                {
                    UnlockCode1.Focus();
                    return;
                }

                if ( string.IsNullOrWhiteSpace( SerialTextBox.Text ) )
                {
                    SerialTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Puts focus on the serial box first when the control loads.
        /// </summary>
        void OnLoad(object sender, RoutedEventArgs e)
        {
            SerialTextBox.Focus();
        }
    }
}
