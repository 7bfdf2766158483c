/*
 * Declares an Entity Framework migration whose empty Up and Down steps leave the database schema
 * unchanged.
 */
namespace De.Lantavo.Persistence.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class UpdateToEF6 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
