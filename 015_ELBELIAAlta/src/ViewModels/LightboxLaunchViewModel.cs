/*
 * Backs a button that opens a lightbox: it exposes a fixed title, description, icon and button
 * text, and its command sends the lightbox message given at construction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mvvm.Overlay.Lightboxes;
using System;
using System.ComponentModel;
using System.Windows.Input;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta.ViewModels
{
    public class LightboxLaunchViewModel : ViewModelBase
    {
        private ICommand _launchCommand;
        private readonly LightboxMessage _lightboxMessage;
        private readonly string _title;
        private readonly string _description;
        private readonly ButtonIcons _icon;

        public LightboxLaunchViewModel(string title, string description, string buttonText, LightboxMessage lightboxMessage, ButtonIcons icon = ButtonIcons.None)
        {
            _title = title;
            _description = description;
            LaunchMessage = buttonText;
            _lightboxMessage = lightboxMessage;
            _icon = icon;
        }

        public string LaunchMessage { get; set; }

        /// <summary>
        /// Created on first read and reused afterwards, so every binding shares one command.
        /// </summary>
        public ICommand LaunchCommand =>
            _launchCommand ?? (_launchCommand = new RelayCommand(Launch));

        public string Title => _title;

        public string Description => _description;

        public ButtonIcons Icon => _icon;

        private void Launch()
        {
            try
            {
                // Failures while sending are logged and shown as a generic toolbox load error
                // instead of reaching the button's caller.
                _lightboxMessage.Send();
            }
            catch (Exception e)
            {
                ErrorLogger.Error(e.Message, e);
                UserNotification.SendError(Resource.AnErrorOccurredWhileLoadingTheToolbox_LightboxLaunchViewModel_Launch, Resource.TheToolboxFailedToLoad_LightboxLaunchViewModel_Launch);
            }
        }
    }
}
