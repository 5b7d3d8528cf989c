using System.Collections.Concurrent;
using System.Text;
using Application.FlowLine;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using Cores.Ioc;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using PlcStandIn;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Repositories;
using Prism.Ioc;
using Prism.Modularity;
using SqlSugar;
using Xunit;

namespace Tests.App;

/// <summary>
/// The app tests share PrismProvider, ProjectInfo and EapConfig, so they never run in parallel.
/// </summary>
[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection
{
}

/// <summary>
/// Starts ApplicationFlowLineModule as the program does: a settings file and a SQLite database in a temporary
/// folder, AppStartup, then the module through the module manager; the flow-line PLC is the Modbus stand-in.
/// </summary>
public abstract class FlowLineHarness : IDisposable
{
    // register numbers of the addresses in Project()
    protected const int Heartbeat = 1, InPosition = 2, TrayNo = 3, VirId = 4, Angle = 5, Flip = 6, Rotate = 7, Release = 8, Barcode = 10;

    protected readonly FlowLinePlc Plc = new();
    protected readonly ConcurrentQueue<ProcessContext> Processes = new();
    protected readonly ConcurrentQueue<string> Displays = new();
    protected readonly ConcurrentQueue<string> InPositions = new();
    protected readonly ConcurrentQueue<List<VirtualInfo>> Nodes = new();
    protected readonly ConcurrentQueue<List<TrayInfo>> Gradings = new();
    protected IContainerExtension Container = null!;
    protected ISqlSugarClient Db = null!;

    private readonly string _dir = Directory.CreateTempSubdirectory("flowline").FullName;
    private long _logStart;

    /// <summary>
    /// A project row whose flow line is the stand-in; each address is a holding register (4xxxx).
    /// </summary>
    protected ProjectConfig Project() => new()
    {
        IsEnabled = true,
        FlowLineDeviceType = "Plc",
        FlowLineDeviceName = "ModbusTcp",
        FlowLineDeviceIp = "127.0.0.1",
        FlowLineDevicePort = Plc.Port,
        FlowLineEndianType = "ABCD",
        FLHbAddr = "4000" + Heartbeat,
        FLHbInterval = 100,
        FLInpositionAddr = "4000" + InPosition,
        FLTrayNoAddr = "4000" + TrayNo,
        FLVirIdAddr = "4000" + VirId,
        FLAngleAddr = "4000" + Angle,
        FLFlipAddr = "4000" + Flip,
        FLRotateAddr = "4000" + Rotate,
        FLFeedbackAddr = "4000" + Release,
        BarcodeAddress = "400" + Barcode,
        BarcodeLength = 10,
        VirIdEnabled = true,
        MaxTrays = 2,
        DataWriteFailedCount = 3,
        DataWriteFailedDelayMs = 100
    };

    /// <summary>
    /// Writes the settings and the project rows, runs the start-up and loads the FlowLine module.
    /// </summary>
    protected void Start(ProjectConfig project, object? settings = null, Action<ProjectConfig>? children = null)
    {
        var settingsFile = Path.Combine(_dir, EapConfig.FileName);
        var json = settings == null ? new JObject() : JObject.FromObject(settings);
        json["DatabaseFile"] = "flowline.db";
        File.WriteAllText(settingsFile, json.ToString());

        Db = DbContext.Open(Path.Combine(_dir, "flowline.db"));
        Db.Insertable(project).ExecuteReturnEntity();
        children?.Invoke(project);

        _logStart = File.Exists(LoggerService.LogFile) ? new FileInfo(LoggerService.LogFile).Length : 0;
        Container = new ContainerExtension();
        var catalog = new ModuleCatalog().AddModule<ApplicationFlowLineModule>();
        var moduleManager = AppStartup.Start(Container, catalog, settingsFile);

        var ea = PrismProvider.EventAggregator;
        ea.GetEvent<ProcessEvent>().Subscribe(Processes.Enqueue);
        ea.GetEvent<FlowLineDisplayEvent>().Subscribe(Displays.Enqueue);
        ea.GetEvent<InPositionDisplayEvent>().Subscribe(InPositions.Enqueue);
        ea.GetEvent<FlowLineNodeEvent>().Subscribe(nodes => Nodes.Enqueue(nodes.ToList()));
        ea.GetEvent<GradingEvent>().Subscribe(Gradings.Enqueue);

        moduleManager.LoadModule("ApplicationFlowLineModule");
    }

    /// <summary>
    /// Writes text into the registers from <paramref name="register"/> on, two characters a register (ABCD).
    /// </summary>
    protected void PlcText(int register, string text)
    {
        var bytes = Encoding.ASCII.GetBytes(text);
        for (var i = 0; i < bytes.Length; i += 2)
        {
            Plc.HoldingRegisters[register + i / 2] = (ushort)(bytes[i] << 8 | (i + 1 < bytes.Length ? bytes[i + 1] : 0));
        }
    }

    /// <summary>
    /// Publishes the program's events and reloads the project as the shell does after the project row changed.
    /// </summary>
    protected void UpdateProject(Action<ProjectConfig> change)
    {
        var project = Db.Queryable<ProjectConfig>().First()!;
        change(project);
        Db.Updateable(project).ExecuteCommand();
        ProjectInfo.OnUpdateProject();
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
    }

    protected ProcessContext? Process(Application.Share.Types.ProcessEventType type) =>
        Processes.FirstOrDefault(p => p.CurrentEvent == type);

    /// <summary>
    /// The log lines written since the module started.
    /// </summary>
    protected string[] Log()
    {
        using var stream = new FileStream(LoggerService.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        stream.Seek(_logStart, SeekOrigin.Begin);
        return new StreamReader(stream).ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    protected static bool Until(Func<bool> condition, int timeoutMs = 10000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (DateTime.Now < end)
        {
            if (condition()) return true;
            Thread.Sleep(20);
        }

        return condition();
    }

    public void Dispose()
    {
        if (PrismProvider.EventAggregator != null && Container != null)
        {
            // the shell publishes CloseAppEvent when the window closes; wait until the flow-line loop ended
            var lines = Log().Length;
            PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Publish(true);
            Until(() => Log().Skip(lines).Any(l => l.Contains("【流水线】设备停止工作")), 8000);
        }

        Plc.Dispose();
        SqliteConnection.ClearAllPools();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The flow-line PLC: the Modbus stand-in, recording each request (function code, first register); a held
    /// register keeps its value whatever is written to it, as when the PLC program owns it.
    /// </summary>
    protected class FlowLinePlc : ModbusServer
    {
        public readonly ConcurrentQueue<(byte Function, int Register)> Requests = new();
        public int HeldRegister = -1;

        public int Count(byte function, int register) => Requests.Count(r => r.Function == function && r.Register == register);

        protected override byte[] Answer(byte[] req)
        {
            if (req.Length >= 10) Requests.Enqueue((req[7], req[8] << 8 | req[9]));
            var held = HeldRegister >= 0 ? HoldingRegisters[HeldRegister] : (ushort)0;
            var reply = base.Answer(req);
            if (HeldRegister >= 0) HoldingRegisters[HeldRegister] = held;
            return reply;
        }
    }
}
