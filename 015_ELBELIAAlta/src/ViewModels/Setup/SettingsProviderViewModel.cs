/*
 * Carries the name and picture of a settings provider for its setup view. When an ordered provider
 * has an icon, that icon is shown and ImagePath is cleared.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingsProviderViewModel : ViewModelBase
    {
        private string _displayName;
        private string _imagePath;
        private object _icon;

        public void OnCreateView(ISettingPanelProvider provider)
        {
            DisplayName = provider.DisplayName;
            ImagePath = provider.ImagePath;

            if (provider is IOrderedSettingPanelProvider panelProvider)
            {
                if(panelProvider.Icon != null)
                {
                    Icon = (panelProvider.Icon);
                    ImagePath = null;
                }
            }
            
        }

        /// <summary>
        /// Leaves Icon as it was, so an icon set by an earlier call stays.
        /// </summary>
        public void OnCreateView(string displayName, string imagePath)
        {
            DisplayName = displayName;
            ImagePath = imagePath;
        }

        public object Icon
        {
            get { return _icon; }
            // Set raises PropertyChanged only when the value differs, unlike the other setters
            // here, which always raise it.
            set { Set(ref _icon, value); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;
                RaisePropertyChanged(nameof(ImagePath));
            }
        }
    }
}
