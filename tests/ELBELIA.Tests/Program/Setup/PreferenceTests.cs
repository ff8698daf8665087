/*
 * Switches the unit setup page to the opposite of the current display units and saves it. It then
 * checks both the persisted MetricUnits application setting and the static
 * DevicePropertyFormatter.DisplayUnits, restoring DisplayUnits afterwards.
 */
using System.Configuration;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices.DeviceProperties;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Setup;

/// <summary>A preferences page saves the user's choice into the program's settings.</summary>
public class PreferenceTests
{
    [Fact]
    public async Task The_unit_preference_is_saved_into_the_settings()
    {
        var before = DevicePropertyFormatter.DisplayUnits;
        try
        {
            var page = new UnitSetupViewModel(NullLogger<UnitSetupViewModel>.Instance);
            // Choosing the opposite of the current units is what makes the page dirty.
            var metric = before != Units.Metric;
            page.MetricChecked = metric;
            Assert.True(page.IsDirty);

            await page.Save();

            // The settings class is reached by reflection through the view model's assembly and
            // its static Default instance.
            var settings = (ApplicationSettingsBase)typeof(UnitSetupViewModel).Assembly.GetType("ELBELIA.Alta.Properties.Settings")!
                .GetProperty("Default")!.GetValue(null)!;
            Assert.Equal(metric, (bool)settings["MetricUnits"]);
            Assert.Equal(metric ? Units.Metric : Units.English, DevicePropertyFormatter.DisplayUnits);
            Assert.False(page.IsDirty);
        }
        finally
        {
            DevicePropertyFormatter.DisplayUnits = before;
        }
    }
}
