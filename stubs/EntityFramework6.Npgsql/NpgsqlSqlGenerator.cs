namespace Lantavo.Stubs.EntityFramework6.Npgsql
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using global::Npgsql;
    using NpgsqlTypes;

    /// <summary>
    /// Writes PostgreSQL SQL for EF6 command trees. Every relational node becomes a sub-select of its own whose
    /// columns get short aliases; a shape tells which alias holds which member of the node's rows.
    /// </summary>
    internal sealed class NpgsqlSqlGenerator
    {
        private readonly Dictionary<string, Value> _variables = new Dictionary<string, Value>();
        private readonly bool _literals;
        private int _aliasCount;

        /// <summary>
        /// Creates a generator.
        /// </summary>
        /// <param name="literals">Whether constants are written as literals (migration scripts) instead of parameters.</param>
        internal NpgsqlSqlGenerator(bool literals)
        {
            _literals = literals;
        }

        /// <summary>
        /// The parameters that the constants became.
        /// </summary>
        internal List<NpgsqlParameter> Parameters { get; } = new List<NpgsqlParameter>();

        /// <summary>
        /// Writes the SQL of a command tree.
        /// </summary>
        /// <param name="tree">The query or modification tree.</param>
        /// <returns>The SQL.</returns>
        internal string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    if (query.Query.ResultType.EdmType is CollectionType)
                    {
                        return Rel(query.Query).Sql;
                    }

                    return "SELECT " + Scalar(query.Query);
                case DbInsertCommandTree insert:
                    return Insert(insert);
                case DbUpdateCommandTree update:
                    return Update(update);
                case DbDeleteCommandTree delete:
                    Bind(delete.Target, null, TableShape(delete.Target.Expression));
                    return "DELETE FROM " + Table(delete.Target.Expression) + " WHERE " + Scalar(delete.Predicate);
                default:
                    throw new NotSupportedException("The provider does not write " + tree.GetType().Name + ".");
            }
        }

        /// <summary>
        /// Quotes an identifier.
        /// </summary>
        internal static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The table name of an entity set, without the schema (everything lives in the default schema).
        /// </summary>
        internal static string TableName(EntitySetBase set)
        {
            var table = set.MetadataProperties.Contains("Table") ? set.MetadataProperties["Table"].Value as string : null;
            return Quote(string.IsNullOrEmpty(table) ? set.Name : table);
        }

        private static string Table(DbExpression scan)
        {
            return TableName(((DbScanExpression)scan).Target);
        }

        private static Shape TableShape(DbExpression scan)
        {
            var shape = new Shape();
            foreach (var property in ((EntityType)((DbScanExpression)scan).Target.ElementType).Properties)
            {
                shape.Members.Add(new KeyValuePair<string, Shape>(property.Name, new Shape { Column = property.Name }));
            }

            return shape;
        }

        private string Insert(DbInsertCommandTree insert)
        {
            Bind(insert.Target, null, TableShape(insert.Target.Expression));
            var sql = new StringBuilder("INSERT INTO ").Append(Table(insert.Target.Expression));
            if (insert.SetClauses.Count == 0)
            {
                sql.Append(" DEFAULT VALUES");
            }
            else
            {
                var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                sql.Append(" (").Append(string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name))));
                sql.Append(") VALUES (").Append(string.Join(", ", clauses.Select(c => Scalar(c.Value)))).Append(")");
            }

            return sql.Append(Returning(insert.Returning)).ToString();
        }

        private string Update(DbUpdateCommandTree update)
        {
            var shape = TableShape(update.Target.Expression);
            Bind(update.Target, null, shape);
            var sql = new StringBuilder("UPDATE ").Append(Table(update.Target.Expression)).Append(" SET ");
            if (update.SetClauses.Count == 0)
            {
                // Nothing to set: touch one column so the rows affected are still counted.
                var column = Quote(shape.Members[0].Value.Column);
                sql.Append(column).Append(" = ").Append(column);
            }
            else
            {
                sql.Append(string.Join(", ", update.SetClauses.Cast<DbSetClause>()
                    .Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Scalar(c.Value))));
            }

            sql.Append(" WHERE ").Append(Scalar(update.Predicate));
            return sql.Append(Returning(update.Returning)).ToString();
        }

        private string Returning(DbExpression returning)
        {
            if (returning == null)
            {
                return string.Empty;
            }

            var row = (DbNewInstanceExpression)returning;
            var properties = ((RowType)row.ResultType.EdmType).Properties;
            return " RETURNING " + string.Join(", ", row.Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(properties[i].Name)));
        }

        private string NextAlias()
        {
            return "t" + (++_aliasCount).ToString(CultureInfo.InvariantCulture);
        }

        private string NextColumn()
        {
            return "c" + (++_aliasCount).ToString(CultureInfo.InvariantCulture);
        }

        private void Bind(DbExpressionBinding binding, string alias, Shape shape)
        {
            _variables[binding.VariableName] = FromShape(alias, shape);
        }

        private static Value FromShape(string alias, Shape shape)
        {
            if (shape.Column != null)
            {
                return new Value { Sql = (alias == null ? string.Empty : alias + ".") + Quote(shape.Column) };
            }

            var value = new Value();
            foreach (var member in shape.Members)
            {
                value.Members.Add(new KeyValuePair<string, Value>(member.Key, FromShape(alias, member.Value)));
            }

            return value;
        }

        /// <summary>
        /// Writes the columns of a value with fresh aliases and gives the shape they make.
        /// </summary>
        private Shape Flatten(Value value, List<string> columns)
        {
            if (value.Sql != null)
            {
                var column = NextColumn();
                columns.Add(value.Sql + " AS " + Quote(column));
                return new Shape { Column = column };
            }

            var shape = new Shape();
            foreach (var member in value.Members)
            {
                shape.Members.Add(new KeyValuePair<string, Shape>(member.Key, Flatten(member.Value, columns)));
            }

            return shape;
        }

        private static IEnumerable<Shape> Leaves(Shape shape)
        {
            return shape.Column != null ? new[] { shape } : shape.Members.SelectMany(m => Leaves(m.Value));
        }

        private static string ColumnList(List<string> columns)
        {
            return columns.Count == 0 ? "1 AS \"c0\"" : string.Join(", ", columns);
        }

        private Relation Rel(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return new Relation { Sql = "SELECT * FROM " + TableName(scan.Target), Shape = TableShape(scan) };
                case DbFilterExpression filter:
                {
                    var input = Rel(filter.Input.Expression);
                    var alias = NextAlias();
                    Bind(filter.Input, alias, input.Shape);
                    return new Relation
                    {
                        Sql = "SELECT * FROM (" + input.Sql + ") AS " + alias + " WHERE " + Scalar(filter.Predicate),
                        Shape = input.Shape,
                    };
                }

                case DbProjectExpression project:
                {
                    DbSortExpression sort = project.Input.Expression as DbSortExpression;
                    var input = Rel(sort != null ? sort.Input.Expression : project.Input.Expression);
                    var alias = NextAlias();
                    Bind(project.Input, alias, input.Shape);
                    var columns = new List<string>();
                    var shape = Flatten(Evaluate(project.Projection), columns);
                    var sql = "SELECT " + ColumnList(columns) + " FROM (" + input.Sql + ") AS " + alias;
                    if (sort != null)
                    {
                        Bind(sort.Input, alias, input.Shape);
                        sql += OrderBy(sort.SortOrder);
                    }

                    return new Relation { Sql = sql, Shape = shape };
                }

                case DbSortExpression sort:
                {
                    var input = Rel(sort.Input.Expression);
                    var alias = NextAlias();
                    Bind(sort.Input, alias, input.Shape);
                    return new Relation { Sql = "SELECT * FROM (" + input.Sql + ") AS " + alias + OrderBy(sort.SortOrder), Shape = input.Shape };
                }

                case DbSkipExpression skip:
                {
                    var input = Rel(skip.Input.Expression);
                    var alias = NextAlias();
                    Bind(skip.Input, alias, input.Shape);
                    return new Relation
                    {
                        Sql = "SELECT * FROM (" + input.Sql + ") AS " + alias + OrderBy(skip.SortOrder) + " OFFSET " + Scalar(skip.Count),
                        Shape = input.Shape,
                    };
                }

                case DbLimitExpression limit:
                {
                    var alias = NextAlias();
                    if (limit.Argument is DbSortExpression sorted)
                    {
                        var sortedInput = Rel(sorted.Input.Expression);
                        Bind(sorted.Input, alias, sortedInput.Shape);
                        return new Relation
                        {
                            Sql = "SELECT * FROM (" + sortedInput.Sql + ") AS " + alias + OrderBy(sorted.SortOrder) + " LIMIT " + Scalar(limit.Limit),
                            Shape = sortedInput.Shape,
                        };
                    }

                    var input = Rel(limit.Argument);
                    return new Relation { Sql = "SELECT * FROM (" + input.Sql + ") AS " + alias + " LIMIT " + Scalar(limit.Limit), Shape = input.Shape };
                }

                case DbDistinctExpression distinct:
                {
                    var input = Rel(distinct.Argument);
                    return new Relation { Sql = "SELECT DISTINCT * FROM (" + input.Sql + ") AS " + NextAlias(), Shape = input.Shape };
                }

                case DbJoinExpression join:
                {
                    var left = Rel(join.Left.Expression);
                    var right = Rel(join.Right.Expression);
                    var leftAlias = NextAlias();
                    var rightAlias = NextAlias();
                    Bind(join.Left, leftAlias, left.Shape);
                    Bind(join.Right, rightAlias, right.Shape);
                    string kind;
                    switch (join.ExpressionKind)
                    {
                        case DbExpressionKind.InnerJoin: kind = " INNER JOIN "; break;
                        case DbExpressionKind.LeftOuterJoin: kind = " LEFT OUTER JOIN "; break;
                        default: kind = " FULL OUTER JOIN "; break;
                    }

                    var row = new Value();
                    row.Members.Add(new KeyValuePair<string, Value>(join.Left.VariableName, _variables[join.Left.VariableName]));
                    row.Members.Add(new KeyValuePair<string, Value>(join.Right.VariableName, _variables[join.Right.VariableName]));
                    var columns = new List<string>();
                    var shape = Flatten(row, columns);
                    return new Relation
                    {
                        Sql = "SELECT " + ColumnList(columns) + " FROM (" + left.Sql + ") AS " + leftAlias + kind + "(" + right.Sql + ") AS "
                            + rightAlias + " ON " + Scalar(join.JoinCondition),
                        Shape = shape,
                    };
                }

                case DbCrossJoinExpression cross:
                {
                    var from = new List<string>();
                    var row = new Value();
                    foreach (var input in cross.Inputs)
                    {
                        var relation = Rel(input.Expression);
                        var alias = NextAlias();
                        Bind(input, alias, relation.Shape);
                        from.Add("(" + relation.Sql + ") AS " + alias);
                        row.Members.Add(new KeyValuePair<string, Value>(input.VariableName, _variables[input.VariableName]));
                    }

                    var columns = new List<string>();
                    var shape = Flatten(row, columns);
                    return new Relation { Sql = "SELECT " + ColumnList(columns) + " FROM " + string.Join(" CROSS JOIN ", from), Shape = shape };
                }

                case DbApplyExpression apply:
                {
                    var input = Rel(apply.Input.Expression);
                    var inputAlias = NextAlias();
                    Bind(apply.Input, inputAlias, input.Shape);
                    var applied = Rel(apply.Apply.Expression);
                    var appliedAlias = NextAlias();
                    Bind(apply.Apply, appliedAlias, applied.Shape);
                    var row = new Value();
                    row.Members.Add(new KeyValuePair<string, Value>(apply.Input.VariableName, _variables[apply.Input.VariableName]));
                    row.Members.Add(new KeyValuePair<string, Value>(apply.Apply.VariableName, _variables[apply.Apply.VariableName]));
                    var columns = new List<string>();
                    var shape = Flatten(row, columns);
                    var kind = apply.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN LATERAL (" : " LEFT OUTER JOIN LATERAL (";
                    return new Relation
                    {
                        Sql = "SELECT " + ColumnList(columns) + " FROM (" + input.Sql + ") AS " + inputAlias + kind + applied.Sql + ") AS " + appliedAlias
                            + (apply.ExpressionKind == DbExpressionKind.CrossApply ? string.Empty : " ON TRUE"),
                        Shape = shape,
                    };
                }

                case DbGroupByExpression group:
                {
                    var input = Rel(group.Input.Expression);
                    var alias = NextAlias();
                    _variables[group.Input.VariableName] = FromShape(alias, input.Shape);
                    _variables[group.Input.GroupVariableName] = FromShape(alias, input.Shape);
                    var properties = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    var columns = new List<string>();
                    var keys = new List<string>();
                    var shape = new Shape();
                    var index = 0;
                    foreach (var key in group.Keys)
                    {
                        var sql = Scalar(key);
                        keys.Add(sql);
                        var column = NextColumn();
                        columns.Add(sql + " AS " + Quote(column));
                        shape.Members.Add(new KeyValuePair<string, Shape>(properties[index++].Name, new Shape { Column = column }));
                    }

                    foreach (var aggregate in group.Aggregates)
                    {
                        var column = NextColumn();
                        columns.Add(Aggregate((DbFunctionAggregate)aggregate) + " AS " + Quote(column));
                        shape.Members.Add(new KeyValuePair<string, Shape>(properties[index++].Name, new Shape { Column = column }));
                    }

                    var sqlText = "SELECT " + ColumnList(columns) + " FROM (" + input.Sql + ") AS " + alias;
                    if (keys.Count > 0)
                    {
                        sqlText += " GROUP BY " + string.Join(", ", keys);
                    }

                    return new Relation { Sql = sqlText, Shape = shape };
                }

                case DbNewInstanceExpression collection when collection.Arguments.Count > 0:
                {
                    // A collection of given rows (as EF makes for Any()): one SELECT without FROM per row.
                    Shape shape = null;
                    var selects = new List<string>();
                    foreach (var argument in collection.Arguments)
                    {
                        var columns = new List<string>();
                        var rowShape = Flatten(Evaluate(argument), columns);
                        if (shape == null)
                        {
                            shape = rowShape;
                        }
                        else
                        {
                            var names = Leaves(shape).Select(s => s.Column).ToList();
                            columns = columns.Select((c, i) => c.Substring(0, c.LastIndexOf(" AS ", StringComparison.Ordinal)) + " AS " + Quote(names[i])).ToList();
                        }

                        selects.Add("SELECT " + ColumnList(columns));
                    }

                    return new Relation { Sql = string.Join(" UNION ALL ", selects), Shape = shape };
                }

                case DbUnionAllExpression union:
                    return SetOperation(union.Left, union.Right, " UNION ALL ");
                case DbIntersectExpression intersect:
                    return SetOperation(intersect.Left, intersect.Right, " INTERSECT ");
                case DbExceptExpression except:
                    return SetOperation(except.Left, except.Right, " EXCEPT ");
                default:
                    throw new NotSupportedException("The provider does not write " + expression.ExpressionKind + " as a relation.");
            }
        }

        private Relation SetOperation(DbExpression leftExpression, DbExpression rightExpression, string operation)
        {
            var left = Rel(leftExpression);
            var right = Rel(rightExpression);
            var leftAlias = NextAlias();
            var rightAlias = NextAlias();
            var leftColumns = new List<string>();
            var shape = Flatten(FromShape(leftAlias, left.Shape), leftColumns);
            var names = Leaves(shape).Select(s => s.Column).ToList();
            var rightColumns = Leaves(right.Shape).Select((s, i) => rightAlias + "." + Quote(s.Column) + " AS " + Quote(names[i])).ToList();
            return new Relation
            {
                Sql = "SELECT " + ColumnList(leftColumns) + " FROM (" + left.Sql + ") AS " + leftAlias + operation
                    + "SELECT " + ColumnList(rightColumns) + " FROM (" + right.Sql + ") AS " + rightAlias,
                Shape = shape,
            };
        }

        private string OrderBy(IList<DbSortClause> clauses)
        {
            if (clauses.Count == 0)
            {
                return string.Empty;
            }

            return " ORDER BY " + string.Join(", ", clauses.Select(c => Scalar(c.Expression) + (c.Ascending ? " ASC" : " DESC")));
        }

        private string Aggregate(DbFunctionAggregate aggregate)
        {
            var arguments = aggregate.Arguments.Select(Scalar).ToList();
            var distinct = aggregate.Distinct ? "DISTINCT " : string.Empty;
            switch (aggregate.Function.Name)
            {
                case "Count": return "CAST(COUNT(" + distinct + arguments[0] + ") AS int4)";
                case "BigCount": return "COUNT(" + distinct + arguments[0] + ")";
                case "Sum":
                case "Max":
                case "Min":
                case "Avg":
                    return aggregate.Function.Name.ToUpperInvariant() + "(" + distinct + arguments[0] + ")";
                default:
                    throw new NotSupportedException("The provider does not write the aggregate " + aggregate.Function.Name + ".");
            }
        }

        private Value Evaluate(DbExpression expression)
        {
            switch (expression)
            {
                case DbVariableReferenceExpression variable:
                    return _variables[variable.VariableName];
                case DbPropertyExpression property:
                {
                    var instance = Evaluate(property.Instance);
                    var member = instance.Members.FirstOrDefault(m => m.Key == property.Property.Name);
                    if (member.Value == null)
                    {
                        throw new NotSupportedException("The member " + property.Property.Name + " is not in the row.");
                    }

                    return member.Value;
                }

                case DbNewInstanceExpression row when row.ResultType.EdmType is RowType rowType:
                {
                    var value = new Value();
                    for (var i = 0; i < row.Arguments.Count; i++)
                    {
                        value.Members.Add(new KeyValuePair<string, Value>(rowType.Properties[i].Name, Evaluate(row.Arguments[i])));
                    }

                    return value;
                }

                default:
                    return new Value { Sql = Scalar(expression) };
            }
        }

        private string Scalar(DbExpression expression)
        {
            switch (expression)
            {
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                {
                    var value = Evaluate(expression);
                    if (value.Sql == null)
                    {
                        throw new NotSupportedException("A row is used as a single value.");
                    }

                    return value.Sql;
                }

                case DbConstantExpression constant:
                    return Constant(constant.Value, constant.ResultType);
                case DbNullExpression nullExpression:
                    return "CAST(NULL AS " + StoreTypeName(nullExpression.ResultType) + ")";
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbComparisonExpression comparison:
                    return "(" + Scalar(comparison.Left) + ComparisonOperator(comparison.ExpressionKind) + Scalar(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                {
                    var value = Evaluate(isNull.Argument);
                    if (value.Sql != null)
                    {
                        return "(" + value.Sql + " IS NULL)";
                    }

                    return "(" + string.Join(" AND ", Leaves(value).Select(v => v + " IS NULL")) + ")";
                }

                case DbArithmeticExpression arithmetic:
                    return Arithmetic(arithmetic);
                case DbCaseExpression caseExpression:
                {
                    var sql = new StringBuilder("CASE");
                    for (var i = 0; i < caseExpression.When.Count; i++)
                    {
                        sql.Append(" WHEN ").Append(Scalar(caseExpression.When[i])).Append(" THEN ").Append(Scalar(caseExpression.Then[i]));
                    }

                    return sql.Append(" ELSE ").Append(Scalar(caseExpression.Else)).Append(" END").ToString();
                }

                case DbCastExpression cast:
                    return "CAST(" + Scalar(cast.Argument) + " AS " + StoreTypeName(cast.ResultType) + ")";
                case DbLikeExpression like:
                    return "(" + Scalar(like.Argument) + " LIKE " + Scalar(like.Pattern)
                        + (like.Escape is DbNullExpression ? string.Empty : " ESCAPE " + Scalar(like.Escape)) + ")";
                case DbInExpression inExpression:
                    return inExpression.List.Count == 0
                        ? "FALSE"
                        : "(" + Scalar(inExpression.Item) + " IN (" + string.Join(", ", inExpression.List.Select(Scalar)) + "))";
                case DbIsEmptyExpression isEmpty:
                    return "(NOT EXISTS (" + Rel(isEmpty.Argument).Sql + "))";
                case DbElementExpression element:
                {
                    var relation = Rel(element.Argument);
                    var leaves = Leaves(relation.Shape).ToList();
                    if (leaves.Count != 1)
                    {
                        throw new NotSupportedException("A row is used as a single value.");
                    }

                    var alias = NextAlias();
                    return "(SELECT " + alias + "." + Quote(leaves[0].Column) + " FROM (" + relation.Sql + ") AS " + alias + " LIMIT 1)";
                }

                case DbFunctionExpression function:
                    return Function(function);
                default:
                    throw new NotSupportedException("The provider does not write " + expression.ExpressionKind + ".");
            }
        }

        private static IEnumerable<string> Leaves(Value value)
        {
            return value.Sql != null ? new[] { value.Sql } : value.Members.SelectMany(m => Leaves(m.Value));
        }

        private static string ComparisonOperator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.LessThan: return " < ";
                case DbExpressionKind.LessThanOrEquals: return " <= ";
                case DbExpressionKind.GreaterThan: return " > ";
                default: return " >= ";
            }
        }

        private string Arithmetic(DbArithmeticExpression arithmetic)
        {
            var arguments = arithmetic.Arguments.Select(Scalar).ToList();
            switch (arithmetic.ExpressionKind)
            {
                case DbExpressionKind.Plus: return "(" + arguments[0] + " + " + arguments[1] + ")";
                case DbExpressionKind.Minus: return "(" + arguments[0] + " - " + arguments[1] + ")";
                case DbExpressionKind.Multiply: return "(" + arguments[0] + " * " + arguments[1] + ")";
                case DbExpressionKind.Divide: return "(" + arguments[0] + " / " + arguments[1] + ")";
                case DbExpressionKind.Modulo: return "(" + arguments[0] + " % " + arguments[1] + ")";
                default: return "(-" + arguments[0] + ")";
            }
        }

        private string Function(DbFunctionExpression function)
        {
            var a = function.Arguments.Select(Scalar).ToList();
            if (function.Function.NamespaceName != "Edm")
            {
                return function.Function.Name + "(" + string.Join(", ", a) + ")";
            }

            switch (function.Function.Name)
            {
                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "(" + a[0] + " # " + a[1] + ")";
                case "BitwiseNot": return "(~" + a[0] + ")";
                case "Contains": return "(strpos(" + a[0] + ", " + a[1] + ") > 0)";
                case "StartsWith": return "(left(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "EndsWith": return "(right(" + a[0] + ", length(" + a[1] + ")) = " + a[1] + ")";
                case "IndexOf": return "strpos(" + a[1] + ", " + a[0] + ")";
                case "Length": return "length(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                case "LTrim": return "ltrim(" + a[0] + ")";
                case "RTrim": return "rtrim(" + a[0] + ")";
                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Substring": return "substr(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Abs": return "abs(" + a[0] + ")";
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "Year":
                case "Month":
                case "Day":
                case "Hour":
                case "Minute":
                    return "CAST(EXTRACT(" + function.Function.Name.ToUpperInvariant() + " FROM " + a[0] + ") AS int4)";
                case "Second": return "CAST(FLOOR(EXTRACT(SECOND FROM " + a[0] + ")) AS int4)";
                default:
                    // Any canonical function not named above throws in this stub, whereas
                    // EntityFramework6.Npgsql also translates functions such as Round, Floor,
                    // Ceiling and Replace.
                    throw new NotSupportedException("The provider does not write the function " + function.Function.FullName + ".");
            }
        }

        private string Constant(object value, TypeUsage type)
        {
            switch (value)
            {
                case bool b: return b ? "TRUE" : "FALSE";
                case byte _:
                case sbyte _:
                case short _:
                case int _:
                case long _:
                    return "CAST(" + Convert.ToString(value, CultureInfo.InvariantCulture) + " AS " + StoreTypeName(type) + ")";
            }

            if (_literals)
            {
                switch (value)
                {
                    case string s: return "'" + s.Replace("'", "''") + "'";
                    case byte[] bytes: return "'\\x" + string.Concat(bytes.Select(x => x.ToString("x2", CultureInfo.InvariantCulture))) + "'::bytea";
                    case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp";
                    case Guid g: return "'" + g + "'::uuid";
                    default: return "CAST('" + Convert.ToString(value, CultureInfo.InvariantCulture) + "' AS " + StoreTypeName(type) + ")";
                }
            }

            var parameter = CreateParameter("p" + Parameters.Count.ToString(CultureInfo.InvariantCulture), type);
            parameter.Value = value;
            Parameters.Add(parameter);
            return "@" + parameter.ParameterName;
        }

        /// <summary>
        /// Creates a parameter typed after an EDM or store type.
        /// </summary>
        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type)
        {
            var parameter = new NpgsqlParameter { ParameterName = name };
            if (type.EdmType is PrimitiveType primitive)
            {
                parameter.NpgsqlDbType = DbTypeOf(primitive.PrimitiveTypeKind);
            }

            return parameter;
        }

        private static NpgsqlDbType DbTypeOf(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Interval;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                default: return NpgsqlDbType.Text;
            }
        }

        private static string StoreTypeName(TypeUsage type)
        {
            var edm = type.EdmType as PrimitiveType;
            if (edm == null)
            {
                throw new NotSupportedException("The provider does not cast to " + type.EdmType.Name + ".");
            }

            if (edm.NamespaceName != "Edm")
            {
                return NpgsqlProviderManifest.ToSql(type);
            }

            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Single: return "float4";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Guid: return "uuid";
                default: return "text";
            }
        }

        /// <summary>
        /// The SQL text and the column shape of a relational node.
        /// </summary>
        private sealed class Relation
        {
            internal string Sql;
            internal Shape Shape;
        }

        /// <summary>
        /// A column alias, or the members of a row each with its own shape.
        /// </summary>
        private sealed class Shape
        {
            internal string Column;
            internal readonly List<KeyValuePair<string, Shape>> Members = new List<KeyValuePair<string, Shape>>();
        }

        /// <summary>
        /// A scalar SQL expression, or the members of a row each with its own value.
        /// </summary>
        private sealed class Value
        {
            internal string Sql;
            internal readonly List<KeyValuePair<string, Value>> Members = new List<KeyValuePair<string, Value>>();
        }
    }
}
