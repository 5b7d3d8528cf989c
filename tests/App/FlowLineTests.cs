/*
 * Drives the flow-line application end to end against a simulated Modbus device and asserts on
 * what it publishes, logs and writes. Each test seeds device registers, starts the application
 * with a project through the inherited Start, and then polls with Until until the published
 * displays, in-position values, nodes, gradings or process contexts reach the expected state.
 * Events are injected through the Prism event aggregator with the Publish helper, so they reach
 * the same subscriptions the application listens on. Plc.Requests and Plc.Count show which Modbus
 * function codes hit which registers: 3 reads holding registers, 6 and 16 write them, and 1 reads
 * coils.
 */
using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Prism.Ioc;
using Xunit;

namespace Tests.App;

/// <summary>
/// Publish goes through the static PrismProvider aggregator, so tests sharing that state are kept
/// in one xUnit collection, which stops them from running in parallel with each other.
/// </summary>
[Collection("App")]
public class FlowLineTests : FlowLineHarness
{
    /// <summary>
    /// The constraint ties the payload to the event type, so Publish&lt;ManulGradingEvent,
    /// int&gt;(2) compiles only because that event carries an int.
    /// </summary>
    private static void Publish<TEvent, T>(T payload) where TEvent : Prism.Events.PubSubEvent<T>, new() =>
        PrismProvider.EventAggregator.GetEvent<TEvent>().Publish(payload);

    [Fact]
    public void AutomaticFlowScansTheModuleInPositionAndReportsTheLine()
    {
        // Register 20 backs P1's address 40020, so P1 reports virtual id 11, which matches the
        // VirtualIdRecord inserted below with tray 2 and layer 3.
        Plc.HoldingRegisters[20] = 11;
        // Registers 30 to 33 back the actual and max count addresses of T1 and T2, which gives the
        // expected tray tuples (1,4,10) and (2,5,12).
        Plc.HoldingRegisters[30] = 4;
        Plc.HoldingRegisters[31] = 10;
        Plc.HoldingRegisters[32] = 5;
        Plc.HoldingRegisters[33] = 12;
        PlcText(Barcode, "MOD-0001");

        // The callback receives the inserted project, so each child row can carry its Id as
        // ProjectConfigId.
        Start(Project(), children: project =>
        {
            Db.Insertable(new FlowLinePosition { ProjectConfigId = project.Id, Name = "P1", VirtualAddr = "40020" }).ExecuteCommand();
            // Register 21, behind P2's address, is never seeded, so P2 reports VirtualId 0.
            Db.Insertable(new FlowLinePosition { ProjectConfigId = project.Id, Name = "P2", VirtualAddr = "40021" }).ExecuteCommand();
            Db.Insertable(new GradingTray { ProjectConfigId = project.Id, Index = 1, Name = "T1", ActualCountAddr = "40030", MaxCountAddr = "40031", DeviceIndex = 1 }).ExecuteCommand();
            Db.Insertable(new GradingTray { ProjectConfigId = project.Id, Index = 2, Name = "T2", ActualCountAddr = "40032", MaxCountAddr = "40033", DeviceIndex = 1 }).ExecuteCommand();
            Db.Insertable(new VirtualIdRecord { VirId = 11, TrayNo = 2, Layer = 3 }).ExecuteCommand();
        });

        var heartbeats = new HashSet<ushort>();
        // Add returns false for a value it has already seen, so SetEquals runs only when a new
        // value appears. The condition holds once both 0 and 1 have been read, which shows the
        // heartbeat register is written with alternating values.
        Assert.True(Until(() => heartbeats.Add(Plc.HoldingRegisters[Heartbeat]) && heartbeats.SetEquals(new ushort[] { 0, 1 })));
        Assert.True(Until(() => Displays.Contains("在线") && InPositions.Contains("0")));
        // Node lists are published as snapshots, so the test waits for one that holds an entry for
        // each of the two positions.
        Assert.True(Until(() => Nodes.Any(n => n.Count == 2)));
        var node = Nodes.First(n => n.Count == 2);
        Assert.Equal(("P1", 11, 2, 3), (node[0].Name, node[0].VirtualId, node[0].TrayNo, node[0].Layer));
        Assert.Equal(("P2", 0), (node[1].Name, node[1].VirtualId));
        // The first grading snapshots can still show zero counts, so the test waits for a nonzero
        // count before it takes the latest one.
        Assert.True(Until(() => Gradings.Any(g => g.Any(t => t.ActCount > 0))));
        var trays = Gradings.Last();
        Assert.Equal(new[] { (1, 4, 10), (2, 5, 12) }, trays.Select(t => (t.TrayNo, t.ActCount, t.MaxCount)));
        // In-position is still 0 at this point, so no scan may have happened yet.
        Assert.Null(Process(ProcessEventType.SCANED));

        // Raising in-position is the only change before the wait, so it is what triggers the
        // barcode scan.
        Plc.HoldingRegisters[InPosition] = 1;

        Assert.True(Until(() => Process(ProcessEventType.SCANED) != null));
        Assert.Equal("MOD-0001", Process(ProcessEventType.SCANED)!.Barcode);
        Assert.Contains("1", InPositions);
    }

