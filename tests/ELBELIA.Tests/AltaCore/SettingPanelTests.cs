/*
 * Checks how a text setting's view model works with the SettingWatcher it is built with. An edit
 * marks both the item and the watcher dirty. The watcher's Save writes a valid edit to the
 * underlying DeviceSetting and clears both flags. Undo returns the item to the last saved value.
 * The setting's validator is built with 1 and 8, and the second test enters a value it rejects.
 */
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using Xunit;

namespace ELBELIA.Tests.AltaCore;

public class SettingPanelTests
{
    private static TextSettingViewModel NewItem(DeviceSetting<string> setting, SettingWatcher list)
    {
        Recorder<ILogger>.Create(out var logger);
        // The watcher is passed only here, so the item must report its edits to it through this
        // constructor.
        return new TextSettingViewModel(setting, list, null, logger);
    }

    private static DeviceSetting<string> NewSetting(string value)
    {
        var setting = new DeviceSetting<string>("Operator", "Operator", null, new DevicePropertyGrouping("General", "Harvest"),
            null, null, validator: new TextPropertyValueValidator(1, 8));
        setting.SetValue(value);
        return setting;
    }

    [Fact]
    public async Task A_setting_marks_itself_changed_then_saves_and_discards_through_its_list()
    {
        var setting = NewSetting("Ann");
        var list = new SettingWatcher();
        var item = NewItem(setting, list);

        item.Value = "Bob";
        Assert.True(item.IsDirty);
        Assert.True(list.IsDirty);

        await list.Save();
        Assert.Equal("Bob", setting.Value);
        Assert.False(item.IsDirty);
        Assert.False(list.IsDirty);

        item.Value = "Cid";
        // Undo drops the unsaved "Cid" and restores "Bob", the last saved value, not the original
        // "Ann".
        list.Undo();
        Assert.Equal("Bob", item.Value);
        Assert.False(list.IsDirty);
    }

    [Fact]
    public async Task An_invalid_value_marks_the_list_invalid_and_is_not_saved()
    {
        var setting = NewSetting("Ann");
        var list = new SettingWatcher();
        var item = NewItem(setting, list);

        // This value has 12 characters, beyond the 1 and 8 the validator is built with.
        item.Value = "far too long";
        Assert.True(list.IsInvalid);

        // Save skips the invalid edit, so the setting still holds "Ann".
        await list.Save();
        Assert.Equal("Ann", setting.Value);

        list.Undo();
        Assert.False(list.IsInvalid);
        Assert.Equal("Ann", item.Value);
    }
}
