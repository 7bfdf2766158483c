namespace Lantavo.Stubs.EntityFramework6.Npgsql
{
    using System.Data.Entity;
    using global::Npgsql;

    /// <summary>
    /// Code-based EF6 configuration that registers the PostgreSQL provider, so no machine-wide configuration is needed.
    /// </summary>
    public class NpgsqlConfiguration : DbConfiguration
    {
        /// <summary>
        /// Registers Npgsql's factory, the provider services and the migration SQL generator.
        /// </summary>
        public NpgsqlConfiguration()
        {
            SetProviderFactory(NpgsqlServices.ProviderInvariantName, NpgsqlFactory.Instance);
            SetProviderServices(NpgsqlServices.ProviderInvariantName, NpgsqlServices.Instance);
            SetMigrationSqlGenerator(NpgsqlServices.ProviderInvariantName, () => new NpgsqlMigrationSqlGenerator());
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
        }
    }
}
