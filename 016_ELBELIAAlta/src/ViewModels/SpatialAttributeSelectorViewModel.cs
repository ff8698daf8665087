/*
 * Runs a lightbox where the user picks one spatial attribute from a list and hands the choice back
 * to the caller. A caller builds a SpatialAttributeSelectorMessage with GetLightboxMessage, and
 * OnLightboxLoad copies its list and preselection into TraitsAndIds and SelectedItem. The choice
 * is made through SelectAndHideCommand or when an item raises RequestSelect. Both paths hide the
 * lightbox with a positive result and a bundle that holds SelectedItem. While the lightbox is
 * loaded, template changes append any new custom traits to the list, and Cleanup detaches every
 * handler attached here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    public class SpatialAttributeSelectorViewModel :
        LightboxViewModel<SpatialAttributeSelectorViewModel.SpatialAttributeSelectorMessage>, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Key under which the chosen attribute, possibly null, is stored in the result bundle;
        /// code reading the result must use this same key.
        /// </summary>
        public const string SELECTED_KEY = "Selected";
        private readonly ITemplateContext _templateContext;

        public SpatialAttributeSelectorViewModel(ITemplateContext templateContext)
        {
            _templateContext = templateContext;
            // Removed again in Cleanup; until then the context's event holds a reference to this
            // view model.
            _templateContext.TemplateChanged += WhenTemplateChanges;
        }

        #region Public Properties Used As Model

        public IList<SpatialAttributeViewModel> TraitsAndIds
        {
            get { return _traitsAndIds; }
            set
            {
                // Unhooks the old items before the swap, so items of a replaced list no longer
                // close this lightbox and reassigning the same items never subscribes them twice.
                if (_traitsAndIds != null)
                    foreach (var attribute in _traitsAndIds)
                        attribute.RequestSelect -= OnRequestSelect;
                _traitsAndIds = value;
                if (_traitsAndIds != null)
                    foreach (var attribute in _traitsAndIds)
                        attribute.RequestSelect += OnRequestSelect;

                RaisePropertyChanged(() => TraitsAndIds);
            }
        }

        public SpatialAttributeViewModel SelectedItem
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        #endregion

        #region Command API

        public System.Windows.Input.ICommand SelectAndHideCommand
        {
            // Created once on first access and then cached; it never checks whether it can
            // execute.
            get { return _hideSelectedCmd ?? (_hideSelectedCmd = new RelayCommand(HideAndReturnSelection)); }
        }

        #endregion

        #region Overrides and Private Methods

        /// <summary>
        /// Raised once the program's view model locator has let this view model go; the lightbox view listens for it.
        /// </summary>
        public event EventHandler Disposed;

        public void Dispose()
        {
            // Cleanup runs first, so Disposed listeners see a view model that is already detached.
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _templateContext.TemplateChanged -= WhenTemplateChanges;
            if (_traitsAndIds != null)
                foreach (var a in _traitsAndIds)
                    a.RequestSelect -= OnRequestSelect;
        }

        private void WhenTemplateChanges(object sender, TemplateChangedEventArgs e)
        {
            var template = e.Template;
            // Does nothing before a list is loaded or when the new template is null.
            if (template == null || TraitsAndIds == null) return;
            // A custom trait is added only if no trait-typed entry's Trait equals it under ==, and
            // it goes into the list object the message supplied.
            foreach (var item in template.CustomTraits)
                if (
                    !TraitsAndIds
                        .Where(attribute => attribute.SpatialAttributeType == SpatialAttributeType.Trait)
                        .Select(attribute => ((Trait) attribute.Attribute))
                        .Any(trait => trait == item))
                    TraitsAndIds.Add(new SpatialAttributeViewModel(new SpatialAttribute(item)));
            // Reassigning a copy raises PropertyChanged so bindings refresh, and it hooks
            // RequestSelect on the newly added items, which the Add above left unsubscribed.
            TraitsAndIds = new List<SpatialAttributeViewModel>(TraitsAndIds);
        }

        #endregion

        private void OnRequestSelect(object sender, EventArgs e)
        {
            // If the sender is not a SpatialAttributeViewModel, the selection becomes null and the
            // lightbox still closes with a positive result.
            var selected = sender as SpatialAttributeViewModel;
            SelectedItem = selected;
            HideAndReturnSelection();
        }

        private void HideAndReturnSelection()
        {
            // For example, after a user clicks item A, the caller receives a dictionary of the
            // form {"Selected": A}.
            Hide(new BundleEventArgs(new Dictionary<string, object> {{SELECTED_KEY, SelectedItem}}));
        }

        private void Hide(BundleEventArgs args)
        {
            HideLightbox(OverlayMessageResult.Positive, args);
        }

        public static SpatialAttributeSelectorMessage GetLightboxMessage(
            SpatialAttributeViewModel selected, IList<SpatialAttributeViewModel> traitsAndIds)
        {
            return new SpatialAttributeSelectorMessage(selected, traitsAndIds);
        }

        public class SpatialAttributeSelectorMessage : LightboxMessage<SpatialAttributeSelectorLightbox>
        {
            private readonly IList<SpatialAttributeViewModel> _spatialAttributes;

            public SpatialAttributeSelectorMessage(SpatialAttributeViewModel selectedAttribute,
                IList<SpatialAttributeViewModel> spatialAttributes)
            {
                SelectedAttribute = selectedAttribute;
                _spatialAttributes = spatialAttributes;
            }

            public IList<SpatialAttributeViewModel> SpatialAttributes
            {
                get { return _spatialAttributes; }
            }

            public SpatialAttributeViewModel SelectedAttribute { get; set; }

            public void SetIsHidden(bool isHidden)
            {
                IsHidden = isHidden;
            }
        }

        protected override void OnLightboxLoad(SpatialAttributeSelectorMessage msg)
        {
            // The list is assigned first so that its items are hooked for RequestSelect before the
            // preselection is shown.
            TraitsAndIds = msg.SpatialAttributes;
            SelectedItem = msg.SelectedAttribute;
        }

        #region Private Members

        private System.Windows.Input.ICommand _hideSelectedCmd;
        private SpatialAttributeViewModel _selected;
        private IList<SpatialAttributeViewModel> _traitsAndIds;

        #endregion
    }
}
