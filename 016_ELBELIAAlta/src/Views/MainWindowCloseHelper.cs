using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Runs a window's clean-up when it closes: the first close is held back until the clean-up has
    /// finished, then the window is closed again.
    /// </summary>
    internal sealed class MainWindowCloseHelper
    {
        private readonly Func<Task> _clean;
        private readonly Window _window;
        private bool _cleaned;

        public MainWindowCloseHelper(Window window, Func<Task> clean)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _clean = clean ?? throw new ArgumentNullException(nameof(clean));
            _window.Closing += WhenClosing;
        }

        private async void WhenClosing(object? sender, CancelEventArgs e)
        {
            if (_cleaned) return;

            e.Cancel = true;
            _cleaned = true;
            try
            {
                await _clean();
            }
            finally
            {
                _window.Closing -= WhenClosing;
                await _window.Dispatcher.BeginInvoke(_window.Close);
            }
        }
    }
}
