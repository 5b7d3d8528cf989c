using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using PlcStandIn;
using Xunit;

namespace Tests.App;

/// <summary>
/// Configuration and device faults: each is logged, nothing is thrown, and the loop goes on, so the flow line
/// comes online once the fault is gone.
/// </summary>
[Collection("App")]
public class FlowLineErrorTests : FlowLineHarness
{
    [Fact]
    public void NoEnabledProjectIsLoggedUntilOneIsEnabled()
    {
        var project = Project();
        project.IsEnabled = false;
        Start(project);

        // Until polls every 20 ms for up to 10 s, and Log reads only the lines appended since
        // Start, so a line left by an earlier test cannot match.
        Assert.True(Until(() => Log().Any(l => l.Contains("【流水线】项目未配置"))));
        var context = new ProcessContext { Barcode = "MOD-0010" };
        context.SetNextProcess(ProcessEventType.FEEDBACK);
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(context);
        Assert.Contains(Log(), l => l.Contains("【反馈数据】未配置项目"));
        Assert.Null(Process(ProcessEventType.FCOMP));

        // The project row is changed in the database and reloaded while the module keeps running.
        UpdateProject(p => p.IsEnabled = true);

        Assert.True(Until(() => Displays.Contains("在线")));
    }

    [Fact]
    public void NoDeviceConfiguredIsLoggedUntilOneIsSet()
    {
        var project = Project();
        project.FlowLineDeviceType = null;
        Start(project);

        Assert.True(Until(() => Log().Any(l => l.Contains("【流水线】采集服务未配置"))));

        UpdateProject(p => p.FlowLineDeviceType = "Plc");

        Assert.True(Until(() => Displays.Contains("在线")));
    }

    [Fact]
    public void UnknownDeviceNameIsLoggedUntilItIsCorrected()
    {
        var project = Project();
        project.FlowLineDeviceName = "NoSuchPlc";
        Start(project);

        Assert.True(Until(() => Log().Any(l => l.Contains("【流水线】采集服务未配置"))));
        Assert.Contains(Log(), l => l.Contains("【构造采集服务】出错"));

        UpdateProject(p => p.FlowLineDeviceName = "ModbusTcp");

        Assert.True(Until(() => Displays.Contains("在线")));
    }

    [Fact]
    public void PlcDownIsReportedOfflineUntilItAnswers()
    {
        var port = Ports.Free();
        var project = Project();
        project.FlowLineDevicePort = port;
        Start(project);

        // Waiting for two offline displays, not one, shows that the connection was tried again
        // after the first failure.
        Assert.True(Until(() => Displays.Count(d => d == "掉线") >= 2));
        Assert.Contains(Log(), l => l.Contains("【流水线】连接设备失败原因"));
        Assert.DoesNotContain("在线", Displays);

        // Nothing answers on this port until this server starts. The using declaration disposes
        // the server when the test method ends, before the harness's Dispose stops the module.
        using var plc = new ModbusServer(port);

        Assert.True(Until(() => Displays.Contains("在线")));
    }
}
