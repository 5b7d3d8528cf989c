/*
 * Opens a SqlSugar client over a SQLite file and creates any missing tables for the project and
 * record entities.
 */
using Microsoft.Data.Sqlite;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using SqlSugar;

namespace Prirelin.Net.Repositories;

/// <summary>
/// 数据库：SQLite文件上的SqlSugar客户端
/// </summary>
public static class DbContext
{
    /// <summary>
    /// 打开数据库文件，并创建缺少的表
    /// </summary>
    public static SqlSugarClient Open(string dbFile)
    {
        // With IsAutoCloseConnection, SqlSugar opens and closes the connection for each operation,
        // so the returned client can be kept without holding a connection open between calls.
        var db = new SqlSugarClient(new ConnectionConfig
        {
            ConnectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString(),
            DbType = DbType.Sqlite,
            IsAutoCloseConnection = true
        });
        // InitTables creates each listed table when it is absent; a new entity must be added to
        // this list or its table is never created.
        db.CodeFirst.InitTables(typeof(ProjectConfig), typeof(FlowLinePosition), typeof(GradingTray), typeof(Ingredient),
            typeof(WorkRecord), typeof(ProductionCount), typeof(VirtualIdRecord), typeof(VirtualIdHistoryRecord),
            typeof(FlowLineRecord), typeof(LineState));
        return db;
    }
}
