using System.Reflection;
using Prism.Events;
using SqlSugar;

namespace Cores.Ioc;

/// <summary>
/// 全局共享的服务，程序启动时赋值
/// </summary>
public static class PrismProvider
{
    /// <summary>
    /// 事件聚合器（容器中的同一个实例）
    /// </summary>
    public static IEventAggregator EventAggregator { get; set; }

    /// <summary>
    /// 数据库
    /// </summary>
    public static ISqlSugarClient DB { get; set; }

    /// <summary>
    /// 多语言文本，键为中文
    /// </summary>
    public static ILanguageManager LanguageManager { get; set; }

#if WINDOWS
    /// <summary>
    /// 界面线程的调度器
    /// </summary>
    public static System.Windows.Threading.Dispatcher Dispatcher { get; set; }
#endif

    /// <summary>
    /// 已加载的模块程序集和WellaVia（设备目录）
    /// </summary>
    public static IEnumerable<Assembly> Assemblies { get; set; } = Array.Empty<Assembly>();

    /// <summary>
    /// 流程进行中
    /// </summary>
    public static bool PrcressFlag { get; set; }

    /// <summary>
    /// 手动触发流程
    /// </summary>
    public static bool ManulTriggerFlow { get; set; }
}
