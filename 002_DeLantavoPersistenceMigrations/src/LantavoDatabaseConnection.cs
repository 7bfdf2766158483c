namespace De.Lantavo.Persistence
{
    using System;
    using System.Configuration;
    using System.Data.Common;

    using global::Npgsql;

    /// <summary>
    /// Makes the connection strings of the job and accounting databases: the database server named in the
    /// configuration's connection string "LantavoDatabaseServer", and the database's name.
    /// </summary>
    internal static class LantavoDatabaseConnection
    {
        /// <summary>
        /// The name of the connection string in the configuration.
        /// </summary>
        internal const string ServerConnectionStringName = "LantavoDatabaseServer";

        /// <summary>
        /// The connection string of a database on the configured server.
        /// </summary>
        /// <param name="databaseName">The name of the database.</param>
        /// <returns>The connection string.</returns>
        internal static string Build(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                throw new ArgumentException("The database needs a name.", nameof(databaseName));
            }

            var server = ConfigurationManager.ConnectionStrings[ServerConnectionStringName]?.ConnectionString;
            var builder = new NpgsqlConnectionStringBuilder(server ?? "Host=127.0.0.1") { Database = databaseName };
            return builder.ConnectionString;
        }

        /// <summary>
        /// Opens nothing yet: creates the connection a context runs on.
        /// </summary>
        /// <param name="connectionString">The connection string set for the context.</param>
        /// <param name="contextName">The context's name, for the message when none is set.</param>
        /// <returns>The connection.</returns>
        internal static DbConnection Create(string connectionString, string contextName)
        {
            if (connectionString == null)
            {
                throw new InvalidOperationException("The connection string of " + contextName + " has not been set.");
            }

            return new NpgsqlConnection(connectionString);
        }
    }
}
