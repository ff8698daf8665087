/*
 * Exercises the conditional-action attachment built by its plugin creator. Rules can be stored as
 * files, or run directly, against readings from an attached grain gage, and an action becomes a
 * call on that device. Each test has its own temporary root, used for every configuration path and
 * deleted on dispose. Device calls are read from the Fake call log, and since actions land
 * asynchronously, the tests poll with short delays before asserting. Other tests check that rules
 * a device cannot serve are refused, and how a trailing Or is treated.
 */
using ELBELIA.Alta;
using ELBELIA.ConditionalActionPlugin;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using JS.Common.IO;
using Xunit;

namespace ELBELIA.Tests.Plugins;

public sealed class ConditionalActionTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test writes rule files into its own
    /// temporary folder.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("conditions").FullName;
    private readonly ConditionalActionAttachment _attachment;

    public ConditionalActionTests()
    {
        var logger = new JS.Common.DebugLogger();
        var host = new PluginHost(new PluginRegistry(logger), logger);
        // The provider answers only the generic GetService for IPluginHost, returning the host
        // built here; any other request gets null.
        var services = Fake<IApplicationServiceProvider>.Create((m, _) =>
            m.Name == "GetService" && m.IsGenericMethod && m.GetGenericArguments()[0] == typeof(IPluginHost) ? host : null);
        var hostConfiguration = new PluginHostConfiguration(new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()), services, new DefaultLoggerProvider());
        var configuration = hostConfiguration.BuildPluginConfiguration(new PluginManifest { PluginName = "ConditionalActions", RelativeInstallPath = "ConditionalActions" });
        configuration.SetLogger(new DefaultLoggerProvider());
        // All three paths are the temporary root, so the rule folder Store writes sits under the
        // same root the configuration uses.
        configuration.SetPaths(_root, _root, _root);

        // The cast relies on the creator returning a ConditionalActionAttachment and throws
        // otherwise.
        _attachment = (ConditionalActionAttachment)new PluginCreator().CreatePlugin(configuration);
    }

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// The file is named after the statement plus the attachment's extension. Every rule here is
    /// named Rule, so a second Store in one test would overwrite the first file.
    /// </summary>
    private void Store(ConditionalActionStatement statement)
    {
        var folder = Directory.CreateDirectory(Path.Combine(_root, "ConditionalActions", ConditionalActionAttachment.ConditionalActionsFolderName));
        File.WriteAllText(Path.Combine(folder.FullName, statement.Name + ConditionalActionAttachment.ConditionalActionFileExtension), statement.Serialize());
    }

    /// <summary>
    /// Builds an active rule with one condition at the given point. Without an action it falls back
    /// to a Delay of 0, so rules built only to test Initialize need none.
    /// </summary>
    private static ConditionalActionStatement Rule(EvaluationPoint point, Condition condition, ConditionalAction action = null) => new()
    {
        Name = "Rule",
        IsActive = true,
        EvaluationPoint = point.Id,
        Conditions = new List<Condition> { condition },
        Actions = new List<ConditionalAction> { action ?? new ConditionalAction { Type = ConditionalActionType.Delay, PrimaryValue = "0" } },
    };

    [Fact]
    public async Task A_stored_rule_cycles_the_grain_gage_once_its_weight_condition_holds()
    {
        Store(Rule(EvaluationPoint.BeforeCycleCompletes,
            new Condition { Variable = ConditionVariables.Weight, Operator = ConditionOperators.GreaterThan, Value = "10" },
            new ConditionalAction { Type = ConditionalActionType.Cycle, PrimaryValue = "0" }));
        var gauge = Fake<IHMGrainGage>.Create((m, _) => m.Name == "get_CollectionEnabled" ? true : null);
        _attachment.AttachToCollector(gauge);
        _attachment.SetupForCollect();

        // The first value, 5, does not exceed the rule's 10 and the second, 12, does, so only the
        // second reading should produce a Cycle.
        _attachment.OnDataRetrieved(new GrainGageCycleData(5, null, null, 1, false, GrainGageDataType.Cycle, 1));
        _attachment.OnDataRetrieved(new GrainGageCycleData(12, null, null, 1, false, GrainGageDataType.Cycle, 2));

        var calls = Fake<IHMGrainGage>.Of(gauge).Calls;
        // Polls up to 50 times at 20 ms, about one second, for the action to reach the device. The
        // extra 100 ms gives a second, unwanted Cycle time to appear before Assert.Single.
        for (var i = 0; i < 50 && !calls.Contains("Cycle"); i++) await Task.Delay(20);
        await Task.Delay(100);
        Assert.Single(calls, c => c == "Cycle");
    }

    [Fact]
    public async Task A_plot_end_rule_tests_the_plot_total_and_then_releases_the_evac_lock()
    {
        Store(Rule(EvaluationPoint.BeforePlotCompletes,
            new Condition { Variable = ConditionVariables.Weight, Operator = ConditionOperators.GreaterThanOrEqual, Value = "100" },
            new ConditionalAction { Type = ConditionalActionType.Cycle, PrimaryValue = "0" }));
        var gauge = Fake<IHMGrainGage>.Create((m, _) => m.Name == "get_CollectionEnabled" ? true : null);
        _attachment.AttachToCollector(gauge);
        // The evac-delay lock is set by hand before the plot summary arrives, and the test expects
        // the plot-end rule to clear it.
        _attachment.LockAsserted = CycleLock.EvacDelay;

        // A plot summary of 120 meets the rule's greater-or-equal 100.
        _attachment.OnDataRetrieved(new GrainGageCycleData(120, 14, 60, 1, true, GrainGageDataType.PlotSummary, 3));

        var calls = Fake<IHMGrainGage>.Of(gauge).Calls;
        for (var i = 0; i < 50 && !calls.Contains("Cycle"); i++) await Task.Delay(20);
        Assert.Contains("Cycle", calls);
        Assert.False(_attachment.LockAsserted.HasFlag(CycleLock.EvacDelay));
    }

    [Fact]
    public void Rules_the_attached_device_cannot_serve_are_refused()
    {
        var moisture = Rule(EvaluationPoint.AfterPlotCompletes, new Condition { Variable = ConditionVariables.Moisture, Operator = ConditionOperators.LessThan, Value = "20" });
        var flushAtPlotEnd = Rule(EvaluationPoint.AfterPlotCompletes, new Condition { Variable = ConditionVariables.IsFlush, Value = "true" });

        // A plain plot collector is expected to refuse a moisture rule. After switching to a grain
        // gage the same rule initializes, while a flush condition at the after-plot point still
        // throws.
        _attachment.AttachToCollector(Fake<IPlotCollector>.Create());
        Assert.Throws<InvalidOperationException>(() => moisture.Initialize(_attachment));

        _attachment.DetachFromCollector(null);
        _attachment.AttachToCollector(Fake<IHMGrainGage>.Create());
        moisture.Initialize(_attachment);
        Assert.Throws<InvalidOperationException>(() => flushAtPlotEnd.Initialize(_attachment));
    }

    [Fact]
    public async Task A_rule_does_not_act_when_its_last_condition_fails_and_is_joined_by_or()
    {
        // The last row's logic operator is hidden in the designer but keeps its value, as after
        // removing the second row of "A Or B".
        var rule = Rule(EvaluationPoint.AfterCycleCompletes,
            new Condition { Variable = ConditionVariables.CycleCount, Operator = ConditionOperators.Equal, Value = "5", LogicOperator = LogicOperators.Or },
            new ConditionalAction { Type = ConditionalActionType.Cycle, PrimaryValue = "0" });
        var gauge = Fake<IHMGrainGage>.Create((m, _) => m.Name == "get_CollectionEnabled" ? true : null);
        _attachment.AttachToCollector(gauge);

        // Run is called directly with arguments the test expects not to meet the count of 5. The
        // single condition fails, and its leftover Or must not turn the result true.
        await rule.Run(_attachment, 1, 2, 1, false);

        // A fixed wait, because the test checks that a call is absent and has nothing to poll for.
        await Task.Delay(300);
        Assert.DoesNotContain("Cycle", Fake<IHMGrainGage>.Of(gauge).Calls);
    }
}