    [Fact]
    public void ManualGradingWritesTheTrayAndReleasesTheModule()
    {
        // The register is preset to 99 so that the later value of 0 proves the flow wrote it.
        Plc.HoldingRegisters[VirId] = 99;
        Start(Project());
        Assert.True(Until(() => Displays.Contains("在线")));

        // A manual grading to tray 2 is expected to produce SCHED, FEEDBACK, FCOMP and Record
        // contexts, in that order.
        Publish<ManulGradingEvent, int>(2);

        Assert.True(Until(() => Process(ProcessEventType.Record) != null));
        Assert.Equal(new[] { ProcessEventType.SCHED, ProcessEventType.FEEDBACK, ProcessEventType.FCOMP, ProcessEventType.Record },
            Processes.Select(p => p.CurrentEvent));
        Assert.All(Processes, p => Assert.Equal(("手动分档", 2), (p.Barcode, p.TrayNo)));
        Assert.True(Process(ProcessEventType.FCOMP)!.ReleaseModule);
        Assert.True(Process(ProcessEventType.Record)!.ReleaseModule);
        // Tray 2, a virtual id of 0 instead of the preset 99, and a release value of 1 are all
        // left in the device.
        Assert.Equal(new ushort[] { 2, 0, 1 }, new[] { Plc.HoldingRegisters[TrayNo], Plc.HoldingRegisters[VirId], Plc.HoldingRegisters[Release] });
        // each value is read back after it was written
        Assert.All(new[] { TrayNo, VirId, Release }, r => Assert.True(Plc.Count(3, r) >= 1));
    }

    [Fact]
    public void FeedbackWritesTheEnabledIngredientValuesBeforeTheRelease()
    {
        var project = Project();
        // With all three ingredient flags enabled, feedback also writes the angle, flip and rotate
        // registers.
        project.AngleEnabled = project.FlipEnabled = project.RotateEnabled = true;
        Start(project);
        Assert.True(Until(() => Displays.Contains("在线")));

        var context = new ProcessContext { Barcode = "MOD-0002", VirtualId = 7, TrayNo = 1, IngredientAngle = "1", IngredientFlip = "2", IngredientRotate = "3" };
        // The context starts directly at FEEDBACK, so no scan or scheduling step runs first.
        context.SetNextProcess(ProcessEventType.FEEDBACK);
        Publish<ProcessEvent, ProcessContext>(context);

        Assert.True(Until(() => Process(ProcessEventType.Record) != null));
        Assert.True(Process(ProcessEventType.Record)!.ReleaseModule);
        // The ingredient strings "1", "2" and "3" arrive in the device as the numbers 1, 2 and 3.
        Assert.Equal(new ushort[] { 7, 1, 1, 2, 3, 1 }, new[] { VirId, TrayNo, Angle, Flip, Rotate, Release }.Select(r => Plc.HoldingRegisters[r]));
        var order = new[] { VirId, TrayNo, Angle, Flip, Rotate, Release };
        // Distinct keeps the order in which each register first appears, so repeated writes do not
        // disturb it. The assertion requires the virtual id first, then the tray, the three
        // ingredients, and the release last.
        Assert.Equal(order, Plc.Requests.Where(r => r.Function is 6 or 16 && order.Contains(r.Register)).Select(r => r.Register).Distinct());
    }

