/*
 * Checks what leaving setup does with an unsaved unit page. The confirmation that setup raises
 * through the static NotificationHub is answered with the action at a chosen index. Each test
 * starts from metric units in both the formatter and the MetricUnits setting. Dispose restores the
 * values captured at construction and unhooks the handler, because both are shared across the
 * process. A second part builds a small settings tree and checks that selecting a top-level item
 * from inside a group brings back the top-level list.
 */
using System.Configuration;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices.DeviceProperties;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Setup;

/// <summary>Leaving setup with a changed page asks the user: Yes saves the page, No discards it.</summary>
public sealed class SetupSaveTests : IDisposable
{
    private readonly Units _before = DevicePropertyFormatter.DisplayUnits;
    /// <summary>
    /// Captured before the constructor overwrites the setting, so Dispose can restore it.
    /// </summary>
    private readonly bool _savedBefore = (bool)Settings()["MetricUnits"];
    private int _answer;

    public SetupSaveTests()
    {
        NotificationHub.UserNotificationRequest += Answer;
        DevicePropertyFormatter.DisplayUnits = Units.Metric;
        Settings()["MetricUnits"] = true;
    }

    public void Dispose()
    {
        NotificationHub.UserNotificationRequest -= Answer;
        DevicePropertyFormatter.DisplayUnits = _before;
        Settings()["MetricUnits"] = _savedBefore;
    }

    /// <summary>
    /// Selects the action at index _answer; the tests use 0 as Yes and 1 as No.
    /// </summary>
    private void Answer(object? sender, NotificationEventArgs<UserNotification> e) => _ = e.Notification.Select(e.Notification.Actions[_answer]);

    private static ApplicationSettingsBase Settings() => (ApplicationSettingsBase)typeof(SetupViewModel).Assembly.GetType("ELBELIA.Alta.Properties.Settings")!
        .GetProperty("Default")!.GetValue(null)!;

    /// <summary>Metric units are in effect; the units page is switched to English and setup is left.</summary>
    private async Task<UnitSetupViewModel> LeaveWithAChangedPage(int answer)
    {
        _answer = answer;
        var setup = new SetupViewModel(A.Fake<IViewModelLocator>(), A.Fake<IViewNavigation>(), A.Fake<IPluginAccessor>(), NullLogger<SetupViewModel>.Instance);
        var page = new UnitSetupViewModel(NullLogger<UnitSetupViewModel>.Instance);
        // Ties the page to the setup view model, which is how setup is expected to become dirty
        // when the page changes.
        page.OnCreate(setup);
        page.EnglishChecked = true;
        Assert.True(setup.IsDirty);

        // Navigating back raises the question, which Answer handles.
        await setup.OnNavigateBack(new BackNavigationArgs());
        return page;
    }

    [Fact]
    public async Task Yes_saves_the_changed_page()
    {
        var page = await LeaveWithAChangedPage(answer: 0);

        Assert.False((bool)Settings()["MetricUnits"]);
        Assert.Equal(Units.English, DevicePropertyFormatter.DisplayUnits);
        Assert.False(page.IsDirty);
    }

    [Fact]
    public async Task No_discards_the_abandoned_page()
    {
        var page = await LeaveWithAChangedPage(answer: 1);

        Assert.True((bool)Settings()["MetricUnits"]);
        Assert.Equal(Units.Metric, DevicePropertyFormatter.DisplayUnits);
        // Answering No is expected to return the page's own choice to metric, as well as leaving
        // the settings unchanged.
        Assert.True(page.MetricChecked);
    }

    /// <summary>
    /// Smallest concrete setup view model: its root items are the ones passed in, and its titles
    /// and buttons are empty.
    /// </summary>
    internal sealed class SettingsTree(IAsyncDispatcher dispatcher, IEnumerable<ISettingPanelItem> root)
        : SetupViewModelBase<ISettingPanelItem>(dispatcher, NullLoggerFactory.Instance)
    {
        public override string Title => "";
        public override string SubTitle => "";
        public override IEnumerable<DorneBex.Wpf.ViewModels.IconButtonViewModel> Buttons => [];
        protected override IEnumerable<ISettingPanelItem> GetRootSettings() => root;
    }

    private static ISettingPanelItem Item(string name, params ISettingPanelItem[] children)
    {
        var item = A.Fake<ISettingPanelItem>();
        A.CallTo(() => item.Name).Returns(name);
        // HasChildren follows the children passed in, so any item built with children acts as a
        // group.
        A.CallTo(() => item.HasChildren).Returns(children.Length > 0);
        A.CallTo(() => item.Children).Returns(children);
        return item;
    }

    [Fact]
    public async Task Selecting_a_top_level_item_from_inside_a_group_shows_the_top_level_list()
    {
        var dispatcher = A.Fake<IAsyncDispatcher>();
        A.CallTo(() => dispatcher.Invoke(A<Action>._)).Invokes((Action action) => action());
        var group = Item("Devices", Item("Scale"));
        var units = Item("Units");
        var setup = new SettingsTree(dispatcher, new[] { group, units });
        // OnSelected(null) loads the root list before any item is chosen.
        await setup.OnSelected(null);
        await setup.SelectItem(group);

        await setup.SelectItem(units);

        Assert.Equal(new[] { group, units }, setup.Settings);
        Assert.Same(units, setup.SelectedItem);
    }
}
