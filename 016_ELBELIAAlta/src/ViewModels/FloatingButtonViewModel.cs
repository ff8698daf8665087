/*
 * Sizes a floating button from the countdown cycle settings and turns Return key releases into a
 * messenger notification. The constructor checks all four dependencies, resolves the cycle state
 * machine through the locator, subscribes to settings changes and then calls Update once, so the
 * bound view starts with sizes taken from current settings. Update reads CountdownCycleData and
 * writes Height, Width and FontSize, and each setter raises PropertyChanged for the view. Every
 * later CountdownCycleDataChanged event runs Update again.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using JS.Common.Logging;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta.ViewModels
{
    public class FloatingButtonViewModel : ViewModelBase
    {
        private int _fontsize;
        private int _height;
        private ICommand _previewKeyUpCommand;
        private int _width;

        /// <summary>
        /// Resolved from the kernel with the MelbevoViewContext.Harvest context and also exposed
        /// through CycleMachine for binding.
        /// </summary>
        private readonly CycleButtonStateMachine _cycleButtonStateMachine;
        private readonly ILogger _logger;
        private readonly ISettings _settings;

        public FloatingButtonViewModel(IPluginHost pluginHost, ISettings settings, IViewModelLocator locator, ILogger logger)
        {
            // Each argument is checked before any is used, so a null throws ArgumentNullException
            // naming that parameter before anything is subscribed.
            if (pluginHost == null)
            {
                throw new ArgumentNullException(nameof(pluginHost));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (locator == null)
            {
                throw new ArgumentNullException(nameof(locator));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _settings = settings;
            _cycleButtonStateMachine = locator.GetFromKernel<CycleButtonStateMachine>(MelbevoViewContext.Harvest);
            _logger = logger;
            // The subscription is made before the first Update, so any settings change after
            // construction re-sizes the button through WhenSettingsChange.
            _settings.CountdownCycleDataChanged += WhenSettingsChange;

            CycleMachine = _cycleButtonStateMachine;
            // Without this call the properties would stay 0 until the first settings change.
            Update();
        }

        public CycleButtonStateMachine CycleMachine { get; set; }

        [Localizable(false)]
        public int FontSize
        {
            get { return _fontsize; }
            set
            {
                // The setter raises PropertyChanged on every assignment, even when the value is
                // the same.
                _fontsize = value;
                RaisePropertyChanged("FontSize");
            }
        }

        /// <summary>
        ///     Gets or sets the height.
        /// </summary>
        /// <value>
        ///     The height.
        /// </value>
        [Localizable(false)]
        public int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public ICommand PreviewKeyUpCommand
        {
            // The command is created on first read and cached, so the view always binds to the
            // same instance.
            get { return _previewKeyUpCommand ?? (_previewKeyUpCommand = new RelayCommand<KeyEventArgs>(OnPreviewKeyUp)); }
        }

        /// <summary>
        ///     Gets or sets the width.
        /// </summary>
        /// <value>
        ///     The width.
        /// </value>
        [Localizable(false)]
        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        ///     Gets or sets the collection mode.
        /// </summary>
        /// <value>
        ///     The collection mode.
        /// </value>
        protected CollectionMode CollectionMode { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is twin.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is twin; otherwise, <c>false</c>.
        /// </value>
        protected bool IsTwin { get; set; }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true (the call from Dispose), Cleanup runs; with false nothing is
        /// done.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Only Return triggers anything: an empty-content NotificationMessage with the
        /// notification "EnterPressed" goes through the default messenger with no token. Any other
        /// key is ignored.
        /// </summary>
        private void OnPreviewKeyUp(KeyEventArgs obj)
        {
            if (obj.Key == Key.Return || obj.Key == Key.Return)
            {
                Messenger.Default.Send(new NotificationMessage<string>(string.Empty, "EnterPressed"));
            }
        }

        /// <summary>
        /// Picks the size from FloatingSize: Medium gives 200 by 200 with font 52. A fixed style
        /// first sets the font to 40, but the Small, Medium and Large cases overwrite it, so 40
        /// survives only in the default case. In the default case with a non-fixed style, FontSize
        /// keeps its previous value, which is 0 on the first call.
        /// </summary>
        private void Update()
        {
            var countdownCycleData = _settings.CountdownCycleData;
            if (countdownCycleData.IsFixedStyle)
            {
                FontSize = 40;
            }

            switch (countdownCycleData.FloatingSize)
            {
                case ButtonSize.Small:
                    // The chained assignment sets Width first, then Height, to the same value, so
                    // the button is square and two change notifications are raised.
                    Height = Width = 120;
                    FontSize = 34;
                    break;
                case ButtonSize.Medium:
                    Height = Width = 200;
                    FontSize = 52;
                    break;
                case ButtonSize.Large:
                    Height = Width = 250;
                    FontSize = 90;
                    break;
                default:
                    Height = Width = 150;
                    break;
            }
        }

        /// <summary>
        /// Sender and arguments are ignored; Update re-reads the whole CountdownCycleData from
        /// settings.
        /// </summary>
        private void WhenSettingsChange(object sender, EventArgs e)
        {
            Update();
        }
    }
}
