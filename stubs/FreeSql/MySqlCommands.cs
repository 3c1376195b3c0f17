// Stand-in for FreeSql's select, update and insert builders; FreeSql itself is not served by the
// package registry here. WHERE expressions may use ==, && and list.Contains(column), with values
// from constants or captured locals; anything else throws NotSupportedException.

using FreeSql.DataAnnotations;
using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace FreeSql;

public abstract class MySqlCommandBuilder<T> where T : class
{
    private readonly string _connectionString;
    private readonly List<string> _conditions = new();
    protected readonly List<object> Values = new();
    protected static readonly PropertyInfo[] Properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
    protected string Table = typeof(T).GetCustomAttribute<TableAttribute>()?.Name ?? typeof(T).Name;

    protected MySqlCommandBuilder(string connectionString)
    {
        _connectionString = connectionString;
    }

    protected string WhereSql => _conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", _conditions);

    protected void AddWhere(Expression<Func<T, bool>> exp)
    {
        _conditions.Add(Translate(exp.Body));
    }

    protected TResult Execute<TResult>(string sql, Func<MySqlCommand, TResult> run)
    {
        using var connection = new MySqlConnection(_connectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        for (var i = 0; i < Values.Count; i++)
        {
            command.Parameters.AddWithValue("@p" + i, Values[i]);
        }

        return run(command);
    }

    protected string Parameter(object value)
    {
        Values.Add(value);
        return "@p" + (Values.Count - 1);
    }

    protected static string ColumnName(PropertyInfo property)
    {
        return "`" + (property.GetCustomAttribute<ColumnAttribute>()?.Name ?? property.Name) + "`";
    }

    protected static string Column(Expression exp)
    {
        exp = StripConvert(exp);
        if (exp is MemberExpression { Expression: ParameterExpression, Member: PropertyInfo property })
        {
            return ColumnName(property);
        }

        throw new NotSupportedException($"Not a column of {typeof(T).Name}: {exp}");
    }

    private string Translate(Expression exp)
    {
        switch (exp)
        {
            case BinaryExpression { NodeType: ExpressionType.AndAlso } and:
                return $"({Translate(and.Left)} AND {Translate(and.Right)})";
            case BinaryExpression { NodeType: ExpressionType.Equal } equal:
                return $"{Column(equal.Left)} = {Parameter(Evaluate(equal.Right))}";
            case MethodCallExpression { Method.Name: "Contains", Object: not null, Arguments.Count: 1 } contains:
                var items = ((IEnumerable)Evaluate(contains.Object)).Cast<object>().Select(Parameter).ToList();
                return $"{Column(contains.Arguments[0])} IN ({string.Join(", ", items)})";
            default:
                throw new NotSupportedException($"Expression not supported: {exp}");
        }
    }

    /// <summary>
    /// The value of a constant or of a captured local, which the compiler keeps as a field of a
    /// closure object.
    /// </summary>
    private static object Evaluate(Expression exp)
    {
        exp = StripConvert(exp);
        switch (exp)
        {
            case ConstantExpression constant:
                return constant.Value;
            case MemberExpression { Member: FieldInfo field } member:
                return field.GetValue(member.Expression == null ? null : Evaluate(member.Expression));
            case MemberExpression { Member: PropertyInfo property } member when member.Expression is not ParameterExpression:
                return property.GetValue(member.Expression == null ? null : Evaluate(member.Expression));
            default:
                throw new NotSupportedException($"Value not supported: {exp}");
        }
    }

    private static Expression StripConvert(Expression exp)
    {
        while (exp is UnaryExpression { NodeType: ExpressionType.Convert } convert)
        {
            exp = convert.Operand;
        }

        return exp;
    }
}

public sealed class MySqlSelect<T> : MySqlCommandBuilder<T> where T : class
{
    public MySqlSelect(string connectionString) : base(connectionString)
    {
    }

    public MySqlSelect<T> AsTable(Func<Type, string, string> tableRule)
    {
        Table = tableRule(typeof(T), Table);
        return this;
    }

    public MySqlSelect<T> Where(Expression<Func<T, bool>> exp)
    {
        AddWhere(exp);
        return this;
    }

    public T First()
    {
        return Query(" LIMIT 1").FirstOrDefault();
    }

    public List<T> ToList()
    {
        return Query("");
    }

    private List<T> Query(string limit)
    {
        var sql = $"SELECT {string.Join(", ", Properties.Select(ColumnName))} FROM `{Table}`{WhereSql}{limit}";
        return Execute(sql, command =>
        {
            var list = new List<T>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var item = Activator.CreateInstance<T>();
                for (var i = 0; i < Properties.Length; i++)
                {
                    if (!reader.IsDBNull(i))
                    {
                        // Convert.ChangeType throws InvalidCastException when the property type is
                        // Nullable<>, so this stub can fill only non-nullable properties, unlike
                        // FreeSql, which maps nullable properties.
                        Properties[i].SetValue(item, Convert.ChangeType(reader.GetValue(i), Properties[i].PropertyType));
                    }
                }

                list.Add(item);
            }

            return list;
        });
    }
}

public sealed class MySqlUpdate<T> : MySqlCommandBuilder<T> where T : class
{
    private readonly List<string> _sets = new();

    public MySqlUpdate(string connectionString) : base(connectionString)
    {
    }

    public MySqlUpdate<T> AsTable(string tableName)
    {
        Table = tableName;
        return this;
    }

    public MySqlUpdate<T> Set<TMember>(Expression<Func<T, TMember>> column, TMember value)
    {
        _sets.Add($"{Column(column.Body)} = {Parameter(value)}");
        return this;
    }

    public MySqlUpdate<T> Where(Expression<Func<T, bool>> exp)
    {
        AddWhere(exp);
        return this;
    }

    public int ExecuteAffrows()
    {
        return Execute($"UPDATE `{Table}` SET {string.Join(", ", _sets)}{WhereSql}", command => command.ExecuteNonQuery());
    }
}

public sealed class MySqlInsert<T> : MySqlCommandBuilder<T> where T : class
{
    private readonly T _source;

    public MySqlInsert(string connectionString, T source) : base(connectionString)
    {
        _source = source;
    }

    public MySqlInsert<T> AsTable(string tableName)
    {
        Table = tableName;
        return this;
    }

    /// <summary>
    /// Inserts every column but the identity one and returns the id MySQL gave the new row.
    /// </summary>
    public long ExecuteIdentity()
    {
        var columns = Properties.Where(a => a.GetCustomAttribute<ColumnAttribute>()?.IsIdentity != true).ToList();
        var parameters = columns.Select(a => Parameter(a.GetValue(_source))).ToList();
        var sql = $"INSERT INTO `{Table}` ({string.Join(", ", columns.Select(ColumnName))}) VALUES ({string.Join(", ", parameters)})";
        return Execute(sql, command =>
        {
            command.ExecuteNonQuery();
            return command.LastInsertedId;
        });
    }
}
