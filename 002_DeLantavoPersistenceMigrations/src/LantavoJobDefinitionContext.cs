namespace De.Lantavo.Persistence
{
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;

    using De.Lantavo.Common.Model;
    using global::Lantavo.Stubs.EntityFramework6.Npgsql;

    /// <summary>
    /// The job database: the job items with their files, pages, areas, panels and objects, and the file details
    /// that size detection found, one per file fingerprint.
    /// </summary>
    [DbConfigurationType(typeof(NpgsqlConfiguration))]
    public class LantavoJobDefinitionContext : DbContext
    {
        private static string _connectionString;

        static LantavoJobDefinitionContext()
        {
            Database.SetInitializer<LantavoJobDefinitionContext>(null);
        }

        /// <summary>
        /// Creates a context on the database set with <see cref="SetConnectionString"/>.
        /// </summary>
        public LantavoJobDefinitionContext()
            : base(LantavoDatabaseConnection.Create(_connectionString, nameof(LantavoJobDefinitionContext)), true)
        {
        }

        /// <summary>
        /// The job items.
        /// </summary>
        public DbSet<LantavoJobItem> DbJobItems { get; set; }

        /// <summary>
        /// The files of the jobs.
        /// </summary>
        public DbSet<LantavoJobFile> DbJobFiles { get; set; }

        /// <summary>
        /// The pages of the job files.
        /// </summary>
        public DbSet<LantavoJobPage> DbJobPages { get; set; }

        /// <summary>
        /// The areas of the job pages.
        /// </summary>
        public DbSet<LantavoJobArea> DbJobAreas { get; set; }

        /// <summary>
        /// The panels of the job areas.
        /// </summary>
        public DbSet<LantavoJobPanel> DbJobPanels { get; set; }

        /// <summary>
        /// The printable objects of the job panels.
        /// </summary>
        public DbSet<LantavoJobObject> DbJobObjects { get; set; }

        /// <summary>
        /// The file details, by file fingerprint.
        /// </summary>
        public DbSet<LantavoFileDetail> DbFileDetails { get; set; }

        /// <summary>
        /// Sets the database the contexts work on.
        /// </summary>
        /// <param name="databaseName">The name of the job database.</param>
        /// <param name="databaseDirectory">The server's database folder; the database server keeps its own files, so it is not used.</param>
        public static void SetConnectionString(string databaseName, string databaseDirectory)
        {
            _connectionString = LantavoDatabaseConnection.Build(databaseName);
        }

        /// <inheritdoc />
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            LantavoModelConfiguration.IgnoreUnmappedMembers(
                modelBuilder,
                typeof(LantavoJobItem),
                typeof(LantavoJobFile),
                typeof(LantavoJobPage),
                typeof(LantavoJobArea),
                typeof(LantavoJobPanel),
                typeof(LantavoJobObject),
                typeof(LantavoFileDetail));

            modelBuilder.Entity<LantavoJobItem>().ToTable("JobItems").HasKey(x => x.Id)
                .Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<LantavoJobItem>().HasMany(x => x.JobFiles).WithRequired(x => x.JobItem).WillCascadeOnDelete(true);

            modelBuilder.Entity<LantavoJobFile>().ToTable("JobFiles").HasKey(x => x.Id)
                .Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<LantavoJobFile>().Ignore(x => x.FileDetail);
            modelBuilder.Entity<LantavoJobFile>().HasMany(x => x.JobPages).WithRequired(x => x.JobFile).WillCascadeOnDelete(true);

            modelBuilder.Entity<LantavoJobPage>().ToTable("JobPages").HasKey(x => x.Id)
                .Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<LantavoJobPage>().Ignore(x => x.JobItem);
            modelBuilder.Entity<LantavoJobPage>().HasMany(x => x.JobAreas).WithRequired(x => x.JobPage).WillCascadeOnDelete(true);

            modelBuilder.Entity<LantavoJobArea>().ToTable("JobAreas").HasKey(x => x.Id)
                .Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<LantavoJobArea>().HasMany(x => x.JobPanels).WithRequired(x => x.JobArea).WillCascadeOnDelete(true);

            modelBuilder.Entity<LantavoJobPanel>().ToTable("JobPanels").HasKey(x => x.Id)
                .Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
            modelBuilder.Entity<LantavoJobPanel>().HasMany(x => x.JobObjects).WithRequired(x => x.JobPanel).WillCascadeOnDelete(true);

            modelBuilder.Entity<LantavoJobObject>().ToTable("JobObjects").HasKey(x => x.Id)
                .Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);

            modelBuilder.Entity<LantavoFileDetail>().ToTable("FileDetails").HasKey(x => x.FileFingerprint);
        }
    }
}
