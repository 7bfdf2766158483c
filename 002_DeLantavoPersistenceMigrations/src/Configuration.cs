namespace De.Lantavo.Persistence.Migrations
{
    using System.Data.Entity.Migrations;

    /// <summary>
    /// The migrations of the job database (<see cref="LantavoJobDefinitionContext"/>), found in this namespace.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<LantavoJobDefinitionContext>
    {
        /// <summary>
        /// Creates the configuration: explicit migrations only.
        /// </summary>
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsNamespace = typeof(Configuration).Namespace;
            ContextKey = typeof(Configuration).FullName;
        }
    }
}