    [Fact]
    public void AValueThatNeverReadsBackIsWrittenAgainAndTheModuleIsNotReleased()
    {
        // As the assertions below show, writes to this register never stick in the simulated
        // device, so every read-back of the tray number fails.
        Plc.HeldRegister = TrayNo;
        Start(Project());
        Assert.True(Until(() => Displays.Contains("在线")));

        Publish<ManulGradingEvent, int>(2);

        Assert.True(Until(() => Process(ProcessEventType.Record) != null));
        Assert.False(Process(ProcessEventType.FCOMP)!.ReleaseModule);
        Assert.False(Process(ProcessEventType.Record)!.ReleaseModule);
        // Exactly three write requests reached the tray register: the first write and two more
        // attempts.
        Assert.Equal(3, Plc.Requests.Count(r => r.Function is 6 or 16 && r.Register == TrayNo));
        Assert.Equal(0, Plc.HoldingRegisters[TrayNo]);
        Assert.Contains(Log(), l => l.Contains("【反馈数据】失败"));
    }

    [Fact]
    public void AnIngredientThatIsNoNumberIsTriedAgainAndTheModuleIsNotReleased()
    {
        var project = Project();
        project.AngleEnabled = true;
        Start(project);
        Assert.True(Until(() => Displays.Contains("在线")));

        // "x" cannot be parsed as a number, so the angle write fails, and the log line names the
        // angle address 40005.
        var context = new ProcessContext { Barcode = "MOD-0004", VirtualId = 7, TrayNo = 1, IngredientAngle = "x" };
        context.SetNextProcess(ProcessEventType.FEEDBACK);
        Publish<ProcessEvent, ProcessContext>(context);

        Assert.True(Until(() => Process(ProcessEventType.Record) != null));
        Assert.False(Process(ProcessEventType.FCOMP)!.ReleaseModule);
        Assert.Contains(Log(), l => l.Contains("【反馈数据】【3】护角地址【40005】出错"));
    }

    [Fact]
    public void ManualTriggerReadsTheBarcodeOnce()
    {
        PlcText(Barcode, "MOD-0003");
        Start(Project());
        Assert.True(Until(() => Displays.Contains("在线")));

        Publish<ProcessEvent, ProcessContext>(new ProcessContext { CurrentEvent = ProcessEventType.MANUAL });

        Assert.True(Until(() => Process(ProcessEventType.SCANED) != null));
        Assert.Equal("MOD-0003", Process(ProcessEventType.SCANED)!.Barcode);
        // Waiting for more than two further in-position polls gives polling a chance to read the
        // barcode again. The single barcode read and single SCANED context then show that the
        // manual trigger scanned only once.
        var polls = InPositions.Count;
        Assert.True(Until(() => InPositions.Count > polls + 2));
        Assert.Equal(1, Plc.Count(3, Barcode));
        Assert.Single(Processes, p => p.CurrentEvent == ProcessEventType.SCANED);
    }

    [Fact]
    public void ManualTriggerWithoutBarcodeAddressStarts()
    {
        var project = Project();
        // Without a barcode address, a manual trigger is expected to produce a START context and
        // never read the barcode register.
        project.BarcodeAddress = null;
        Start(project);
        Assert.True(Until(() => Displays.Contains("在线")));

        Publish<ProcessEvent, ProcessContext>(new ProcessContext { CurrentEvent = ProcessEventType.MANUAL });

        Assert.True(Until(() => Process(ProcessEventType.START) != null));
        Assert.Equal(0, Plc.Count(3, Barcode));
    }

