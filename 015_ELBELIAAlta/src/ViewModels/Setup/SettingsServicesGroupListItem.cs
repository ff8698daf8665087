/*
 * Presents one settings provider as a group in the setup list. Its children come from the
 * provider's info entries, its device setting categories and its visible panel items; a level
 * holding a single entry is flattened, and the result is sorted. Saving, undoing and cleanup cover
 * the inherited children, then the provider's panel items, then the provider itself where it takes
 * part. The first constructor builds the settings builder and chains to the last constructor,
 * which stores the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using Newtonsoft.Json;

namespace ELBELIA.Alta.ViewModels.Setup
{
    public class SettingsServicesGroupListItem : PersistableSettingsProviderList
    {
        private readonly ISettingPanelProvider _settingsProvider;
        private readonly IApplicationSettingsProvider _applicationSettingsProvider;

        public SettingsServicesGroupListItem(ISettingPanelProvider settingsProvider, ILogger logger, IViewFactory viewFactory, IPersistableSetupList parent, IApplicationSettingsProvider applicationSettingsProvider)
            : this(settingsProvider, parent, new SettingsBuilder(settingsProvider, viewFactory, logger, applicationSettingsProvider))
        {
            _applicationSettingsProvider = applicationSettingsProvider;

            // A MissingMethodException, thrown when the runtime cannot find a called member, is
            // only logged as a warning. Any other failure while reading the buttons is shown as an
            // error toast and logged. Construction still completes in both cases.
            try
            {
                if (settingsProvider is IOrderedSettingPanelProvider panelProvider)
                {
                    this.Buttons = panelProvider.Buttons;
                }
            }
            catch (MissingMethodException mEx)
            {
                logger.Warn(mEx.Message, mEx);
            }
            catch (Exception e)
            {
                ToastNotification.SendError(e.Message, Properties.Resource.Plugin_Interface_Error);
                logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// The program's form: the core's setup views are of the older family, so they are made by
        /// their types, and the core logs through the program's loggers.
        /// </summary>
        public SettingsServicesGroupListItem(ISettingPanelProvider settingsProvider, DorneBex.Mvvm.IViewFactory viewFactory, DorneBex.Mvvm.IViewModelLocator viewModelLocator,
            IPersistableSetupList parent, IApplicationSettingsProvider applicationSettingsProvider, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : this(settingsProvider, new Logging.MicrosoftLoggerAdapter(Microsoft.Extensions.Logging.LoggerFactoryExtensions.CreateLogger<SettingsServicesGroupListItem>(loggerFactory)),
                new Mvvm.Overlay.ViewFactory(), parent, applicationSettingsProvider)
        {
        }

        public SettingsServicesGroupListItem(ISettingPanelProvider settingsProvider, IPersistableSetupList parent, ISettingsBuilder builder)
            : base(parent, builder)
        {
            _settingsProvider = settingsProvider;
        }

        /// <summary>
        /// Read from the provider on every access rather than stored.
        /// </summary>
        public override string DisplayName
        {
            get { return _settingsProvider.DisplayName; }
        }

        public IDescriptionProvider DescriptionProvider
        {
            // Null when the panel provider has no settings provider; GetChildren passes this value
            // on to the info children.
            get { return SettingsProvider != null ? SettingsProvider.DescriptionProvider : null; }
        }

        public ISettingsProvider SettingsProvider
        {
            get { return _settingsProvider.SettingsProvider; }
        }

        protected override IList<ISettingPanelItem> GetChildren()
        {
            var children = new List<ISettingPanelItem>();

            var infoProvider = _settingsProvider.InfoProvider;
            if (infoProvider != null && infoProvider.Info != null && infoProvider.Info.Count > 0)
            {
                // A single info entry becomes one category; two or more go under a list item of
                // their own.
                if (infoProvider.Info.Count == 1)
                {
                    children.Add(new InfoCategory(
                                    infoProvider.Info[0],
                                    DescriptionProvider,
                                    ViewFactory,
                                    Logger));
                }
                else
                {
                    children.Add(new InfoProviderListItem(infoProvider, DescriptionProvider, Logger, ViewFactory));
                }
            }
            if (SettingsProvider != null)
            {
                // With one category, the category level is skipped, and its groups that have
                // properties become direct children.
                if (SettingsProvider.Settings.Count == 1)
                {
                    var category = SettingsProvider.Settings[0];
                    children.AddRange(
                                   category.PropertyGroups.Where(grp => grp.Properties.Count > 0).Select(
                                       (DevicePropertyGroup<IDeviceSetting> grp) =>
                                       {
                                           return Builder.CreateSettingPropertyGroup(grp, this);
                                       }));
                }
                else
                {
                    children.AddRange(
                                SettingsProvider.Settings.Where(
                                    category => category.PropertyGroups.Count != 0).Select(category =>
                                    {
                                        return category.PropertyGroups.Count != 1 ?
                                            Builder.CreateSettingCategory(category, this) :
                                            Builder.CreateSettingPropertyGroup(category.PropertyGroups.First(), this);
                                    }));
                }
            }

            if (_settingsProvider.PanelItems != null)
            {
                foreach (var item in _settingsProvider.PanelItems)
                {
                    // Hidden panel items are left out; custom persistable ones are given this list
                    // as their parent before being added.
                    if (item.IsVisible)
                    {
                        (item as ICustomPersistableSetupItem)?.SetParent(this);

                        children.Add(item);
                    }
                }
            }
            // Items with children come first. Between two setting panel items, set orders are
            // compared, so orders 2 and 5 keep that order. An order of zero or below goes ahead of
            // an item without an order, while a positive order against a missing one is left to
            // the later rules. Display name settles the rest. List.Sort is not stable, so items
            // that compare equal may end up in any order.
            children.Sort((item, item2) =>
            {
                if (item.HasChildren && !item2.HasChildren)
                {
                    return -1;
                }

                if (!item.HasChildren && item2.HasChildren)
                {
                    return 1;
                }

                if (item is SettingPanelItem settingItem && item2 is SettingPanelItem settingItem2)
                {
                    if (settingItem.Order != null && settingItem2.Order != null)
                    {
                        return settingItem.Order.Value.CompareTo(settingItem2.Order.Value);
                    }

                    if (settingItem.Order != null && settingItem.Order <= 0)
                    {
                        return -1;
                    }

                    if (settingItem2.Order != null && settingItem2.Order <= 0)
                    {
                        return 1;
                    }

                    // Puts a property group ahead when neither item has an Order. If both are
                    // groups, they are sorted by display name.
                    if (settingItem is SettingPropertyGroup && !(settingItem2 is SettingPropertyGroup))
                    {
                        return -1;
                    }

                    if (settingItem2 is SettingPropertyGroup && !(settingItem is SettingPropertyGroup))
                    {
                        return 1;
                    }
                }

                return String.Compare(item.DisplayName, item2.DisplayName, StringComparison.CurrentCultureIgnoreCase);
            });

            return children;
        }

        public override void Cleanup()
        {
            // Inherited cleanup runs first, then each panel item, then the provider itself.
            base.Cleanup();

            if (_settingsProvider.PanelItems != null)
            {
                foreach (var item in _settingsProvider.PanelItems)
                {
                    item?.Cleanup();
                }
            }

            _settingsProvider.Cleanup();
        }

        protected override void ValidateChild(IPersistableSetupItem child)
        {

            // A child equal to one of the provider's custom persistable panel items is accepted
            // without the base check.
            if (_settingsProvider.PanelItems != null &&
                _settingsProvider.PanelItems.OfType<ICustomPersistableSetupItem>()
                    .Any(child.Equals))
            {
                return;
            }

            base.ValidateChild(child);
        }

        protected override object OnCreateView()
        {
            var view = ViewFactory.GetView<Views.Setup.SettingsProviderSetupView>();
            
            // The cast throws if the view's DataContext is some other type; a null DataContext
            // only logs a warning, and the view is returned without provider details.
            var providerVm = (SettingsProviderViewModel)view.DataContext;
            if (providerVm != null)
            {
                providerVm.OnCreateView(_settingsProvider);
                return view;
            }

            Logger.Warn("Failed to provide the settings provider to the viewmodel of the SettingsProviderView");

            return view;
        }

        protected override void OnSave()
        {
            // The inherited save runs first, then Save is called on each persistable panel item,
            // and last the settings provider stores its settings when present.
            base.OnSave();

            if (_settingsProvider.PanelItems != null)
            {
                foreach (var item in _settingsProvider.PanelItems)
                {
                    var persistableSetupItem = item as IPersistableSetupItem;
                    persistableSetupItem?.Save();
                }
            }

            _settingsProvider.SettingsProvider?.SaveSettings();
        }

        /// <summary>
        /// Undo reverts the inherited children and the persistable panel items, but calls nothing
        /// on the settings provider.
        /// </summary>
        public override void Undo()
        {
            base.Undo();

            if (_settingsProvider.PanelItems != null)
            {
                foreach (var item in _settingsProvider.PanelItems)
                {
                    var persistableSetupItem = item as IPersistableSetupItem;
                    persistableSetupItem?.Undo();
                }
            }
        }
    }
}
