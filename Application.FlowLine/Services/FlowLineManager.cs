/*
 * Polls a PLC through an ICommService and turns its signals into ProcessEvent messages for the
 * grading workflow. A long-running loop keeps the link alive, toggles a heartbeat, refreshes the
 * virtual ids and tray counts shown on the UI, and watches the in-position signal. A new nonzero
 * in-position edge, a manual trigger or a manual grading request each publishes a copy of the
 * shared ProcessContext with its next step set. When a FEEDBACK step comes back, a handler writes
 * the grading values with read-back checks and retries, raises the release signal and publishes
 * FCOMP. UpdateProject must succeed first; until then the loop and handler idle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Application.FlowLine.Models;
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using Application.Share.Types;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using WellaVia.Cores;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using Cores.Extensions;
using Cores.Ioc;
using Mapster;
using ProjectInfo = Application.Share.Prisms.ProjectInfo;

namespace Application.FlowLine.Services;

/// <summary>
/// All work starts in the constructor: the project is loaded, the event subscriptions are made and
/// the polling task is started, so creating the instance is enough to begin talking to the PLC once
/// a project and a device are configured.
/// </summary>
[ExportedService(AutoIntilize = true)]
public class FlowLineManager
{
    /// <summary>
    /// Tray number for the next manual grading request; set by ManulGradingEvent and copied into
    /// the context's TrayNo when the loop handles the pending _manualGrading flag.
    /// </summary>
    public int ManualGradingTrayNo { get; set; }
    /// <summary>
    /// Starts true so automatic triggering works until a WorkControlEvent says otherwise; when
    /// false the loop only logs in-position edges, while manual triggers and manual grading are not
    /// gated by it.
    /// </summary>
    public bool WorkControlFlag { get; set; } = true;
    /// <summary>
    /// Current project settings, refreshed by UpdateProject; null means nothing is configured, and
    /// every worker path checks it first and backs off.
    /// </summary>
    private ProjectConfig? _project;
    /// <summary>
    /// Pending UI requests, raised by event handlers and reset by the polling loop when it acts on
    /// them; the loop handles at most one request per pass and an in-position edge takes
    /// precedence, so a raised flag waits for a pass without an edge.
    /// </summary>
    private bool _triggerFlow, _manualGrading;
    /// <summary>
    /// Working context the loop fills with barcode, tray number, start time, virtual infos and tray
    /// infos. It is also the lock object, so ReportFlowLineModulesInfo never runs from the loop and
    /// from TriggerCountEvent at the same time. ProcessEvent messages receive Adapt copies rather
    /// than this instance.
    /// </summary>
    private readonly ProcessContext _context = new();
    /// <summary>
    /// Cancelled by CancelTask and never replaced in this class, so once cancelled every
    /// Delay(...).Wait() that takes its token throws and the polling loop ends.
    /// </summary>
    private CancellationTokenSource _tokenSource = new();
    /// <summary>
    /// PLC link created by UpdateProject from the project's device type and name; null until that
    /// succeeds, and every user of it checks for that before reading or writing.
    /// </summary>
    private ICommService? _commService;
    /// <summary>
    /// Cache of virtual id lookups. Count acts as a seen-this-pass mark: it is reset to 0 at the
    /// start of each refresh, set to 1 when the id is read, and entries still at 0 are dropped at
    /// the end of the refresh.
    /// </summary>
    private List<VirInfo> _virCache = new();
    private readonly ILineStateService _lineStateService;
    /// <summary>
    /// Barcode of the last module that went through the automatic PLC barcode path, used to spot a
    /// read that still shows the previous module's code; the manual trigger path neither checks nor
    /// updates it.
    /// </summary>
    private string _lastBarcode = String.Empty;

    public FlowLineManager(ILineStateService lineStateService)
    {
        _lineStateService = lineStateService;
        // The first successful call builds the tray list and the comm service, before any handler
        // or the polling loop can use them.
        UpdateProject();
        // Once the comm service exists, a later project change only swaps _project, because
        // UpdateProject returns early after _isInit is set.
        PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Subscribe(() =>
        {
            UpdateProject();
        });

        // Decided by the project present at construction, so the clear-line subscription is made
        // once or never; a later project with QueueGradingEnabled does not add it, and without it
        // _clearLineFlag stays false.
        if (_project != null && _project.QueueGradingEnabled)
        {
            PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Subscribe((res) =>
            {
                _clearLineFlag = res;
            });
        }

        // Started right after the first UpdateProject, so the loop may begin with a null project
        // or comm service; it then waits 5 s per pass until both appear.
        StartTask();

        PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Subscribe((res) =>
        {
            // Cancelling stops the polling loop and any pending delay on the token before the link
            // is closed.
            CancelTask();
            _commService?.Disconnect();
        });

        PrismProvider.EventAggregator.GetEvent<WorkControlEvent>().Subscribe((flag) =>
        {
            WorkControlFlag = flag;
            LoggerService.LoggerInfo("【工作控制】分档流程控制为【" + (WorkControlFlag ? "工作状态" : "停止状态") + "】",
                null, ".ctor", "【WorkControl】Grading control now is【" + (WorkControlFlag ? "Working" : "Stop") + "】",
                null);
        });

        // Manual trigger requests arrive as ProcessEvent messages whose CurrentEvent is MANUAL;
        // the handler only raises a flag and the loop does the work on its own thread.
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe((ProcessContext ctx) => { _triggerFlow = true; },
            arg => arg.CurrentEvent == ProcessEventType.MANUAL);

        PrismProvider.EventAggregator.GetEvent<ManulGradingEvent>().Subscribe((ctx) =>
        {
            _manualGrading = true;
            // The tray number is stored beside the flag; if two requests arrive before the loop
            // runs, the second tray number replaces the first and only one grading is published.
            ManualGradingTrayNo = ctx;
        });
        // 刷新流水线组件数量
        PrismProvider.EventAggregator.GetEvent<TriggerCountEvent>().Subscribe(() =>
        {
            // Same lock as the polling loop, so an on-demand refresh waits for a running one
            // instead of clearing _context.VirtualInfos under it.
            lock (_context) ReportFlowLineModulesInfo();
        });
        // FEEDBACK handler: writes the virtual id (optional), the tray number, the angle, flip and
        // rotate settings (each optional) and finally the release signal, each as a short with a
        // read-back check and retries, then publishes FCOMP with ReleaseModule taken from the
        // overall result.
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe(async (ctx) =>
            {
                // Works on a deep copy so the values written and the context later published as
                // FCOMP do not change with whatever the publisher or other subscribers do to ctx
                // afterwards.
                var processContext = ctx.DeepCopy();
                try
                {
                    if (_project == null)
                    {
                        LoggerService.LoggerInfo("【反馈数据】未配置项目", processContext.Barcode, ".ctor",
                            "【Feedback】no project configured");
                        return;
                    }

                    // Without a link it blocks for 5 s and drops this FEEDBACK message; no FCOMP
                    // is published for it.
                    if (_commService == null)
                    {
                        Task.Delay(5000, _tokenSource.Token).Wait();
                        return;
                    }

                    // Overall outcome: every write attempt's success is ANDed in, and a stage
                    // whose last attempt still fails its read-back forces it to false. A failed
                    // write on attempt 1 therefore keeps it false even if attempt 2 verifies.
                    var result = true;
                    // At least one attempt per value and at least 100 ms between retries; e.g.
                    // DataWriteFailedCount 0 and DataWriteFailedDelayMs 50 give 1 attempt and 100
                    // ms, while 3 and 500 stay 3 and 500.
                    var writeCount = _project.DataWriteFailedCount <= 1 ? 1 : _project.DataWriteFailedCount;
                    var writeDelayMs = _project.DataWriteFailedDelayMs <= 100 ? 100 : _project.DataWriteFailedDelayMs;
                    
                    if (_project.VirIdEnabled)
                    {
                        for (var i = 0; i < writeCount; i++)
                        {
                            // A missing virtual id address ends the whole handler without FCOMP,
                            // unlike the angle, flip and rotate stages, which only log and go on.
                            if (string.IsNullOrEmpty(_project.FLVirIdAddr))
                            {
                                LoggerService.LoggerInfo("【反馈数据】未配置虚拟号地址", processContext.Barcode, ".ctor",
                                    "【Feedback】No vidtual no address configured");
                                return;
                            }

                            try
                            {
                                // Blocks until the link is up; an exception from it counts as a
                                // failed attempt in the catch below.
                                AssertPlcConnection();
                                // The read-back later compares the text of both values, so a match
                                // means the same number came back.
                                var writeRes = _commService.Write(_project.FLVirIdAddr,
                                    (short)processContext.VirtualId);
                                LoggerService.LoggerInfo(
                                    $"【反馈数据写入】【{i+1}】虚拟号地址【{_project.FLVirIdAddr}】,值【{processContext.VirtualId}】，结果:{(writeRes.IsSuccess ? "成功" : "失败")}",
                                    processContext.Barcode, ".ctor",
                                    $"【Feedback】【{i + 1}】VirtualId【{_project.FLVirIdAddr}】,value is【{processContext.VirtualId}】，result is {(writeRes.IsSuccess ? "success" : "failed")}");
                                result &= writeRes.IsSuccess;
                                // Short pause between write and read-back, also used in the angle,
                                // flip and rotate stages but not before the tray-number or
                                // release-signal read-backs.
                                await Task.Delay(10);
                                var readRes = _commService.ReadInt16(_project.FLVirIdAddr);
                                LoggerService.LoggerInfo(
                                    $"【反馈数据读取】【{i+1}】虚拟号地址【{_project.FLVirIdAddr}】成功，结果:{(readRes.IsSuccess ? "成功" : "失败")}",
                                    processContext.Barcode, ".ctor",
                                    $"【Feedback】【{i + 1}】Read virtual id【{_project.FLVirIdAddr}】ok，result:{(readRes.IsSuccess ? "Ok" : "Ng")}");
                                if (readRes.IsSuccess)
                                {
                                    if (readRes.Content.ToString() == processContext.VirtualId.ToString())
                                    {
                                        LoggerService.LoggerInfo(
                                            $"【反馈数据读取】【{i+1}】虚拟号地址【{_project.FLVirIdAddr}】成功,值【{readRes.Content}】相等，写入成功",
                                            processContext.Barcode, ".ctor",
                                            $"【Feedback】【{i + 1}】Read VirtualId address【{_project.FLVirIdAddr}】OK, and same value is【{readRes.Content}】");
                                        // A verified value ends the retries for this stage; later
                                        // attempts are skipped.
                                        break;
                                    }
                                    // Only the last attempt's mismatch clears result; earlier
                                    // mismatches just lead to another write.
                                    if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】虚拟号地址【{_project.FLVirIdAddr}】成功,值【{readRes.Content}】不相等，写入失败",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read VirtualId address【{_project.FLVirIdAddr}】OK, but value is【{readRes.Content}】 different from target value [{processContext.VirtualId}]");
                                    // This mismatch path has no continue, so it waits writeDelayMs
                                    // here and again after the if-else, twice in all before the
                                    // next attempt.
                                    await Task.Delay(writeDelayMs);
                                }
                                else
                                {
                                    if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】虚拟号地址【{_project.FLVirIdAddr}】失败,原因【{readRes.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read VirtualId address【{_project.FLVirIdAddr}】 failed for the reason【{readRes.Message}】，and will wait {writeDelayMs} ms，then write data again");
                                }

                                // Reached after a mismatch or a failed read-back; the read-failure
                                // path waits only this once.
                                await Task.Delay(writeDelayMs);
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the connection check, the write or the read
                                // counts as one failed attempt, and the loop moves to the next
                                // attempt without waiting.
                                if (i + 1 == writeCount) result = false; // 最后一次也出错
                                LoggerService.LoggerInfo($"【反馈数据】【{i+1}】虚拟号地址【{_project.FLVirIdAddr}】出错:{ex.Message}", processContext.Barcode, ".ctor",
                                    $"【Feedback】【{i + 1}】VirtualId address【{_project.FLVirIdAddr}】error: {ex.Message}");
                            }
                        }
                    }

                    // The tray number stage runs for every project; a missing address ends the
                    // handler without FCOMP.
                    for (var i = 0; i < writeCount; i++)
                    {
                        if (string.IsNullOrEmpty(_project.FLTrayNoAddr))
                        {
                            LoggerService.LoggerInfo("【反馈数据】未配置档位号地址", processContext.Barcode, ".ctor",
                                "【Feedback】Has no TrayNo address configured");
                            return;
                        }

                        try
                        {
                            AssertPlcConnection();
                            var writeResult = _commService.Write(_project.FLTrayNoAddr.Trim(),
                                (short)processContext.TrayNo);
                            LoggerService.LoggerInfo(
                                $"【反馈数据写入】【{i+1}】档位号地址【{_project.FLTrayNoAddr}】,值【{processContext.TrayNo}】，结果:{(writeResult.IsSuccess ? "成功" : "失败")}",
                                processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Write value【{processContext.TrayNo}】 to TrayNo address【{_project.FLTrayNoAddr}】 {(writeResult.IsSuccess ? "OK" : "NG")}");
                            result &= writeResult.IsSuccess;
                            // Read back immediately after the write, with no pause.
                            var readRes = _commService.ReadInt16(_project.FLTrayNoAddr);
                            LoggerService.LoggerInfo(
                                $"【反馈数据读取】【{i+1}】档位号地址【{_project.FLTrayNoAddr}】成功，结果:{(readRes.IsSuccess ? "成功" : "失败")}",
                                processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Read trayNo address【{_project.FLTrayNoAddr}】done and the result is {(readRes.IsSuccess ? "OK" : "NG")}");
                            if (readRes.IsSuccess)
                            {
                                // Compared as numbers here rather than as text.
                                if (readRes.Content == processContext.TrayNo)
                                {
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】档位号地址【{_project.FLTrayNoAddr}】成功,值【{readRes.Content}】相等，写入成功",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read TrayNo address【{_project.FLTrayNoAddr}】with same value【{readRes.Content}】");
                                    break;
                                }

                                if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                LoggerService.LoggerInfo(
                                    $"【反馈数据读取】【{i+1}】档位号地址【{_project.FLTrayNoAddr}】成功,值【{readRes.Content}】不相等，写入失败",
                                    processContext.Barcode, ".ctor",
                                    $"【Feedback】【{i + 1}】Read TrayNo address【{_project.FLTrayNoAddr}】with value {readRes.Content}】which differed from target value [{processContext.TrayNo}]");
                                await Task.Delay(writeDelayMs);
                                // A mismatch waits writeDelayMs once and writes again.
                                continue;
                            }
                            if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                            LoggerService.LoggerInfo(
                                $"【反馈数据读取】【{i+1}】档位号地址【{_project.FLTrayNoAddr}】失败, 原因【{readRes.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据",
                                processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Read TrayNo address【{_project.FLTrayNoAddr}】failed reason is【{readRes.Message}】,so need to wait {writeDelayMs}ms, then write again");
                            
                            await Task.Delay(writeDelayMs);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            if (i + 1 == writeCount) result = false; // 最后一次也出错
                            LoggerService.LoggerInfo($"【反馈数据】【{i+1}】档位号地址【{_project.FLTrayNoAddr}】出错:{ex.Message}", processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】TrayNo address【{_project.FLTrayNoAddr}】error: {ex.Message}");
                        }
                    }

                    // For angle, flip and rotate, a missing address or an empty ingredient only
                    // logs, once per attempt, and leaves result untouched, so FCOMP can still
                    // report success without that value being written.
                    if (_project.AngleEnabled)
                    {
                        for (var i = 0; i < writeCount; i++)
                        {
                            if (string.IsNullOrEmpty(_project.FLAngleAddr))
                            {
                                LoggerService.LoggerInfo("【反馈数据】未配置护角地址", processContext.Barcode, ".ctor",
                                    "【Feedback】Has no Corner address configured");
                            }
                            else if (string.IsNullOrEmpty(processContext.IngredientAngle))
                            {
                                LoggerService.LoggerInfo("【反馈数据】护角配方未设置", processContext.Barcode, ".ctor",
                                    "【Feedback】Has no corner ingredient configured");
                            }
                            else
                            {
                                try
                                {
                                    AssertPlcConnection();
                                    // short.Parse throws for text that is not a whole number in
                                    // short range, e.g. "45.5" or "40000"; the catch counts that
                                    // as a failed attempt, so such an ingredient fails every
                                    // attempt and clears result on the last one.
                                    var writeResult = _commService.Write(_project.FLAngleAddr,
                                        short.Parse(processContext.IngredientAngle));
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据写入】【{i+1}】护角地址【{_project.FLAngleAddr}】,值【{processContext.IngredientAngle}】，结果:{(writeResult.IsSuccess ? "成功" : "失败")}",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Write value【{processContext.IngredientAngle}】 to Corner address【{_project.FLAngleAddr}】 {(writeResult.IsSuccess ? "OK" : "NG")}");
                                    result &= writeResult.IsSuccess;
                                    await Task.Delay(10);
                                    var readRes = _commService.ReadInt16(_project.FLAngleAddr);
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】护角地址【{_project.FLAngleAddr}】成功，结果:{(readRes.IsSuccess ? "成功" : "失败")}",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】{(readRes.IsSuccess ? "OK" : "NG")}");
                                    if (readRes.IsSuccess)
                                    {
                                        // Compared as text, so an ingredient such as "045" parses
                                        // and writes 45 but never equals the read-back "45", and
                                        // every attempt is treated as a mismatch.
                                        if (readRes.Content.ToString() == processContext.IngredientAngle)
                                        {
                                            LoggerService.LoggerInfo(
                                                $"【反馈数据读取】【{i+1}】护角地址【{_project.FLAngleAddr}】成功,值【{readRes.Content}】相等，写入成功",
                                                processContext.Barcode, ".ctor",
                                                $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】with same value 【{readRes.Content}】");
                                            break;
                                        }

                                        if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                        LoggerService.LoggerInfo(
                                            $"【反馈数据读取】【{i+1}】护角地址【{_project.FLAngleAddr}】成功,值【{readRes.Content}】不相等，写入失败",
                                            processContext.Barcode, ".ctor",
                                            $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】with value 【{readRes.Content}】which differed from target value [{processContext.IngredientAngle}]");
                                        await Task.Delay(writeDelayMs);
                                        continue;
                                    }
                                    if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】护角地址【{_project.FLAngleAddr}】失败,读取的值【{readRes.Content}】不等于要求的【{processContext.IngredientAngle}】值，等待{writeDelayMs}毫秒后，将会重新写入数据",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read Corner address【{_project.FLAngleAddr}】failed reason is【{readRes.Message}】,so need to wait {writeDelayMs}ms, then write again");
                                    await Task.Delay(writeDelayMs);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    if (i + 1 == writeCount) result = false; // 最后一次也出错
                                    LoggerService.LoggerInfo($"【反馈数据】【{i+1}】护角地址【{_project.FLAngleAddr}】出错:{ex.Message}", processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Corner address【{_project.FLAngleAddr}】error: {ex.Message}");
                                }
                            }
                        }
                    }

                    // Same write, read-back and retry pattern as the angle stage, using the flip
                    // address and ingredient.
                    if (_project.FlipEnabled)
                    {
                        for (var i = 0; i < writeCount; i++)
                        {
                            if (string.IsNullOrEmpty(_project.FLFlipAddr))
                            {
                                LoggerService.LoggerInfo("【反馈数据】未配置翻转地址", processContext.Barcode, ".ctor",
                                    "【Feedback】Has no Flip address configured");
                            }
                            else if (string.IsNullOrEmpty(processContext.IngredientFlip))
                            {
                                LoggerService.LoggerInfo("【反馈数据】翻转配方未设置", processContext.Barcode, ".ctor",
                                    "【Feedback】Has no Flip ingredient configured");
                            }
                            else
                            {
                                try
                                {
                                    AssertPlcConnection();
                                    // As with the angle, a non-numeric or out-of-range ingredient
                                    // throws here and counts as a failed attempt.
                                    var writeResult = _commService.Write(_project.FLFlipAddr,
                                        short.Parse(processContext.IngredientFlip));
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据写入】【{i+1}】翻转地址【{_project.FLFlipAddr}】,值【{processContext.IngredientFlip}】，结果:{(writeResult.IsSuccess ? "成功" : "失败")}",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Write value【{processContext.IngredientFlip}】 to Corner address【{_project.FLFlipAddr}】 {(writeResult.IsSuccess ? "OK" : "NG")}");
                                    result &= writeResult.IsSuccess;
                                    await Task.Delay(10);
                                    var readRes = _commService.ReadInt16(_project.FLFlipAddr);
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】翻转地址【{_project.FLFlipAddr}】成功，结果:{(readRes.IsSuccess ? "成功" : "失败")}",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】{(readRes.IsSuccess ? "OK" : "NG")}");
                                    if (readRes.IsSuccess)
                                    {
                                        if (readRes.Content.ToString() ==
                                            processContext.IngredientFlip.ToString())
                                        {
                                            LoggerService.LoggerInfo(
                                                $"【反馈数据读取】【{i+1}】翻转地址【{_project.FLFlipAddr}】成功,值【{readRes.Content}】相等，写入成功",
                                                processContext.Barcode, ".ctor",
                                                $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】with same value 【{readRes.Content}】");
                                            break;
                                        }

                                        if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                        LoggerService.LoggerInfo(
                                            $"【反馈数据读取】【{i+1}】翻转地址【{_project.FLFlipAddr}】成功,值【{readRes.Content}】不相等，写入失败",
                                            processContext.Barcode, ".ctor",
                                            $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】with value 【{readRes.Content}】which differed from target value [{processContext.IngredientFlip}]");
                                        await Task.Delay(writeDelayMs);
                                        continue;
                                    }
                                    if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】翻转地址【{_project.FLFlipAddr}】失败,原因【{readRes.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read Flip address【{_project.FLFlipAddr}】failed reason is【{readRes.Message}】,so need to wait {writeDelayMs}ms, then write again");
                                    await Task.Delay(writeDelayMs);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    if (i + 1 == writeCount) result = false; // 最后一次也出错
                                    LoggerService.LoggerInfo($"【反馈数据】【{i+1}】翻转地址【{_project.FLFlipAddr}】出错:{ex.Message}", processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Flip address【{_project.FLFlipAddr}】error: {ex.Message}");
                                }
                            }
                        }
                    }

                    // Same pattern again for the rotate address and ingredient.
                    if (_project.RotateEnabled)
                    {
                        for (var i = 0; i < writeCount; i++)
                        {
                            if (string.IsNullOrEmpty(_project.FLRotateAddr))
                            {
                                LoggerService.LoggerInfo("【反馈数据】未配置旋转地址", processContext.Barcode, ".ctor",
                                    "【Feedback】Has no Rotate address configured");
                            }
                            else if (string.IsNullOrEmpty(processContext.IngredientRotate))
                            {
                                LoggerService.LoggerInfo("【反馈数据】旋转配方未设置", processContext.Barcode, ".ctor",
                                    "【Feedback】Has no Rotate ingredient configured");
                            }
                            else
                            {
                                try
                                {
                                    AssertPlcConnection();
                                    var writeResult = _commService.Write(_project.FLRotateAddr,
                                        short.Parse(processContext.IngredientRotate));
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据写入】【{i+1}】旋转地址【{_project.FLRotateAddr}】,值【{processContext.IngredientRotate}】，结果:{(writeResult.IsSuccess ? "成功" : "失败")}",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Write value【{processContext.IngredientRotate}】 to Corner address【{_project.FLRotateAddr}】 {(writeResult.IsSuccess ? "OK" : "NG")}");
                                    result &= writeResult.IsSuccess;
                                    await Task.Delay(10);
                                    var readRes = _commService.ReadInt16(_project.FLRotateAddr);
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】旋转地址【{_project.FLRotateAddr}】成功，结果:{(readRes.IsSuccess ? "成功" : "失败")}",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Write value【{processContext.IngredientRotate}】 to Corner address【{_project.FLRotateAddr}】 {(writeResult.IsSuccess ? "OK" : "NG")}");
                                    if (readRes.IsSuccess)
                                    {
                                        // Text comparison, so the same leading-zero case as the
                                        // angle applies here.
                                        if (readRes.Content.ToString().Equals(processContext
                                                .IngredientRotate.ToString()))
                                        {
                                            LoggerService.LoggerInfo(
                                                $"【反馈数据读取】【{i+1}】旋转地址【{_project.FLRotateAddr}】成功,值【{readRes.Content}】相等，写入成功",
                                                processContext.Barcode, ".ctor",
                                                $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLRotateAddr}】with same value 【{readRes.Content}】");
                                            break;
                                        }
                                        if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                        LoggerService.LoggerInfo(
                                            $"【反馈数据读取】【{i+1}】旋转地址【{_project.FLRotateAddr}】成功,值【{readRes.Content}】不相等，写入失败",
                                            processContext.Barcode, ".ctor",
                                            $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLRotateAddr}】value 【{readRes.Content}】which differed from target value [{processContext.IngredientRotate}]");
                                        await Task.Delay(writeDelayMs);
                                        continue;
                                    }
                                    if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】旋转地址【{_project.FLRotateAddr}】失败,原因【{readRes.Message}】，等待{writeDelayMs}毫秒后，将会重新写入数据",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLRotateAddr}】failed reason is【{readRes.Message}】,so need to wait {writeDelayMs}ms, then write again");
                                    await Task.Delay(writeDelayMs);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    if (i + 1 == writeCount) result = false; // 最后一次也出错
                                    LoggerService.LoggerInfo($"【反馈数据】【{i+1}】旋转地址【{_project.FLRotateAddr}】出错:{ex.Message}", processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Rotate address【{_project.FLRotateAddr}】error: {ex.Message}");
                                }
                            }
                        }
                    }
                    
                    // Without a release address the handler returns here, after the other values
                    // were written but without publishing FCOMP.
                    if (string.IsNullOrEmpty(_project.FLFeedbackAddr))
                    {
                        LoggerService.LoggerInfo("【反馈数据】未配放行信号地址", processContext.Barcode, ".ctor",
                            "【Feedback】Has no Completion address configured");
                        return;
                    }
                    
                    for (var i = 0; i < writeCount; i++)
                    {
                        try
                        {
                            AssertPlcConnection();

                            // The release signal is 1; the polling loop resets it to 0 once
                            // in-position reads 0 and FLFeedbackEnabled is set.
                            short value = 1;
                            
                            var writeResult = _commService.Write(_project.FLFeedbackAddr,
                                value);
                            LoggerService.LoggerInfo(
                                $"【反馈数据写入】【{i+1}】放行信号地址【{_project.FLFeedbackAddr}】,值【1】，结果:{(writeResult.IsSuccess ? "成功" : "失败")}",
                                processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Write value {value} to Completion address result {(writeResult.IsSuccess ? "OK" : "NG")}");
                            result &= writeResult.IsSuccess;
                            var readRes = _commService.ReadInt16(_project.FLFeedbackAddr);
                            LoggerService.LoggerInfo(
                                $"【反馈数据读取】【{i+1}】放行信号地址【{_project.FLFeedbackAddr}】成功，结果:{(readRes.IsSuccess ? "成功" : "失败")}",
                                processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Read Completion address result {(readRes.IsSuccess ? "OK" : "NG")}");
                            if (readRes.IsSuccess)
                            {
                                // A read-back equal to 1 verifies the release signal and ends its
                                // retries.
                                if (readRes.Content.Equals(value))
                                {
                                    LoggerService.LoggerInfo(
                                        $"【反馈数据读取】【{i+1}】放行信号地址【{_project.FLFeedbackAddr}】成功,值【{readRes.Content}】相等，写入成功",
                                        processContext.Barcode, ".ctor",
                                        $"【Feedback】【{i + 1}】Read Completion address with same value {readRes.Content}");
                                    break;
                                }

                                // As in the other stages, only the last attempt's mismatch clears
                                // result.
                                if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                                LoggerService.LoggerInfo(
                                    $"【反馈数据读取】【{i+1}】放行信号地址【{_project.FLFeedbackAddr}】成功,值【{readRes.Content}】不相等，写入失败",
                                    processContext.Barcode, ".ctor",
                                    $"【Feedback】【{i + 1}】Read Completion address value is {readRes.Content} which differed from target value [{value}]");
                                await Task.Delay(writeDelayMs);
                                continue;
                            }
                            if (i + 1 == writeCount) result = false; // 最后一次也没有读回写入的值
                            LoggerService.LoggerInfo(
                                $"【反馈数据读取】【{i+1}】放行信号地址【{_project.FLFeedbackAddr}】写入或读取失败,原因为【{readRes.Message}】不等于写入值:{value}，等待{writeDelayMs}毫秒后，将会重新写入数据",
                                processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Read Rotate address【{_project.FLFeedbackAddr}】didn't equal to {value}, and the failed reason is【{readRes.Message}】,so need to wait {writeDelayMs}ms, then write again");
                            await Task.Delay(writeDelayMs);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            if (i + 1 == writeCount) result = false; // 最后一次也出错
                            LoggerService.LoggerInfo($"【反馈数据】【{i+1}】放行信号地址【{_project.FLFeedbackAddr}】出错:{ex.Message}", processContext.Barcode, ".ctor",
                                $"【Feedback】【{i + 1}】Completion address【{_project.FLFeedbackAddr}】error: {ex.Message}");
                        }
                    }

                    // A false result still publishes FCOMP, with ReleaseModule false, so the next
                    // step always learns the outcome once this point is reached.
                    if (result)
                    {
                        if (_project.BarcodeCheckFlag)
                        {
                            // Only done after full success; this is the same service the polling
                            // loop asks for ModuleInPosition when BarcodeCheckFlag is set.
                            var lineState = new LineStateDto(false, string.Empty);
                            var res = await _lineStateService.UpdateLineStateAsync(lineState);
                            LoggerService.LoggerInfo($"【反馈数据】数据库结果: {res}", processContext.Barcode, ".ctor",
                                "【Feedback】Completion OK");
                        }

                        LoggerService.LoggerInfo("【反馈数据】成功", processContext.Barcode, ".ctor",
                            "【Feedback】Completion OK");
                        processContext.ReleaseModule = true;
                    }
                    else
                    {
                        LoggerService.LoggerInfo("【反馈数据】失败", processContext.Barcode, ".ctor",
                            "【Feedback】Completion NG");
                        processContext.ReleaseModule = false;
                    }

                    // The deep copy, not the caller's context, is what moves on to FCOMP.
                    processContext.SetNextProcess(ProcessEventType.FCOMP);
                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Publish(processContext);
                }
                catch (Exception ex)
                {
                    // Errors outside the per-attempt catches, such as from the line state update,
                    // end the handler here without publishing FCOMP.
                    LoggerService.LoggerInfo("【反馈数据】出错:" + ex.Message, processContext.Barcode, ".ctor",
                        "【Feedback】Completion error: " + ex.Message);
                }
            },
            arg => arg.CurrentEvent == ProcessEventType.FEEDBACK);
    }

    /// <summary>
    /// 判断PLC连接情况
    /// </summary>
    /// <returns></returns>
    private bool AssertPlcConnection(bool forceReConnect = false)
    {
        // Blocks until the link reports connected and returns false only when there is no project;
        // callers in this file ignore the return value and rely on the blocking. Each round calls
        // ReConnectHandler and then checks IsConnected up to LayerFailedCount times (10 when it is
        // 0) at 300 ms intervals, so the default takes about 3 s; a negative count skips the
        // checks and goes straight to the next round.
        if (_project is null)
        {
            return false;
        }
        
        // There is no round limit: the wait ends only when connected or when a cancelled token
        // makes the delay in the catch throw out to the caller. _commService is used without a
        // null check, so callers must have it set.
        while (!_commService.IsConnected)
        {
            int reCount = 0;
            try
            {
                LoggerService.LoggerInfo("【PLC连接】设备掉线, 开始断线重连", string.Empty, "AssertPlcConnection",
                    "【PLC Connection】PLC is disconnected");
                // Every call in this file passes the default false, so ReConnectHandler returns at
                // once when another thread has already reconnected.
                ReConnectHandler(forceReConnect);
                for (var i = 0; i < (_project.LayerFailedCount == 0 ? 10 : _project.LayerFailedCount); i++)
                {
                    reCount++;
                    // With a cancelled token this Wait throws, which the catch below handles.
                    Task.Delay(300, _tokenSource.Token).Wait();
                    if (_commService.IsConnected)
                    {
                        LoggerService.LoggerInfo($"【PLC连接】共等待设备连接时间:{i + 1}秒后，设备连接结果为【成功】", string.Empty,
                            "AssertPlcConnection", "【PLC Connection】PLC is connected");
                        break;
                    }

                    LoggerService.LoggerInfo($"【PLC连接】共等待设备连接时间:{i + 1}秒后，设备连接结果为【失败】", string.Empty,
                        "AssertPlcConnection", "【PLC Connection】PLC is disconnected");
                }

                LoggerService.LoggerInfo($"【PLC连接】设备连接[{reCount}]次后的结果为【{(_commService.IsConnected ? "成功" : "失败")}】",
                    string.Empty, "AssertPlcConnection",
                    "【PLC Connection】PLC is " + (_commService.IsConnected ? "connected" : "disconnected"));
                // Pause before the while condition checks the link again.
                Task.Delay(300, _tokenSource.Token).Wait();
            }
            catch (Exception ex)
            {
                LoggerService.LoggerInfo($"【PLC连接】设备连接[{reCount}]次后的报错:{ex.Message}】", string.Empty,
                    "AssertPlcConnection",
                    $"【PLC Connection】[{reCount}] assert PLC connection state with error message: {ex.Message}");
                // After an error the round waits 1 s; with a cancelled token this Wait throws
                // outside the try and leaves the method.
                Task.Delay(1000, _tokenSource.Token).Wait();
            }
        }

        return true;
    }

    /// <summary>
    /// 上报流水线井口信息的逻辑
    /// </summary>
    private void ReportFlowLineModulesInfo()
    {
        // Callers hold the _context lock. Reads each position's virtual id, adds tray and layer
        // from the cache or the database, publishes the list, then reads per-tray counts and
        // publishes those.
        try
        {
            if (_project is null)
            {
                return;
            }

            // Returns quietly while there is no live link, so nothing is published when offline.
            if (_commService is null || !_commService.IsConnected)
            {
                return;
            }

            // 读取流水线数据
            var fltPoses = _project.FlowLinePositions;
            // Without FlowLinePositions the virtual id part is skipped, but tray counts are still
            // read below.
            if (fltPoses is not null)
            {
                // 清空流水线井口数据，重新读取
                _context.VirtualInfos.Clear();
                // 虚拟号去重计数复位
                foreach (var item in _virCache)
                {
                    item.Count = 0;
                }

                // 读取每一口的信息
                foreach (var pos in fltPoses)
                {
                    // Positions without a virtual id address are skipped without a log.
                    if (!string.IsNullOrEmpty(pos.VirtualAddr))
                    {
                        try
                        {
                            var virIdRes = _commService.ReadInt16(pos.VirtualAddr);
                            if (virIdRes.IsSuccess)
                            {
                                var virIdValue = virIdRes.Content;
                                // The read value is turned to text and parsed as int; if that
                                // fails, the position is skipped after a connection check.
                                if (!int.TryParse(virIdValue.ToString(), out var virId))
                                {
                                    LoggerService.LoggerInfo($"【流水线】读取【{pos.Name}】虚拟号地址【{pos.VirtualAddr}】数据为【{virIdValue}】转换为数值失败",
                                        null, "ReportFlowLineModulesInfo",
                                        $"【FlowLine】Read VirtualId【{pos.Name}】address【{pos.VirtualAddr}】data failed for 【{virIdValue}】");

                                    // May block here until the link returns, holding the _context
                                    // lock meanwhile.
                                    AssertPlcConnection();
                                    continue;
                                }

                                VirtualInfo virTemp = new()
                                {
                                    Name = pos.Name,
                                    VirtualId = int.Parse(virIdValue.ToString()),
                                    TrayNo = 0,
                                    Layer = 0
                                };
                                // Id 0 is kept in the list with tray and layer 0 and no cache or
                                // database lookup.
                                if (virTemp.VirtualId != 0)
                                {
                                    // Example: one pass reads ids 5 and 7, neither cached, so both
                                    // are looked up in the database and cached; the next pass
                                    // reads 7 and 9, so 7 comes from the cache, 9 is looked up,
                                    // and 5 is dropped at the end.
                                    var indx = _virCache.FindIndex(m => m.VirId == virTemp.VirtualId);

                                    // 存在于缓存的读取
                                    if (indx != -1)
                                    {
                                        var v = _virCache.First(m => m.VirId == virTemp.VirtualId);
                                        virTemp.TrayNo = v.TrayNo;
                                        virTemp.Layer = v.Layer;
                                        // Marks the cached entry as seen so the pruning after the
                                        // loop keeps it.
                                        v.Count = 1;
                                    }
                                    else // 数据库读取
                                    {
                                        // Latest record for the id by descending Id; reached only
                                        // for ids not yet cached, so each id hits the database
                                        // once while it keeps being read.
                                        var virModel = PrismProvider.DB.Queryable<VirtualIdRecord>()
                                            .OrderByDescending(x => x.Id)
                                            .Where(m => m.VirId == virTemp.VirtualId).First();
                                        if (virModel != null)
                                        {
                                            virTemp.TrayNo = virModel.TrayNo;
                                            virTemp.Layer = virModel.Layer;
                                        }

                                        // Cached even when no record was returned, with tray and
                                        // layer 0, so that lookup is not repeated while the id
                                        // keeps being read.
                                        VirInfo virInfo = new()
                                        {
                                            TrayNo = virTemp.TrayNo,
                                            Layer = virTemp.Layer,
                                            VirId = virTemp.VirtualId,
                                            Count = 1
                                        };
                                        _virCache.Add(virInfo);
                                    }
                                }

                                _context.VirtualInfos.Add(virTemp);
                            }
                            else
                            {
                                
                                LoggerService.LoggerInfo(
                                    $"【流水线】读取【{pos.Name}】虚拟号地址【{pos.VirtualAddr}】失败, 将会重新连接设备",
                                    null, "ReportFlowLineModulesInfo",
                                    $"【FlowLine】Read VirtualId【{pos.Name}】address【{pos.VirtualAddr}】failed and will reconnect flow line plc");
                                // A failed read forces a reconnect even if the link still reports
                                // connected.
                                ReConnectHandler(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerService.LoggerInfo("【流水线】读取流水线虚拟号失败->消息【" + ex.Message + "】", null,
                                "ReportFlowLineModulesInfo",
                                "【FlowLine】Read module info failed for the reason 【" + ex.Message + "】");
                            LoggerService.LoggerInfo("【流水线】读取流水线虚拟号失败->StackTrace【" + ex.StackTrace + "】", null,
                                "ReportFlowLineModulesInfo",
                                "【FlowLine】Read module info failed for the reason 【" + ex.StackTrace + "】");
                            // After an exception the link is checked, which may block until it
                            // returns; the next position is then read.
                            AssertPlcConnection();
                        }
                    }
                }
                // 移除本次未读取到的虚拟号缓存
                _virCache = _virCache.Where(m => m.Count > 0).ToList();
            }

            //发送流水线井口数据到主界面
            try
            {
                if (_context.VirtualInfos != null && _context.VirtualInfos.Count > 0)
                {
                    // Publishes the context's own list, which the next refresh clears and refills;
                    // an empty list is not published, so the UI keeps its last view.
                    PrismProvider.EventAggregator.GetEvent<FlowLineNodeEvent>().Publish(_context.VirtualInfos);
                }
            }
            catch (Exception ex)
            {
                LoggerService.LoggerInfo("【流水线】发送FlowLineNodeEvent任务失败->消息【" + ex.Message + "】", null,
                    "ReportFlowLineModulesInfo",
                    "【FlowLine】Read module info failed for the reason 【" + ex.Message + "】");
                LoggerService.LoggerInfo("【流水线】发送FlowLineNodeEvent任务失败->StackTrace【" + ex.StackTrace + "】", null,
                    "ReportFlowLineModulesInfo",
                    "【FlowLine】Read module info failed for the reason 【" + ex.StackTrace + "】");
            }

            // 发送档位数量信息，附带最大数量
            if (_project.GradingTrays != null && !_project.GradingDeviceEnabled && !_project.GradingDevice2Enabled)
            {
                // Tray counts are read only when neither grading device is enabled; afterwards a
                // copy of the whole tray list is published, even if no tray was read.
                foreach (var tray in _project.GradingTrays)
                {
                    // Trays lacking either count address are left with their previous counts.
                    if (!string.IsNullOrEmpty(tray.ActualCountAddr) && !string.IsNullOrEmpty(tray.MaxCountAddr))
                    {
                        // Matched by Index against the numbers 1..maxTray made in UpdateProject; a
                        // configured tray outside that range is skipped.
                        var trayInfo = _context.TrayInfos.FirstOrDefault(m => m.TrayNo == tray.Index);
                        if (trayInfo != null)
                        {
                            var rdCount = _commService.ReadInt16(tray.ActualCountAddr);
                            var rdMaxCount = _commService.ReadInt16(tray.MaxCountAddr);
                            trayInfo.TrayNo = tray.Index;
                            // Both reads must succeed; otherwise both counts are set to 0 so the
                            // UI does not show a half-updated pair.
                            if (rdCount.IsSuccess && rdMaxCount.IsSuccess)
                            {
                                // The short read values are turned to text and parsed as int.
                                trayInfo.ActCount = int.Parse(rdCount.Content.ToString());
                                trayInfo.MaxCount = int.Parse(rdMaxCount.Content.ToString());
                            }
                            else
                            {
                                LoggerService.LoggerInfo("【流水线】读取【" + tray.Name + "】数量信息失败", null,
                                    "ReportFlowLineModulesInfo", "【FlowLine】Read 【" + tray.Name + "】 quality data failed");
                                trayInfo.ActCount = 0;
                                trayInfo.MaxCount = 0;
                            }
                        }
                    }
                }
                //发送档位数据到主界面
                PrismProvider.EventAggregator.GetEvent<GradingEvent>().Publish(_context.TrayInfos.ToList());
            }
        }
        catch (Exception ex)
        {
            // Any error ends this refresh; the loop still goes on with its in-position check.
            LoggerService.LoggerInfo("【流水线】读取流水线组件信息失败->消息【" + ex.Message + "】", null,
                "ReportFlowLineModulesInfo", "【FlowLine】Read module info failed for the reason 【" + ex.Message + "】");
            LoggerService.LoggerInfo("【流水线】读取流水线组件信息失败->StackTrace【" + ex.StackTrace + "】", null,
                "ReportFlowLineModulesInfo", "【FlowLine】Read module info failed for the reason 【" + ex.StackTrace + "】");
        }
    }
    // 刷新项目
    public void UpdateProject()
    {
        // Takes the shared project, asking ProjectInfo to load one when none is cached; with
        // neither, _project becomes null, which parks the loop and the feedback handler.
        _project = ProjectInfo.Project;
        if (_project is null)
        {
            _project = ProjectInfo.OnUpdateProject();
            if (_project is null)
            {
                return;
            }
        }
        // 分档机档位数量
        var maxTray = _project.MaxTrays;
        // A tray count of 0 is treated as 10; this is logged on every call, even after
        // initialisation.
        if (maxTray == 0)
        {
            LoggerService.LoggerInfo("【流水线】分档机档位数量未配置，临时分配10个档位", null, "UpdateProject",
                "【FlowLine】Grading tray count is empty, so temporary assign 10 to it");
            maxTray = 10;
        }

        // After the first successful service creation, later calls stop here: _project is
        // refreshed, but the tray list and the comm service are kept. Connection settings such as
        // IP and port are read from _project at each reconnect, so they still take effect then.
        if (_isInit)
        {
            return;
        }

        // Trays are numbered 1..maxTray; e.g. MaxTrays 4 gives trays 1, 2, 3 and 4 with empty
        // counts.
        _context.TrayInfos.Clear();
        for (var i = 0; i < maxTray; i++)
        {
            var tray = new TrayInfo()
            {
                TrayNo = i + 1
            };
            _context.TrayInfos.Add(tray);
        }

        var deviceType = _project.FlowLineDeviceType;
        var deviceName = _project.FlowLineDeviceName;
        // Without a device type or name no service is made and _isInit stays false, so the next
        // UpdateProjectEvent tries again.
        if (string.IsNullOrEmpty(deviceType) || string.IsNullOrEmpty(deviceName))
        {
            return;
        }
        // Enum.Parse throws when the type text names no DeviceType member, and a null protocol
        // from GetDeviceType goes to CreateService as it is; an exception here propagates, which
        // from the constructor means construction fails.
        var res =
            CommServiceFactory.CreateService(GetDeviceType(Enum.Parse<DeviceType>(deviceType), deviceName));
        // On failure _isInit stays false, so a later project update retries the whole setup,
        // including the tray list.
        if (!res.IsSuccess)
        {
            LoggerService.LoggerInfo("【构造采集服务】出错:" + res.Message, null, "UpdateProject",
                "【FlowLine】Contruct data collecting service error: " + res.Message);
            return;
        }

        _commService = res.Content;
        // Only set after a working service exists, which is what makes later UpdateProject calls
        // return early.
        _isInit = true;
    }

    private ProtocolType? GetDeviceType(DeviceType deviceType, string deviceName)
    {
        // Resolves the protocol by reflection: among types in PrismProvider.Assemblies marked with
        // DeviceTypeAttribute it picks the one whose DeviceType matches, then among that type's
        // public static fields the one whose Description equals deviceName, and returns that
        // field's ProtocolTypeAttribute value. Null is returned when no type, field or attribute
        // matches.
        var assemblies = PrismProvider.Assemblies;
        Type? type = null;
        foreach (var assembly in assemblies)
        {
            var currentTypes = assembly.GetTypes().Where(p => p.IsDefined(typeof(DeviceTypeAttribute))).ToArray();
            if (currentTypes == null || !currentTypes.Any())
            {
                continue;
            }

            // The ?? keeps an earlier match when this assembly has none, but a match in a later
            // assembly replaces it, so the last assembly with a match wins.
            type = currentTypes.FirstOrDefault(m => m.GetCustomAttribute<DeviceTypeAttribute>().DeviceType == deviceType) ?? type;
        }

        // Description must equal the name exactly, case included; "Abc" and "abc" do not match.
        var field =
            type?.GetFields(BindingFlags.Static | BindingFlags.Public).FirstOrDefault(m =>
                m.IsDefined(typeof(DescriptionAttribute), false) && m.GetCustomAttribute<DescriptionAttribute>()
                    .Description.Equals(deviceName));
        return field?.GetCustomAttribute<ProtocolTypeAttribute>()?.ProtocolType;
    }
    /// <summary>
    /// 启动task任务
    /// </summary>
    public void StartTask()
    {
        // Each read of _flowLineTask builds a new unstarted task, so every StartTask call launches
        // another polling loop; the constructor makes the only call in this class.
        _flowLineTask.Start();
    }
    /// <summary>
    /// 取消task任务
    /// </summary>
    public void CancelTask()
    {
        // Stops the loop and makes every delay on this token throw; since the source is not
        // replaced, a later StartTask would not poll again.
        _tokenSource.Cancel();
    }

    /// <summary>
    /// Static, so reconnects are serialised across all instances and across the loop, the feedback
    /// handler and the refresh threads.
    /// </summary>
    private static object _lock = new object();

    /// <summary>
    /// 重新初始化连接
    /// </summary>
    /// <returns></returns>
    private bool ReConnectHandler(bool needReconnect = false)
    {
        // Rebuilds the PLC link from the current project settings and returns whether it is up
        // afterwards; false without a project or with an invalid IP or port.
        if (_project is null)
        {
            return false;
        }

        lock (_lock)
        {
            // Without force, a link already up is kept and the method returns at once, skipping
            // the final 300 ms pause; threads that queued on the lock while another one
            // reconnected thus return without reconnecting again.
            if (!needReconnect && _commService.IsConnected)
            {
                return true;
            }

            var connOption = new ConnectionOptions();
            // The IP must be present and parse as an IPv4 or IPv6 address.
            if (string.IsNullOrEmpty(_project.FlowLineDeviceIp) ||
                !System.Net.IPAddress.TryParse(_project.FlowLineDeviceIp, out _))
            {
                LoggerService.LoggerInfo("【流水线】设备连接IP不正确或者未提供", null, "ReConnectHandler",
                    "【FlowLine】PLC IP is invalid");
                // The 3 s wait happens while holding the lock, so other threads needing a
                // reconnect wait as well.
                Task.Delay(3000, _tokenSource.Token).Wait();
                return false;
            }

            // Ports 0 through 65535 pass, e.g. 502 and 0; 70000 or -1 is rejected.
            if (_project.FlowLineDevicePort is > 65535 or < 0)
            {
                LoggerService.LoggerInfo("【流水线】设备连接Port不正确或者未提供", null, "ReConnectHandler",
                    "【FlowLine】PLC port is invalid");
                Task.Delay(3000, _tokenSource.Token).Wait();
                return false;
            }

            if (string.IsNullOrEmpty(_project.FlowLineEndianType))
            {
                // The default endian type is written back into the project object, so later
                // reconnects and other readers of the project see it too.
                _project.FlowLineEndianType = EndianType.BigEndianWordShuffle.ToString();
            }

            // Enum.Parse throws for text that names no EndianType member; callers handle that in
            // their own catch blocks.
            connOption.EndianType = Enum.Parse<EndianType>(_project.FlowLineEndianType);
            connOption.Ip = _project.FlowLineDeviceIp;
            connOption.Port = _project.FlowLineDevicePort;
            connOption.PlcName = _project.FlowLineDeviceName ?? "无";
            connOption.FirstAddress = _project.FlowLineAddrOffset;
            connOption.StringReverse = _project.ReverseString;
            LoggerService.LoggerInfo($"【流水线】开始连接设备【{connOption.Ip}:{connOption.Port}】", null, "ReConnectHandler",
                $"【FlowLine】Start to connect PLC 【{connOption.Ip}:{connOption.Port}】");
            // The old link is closed even on a forced reconnect of a live one, with a 100 ms pause
            // before Connect.
            _commService.Disconnect();
            Task.Delay(100, _tokenSource.Token).Wait();
            var connect = _commService.Connect(connOption);
            LoggerService.LoggerInfo($"【流水线】连接设备【{connOption.Ip}:{connOption.Port}】,结果:{(connect.IsSuccess ? "成功" : "失败")}",
                null, "ReConnectHandler",
                $"【FlowLine】PLC connection  【{connOption.Ip}:{connOption.Port}】 was {(connect.IsSuccess ? "OK" : "NG")}");
            // Success is judged by IsConnected rather than by the Connect result; the reason is
            // logged only when still disconnected.
            if (!_commService.IsConnected)
            {
                LoggerService.LoggerInfo("【流水线】连接设备失败原因: " + connect.Message, null, "ReConnectHandler",
                    "【FlowLine】PLC connection failed: " + connect.Message);
            }
        }
        // Pause outside the lock before reporting the final state.
        Task.Delay(300, _tokenSource.Token).Wait();
        return _commService.IsConnected;
    }

    /// <summary>
    /// True once UpdateProject has created a working comm service; guards against building it
    /// twice.
    /// </summary>
    bool _isInit;
    /// <summary>
    /// Set by ClearLineEvent and kept as received; while true the loop skips all triggering.
    /// </summary>
    private bool _clearLineFlag;

    /// <summary>
    /// Each access creates a new Task&lt;Task&gt; whose body starts the polling loop with
    /// TaskCreationOptions.LongRunning on the default scheduler, hinting a dedicated thread rather
    /// than a pool thread; the token is passed too, so an already cancelled source keeps the inner
    /// task from running.
    /// </summary>
    private Task<Task> _flowLineTask =>
        new(() =>
            Task.Factory.StartNew(() =>
            {
                // Previous in-position value for edge detection; starting at 0 means a module
                // already present when the loop starts triggers on the first full pass.
                var lastInState = 0;
                // Counts passes that reach the end; the heartbeat runs on every interval-th of
                // them.
                long count = 0;
                while (!_tokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        if (_project is null)
                        {
                            LoggerService.LoggerInfo("【流水线】项目未配置", null, "_flowLineTask",
                                "【FlowLine】Project has no configuration");
                            Task.Delay(5000, _tokenSource.Token).Wait();
                            continue;
                        }

                        if (_commService is null)
                        {
                            LoggerService.LoggerInfo("【流水线】采集服务未配置", null, "_flowLineTask",
                                "【FlowLine】Data collection service has no configuration");
                            Task.Delay(5000, _tokenSource.Token).Wait();
                            continue;
                        }

                        // The in-position address is required even when the state comes from the
                        // line state service or GaltaVo.
                        if (string.IsNullOrEmpty(_project.FLInpositionAddr))
                        {
                            Task.Delay(5000, _tokenSource.Token).Wait();
                            LoggerService.LoggerInfo("【流水线】组件到位信号未配置", null, "_flowLineTask",
                                "【FlowLine】Module ready address has no configuration");
                            continue;
                        }

                        // The reconnect result is not checked; the pass goes on and later reads
                        // report their own failures.
                        if (!_commService.IsConnected)
                        {
                            ReConnectHandler();
                        }

                        var displayText = _commService.IsConnected
                            ? PrismProvider.LanguageManager["在线"]
                            : PrismProvider.LanguageManager["掉线"];
                        PrismProvider.EventAggregator.GetEvent<FlowLineDisplayEvent>().Publish(displayText);
                        // Passes are about 100 ms apart, hence the division: FLHbInterval 1000
                        // gives 10, so the heartbeat toggles every 10th counted pass; 50 gives 0,
                        // raised to 1, so it toggles on every pass.
                        var interval = _project.FLHbInterval / 100;
                        if (interval <= 0)
                        {
                            interval = 1;
                        }
                        // Passes that end in continue do not advance count, so after a failed
                        // in-position read the heartbeat runs again on the next pass.
                        if ((count % interval) == 0)
                        {
                            if (!string.IsNullOrEmpty(_project.FLHbAddr?.Trim()))
                            {
                                // A failed heartbeat read shows offline, waits FLHbInterval ms
                                // (1000 when 0) and skips the rest of the pass.
                                var rd = _commService.ReadInt16(_project.FLHbAddr);
                                if (!rd.IsSuccess)
                                {
                                    LoggerService.LoggerInfo("【流水线】心跳读取【" + _project.FLHbAddr + "】, 结果失败信息:" + rd.Message,
                                        null, "_flowLineTask",
                                        "【FlowLine】Read HeartBeat address【" + _project.FLHbAddr + "】failed reason " + rd.Message);
                                    var offlineText = PrismProvider.LanguageManager["掉线"];
                                    PrismProvider.EventAggregator.GetEvent<FlowLineDisplayEvent>().Publish(offlineText);
                                    Task.Delay(_project.FLHbInterval == 0 ? 1000 : _project.FLHbInterval,
                                        _tokenSource.Token).Wait();
                                    continue;
                                }

                                var res = rd.Content;
                                var value = short.TryParse(res.ToString(), out var tValue) ? tValue : 0;

                                // Toggles the value: 1 becomes 0, anything else, such as 0, 2 or
                                // unparsable text, becomes 1.
                                value = value == 1 ? 0 : 1;
                                var wtRd = _commService.Write(_project.FLHbAddr, (short)value);
                                // A failed heartbeat write is only logged; the pass goes on.
                                if (!wtRd.IsSuccess)
                                {
                                    LoggerService.LoggerInfo("【流水线】心跳写入【" + _project.FLHbAddr + "】, 结果失败信息:" + wtRd.Message,
                                        null, "_flowLineTask",
                                        "【FlowLine】Write HeartBeat address【" + _project.FLHbAddr + "】failed for the reason: " + wtRd.Message);
                                }
                            }
                        }

                        // Runs on every pass after the heartbeat, under the same lock as the
                        // TriggerCountEvent handler.
                        lock (_context) ReportFlowLineModulesInfo();

                        // While clearing, the heartbeat and the refresh above still run; each pass
                        // waits 2 s and resets lastInState, so the first nonzero in-position after
                        // clearing counts as a new edge.
                        if (_clearLineFlag)
                        {
                            LoggerService.LoggerInfo("【流水线】开始清线，清线结束后，才能继续分档。如果清线后，未工作，需要'手动触发流程'一次",
                                null, "_flowLineTask",
                                "【FlowLine】Begin to clear line, and need to wait the process completed, then it;s allowed to start work");
                            Task.Delay(2000, _tokenSource.Token).Wait();
                            lastInState = 0;
                            continue;
                        }
                        var inState = 0;

                        // The in-position source, in order: the line state service when
                        // BarcodeCheckFlag is set, then GaltaVo, then the PLC address.
                        if (_project.BarcodeCheckFlag)
                        {
                            // Blocks this loop thread until the service answers; a null state
                            // counts as not in position.
                            var state = _lineStateService.GetLineStateAsync().GetAwaiter().GetResult();
                            inState = state != null && state.ModuleInPosition ? 1 : 0;
                        }
                        else
                        {
                            // When EapConfig.UseGaltavoArrived is set, GaltaVo.Arrived() supplies
                            // the state after a 200 ms pause and the PLC address is not read.
                            if (EapConfig.UseGaltavoArrived)
                            {
                                Thread.Sleep(200);
                                inState =  GaltaVo.Arrived();                                
                            }
                            else
                            {
                                // A failed read shows offline, waits and skips the rest of the
                                // pass without touching lastInState or count.
                                var rd = _commService.ReadInt16(_project.FLInpositionAddr);
                                if (!rd.IsSuccess)
                                {
                                    LoggerService.LoggerInfo("【流水线】到位信号读取结果失败, 消息:" + rd.Message, null,
                                        "_flowLineTask", "【FlowLine】Read ready address failed because " + rd.Message);
                                    var offlineText = PrismProvider.LanguageManager["掉线"];
                                    PrismProvider.EventAggregator.GetEvent<FlowLineDisplayEvent>().Publish(offlineText);
                                    Task.Delay(_project.FLHbInterval == 0 ? 1000 : _project.FLHbInterval, _tokenSource.Token)
                                        .Wait();
                                    continue;
                                }

                                // The raw value is used as it is; any nonzero value counts as a
                                // module in position below.
                                inState = rd.Content;
                            }
                        }
                       

                        PrismProvider.EventAggregator.GetEvent<InPositionDisplayEvent>().Publish(inState.ToString());
                        // Stamped on every pass, so each published context carries the time of the
                        // pass that published it.
                        _context.StartTime = DateTime.Now;
                        // Only the exact value 1 gets the 200 ms settle time before a possible
                        // trigger.
                        if (inState == 1)
                        {
                            Thread.Sleep(200);
                        }

                        // Pairs with the FEEDBACK handler, which writes 1 to FLFeedbackAddr: once
                        // in-position reads 0, a 1 still there is reset to 0 so the next module
                        // starts from a cleared signal. The address is read on every pass with
                        // in-position 0.
                        if (inState == 0 && _project.FLFeedbackEnabled)
                        {
                            if (string.IsNullOrEmpty(_project.FLFeedbackAddr))
                            {
                                LoggerService.LoggerInfo("【流水线】未配置分类获取信号地址", null, "_flowLineTask",
                                    "【FlowLine】Has no Completion address configured");
                            }
                            else
                            {
                                var feedbackRes = _commService.ReadInt16(_project.FLFeedbackAddr);
                                if (feedbackRes.IsSuccess)
                                {
                                    var rdValue = feedbackRes.Content;
                                    if (rdValue.ToString() == "1")
                                    {
                                        short value = 0;
                                        var writeResult = _commService.Write(_project.FLFeedbackAddr,
                                            value);
                                        LoggerService.LoggerInfo(
                                            $"【分类获取复位】地址【{_project.FLFeedbackAddr}】,复位为【{value}】的结果:{(writeResult.IsSuccess ? "成功" : "失败")}",
                                            null, "_flowLineTask",
                                            $"【FlowLine】Reset value 【{value}】 to address 【{_project.FLFeedbackAddr}】 result {(writeResult.IsSuccess ? "成功" : "失败")}");
                                    }
                                }
                                else
                                {
                                    LoggerService.LoggerInfo("【分类获取】地址【" + _project.FLFeedbackAddr + "】,读取结果失败", null,
                                        "_flowLineTask", "【FlowLine】Read 【" + _project.FLFeedbackAddr + "】 failed");
                                }
                            }
                        }

                        // Triggers on a change to a nonzero value: 0 to 1 triggers, 1 to 1 does
                        // not, 1 to 2 triggers and 1 to 0 does not, so a module held in position
                        // fires once.
                        if (inState != 0 && lastInState != inState)
                        {
                            // lastInState is still updated below, so a module already in position
                            // when work resumes does not trigger; a new edge or a manual trigger
                            // is needed.
                            if (!WorkControlFlag)
                            {
                                LoggerService.LoggerInfo("【流水线】当前分档控制为停止状态，无法进行自动触发分档", null, "_flowLineTask",
                                    "【FlowLine】Current working state is stop and no further operation is allowed");
                            }
                            else
                            {
                                LoggerService.LoggerInfo("【正常流程开始】组件到位----------------", null, "_flowLineTask",
                                    "【WorkFlow】Started.....................");
                                LoggerService.LoggerInfo($"【流水线】到位信号【{_project.FLInpositionAddr}】值为【{inState}】，触发流程工作",
                                    null, "_flowLineTask",
                                    $"【FlowLine】Read ready address 【{_project.FLInpositionAddr}】 value 【{inState}】, by which the work flow was triggered");
                                // Without a scanner the barcode comes from the PLC; with one,
                                // SCANED is published without reading a barcode here.
                                if (!_project.ScannerEnabled)
                                {
                                    if (string.IsNullOrEmpty(_project.BarcodeAddress))
                                    {
                                        LoggerService.LoggerInfo("【流水线】条码地址为空", null, "_flowLineTask",
                                            "【FlowLine】Barcode address is empty");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Up to five reads: a failed read retries at once, a
                                            // repeat of the last barcode waits 1 s and retries,
                                            // and the fifth read is accepted even if it repeats.
                                            // If all five fail, nothing is published for this
                                            // module.
                                            for (var i = 0; i < 5; i++)
                                            {
                                                LoggerService.LoggerInfo(
                                                    $"【流水线】[{i + 1}]开始读取PLC条码【{_project.BarcodeAddress}】数据，读取长度为:{_project.BarcodeLength ?? 1}",
                                                    null, "_flowLineTask",
                                                    $"【FlowLine】[{i + 1}]Start to read PLC barcode address【{_project.BarcodeAddress}】with length {_project.BarcodeLength ?? 1}");
                                                // A null BarcodeLength reads length 1.
                                                var code = _commService.ReadString(_project.BarcodeAddress,
                                                    (ushort)(_project.BarcodeLength ?? 1));
                                                if (code.IsSuccess)
                                                {
                                                    // Trimmed, with null content becoming an empty
                                                    // string.
                                                    _context.Barcode = code.Content?.ToString()?.Trim() ?? string.Empty;
                                                    
                                                    // Example: the last module was "A1" and reads 1 to 4
                                                    // still return "A1", so each waits 1 s; read 5
                                                    // returns "A1" again and is published anyway.
                                                    if (!string.IsNullOrEmpty(_lastBarcode) && _context.Barcode == _lastBarcode)
                                                    {
                                                        LoggerService.LoggerInfo($"【流水线】[{i + 1}]读取条码为{_context.Barcode}, 和上一次组件条码一致，将会重新读取条码",
                                                            _context.Barcode, "_flowLineTask",
                                                            $"【Feedback】[{i + 1}]Barcode content is {_context.Barcode} is the same as last barcode, so it will read again");
                                                        if (5 != i + 1)
                                                        {
                                                            Task.Delay(1000, _tokenSource.Token).Wait();
                                                            continue;
                                                        }
                                                    }
                                                    // Recorded before publishing, so the next module's
                                                    // reads are compared against this one.
                                                    _lastBarcode = _context.Barcode;
                                                    LoggerService.LoggerInfo(
                                                        $"【流水线】[{i + 1}]读取条码为{_context.Barcode}, 长度为:{_context.Barcode?.Length ?? 0}",
                                                        _context.Barcode, "_flowLineTask",
                                                        $"【Feedback】[{i + 1}]Barcode content is {_context.Barcode} with length {_context.Barcode?.Length ?? 0}");
                                                    // This flag is set only on the automatic paths, not
                                                    // on manual triggers.
                                                    PrismProvider.PrcressFlag = true;
                                                    _context.SetNextProcess(ProcessEventType.SCANED);
                                                    // Adapt creates a new ProcessContext, so later
                                                    // changes to _context by this loop do not reach
                                                    // subscribers.
                                                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>()
                                                        .Publish(_context.Adapt<ProcessContext>());
                                                    break;
                                                }
                                                LoggerService.LoggerInfo($"【流水线】[{i + 1}]读取条码失败, {code.Message}", null,
                                                    "_flowLineTask",
                                                    $"【FlowLine】[{i + 1}]Read barcode failed for the reason: {code.Message}");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LoggerService.LoggerInfo("【流水线】读取条码出错, " + ex.Message, null, "_flowLineTask",
                                                "【FlowLine】Read barcode error:  " + ex.Message);
                                        }
                                    }
                                }
                                else //自带扫码枪，扫码并分类
                                {
                                    PrismProvider.PrcressFlag = true;
                                    _context.SetNextProcess(ProcessEventType.SCANED);
                                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>()
                                        .Publish(_context.Adapt<ProcessContext>());
                                }
                            }
                        }
                        else if (_triggerFlow)
                        {
                            // Reached only on passes without an in-position edge, and not gated by
                            // WorkControlFlag; the flag is cleared before any read, so a failure
                            // drops the request.
                            LoggerService.LoggerInfo("【手动触发流程开始】----------------", null, "_flowLineTask",
                                "【FlowLine】Manual trigger is started ..................");
                            _triggerFlow = false;
                            if (_project.ScannerEnabled)
                            {
                                LoggerService.LoggerInfo("【流水线】手动触发流程工作", null, "_flowLineTask",
                                    "【FlowLine】Manual workflow is workding");
                                _context.SetNextProcess(ProcessEventType.SCANED);
                                PrismProvider.EventAggregator.GetEvent<ProcessEvent>()
                                    .Publish(_context.Adapt<ProcessContext>());
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(_project.BarcodeAddress))
                                {
                                    LoggerService.LoggerInfo("【流水线】条码地址为空", null, "_flowLineTask",
                                        "【FlowLine】Barcode address is empty");
                                    // Without a barcode address the manual flow starts at START
                                    // instead of SCANED.
                                    _context.SetNextProcess(ProcessEventType.START);
                                    PrismProvider.EventAggregator.GetEvent<ProcessEvent>()
                                        .Publish(_context.Adapt<ProcessContext>());
                                }
                                else
                                {
                                    try
                                    {
                                        LoggerService.LoggerInfo(
                                            $"【流水线】开始读取PLC条码【{_project.BarcodeAddress}】数据，读取长度为:{_project.BarcodeLength ?? 1}",
                                            null, "_flowLineTask",
                                            $"【FlowLine】Read PLC barcode address 【{_project.BarcodeAddress}】 with length {_project.BarcodeLength ?? 1}");
                                        // A single read with no duplicate check, and _lastBarcode
                                        // is left unchanged.
                                        var code = _commService.ReadString(_project.BarcodeAddress,
                                            (ushort)(_project.BarcodeLength ?? 1));
                                        if (code.IsSuccess)
                                        {
                                            _context.Barcode = code.Content?.ToString()?.Trim() ?? string.Empty;
                                            LoggerService.LoggerInfo(
                                                $"【流水线】读取条码为{_context.Barcode}, 长度为:{_context.Barcode?.Length ?? 0}",
                                                _context.Barcode, "_flowLineTask",
                                                $"【Feedback】Read barcode value {_context.Barcode} with length {_context.Barcode?.Length ?? 0}");
                                            _context.SetNextProcess(ProcessEventType.SCANED);
                                            PrismProvider.EventAggregator.GetEvent<ProcessEvent>()
                                                .Publish(_context.Adapt<ProcessContext>());
                                        }
                                        else
                                        {
                                            LoggerService.LoggerInfo("【流水线】读取条码失败, " + code.Message, null, "_flowLineTask",
                                                "【FlowLine】Read barcode failed because " + code.Message);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LoggerService.LoggerInfo("【流水线】读取条码出错, " + ex.Message, null, "_flowLineTask",
                                            "【FlowLine】Read barcode error because " + ex.Message);
                                    }
                                }
                            }
                        }
                        else if (_manualGrading)
                        {
                            // Manual grading skips scanning: the barcode is a language-manager
                            // text, the tray comes from ManualGradingTrayNo and the flow goes
                            // straight to SCHED.
                            _manualGrading = false;
                            LoggerService.LoggerInfo($"【流水线】手动分档流程工作，挡位为【{ManualGradingTrayNo}】", null,
                                "_flowLineTask", $"【FlowLine】Manual grading to tray no 【{ManualGradingTrayNo}】");
                            var barcode = PrismProvider.LanguageManager["手动分档"];
                            _context.Barcode = barcode;
                            _context.TrayNo = ManualGradingTrayNo;
                            _context.SetNextProcess(ProcessEventType.SCHED);
                            PrismProvider.EventAggregator.GetEvent<ProcessEvent>()
                                .Publish(_context.Adapt<ProcessContext>());
                        }

                        // Reached only by passes without an exception or early continue, so those
                        // passes neither move the edge state nor the heartbeat count.
                        lastInState = inState;
                        ++count;
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the pass is repeated after the delay below, with
                        // lastInState and count unchanged.
                        LoggerService.LoggerInfo("【流水线】读取数据出错Message:" + ex.Message, null, "_flowLineTask",
                            "【FlowLine】Read data error meassge: " + ex.Message);
                        LoggerService.LoggerInfo("【流水线】读取数据出错 StackTrace:" + ex.StackTrace, null, "_flowLineTask",
                            "【FlowLine】Read data error StackTrace: " + ex.Message);
                    }

                    try
                    {
                        // Paces the loop at about 100 ms per pass; a cancelled token makes this
                        // throw, which is swallowed so the while condition ends the loop.
                        Task.Delay(100, _tokenSource.Token).Wait();
                    }
                    catch
                    {
                    }
                }
                // Logged once when the loop ends after cancellation.
                LoggerService.LoggerInfo("【流水线】设备停止工作", null, "_flowLineTask", "【FlowLine】PLC stop working");
            }, _tokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default));
}
