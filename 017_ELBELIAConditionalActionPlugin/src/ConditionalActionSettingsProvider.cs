/*
 * Exposes a ConditionalActionAttachment to the setup UI as a settings panel provider. The display
 * name, image, settings and info all come straight from the attachment. The panel list holds a
 * single ConditionalActionsMenuItem; it is built on first read and cached until Cleanup. Cleanup
 * cleans up each item and drops the list, so the next read builds a fresh one.
 */
using ELBELIA.Alta.Setup;
using ELBELIA.Devices.DeviceProperties;
using System;
using System.Collections.Generic;

namespace ELBELIA.ConditionalActionPlugin
{
    public class ConditionalActionSettingsProvider : ISettingPanelProvider
    {
        private readonly ConditionalActionAttachment _attachment;

        private IList<ISettingPanelItem> _panelItems;
        public event EventHandler SettingsChanged;

        public ConditionalActionSettingsProvider(ConditionalActionAttachment attachment)
        {
            _attachment = attachment;
        }

        public string DisplayName => _attachment.DisplayName;
        public string ImagePath => _attachment.ImagePath;
        public ISettingsProvider SettingsProvider => _attachment;
        public IInfoProvider InfoProvider => _attachment;
        public IList<ISettingPanelItem> PanelItems
        {
            get
            {
                // With no attachment the result is null rather than an empty list.
                if (_attachment == null)
                {
                    return null;
                }                

                return _panelItems ?? (_panelItems = new List<ISettingPanelItem>
                {
                    new ConditionalActionsMenuItem(_attachment)
                });
            }
        }
        public void Cleanup()
        {
            if (_panelItems != null)
            {
                foreach (var panelItem in _panelItems)
                {
                    panelItem.Cleanup();
                }                
                _panelItems = null;
            }
        }
    }
}
