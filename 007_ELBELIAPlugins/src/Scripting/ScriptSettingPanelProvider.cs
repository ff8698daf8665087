/*
 * Presents a scripted plugin in the settings panel. It forwards the plugin's display name and
 * image path, and passes the plugin itself as both the info provider and the settings provider. It
 * adds no buttons, starts with an empty list of panel items and needs no cleanup.
 */
using ELBELIA.Alta.Setup;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using System;
using System.Collections.Generic;

namespace ELBELIA.Plugins.Scripting
{
    public class ScriptSettingPanelProvider : ISettingPanelProvider
    {
        private readonly ScriptedPlugin _scriptedPlugin;


        public ScriptSettingPanelProvider(ScriptedPlugin scriptedPlugin)
        {
            if (scriptedPlugin is null)
            {
                throw new ArgumentNullException(nameof(scriptedPlugin));
            }

            this._scriptedPlugin = scriptedPlugin;
            // Created empty; callers can still add items, since only the property setter is
            // private.
            PanelItems = new List<ISettingPanelItem>();
        }


        public string DisplayName
        {
            get
            {
                return this._scriptedPlugin.DisplayName;
            }
        }


        public string ImagePath
        {
            get
            {
                return this._scriptedPlugin.ImagePath;
            }
        }


        public IInfoProvider InfoProvider
        {
            get
            {
                return this._scriptedPlugin;
            }
        }


        public IEnumerable<IconButtonViewModel> Buttons
        {
            get
            {
                // Returns null rather than an empty sequence, so callers must treat null as no
                // buttons.
                return null;
            }
        }


        public IList<ISettingPanelItem> PanelItems { get; private set; }

        public event EventHandler SettingsChanged;

        public void Cleanup()
        {
        }


        public ISettingsProvider SettingsProvider
        {
            get
            {
                return this._scriptedPlugin;
            }
        }
    }
}
