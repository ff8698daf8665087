/*
 * Lightbox for choosing how many observers take notes and whether plot or trait comes first. Show
 * sends a new message, and each message builds its own view model. OnLightboxLoad copies any
 * earlier choice from that message into the view model. The OK command writes the choice back into
 * the message before hiding, and the caller's callback then receives that message.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Views.HarvestSetup;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels.HarvestSetup
{
    public class NoteTakingConfigViewModel : LightboxViewModel<NoteTakingConfigViewModel.NoteTakingConfigMessage>
    {
        private int _observerCount;
        private NoteTakingCollectionOrder _noteTakingCollectionOrder;
        private ICommand _okCommand;

        public NoteTakingConfigViewModel()
        {
            // These defaults stay in place when the loaded message carries no earlier choice.
            ObserverCount = 1;
            PlotFirstSelected = true;
        }

        public int ObserverCount
        {
            get { return _observerCount; }
            set
            {
                _observerCount = value;
                RaisePropertyChanged(() => ObserverCount);
            }
        }

        public bool PlotFirstSelected
        {
            get { return _noteTakingCollectionOrder == NoteTakingCollectionOrder.PlotFirst; }
            set
            {
                // Clearing this flag selects trait-first, so the two flags always stay opposite;
                // both are notified.
                _noteTakingCollectionOrder = value ? NoteTakingCollectionOrder.PlotFirst : NoteTakingCollectionOrder.TraitFirst;
                RaisePropertyChanged(() => PlotFirstSelected);
                RaisePropertyChanged(() => TraitFirstSelected);
            }
        }

        public bool TraitFirstSelected
        {
            get { return _noteTakingCollectionOrder == NoteTakingCollectionOrder.TraitFirst; }
            set
            {
                _noteTakingCollectionOrder = value ? NoteTakingCollectionOrder.TraitFirst : NoteTakingCollectionOrder.PlotFirst;
                RaisePropertyChanged(() => PlotFirstSelected);
                RaisePropertyChanged(() => TraitFirstSelected);
            }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? ( _okCommand = new RelayCommand(SelectOk, CanSelectOk )); }
        }

        private bool CanSelectOk()
        {
            // OK is only allowed with at least one observer, so a count of zero or below cannot be
            // returned.
            return ObserverCount > 0;
        }

        private void SelectOk()
        {
            CurrentLightboxMessage.NoteTakingCollectionOrder = _noteTakingCollectionOrder;
            CurrentLightboxMessage.Observers = ObserverCount;
            HideLightbox();
        }
        
        protected override void OnLightboxLoad(NoteTakingConfigMessage msg)
        {
            // A message with zero observers counts as having no earlier choice, which leaves the
            // defaults of one observer and plot first.
            if (msg.Observers > 0)
            {
                ObserverCount = msg.Observers;
                // The field is written directly here, so both flags are notified by hand below.
                _noteTakingCollectionOrder = msg.NoteTakingCollectionOrder;
                RaisePropertyChanged(() => TraitFirstSelected);
                RaisePropertyChanged(() => PlotFirstSelected);
            }
        }

        public static NoteTakingConfigMessage Show(Action<NoteTakingConfigMessage> hideAction, string token)
        {
            var msg = new NoteTakingConfigMessage();
            // The callback gets the message built here, which holds whatever SelectOk wrote into
            // it.
            msg.WhenHidden(m =>
                {
                    hideAction.Invoke(msg);
                });
            msg.Send(token);
            return msg;
        }
            
        public class NoteTakingConfigMessage : LightboxMessage<NoteTakingConfig>
        {
            public NoteTakingConfigMessage() : base(new NoteTakingConfigViewModel())
            {
                
            }
            
            public int Observers { get; set; }

            public NoteTakingCollectionOrder NoteTakingCollectionOrder { get; set; }
        }
    }
}
