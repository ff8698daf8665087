/*
 * Base for the settings lightbox of a spatial provider: subclasses list their settings and decide
 * when OK is allowed. Opening the lightbox resets every setting. OK saves them all, closes the
 * lightbox and raises SettingsChanged, which GridSpatial turns into a full map redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Properties;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.Spatial
{
    public abstract class SpatialSettingsViewModel : LightboxViewModel<LightboxMessage>, ISpatialSettingsViewModel, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Raised once the program's view model locator has let this view model go; the program's views listen for it.
        /// </summary>
        public event EventHandler Disposed;

        public void Dispose()
        {
            // Cleanup runs before Disposed, so listeners see a view model that is already cleaned
            // up.
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        private ICommand _okCommand;

        public abstract IList<SpatialSetting> Settings { get; }
        
        public abstract string Header { get; }

        public abstract bool CanSelectOk();

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(SelectOk, CanSelectOk)); }
        }

        protected override void OnLightboxLoad(LightboxMessage message)
        {
            // Each opening calls Reset on every setting; nothing happens when Settings is null.
            if (Settings != null) foreach (var setting in Settings) setting.Reset();
        }

        protected void Hide()
        {
            HideLightbox();
        }

        public void Hide(bool invalidate)
        {
            HideLightbox(resultMessage: OverlayMessageResult.ExplicitStateChange);
        }

        public virtual void SelectOk()
        {
            try
            {
                // Settings are saved in list order. If one throws, the later ones are not saved,
                // the lightbox stays open, SettingsChanged is not raised and the error message is
                // shown.
                foreach (var setting in Settings) setting.Save();
                Hide(true);
                NotifySettingsChanged();
            }
            catch (Exception e)
            {
                UserNotification.SendError(e.Message, Resource.ErrorSavingData);
            }
        }

        public event EventHandler SettingsChanged;

        protected void NotifySettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
