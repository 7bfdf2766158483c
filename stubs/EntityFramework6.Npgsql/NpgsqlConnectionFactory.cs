namespace Lantavo.Stubs.EntityFramework6.Npgsql
{
    using System.Data.Common;
    using System.Data.Entity.Infrastructure;
    using global::Npgsql;

    /// <summary>
    /// Makes Npgsql connections for contexts created from a bare connection string or database name.
    /// </summary>
    public sealed class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        /// <inheritdoc />
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString.Contains("=") ? nameOrConnectionString : "Database=" + nameOrConnectionString);
        }
    }
}
