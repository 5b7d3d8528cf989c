// Stand-in for SqlSugar's entity mapping: the table and columns of an entity class, and the conversion of SQLite
// values back to property types.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace SqlSugar;

internal class EntityInfo
{
    private static readonly ConcurrentDictionary<Type, EntityInfo> _cache = new();

    private EntityInfo(Type type)
    {
        Type = type;
        TableName = type.GetCustomAttribute<SugarTable>()?.TableName ?? type.Name;
        Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && IsColumnType(p.PropertyType))
            .Where(p => !p.IsDefined(typeof(Navigate)))
            .ToList();
        // Only the first property marked IsPrimaryKey becomes the key, and updates and includes
        // match rows on it alone, whereas SqlSugar also maps a key made of several columns.
        PrimaryKey = Columns.FirstOrDefault(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);
        IsIdentity = PrimaryKey?.GetCustomAttribute<SugarColumn>()?.IsIdentity == true;
    }

    public Type Type { get; }

    public string TableName { get; }

    public List<PropertyInfo> Columns { get; }

    public PropertyInfo? PrimaryKey { get; }

    public bool IsIdentity { get; }

    public static EntityInfo Get(Type type) => _cache.GetOrAdd(type, t => new EntityInfo(t));

    public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    public string ColumnDefinition(PropertyInfo column)
    {
        var type = Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType;
        var sqlType = type == typeof(string) || type == typeof(DateTime) ? "TEXT"
            : type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? "REAL"
            : "INTEGER";
        var definition = Quote(column.Name) + " " + sqlType;
        if (column == PrimaryKey) definition += IsIdentity ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
        return definition;
    }

    public static object? ToPropertyValue(object? value, Type propertyType)
    {
        if (value == null || value is DBNull) return null;

        var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        if (type == typeof(bool)) return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
        if (type == typeof(DateTime)) return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    private static bool IsColumnType(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
    }
}