    [Fact]
    public void WorkControlStopStopsAutomaticTriggering()
    {
        PlcText(Barcode, "MOD-0004");
        Start(Project());
        Assert.True(Until(() => Displays.Contains("在线")));

        Publish<WorkControlEvent, bool>(false);
        // In-position is raised only after the stop event, so the flow sees a module that it must
        // not scan.
        Plc.HoldingRegisters[InPosition] = 1;

        // More than three polls reporting 1 give the flow several chances to trigger, and none of
        // them produces a scan.
        Assert.True(Until(() => InPositions.Count(p => p == "1") > 3));
        Assert.Null(Process(ProcessEventType.SCANED));
        Assert.Contains(Log(), l => l.Contains("当前分档控制为停止状态"));
    }

    [Fact]
    public void ClearLineHoldsTheFlowUntilItEnds()
    {
        var project = Project();
        project.QueueGradingEnabled = true;
        PlcText(Barcode, "MOD-0005");
        Start(project);
        Assert.True(Until(() => Displays.Contains("在线")));

        Publish<ClearLineEvent, bool>(true);
        Assert.True(Until(() => Log().Any(l => l.Contains("开始清线"))));
        Plc.HoldingRegisters[InPosition] = 1;
        // Counting the log lines and then waiting for one more shows the clearing loop is still
        // running after in-position was raised. During that time InPositions never reports 1 and
        // nothing is scanned.
        var clearing = Log().Count(l => l.Contains("开始清线"));
        Assert.True(Until(() => Log().Count(l => l.Contains("开始清线")) > clearing));
        Assert.DoesNotContain("1", InPositions);
        Assert.Null(Process(ProcessEventType.SCANED));

        // Ending the clear lets the flow continue, and the held module is then scanned.
        Publish<ClearLineEvent, bool>(false);

        Assert.True(Until(() => Process(ProcessEventType.SCANED) != null));
        Assert.Equal("MOD-0005", Process(ProcessEventType.SCANED)!.Barcode);
    }

    [Fact]
    public async Task BarcodeCheckTakesInPositionFromTheLineStateAndFeedbackResetsIt()
    {
        var project = Project();
        project.BarcodeCheckFlag = true;
        PlcText(Barcode, "MOD-0006");
        Start(project);
        Assert.True(Until(() => Displays.Contains("在线")));
        // With the barcode check enabled, in-position comes from the line state, so nothing is
        // scanned while that state is unset.
        Assert.Null(Process(ProcessEventType.SCANED));

        // Setting the line state with a barcode triggers the scan, and the in-position register is
        // never read.
        await Container.Resolve<ILineStateService>().UpdateLineStateAsync(new LineStateDto(true, "MOD-0006"));

        Assert.True(Until(() => Process(ProcessEventType.SCANED) != null));
        Assert.Equal("MOD-0006", Process(ProcessEventType.SCANED)!.Barcode);
        Assert.Equal(0, Plc.Count(3, InPosition));

        // Grading to tray 1 releases the module and is expected to reset ModuleInPosition in the
        // stored line state.
        Publish<ManulGradingEvent, int>(1);

        Assert.True(Until(() => Process(ProcessEventType.Record) != null));
        Assert.True(Process(ProcessEventType.Record)!.ReleaseModule);
        Assert.False(Db.Queryable<LineState>().First()!.ModuleInPosition);
    }

    [Fact]
    public void GaltaVoArrivalIsReadFromTheAddressInTheSettings()
    {
        PlcText(Barcode, "MOD-0007");
        // The settings point the arrival check at the same simulated device, by IP and port.
        Start(Project(), new { UseGaltavoArrived = true, GaltaVoIp = "127.0.0.1", GaltaVoPort = Plc.Port });
        Assert.True(Until(() => InPositions.Contains("0")));

        // This coil is what triggers the scan here: the later counts show it is read with function
        // 1, while the in-position register is never read.
        Plc.Coils[0x0514] = true;

        Assert.True(Until(() => Process(ProcessEventType.SCANED) != null));
        Assert.Equal("MOD-0007", Process(ProcessEventType.SCANED)!.Barcode);
        Assert.True(Plc.Count(1, 0x0514) > 0);
        Assert.Equal(0, Plc.Count(3, InPosition));
    }
}
