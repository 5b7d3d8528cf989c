/*
 * Reads and writes the line state, which is kept as a single row of the LineState table in
 * PrismProvider.DB. Both methods act on the first row only, so any extra rows are ignored. The
 * database work runs synchronously and is wrapped in already-completed tasks.
 */
using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Cores.Ioc;
using Prirelin.Net.Entities.Records;

namespace Application.FlowLine.Services;

/// <summary>
/// 流水线状态保存在数据库的LineState表中（一行）
/// </summary>
[ExportedService]
public class LineStateService : ILineStateService
{
    public Task<LineStateDto?> GetLineStateAsync()
    {
        var state = PrismProvider.DB.Queryable<LineState>().First();
        // A null barcode in the row comes back as an empty string.
        return Task.FromResult(state == null ? null : new LineStateDto(state.ModuleInPosition, state.Barcode ?? string.Empty));
    }

    public Task<bool> UpdateLineStateAsync(LineStateDto lineState)
    {
        var state = PrismProvider.DB.Queryable<LineState>().First();
        // With no row yet, the first save inserts one; every later save updates that row.
        if (state == null)
        {
            state = new LineState { ModuleInPosition = lineState.ModuleInPosition, Barcode = lineState.Barcode };
            return Task.FromResult(PrismProvider.DB.Insertable(state).ExecuteCommand() > 0);
        }

        state.ModuleInPosition = lineState.ModuleInPosition;
        state.Barcode = lineState.Barcode;
        return Task.FromResult(PrismProvider.DB.Updateable(state).ExecuteCommand() > 0);
    }
}
