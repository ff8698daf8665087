/*
 * Presents one device-setting category as a node in the setup tree, whose children are
 * property-group nodes built through the shared ISettingsBuilder. The base class creates the
 * children lazily from the category's property groups and skips groups the user should not see.
 * Save and Undo are passed down to every child that is persistable. Its own view is a generic
 * description panel, looked up by category name in the current UI language.
 */
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Setup;
using ELBELIA.Devices.DeviceProperties;
using Ninject;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingCategory : PersistableSettingsProviderList
    {
        private readonly CategorizedPropertyContainer<IDeviceSetting> _category;
        private readonly IApplicationSettingsProvider _applicationSettingsProvider;

        public SettingCategory(CategorizedPropertyContainer<IDeviceSetting> category, ISettingsBuilder builder, IPersistableSetupList parent, IApplicationSettingsProvider applicationSettingsProvider)
            : base(parent, builder)
        {
            _category = category;
            _applicationSettingsProvider = applicationSettingsProvider;
        }

        public override int? Order
        {
            get
            {
                return _category.SortOrder;
            }
        }

        public override string DisplayName
        {
            get
            {
                // Falls back to the raw category name when no display name is set.
                return _category.CategoryDisplayName ?? _category.CategoryName;
            }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            // Hidden groups are dropped before any node is built, so they never appear in Children
            // and are never saved or undone.
            var groups = _category.PropertyGroups.Where((grp) => ShouldIncludeCategory(grp)).Select((grp) => Builder.CreateSettingPropertyGroup(grp, this)).Cast<ISettingPanelItem>();
            return groups.ToList();
        }

        private bool ShouldIncludeCategory(DevicePropertyGroup<IDeviceSetting> grp)
        {
            // A group is kept only when it has properties and at least one of them is not
            // Advanced, or when developer mode is on, which needs a non-null settings provider.
            // Example: a group of three Advanced properties shows only in developer mode, and an
            // empty group never shows.
            if (grp.Properties.Count > 0 && (grp.Properties.Any(p => p.Advanced == false) || (_applicationSettingsProvider != null && ReservedApplicationSettings.GetDeveloperModeEnabled(_applicationSettingsProvider))))
                return true;
            return false;
        }

        protected override object OnCreateView()
        {
            // The description is looked up by the internal category name, not by DisplayName,
            // using the application's current two-letter language code.
            var description = Builder.GetDescription(_category.CategoryName, AltaInstanceManager.CurrentApplicationTwoLetterIsoLanguageName);
            return CreateGenericDescriptionView(DisplayName, description);
        }

        protected override void OnSave()
        {
            // Reading Children here builds the child nodes if they are not loaded yet; children
            // that are not IPersistableSetupItem are skipped.
            foreach (var child in Children)
            {
                var setupItem = child as IPersistableSetupItem;
                if (setupItem != null)
                    setupItem.Save();
            }
        }

        protected override void OnUndo()
        {
            foreach (var child in Children)
            {
                var setupItem = child as IPersistableSetupItem;
                if (setupItem != null)
                    setupItem.Undo();
            }
        }
    }
}
