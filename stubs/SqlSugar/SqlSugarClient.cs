// Stand-in for SqlSugar's client (ISqlSugarClient, SqlSugarClient, ConnectionConfig, CodeFirst) over
// Microsoft.Data.Sqlite: each call opens a connection to the configured SQLite database and closes it again.
using Microsoft.Data.Sqlite;

namespace SqlSugar;

public enum DbType
{
    Sqlite
}

public class ConnectionConfig
{
    public string ConnectionString { get; set; } = string.Empty;

    public DbType DbType { get; set; } = DbType.Sqlite;

    public bool IsAutoCloseConnection { get; set; } = true;
}

public interface ISqlSugarClient
{
    CodeFirstProvider CodeFirst { get; }

    QueryableProvider<T> Queryable<T>() where T : class, new();

    InsertableProvider<T> Insertable<T>(T insertObj) where T : class, new();

    UpdateableProvider<T> Updateable<T>(T updateObj) where T : class, new();
}

public class SqlSugarClient : ISqlSugarClient
{
    private readonly ConnectionConfig _config;

    public SqlSugarClient(ConnectionConfig config)
    {
        _config = config;
        CodeFirst = new CodeFirstProvider(this);
    }

    public CodeFirstProvider CodeFirst { get; }

    public QueryableProvider<T> Queryable<T>() where T : class, new() => new(this);

    public InsertableProvider<T> Insertable<T>(T insertObj) where T : class, new() => new(this, insertObj);

    public UpdateableProvider<T> Updateable<T>(T updateObj) where T : class, new() => new(this, updateObj);

    internal SqliteConnection Open()
    {
        // Only the connection string is read, and DbType and IsAutoCloseConnection are ignored. So
        // every call opens and closes its own connection, even where SqlSugar would keep one open
        // because IsAutoCloseConnection is false.
        var connection = new SqliteConnection(_config.ConnectionString);
        connection.Open();
        return connection;
    }

    internal static SqliteCommand Command(SqliteConnection connection, string sql, IReadOnlyList<object?> parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        for (var i = 0; i < parameters.Count; i++)
        {
            command.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
        }

        return command;
    }

    internal int Execute(string sql, IReadOnlyList<object?> parameters)
    {
        using var connection = Open();
        using var command = Command(connection, sql, parameters);
        return command.ExecuteNonQuery();
    }

    internal object? Scalar(string sql, IReadOnlyList<object?> parameters)
    {
        using var connection = Open();
        using var command = Command(connection, sql, parameters);
        return command.ExecuteScalar();
    }

    /// <summary>Reads the rows of <paramref name="sql"/> into new entities of the given type.</summary>
    internal List<object> Read(Type entityType, string sql, IReadOnlyList<object?> parameters)
    {
        var info = EntityInfo.Get(entityType);
        var result = new List<object>();
        using var connection = Open();
        using var command = Command(connection, sql, parameters);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var entity = Activator.CreateInstance(entityType)!;
            foreach (var column in info.Columns)
            {
                column.SetValue(entity, EntityInfo.ToPropertyValue(reader[column.Name], column.PropertyType));
            }

            result.Add(entity);
        }

        return result;
    }
}

public class CodeFirstProvider
{
    private readonly SqlSugarClient _client;

    internal CodeFirstProvider(SqlSugarClient client)
    {
        _client = client;
    }

    /// <summary>Creates the table of each entity type that does not exist yet.</summary>
    public void InitTables(params Type[] entityTypes)
    {
        foreach (var type in entityTypes)
        {
            var info = EntityInfo.Get(type);
            var columns = string.Join(", ", info.Columns.Select(info.ColumnDefinition));
            // CREATE TABLE IF NOT EXISTS leaves an existing table untouched, whereas SqlSugar's
            // InitTables also adds columns that the entity class has gained.
            _client.Execute($"CREATE TABLE IF NOT EXISTS {EntityInfo.Quote(info.TableName)} ({columns})", Array.Empty<object?>());
        }
    }
}
