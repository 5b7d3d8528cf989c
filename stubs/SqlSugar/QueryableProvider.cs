// Stand-in for SqlSugar's ISugarQueryable<T>: Where, OrderByDescending, Skip, Take, ToList, Count, First and
// Includes of one-to-many navigations (optionally filtered with .Where(...).ToList()), loaded through the child's key.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

public class QueryableProvider<T> where T : class, new()
{
    private readonly SqlSugarClient _client;
    private readonly List<string> _wheres = new();
    private readonly List<object?> _parameters = new();
    private readonly List<string> _orders = new();
    private readonly List<(PropertyInfo Navigation, LambdaExpression? Filter)> _includes = new();
    private int? _skip;
    private int? _take;

    internal QueryableProvider(SqlSugarClient client)
    {
        _client = client;
    }

    public QueryableProvider<T> Where(Expression<Func<T, bool>> expression)
    {
        _wheres.Add(SqlTranslator.Where(expression, _parameters));
        return this;
    }

    public QueryableProvider<T> OrderByDescending(Expression<Func<T, object>> expression)
    {
        _orders.Add(SqlTranslator.Column(expression) + " DESC");
        return this;
    }

    public QueryableProvider<T> Skip(int index)
    {
        _skip = index;
        return this;
    }

    public QueryableProvider<T> Take(int num)
    {
        _take = num;
        return this;
    }

    public QueryableProvider<T> Includes<TReturn>(Expression<Func<T, List<TReturn>>> include)
    {
        var body = include.Body;
        LambdaExpression? filter = null;
        // x => x.Children.Where(c => ...).ToList()
        if (body is MethodCallExpression { Method.Name: nameof(Enumerable.ToList) } toList &&
            toList.Arguments[0] is MethodCallExpression { Method.Name: nameof(Enumerable.Where) } where)
        {
            body = where.Arguments[0];
            filter = (LambdaExpression)where.Arguments[1];
        }

        if (body is not MemberExpression { Member: PropertyInfo navigation })
        {
            throw new NotSupportedException($"SqlSugar stand-in: include {include} is not supported");
        }

        _includes.Add((navigation, filter));
        return this;
    }

    public List<T> ToList()
    {
        var info = EntityInfo.Get(typeof(T));
        var sql = $"SELECT * FROM {EntityInfo.Quote(info.TableName)}{WhereClause()}";
        if (_orders.Count > 0) sql += " ORDER BY " + string.Join(", ", _orders);
        if (_take != null || _skip != null) sql += $" LIMIT {_take ?? -1} OFFSET {_skip ?? 0}";

        var entities = _client.Read(typeof(T), sql, _parameters).Cast<T>().ToList();
        foreach (var include in _includes)
        {
            foreach (var entity in entities)
            {
                LoadNavigation(info, entity, include.Navigation, include.Filter);
            }
        }

        return entities;
    }

    public int Count()
    {
        var info = EntityInfo.Get(typeof(T));
        var count = _client.Scalar($"SELECT COUNT(*) FROM {EntityInfo.Quote(info.TableName)}{WhereClause()}", _parameters);
        return Convert.ToInt32(count);
    }

    /// <summary>The first row, or null when nothing matches.</summary>
    public T? First()
    {
        _take = 1;
        return ToList().FirstOrDefault();
    }

    public T? First(Expression<Func<T, bool>> expression)
    {
        return Where(expression).First();
    }

    private string WhereClause() => _wheres.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", _wheres);

    private void LoadNavigation(EntityInfo parentInfo, T parent, PropertyInfo navigation, LambdaExpression? filter)
    {
        var attribute = navigation.GetCustomAttribute<Navigate>()
                        ?? throw new NotSupportedException($"SqlSugar stand-in: {navigation.Name} has no [Navigate]");
        // The NavigateType is never read: every navigation is loaded as one-to-many, with the
        // attribute's name taken as the child's column that holds the parent key, whereas SqlSugar
        // also loads one-to-one and many-to-many navigations.
        var childType = navigation.PropertyType.GetGenericArguments()[0];
        var childInfo = EntityInfo.Get(childType);
        var parameters = new List<object?> { parentInfo.PrimaryKey!.GetValue(parent) };
        var sql = $"SELECT * FROM {EntityInfo.Quote(childInfo.TableName)} WHERE {EntityInfo.Quote(attribute.Name)} = @p0";
        if (filter != null) sql += " AND " + SqlTranslator.Where(filter, parameters);
        if (childInfo.PrimaryKey != null) sql += " ORDER BY " + EntityInfo.Quote(childInfo.PrimaryKey.Name);

        var list = (IList)Activator.CreateInstance(navigation.PropertyType)!;
        foreach (var child in _client.Read(childType, sql, parameters))
        {
            list.Add(child);
        }

        navigation.SetValue(parent, list);
    }
}
