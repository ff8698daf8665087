/*
 * Exercises the device property layer through a minimal module with one integer setting. It covers
 * validation, coercion and display formatting, the ValueChanged and ValueReceived events, and how
 * the setting is grouped in the module's settings. It also checks aliases that mirror a target
 * property, and tests the decimal validator and unit conversion on their own. Each test builds its
 * own module, so no state is shared between tests.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;
using Xunit;

namespace ELBELIA.Tests.Devices.Core
{
    public class PropertyTests
    {
        /// <summary>
        /// A minimal concrete module, built on a null base argument with one registered setting.
        /// Time starts at 500, with a valid range of 0 to 1000 in steps of 10.
        /// </summary>
        private sealed class TestModule : DeviceModule
        {
            public TestModule()
                : base(null)
            {
                Time = RegisterSetting("Time", "Time", null, ReservedPropertyGroupings.WeightSensorGrouping, null, null, false,
                    new NumericPropertyValueValidator(0, 1000) { IncrementSize = 10 }, new NumericValueFormatter(),
                    new DevicePropertyUnits(Unit.Milliseconds), 500);
            }

            public override string ModuleName => "Test";

            public DeviceSetting<int> Time { get; }
        }

        [Fact]
        public void SettingValidatesCoercesFormatsAndRaisesChange()
        {
            var module = new TestModule();
            DevicePropertyChangedEventArgs changed = null;
            var received = 0;
            module.Time.ValueChanged += (s, e) => changed = e;
            module.Time.ValueReceived += (s, e) => received++;

            // Out of range and not coerced: SetValue throws, TrySetValue returns false, and in
            // both cases the value stays at the default 500.
            Assert.Throws<PropertyValueValidationException>(() => module.Time.SetValue(1500));
            Assert.False(module.Time.TrySetValue(1500));
            Assert.Equal(500, module.Time.Value);

            // With coercion requested, 1500 is clamped to the top of the range, 1000. RawValue
            // keeps the requested 1500 and Coerced marks the difference. The change event reports
            // 500 to 1000, and ValueReceived fires once.
            Assert.True(module.Time.TrySetValue(1500, true));
            Assert.Equal(1000, module.Time.Value);
            Assert.True(module.Time.Coerced);
            Assert.Equal(1500, module.Time.RawValue);
            Assert.Equal("1000", module.Time.DisplayValue);
            Assert.Equal(500, changed.ToTypedArgs<int>().OldValue);
            Assert.Equal(1000, changed.ToTypedArgs<int>().NewValue);
            Assert.Equal(1, received);

            // The one registered setting appears as one category, holding one group, holding this
            // same property instance.
            var category = Assert.Single(module.Settings);
            Assert.Same(module.Time, Assert.Single(Assert.Single(category.PropertyGroups).Properties));
        }

        [Fact]
        public void UnchangedValueIsReceivedButNotChanged()
        {
            var module = new TestModule();
            var changes = 0;
            var received = 0;
            module.Time.ValueChanged += (s, e) => changes++;
            module.Time.ValueReceived += (s, e) => received++;

            // Setting the value it already holds still counts as a received value but raises no
            // change.
            module.Time.SetValue(500);

            Assert.Equal(0, changes);
            Assert.Equal(1, received);
        }

        [Fact]
        public void AliasFollowsTargetBothWaysUntilUnregistered()
        {
            var module = new TestModule();
            // The alias starts from the target's value 500, and writes go both ways while it is
            // registered. After UnregisterAlias it keeps its last value 700, ignores the target's
            // 800, and can no longer be found by name.
            var alias = module.RegisterAlias<int>("SettleTime", new DevicePropertyMetadata("Settle"), module.Time);

            Assert.Equal(500, alias.Value);
            module.Time.SetValue(600);
            Assert.Equal(600, alias.Value);
            alias.SetValue(700);
            Assert.Equal(700, module.Time.Value);

            module.UnregisterAlias(alias);
            module.Time.SetValue(800);
            Assert.Equal(700, alias.Value);
            Assert.Null(module.GetProperty("SettleTime"));
        }

        [Fact]
        public void DecimalValidatorRoundsAndClampsAndFormatterConvertsUnits()
        {
            // Range 0 to 100 with one decimal place: 12.34 rounds to 12.3, 250 clamps to 100, and
            // -1 is reported invalid by IsValid.
            var validator = new DecimalPropertyValueValidator(0, 100, 1);

            Assert.Equal(12.3, validator.Coerce(12.34));
            Assert.Equal(100.0, validator.Coerce(250.0));
            Assert.False(validator.IsValid(-1.0));

            // Grams is the base unit. 1000 g converts to about 2.20462 in the English unit and to
            // exactly 1.0 in the metric unit, compared to 5 and 9 decimal places.
            var weightUnits = new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds);
            Assert.Equal(2.20462, weightUnits.ConvertToEnglish(1000.0), 5);
            Assert.Equal(1.0, weightUnits.ConvertToMetric(1000.0), 9);
        }
    }
}
