// Stands in for DorneBex.Mvvm.ViewModel.ViewModelBase of the maker's MVVM library: observable, validating, disposable view model base.
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace DorneBex.Mvvm.ViewModel
{
    public abstract class ViewModelBase : ObservableValidator, IViewModel
    {
        private readonly List<IDisposable> _ownedDisposables = new();
        private bool _isBusy;
        private readonly System.Reactive.Subjects.BehaviorSubject<bool> _busy = new(false);

        protected ViewModelBase()
            : this(NullLogger.Instance)
        {
        }

        protected ViewModelBase(ILogger? logger)
        {
            Logger = logger ?? NullLogger.Instance;
            LoggerFactory = NullLoggerFactory.Instance;
        }

        protected ViewModelBase(ILoggerFactory? loggerFactory)
            : this(loggerFactory?.CreateLogger(string.Empty) ?? (ILogger)NullLogger.Instance)
        {
            if (loggerFactory != null) Logger = loggerFactory.CreateLogger(GetType());
            LoggerFactory = loggerFactory ?? NullLoggerFactory.Instance;
        }

        protected ILogger Logger { get; }

        protected ILoggerFactory LoggerFactory { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (SetProperty(ref _isBusy, value)) _busy.OnNext(value);
            }
        }

        /// <summary>IsBusy now and as it changes.</summary>
        public IObservable<bool> BusyObservable => _busy;

        public bool IsDisposed { get; private set; }

        public event EventHandler? Disposed;

        public void Dispose()
        {
            if (IsDisposed) return;
            Dispose(true);
            IsDisposed = true;
            List<IDisposable> owned;
            lock (_ownedDisposables)
            {
                owned = new List<IDisposable>(_ownedDisposables);
                _ownedDisposables.Clear();
            }
            foreach (var disposable in owned) disposable.Dispose();
            GC.SuppressFinalize(this);
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>Disposes <paramref name="disposable"/> with this view model (at once if it is already disposed).</summary>
        internal void Own(IDisposable disposable)
        {
            lock (_ownedDisposables)
            {
                if (!IsDisposed)
                {
                    _ownedDisposables.Add(disposable);
                    return;
                }
            }
            disposable.Dispose();
        }
    }
}
