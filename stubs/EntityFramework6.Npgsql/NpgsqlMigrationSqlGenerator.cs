namespace Lantavo.Stubs.EntityFramework6.Npgsql
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Migrations.Model;
    using System.Data.Entity.Migrations.Sql;
    using System.Linq;

    /// <summary>
    /// Writes the PostgreSQL statements of migration operations: tables, columns, keys, indexes and the history rows.
    /// </summary>
    public sealed class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        /// <inheritdoc />
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            // The provider manifest token is ignored here, whereas EntityFramework6.Npgsql reads
            // it as the server version and lets that version decide some of the statements it
            // writes.
            return migrationOperations.SelectMany(Generate).Select(sql => new MigrationStatement { Sql = sql }).ToList();
        }

        private static IEnumerable<string> Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                {
                    var columns = create.Columns.Select(Column).ToList();
                    if (create.PrimaryKey != null)
                    {
                        columns.Add("PRIMARY KEY (" + string.Join(", ", create.PrimaryKey.Columns.Select(Quote)) + ")");
                    }

                    yield return "CREATE TABLE " + Name(create.Name) + " (" + string.Join(", ", columns) + ")";
                    break;
                }

                case DropTableOperation drop:
                    yield return "DROP TABLE " + Name(drop.Name);
                    break;
                case AddColumnOperation add:
                    yield return "ALTER TABLE " + Name(add.Table) + " ADD " + Column(add.Column);
                    break;
                case DropColumnOperation drop:
                    yield return "ALTER TABLE " + Name(drop.Table) + " DROP COLUMN " + Quote(drop.Name);
                    break;
                case AlterColumnOperation alter:
                    yield return "ALTER TABLE " + Name(alter.Table) + " ALTER COLUMN " + Quote(alter.Column.Name) + " TYPE " + TypeOf(alter.Column);
                    yield return "ALTER TABLE " + Name(alter.Table) + " ALTER COLUMN " + Quote(alter.Column.Name)
                        + (alter.Column.IsNullable == false ? " SET NOT NULL" : " DROP NOT NULL");
                    break;
                case AddForeignKeyOperation foreignKey:
                    yield return "ALTER TABLE " + Name(foreignKey.DependentTable) + " ADD CONSTRAINT " + Quote(foreignKey.Name)
                        + " FOREIGN KEY (" + string.Join(", ", foreignKey.DependentColumns.Select(Quote)) + ") REFERENCES "
                        + Name(foreignKey.PrincipalTable) + " (" + string.Join(", ", foreignKey.PrincipalColumns.Select(Quote)) + ")"
                        + (foreignKey.CascadeDelete ? " ON DELETE CASCADE" : string.Empty);
                    break;
                case DropForeignKeyOperation foreignKey:
                    yield return "ALTER TABLE " + Name(foreignKey.DependentTable) + " DROP CONSTRAINT " + Quote(foreignKey.Name);
                    break;
                case AddPrimaryKeyOperation primaryKey:
                    yield return "ALTER TABLE " + Name(primaryKey.Table) + " ADD PRIMARY KEY (" + string.Join(", ", primaryKey.Columns.Select(Quote)) + ")";
                    break;
                case DropPrimaryKeyOperation primaryKey:
                    yield return "ALTER TABLE " + Name(primaryKey.Table) + " DROP CONSTRAINT " + Quote(Name(primaryKey.Table).Trim('"') + "_pkey");
                    break;
                case CreateIndexOperation index:
                    yield return "CREATE " + (index.IsUnique ? "UNIQUE " : string.Empty) + "INDEX " + Quote(Name(index.Table).Trim('"') + "_" + index.Name)
                        + " ON " + Name(index.Table) + " (" + string.Join(", ", index.Columns.Select(Quote)) + ")";
                    break;
                case DropIndexOperation index:
                    yield return "DROP INDEX " + Quote(Name(index.Table).Trim('"') + "_" + index.Name);
                    break;
                case RenameTableOperation rename:
                    yield return "ALTER TABLE " + Name(rename.Name) + " RENAME TO " + Name(rename.NewName);
                    break;
                case RenameColumnOperation rename:
                    yield return "ALTER TABLE " + Name(rename.Table) + " RENAME COLUMN " + Quote(rename.Name) + " TO " + Quote(rename.NewName);
                    break;
                case SqlOperation sql:
                    yield return sql.Sql;
                    break;
                case HistoryOperation history:
                    foreach (var tree in history.CommandTrees)
                    {
                        yield return new NpgsqlSqlGenerator(true).Generate(tree);
                    }

                    break;
                // A moved table gives no statement in this stub, while EntityFramework6.Npgsql
                // writes an ALTER TABLE ... SET SCHEMA for it.
                case MoveTableOperation _:
                case UpdateDatabaseOperation _:
                    break;
                default:
                    throw new NotSupportedException("The provider does not write the migration operation " + operation.GetType().Name + ".");
            }
        }

        /// <summary>
        /// A table name without its schema: everything lives in the default schema.
        /// </summary>
        private static string Name(string name)
        {
            // Every table name loses its schema here, so all tables land in the connection's
            // default schema; EntityFramework6.Npgsql keeps the schema in the name and creates a
            // missing schema before using it.
            var dot = name.IndexOf('.');
            return Quote(dot >= 0 ? name.Substring(dot + 1) : name);
        }

        private static string Quote(string name)
        {
            return NpgsqlSqlGenerator.Quote(name);
        }

        private static string Column(ColumnModel column)
        {
            // Identity columns are written as GENERATED BY DEFAULT AS IDENTITY in this stub,
            // whereas EntityFramework6.Npgsql declares them with serial column types.
            return Quote(column.Name) + " " + TypeOf(column) + (column.IsNullable == false ? " NOT NULL" : " NULL")
                + (column.IsIdentity ? " GENERATED BY DEFAULT AS IDENTITY" : string.Empty)
                + (column.DefaultValueSql != null ? " DEFAULT " + column.DefaultValueSql : string.Empty);
        }

        private static string TypeOf(ColumnModel column)
        {
            if (!string.IsNullOrEmpty(column.StoreType))
            {
                return column.StoreType;
            }

            switch (column.Type)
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
                case PrimitiveTypeKind.Decimal: return "numeric(" + (column.Precision ?? 18) + "," + (column.Scale ?? 2) + ")";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                case PrimitiveTypeKind.Time: return "interval";
                case PrimitiveTypeKind.Guid: return "uuid";
                case PrimitiveTypeKind.String: return column.MaxLength.HasValue ? "varchar(" + column.MaxLength + ")" : "text";
                default: throw new NotSupportedException("PostgreSQL has no column type for " + column.Type + ".");
            }
        }
    }
}
