// Stand-in for SqlSugar's IInsertable<T> and IUpdateable<T>: one row, written with parameters; an identity key is
// left to SQLite on insert and read back by ExecuteReturnEntity; an update finds its row by the primary key.
namespace SqlSugar;

public class InsertableProvider<T> where T : class, new()
{
    private readonly SqlSugarClient _client;
    private readonly T _entity;

    internal InsertableProvider(SqlSugarClient client, T entity)
    {
        _client = client;
        _entity = entity;
    }

    public int ExecuteCommand()
    {
        using var connection = _client.Open();
        using var command = Command(connection);
        return command.ExecuteNonQuery();
    }

    public T ExecuteReturnEntity()
    {
        var info = EntityInfo.Get(typeof(T));
        using var connection = _client.Open();
        using (var command = Command(connection))
        {
            command.ExecuteNonQuery();
        }

        if (info.IsIdentity)
        {
            using var idCommand = SqlSugarClient.Command(connection, "SELECT last_insert_rowid()", Array.Empty<object?>());
            info.PrimaryKey!.SetValue(_entity, EntityInfo.ToPropertyValue(idCommand.ExecuteScalar(), info.PrimaryKey.PropertyType));
        }

        return _entity;
    }

    private Microsoft.Data.Sqlite.SqliteCommand Command(Microsoft.Data.Sqlite.SqliteConnection connection)
    {
        var info = EntityInfo.Get(typeof(T));
        var columns = info.Columns.Where(c => !(info.IsIdentity && c == info.PrimaryKey)).ToList();
        var names = string.Join(", ", columns.Select(c => EntityInfo.Quote(c.Name)));
        var values = string.Join(", ", columns.Select((_, i) => "@p" + i));
        var sql = $"INSERT INTO {EntityInfo.Quote(info.TableName)} ({names}) VALUES ({values})";
        return SqlSugarClient.Command(connection, sql, columns.Select(c => c.GetValue(_entity)).ToList());
    }
}

public class UpdateableProvider<T> where T : class, new()
{
    private readonly SqlSugarClient _client;
    private readonly T _entity;

    internal UpdateableProvider(SqlSugarClient client, T entity)
    {
        _client = client;
        _entity = entity;
    }

    public int ExecuteCommand()
    {
        var info = EntityInfo.Get(typeof(T));
        var key = info.PrimaryKey ?? throw new NotSupportedException($"SqlSugar stand-in: {typeof(T).Name} has no primary key");
        var columns = info.Columns.Where(c => c != key).ToList();
        var sets = string.Join(", ", columns.Select((c, i) => $"{EntityInfo.Quote(c.Name)} = @p{i}"));
        var parameters = columns.Select(c => c.GetValue(_entity)).Append(key.GetValue(_entity)).ToList();
        var sql = $"UPDATE {EntityInfo.Quote(info.TableName)} SET {sets} WHERE {EntityInfo.Quote(key.Name)} = @p{columns.Count}";
        return _client.Execute(sql, parameters);
    }
}
