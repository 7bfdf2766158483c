namespace De.Lantavo.Persistence
{
    using System.Data.Entity;
    using System.Linq;

    using De.Lantavo.Common.Model;
    using global::Lantavo.Stubs.EntityFramework6.Npgsql;

    /// <summary>
    /// The accounting database: the users, their roles and the features the roles grant, and the accounting tags
    /// with their items.
    /// </summary>
    [DbConfigurationType(typeof(NpgsqlConfiguration))]
    public class LantavoAccountingContext : DbContext
    {
        private static string _connectionString;

        static LantavoAccountingContext()
        {
            Database.SetInitializer<LantavoAccountingContext>(null);
        }

        /// <summary>
        /// Creates a context on the database set with <see cref="SetConnectionString"/>.
        /// </summary>
        public LantavoAccountingContext()
            : base(LantavoDatabaseConnection.Create(_connectionString, nameof(LantavoAccountingContext)), true)
        {
        }

        /// <summary>
        /// The users.
        /// </summary>
        public DbSet<LantavoUser> DbUsers { get; set; }

        /// <summary>
        /// The roles.
        /// </summary>
        public DbSet<LantavoRole> DbRoles { get; set; }

        /// <summary>
        /// The features.
        /// </summary>
        public DbSet<LantavoFeature> DbFeatures { get; set; }

        /// <summary>
        /// The accounting items.
        /// </summary>
        public DbSet<LantavoAccountingItem> DbAccountingItems { get; set; }

        /// <summary>
        /// The accounting tags.
        /// </summary>
        public DbSet<LantavoAccountingTag> DbAccountingTags { get; set; }

        /// <summary>
        /// Sets the database the contexts work on.
        /// </summary>
        /// <param name="databaseName">The name of the accounting database.</param>
        /// <param name="databaseDirectory">The server's database folder; the database server keeps its own files, so it is not used.</param>
        public static void SetConnectionString(string databaseName, string databaseDirectory)
        {
            _connectionString = LantavoDatabaseConnection.Build(databaseName);
        }

        /// <summary>
        /// The users with their roles and the roles' features.
        /// </summary>
        /// <param name="includeDeleted">Whether deleted users are included.</param>
        /// <param name="includeServiceUser">Whether the service user is included.</param>
        /// <returns>The query.</returns>
        public IQueryable<LantavoUser> DbUsersQuery(bool includeDeleted = false, bool includeServiceUser = false)
        {
            IQueryable<LantavoUser> query = DbUsers.Include(x => x.Roles.Select(r => r.Features));
            if (!includeDeleted)
            {
                query = query.Where(x => x.DeletedAt == null);
            }

            if (!includeServiceUser)
            {
                query = query.Where(x => x.DisplayName != LantavoUser.USERNAME_SERVICE);
            }

            return query;
        }

        /// <summary>
        /// The roles with their features.
        /// </summary>
        /// <param name="includeDeleted">Whether deleted roles are included.</param>
        /// <returns>The query.</returns>
        public IQueryable<LantavoRole> DbRolesQuery(bool includeDeleted = false)
        {
            IQueryable<LantavoRole> query = DbRoles.Include(x => x.Features);
            return includeDeleted ? query : query.Where(x => !x.IsDeleted);
        }

        /// <inheritdoc />
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LantavoUser>().ToTable("Users").Ignore(x => x.Password).Ignore(x => x.IsDeleted).Ignore(x => x.IsActive);
            modelBuilder.Entity<LantavoUser>().HasMany(x => x.Roles).WithMany().Map(m => m.ToTable("UserRoles"));
            modelBuilder.Entity<LantavoRole>().ToTable("Roles");
            modelBuilder.Entity<LantavoRole>().HasMany(x => x.Features).WithMany().Map(m => m.ToTable("RoleFeatures"));
            modelBuilder.Entity<LantavoFeature>().ToTable("Features");
            modelBuilder.Entity<LantavoAccountingTag>().ToTable("AccountingTags");
            modelBuilder.Entity<LantavoAccountingItem>().ToTable("AccountingItems").Ignore(x => x.Password);
            modelBuilder.Entity<LantavoAccountingItem>().HasRequired(x => x.AccountingTag).WithMany().HasForeignKey(x => x.AccountingTagId);
        }
    }
}
