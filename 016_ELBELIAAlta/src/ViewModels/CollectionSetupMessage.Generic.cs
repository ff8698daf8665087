/*
 * A pushed screen-change message that wraps a setup-section view model, re-exposes its Header and
 * NextCommand, and forwards every property change the wrapped model raises.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels
{
    public abstract class CollectionSetupMessage<T> : ScreenChangeMessage<T>, ICollectionSetupSection where T : ICollectionSetupSection, IScreenViewModel
    {
        protected CollectionSetupMessage() : base(MelbevoViewContext.HarvestSetup)
        {
            Type = ScreenRequestType.Push;
            this.TryTokenize<CollectionSetupMessage<T>>(nameof(CollectionSetupViewModel));
        }

        protected CollectionSetupMessage(Uri uri) : base(uri)
        {
            Type = ScreenRequestType.Push;
            this.TryTokenize<CollectionSetupMessage<T>>(nameof(CollectionSetupViewModel));
        }

        public string Header => ViewModel?.Header ?? string.Empty;

        public IAsyncRelayCommand? NextCommand => ViewModel?.NextCommand;

        protected override void OnSetViewModel(T value)
        {
            base.OnSetViewModel(value);

            // These getters read through ViewModel and have no field of their own, so their change
            // must be raised by hand.
            OnPropertyChanged(nameof(NextCommand));
            OnPropertyChanged(nameof(Header));

            // The child's property names pass through unchanged, so a Header change on the view
            // model surfaces as Header here.
            value.ObservePropertyChanged().Subscribe(args =>
            {
                OnPropertyChanged(args.PropertyName);
            });
        }
    }
}
