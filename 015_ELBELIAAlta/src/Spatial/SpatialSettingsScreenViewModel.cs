using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// The program's settings screen: settings reset to their stored values when shown and saved
    /// together on Ok, after which listeners are told.
    /// </summary>
    public abstract class SpatialSettingsViewModel<TMessage> : ScreenViewModel<TMessage>, ISpatialSettingsViewModel, IScreenChangeMessageDefaultProvider
        where TMessage : class, IScreenChangeMessage
    {
        private readonly List<SpatialSetting> _settings = new();

        protected SpatialSettingsViewModel(IAsyncDispatcher dispatcher, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        protected IAsyncDispatcher Dispatcher { get; }

        public abstract string Header { get; }

        public IList<SpatialSetting> Settings => _settings;

        public event EventHandler<AsyncEventArgs> SettingsChanged;

        public virtual bool CanSelectOk() => Settings.All(setting => !setting.HasError);

        public abstract IScreenChangeMessage CreateScreenMessage();

        protected void AddSettings(IEnumerable<SpatialSetting> settings)
        {
            _settings.AddRange(settings.Where(setting => !_settings.Contains(setting)));
        }

        protected async Task ResetSettings()
        {
            foreach (var setting in _settings) await setting.ResetAsync().ConfigureAwait(false);
        }

        public virtual async Task Ok()
        {
            // If a save throws, later settings are not saved and listeners are not told.
            foreach (var setting in _settings) await setting.SaveAsync().ConfigureAwait(false);
            await SettingsChanged.InvokeAsync(this).ConfigureAwait(false);
        }
    }
}
