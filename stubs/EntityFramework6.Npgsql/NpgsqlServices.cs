namespace Lantavo.Stubs.EntityFramework6.Npgsql
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity.Core.Common;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Linq;
    using global::Npgsql;

    /// <summary>
    /// The EF6 provider services for PostgreSQL: commands from command trees, and creating, finding and dropping databases.
    /// </summary>
    public sealed class NpgsqlServices : DbProviderServices
    {
        /// <summary>
        /// The provider's invariant name.
        /// </summary>
        public const string ProviderInvariantName = "Npgsql";

        /// <summary>
        /// The one instance.
        /// </summary>
        public static NpgsqlServices Instance { get; } = new NpgsqlServices();

        /// <inheritdoc />
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return CreateCommandDefinition(CreateCommand(commandTree));
        }

        /// <summary>
        /// Creates the command of a command tree.
        /// </summary>
        internal static NpgsqlCommand CreateCommand(DbCommandTree commandTree)
        {
            var generator = new NpgsqlSqlGenerator(false);
            var command = new NpgsqlCommand(generator.Generate(commandTree));
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(NpgsqlSqlGenerator.CreateParameter(parameter.Key, parameter.Value));
            }

            command.Parameters.AddRange(generator.Parameters.ToArray());
            return command;
        }

        /// <inheritdoc />
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // This stub gives one fixed token for every connection without opening it, whereas
            // EntityFramework6.Npgsql asks the server for its version and returns that.
            return "15";
        }

        /// <inheritdoc />
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The manifest token is ignored here, while EntityFramework6.Npgsql passes it to the
            // manifest it creates so that the manifest can follow the server version.
            return new NpgsqlProviderManifest();
        }

        /// <inheritdoc />
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return OnServer(connection, (server, name) =>
            {
                using (var command = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @name", server))
                {
                    command.Parameters.AddWithValue("name", name);
                    return Convert.ToInt64(command.ExecuteScalar()) > 0;
                }
            });
        }

        /// <inheritdoc />
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            OnServer(connection, (server, name) =>
            {
                using (var command = new NpgsqlCommand("CREATE DATABASE " + NpgsqlSqlGenerator.Quote(name), server))
                {
                    command.ExecuteNonQuery();
                }

                return true;
            });
            var script = CreateScript(storeItemCollection);
            if (script.Count == 0)
            {
                return;
            }

            using (var database = new NpgsqlConnection(connection.ConnectionString))
            {
                database.Open();
                foreach (var statement in script)
                {
                    using (var command = new NpgsqlCommand(statement, database))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearAllPools();
            OnServer(connection, (server, name) =>
            {
                // FORCE may not end a session of another role (autovacuum on the database): then it is tried again shortly.
                for (var attempt = 1; ; attempt++)
                {
                    try
                    {
                        using (var command = new NpgsqlCommand("DROP DATABASE " + NpgsqlSqlGenerator.Quote(name) + " WITH (FORCE)", server))
                        {
                            command.ExecuteNonQuery();
                        }

                        return true;
                    }
                    catch (PostgresException ex) when (ex.SqlState == "42501" && attempt < 50)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                }
            });
        }

        /// <inheritdoc />
        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            return string.Join(";\n", CreateScript(storeItemCollection));
        }

        private static T OnServer<T>(DbConnection connection, Func<NpgsqlConnection, string, T> action)
        {
            var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            var name = builder.Database;
            builder.Database = "postgres";
            builder.Pooling = false;
            using (var server = new NpgsqlConnection(builder.ConnectionString))
            {
                server.Open();
                return action(server, name);
            }
        }

        /// <summary>
        /// The statements creating the tables, keys and foreign keys of a store model.
        /// </summary>
        private static List<string> CreateScript(StoreItemCollection storeItemCollection)
        {
            var statements = new List<string>();
            if (storeItemCollection == null)
            {
                return statements;
            }

            var container = storeItemCollection.GetItems<EntityContainer>().FirstOrDefault();
            if (container == null)
            {
                return statements;
            }

            foreach (var set in container.BaseEntitySets.OfType<EntitySet>())
            {
                var columns = set.ElementType.Properties.Select(p =>
                {
                    var identity = p.TypeUsage.Facets.TryGetValue("StoreGeneratedPattern", false, out var pattern)
                        && pattern.Value is StoreGeneratedPattern generated && generated == StoreGeneratedPattern.Identity;
                    return NpgsqlSqlGenerator.Quote(p.Name) + " " + NpgsqlProviderManifest.ToSql(p.TypeUsage)
                        + (p.Nullable ? " NULL" : " NOT NULL") + (identity ? " GENERATED BY DEFAULT AS IDENTITY" : string.Empty);
                }).ToList();
                columns.Add("PRIMARY KEY (" + string.Join(", ", set.ElementType.KeyMembers.Select(k => NpgsqlSqlGenerator.Quote(k.Name))) + ")");
                statements.Add("CREATE TABLE " + NpgsqlSqlGenerator.TableName(set) + " (" + string.Join(", ", columns) + ")");
            }

            foreach (var set in container.BaseEntitySets.OfType<AssociationSet>())
            {
                var constraint = set.ElementType.ReferentialConstraints.Single();
                var principal = set.AssociationSetEnds[constraint.FromRole.Name].EntitySet;
                var dependent = set.AssociationSetEnds[constraint.ToRole.Name].EntitySet;
                statements.Add("ALTER TABLE " + NpgsqlSqlGenerator.TableName(dependent) + " ADD CONSTRAINT " + NpgsqlSqlGenerator.Quote(set.Name)
                    + " FOREIGN KEY (" + string.Join(", ", constraint.ToProperties.Select(p => NpgsqlSqlGenerator.Quote(p.Name)))
                    + ") REFERENCES " + NpgsqlSqlGenerator.TableName(principal)
                    + " (" + string.Join(", ", constraint.FromProperties.Select(p => NpgsqlSqlGenerator.Quote(p.Name))) + ")"
                    + (constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : string.Empty));
            }

            return statements;
        }
    }
}
