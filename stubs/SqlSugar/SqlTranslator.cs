// Stand-in for SqlSugar's expression-to-SQL translation: comparisons, &&, !, bool members, string.IsNullOrEmpty
// and string.Contains over the entity's columns; every other sub-expression is evaluated and sent as a parameter.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

internal class SqlTranslator
{
    private readonly ParameterExpression _entity;
    private readonly List<object?> _parameters;

    private SqlTranslator(ParameterExpression entity, List<object?> parameters)
    {
        _entity = entity;
        _parameters = parameters;
    }

    /// <summary>Translates a predicate; its values are appended to <paramref name="parameters"/> as @p0, @p1, …</summary>
    public static string Where(LambdaExpression predicate, List<object?> parameters) =>
        new SqlTranslator(predicate.Parameters[0], parameters).Predicate(predicate.Body);

    /// <summary>Translates a column selector such as <c>m =&gt; m.Id</c>.</summary>
    public static string Column(LambdaExpression selector) =>
        new SqlTranslator(selector.Parameters[0], new List<object?>()).Value(selector.Body);

    private string Predicate(Expression expression)
    {
        expression = StripConvert(expression);
        switch (expression)
        {
            case BinaryExpression { NodeType: ExpressionType.AndAlso } and:
                return $"({Predicate(and.Left)} AND {Predicate(and.Right)})";
            case UnaryExpression { NodeType: ExpressionType.Not } not:
                return $"(NOT {Predicate(not.Operand)})";
            case BinaryExpression binary:
                return Comparison(binary);
            case MethodCallExpression call when UsesEntity(call):
                return Method(call);
            default:
                // a bool column or a bool value used as a condition
                return $"({Value(expression)} = 1)";
        }
    }

    private string Comparison(BinaryExpression binary)
    {
        var op = binary.NodeType switch
        {
            ExpressionType.Equal => "=",
            ExpressionType.NotEqual => "<>",
            ExpressionType.GreaterThan => ">",
            ExpressionType.GreaterThanOrEqual => ">=",
            ExpressionType.LessThan => "<",
            ExpressionType.LessThanOrEqual => "<=",
            _ => throw new NotSupportedException($"SqlSugar stand-in: operator {binary.NodeType} is not supported")
        };
        var left = Value(binary.Left);
        var right = Value(binary.Right);
        if (right == "NULL" || left == "NULL")
        {
            var operand = right == "NULL" ? left : right;
            if (op == "=") return $"({operand} IS NULL)";
            if (op == "<>") return $"({operand} IS NOT NULL)";
        }

        return $"({left} {op} {right})";
    }

    private string Method(MethodCallExpression call)
    {
        if (call.Method.DeclaringType == typeof(string) && call.Method.Name == nameof(string.IsNullOrEmpty))
        {
            var value = Value(call.Arguments[0]);
            return $"({value} IS NULL OR {value} = '')";
        }

        if (call.Method.DeclaringType == typeof(string) && call.Method.Name == nameof(string.Contains) && call.Object != null)
        {
            // instr matches case-sensitively, whereas SqlSugar turns Contains into LIKE, which
            // SQLite compares without regard to ASCII case.
            return $"(instr({Value(call.Object)}, {Value(call.Arguments[0])}) > 0)";
        }

        // Any other string method on a column throws, StartsWith and EndsWith included, whereas
        // SqlSugar translates those two to LIKE.
        throw new NotSupportedException($"SqlSugar stand-in: method {call.Method.Name} is not supported");
    }

    private string Value(Expression expression)
    {
        expression = StripConvert(expression);
        if (expression is MemberExpression member && member.Expression == _entity)
        {
            return EntityInfo.Quote(member.Member.Name);
        }

        if (UsesEntity(expression))
        {
            if (expression is BinaryExpression or MethodCallExpression or UnaryExpression { NodeType: ExpressionType.Not })
            {
                return Predicate(expression);
            }

            throw new NotSupportedException($"SqlSugar stand-in: expression {expression} is not supported");
        }

        var value = Expression.Lambda(expression).Compile().DynamicInvoke();
        if (value == null) return "NULL";

        _parameters.Add(value);
        return "@p" + (_parameters.Count - 1);
    }

    private bool UsesEntity(Expression expression)
    {
        var finder = new ParameterFinder(_entity);
        finder.Visit(expression);
        return finder.Found;
    }

    private static Expression StripConvert(Expression expression)
    {
        while (expression is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } convert)
        {
            expression = convert.Operand;
        }

        return expression;
    }

    private class ParameterFinder : ExpressionVisitor
    {
        private readonly ParameterExpression _parameter;

        public ParameterFinder(ParameterExpression parameter)
        {
            _parameter = parameter;
        }

        public bool Found { get; private set; }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            Found |= node == _parameter;
            return node;
        }
    }
}
