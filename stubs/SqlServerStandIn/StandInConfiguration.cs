// Stand-in for SQL Server, part of stubs/SqlServerStandIn: the EF6 configuration that App.config
// names. It registers System.Data.SQLite's factories under both invariant names and the stand-in's
// provider services for both.
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace SqlServerStandIn
{
    public class StandInConfiguration : DbConfiguration
    {
        public StandInConfiguration()
        {
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite.EF6", StandInProviderServices.Instance);
            SetProviderServices("System.Data.SQLite", StandInProviderServices.Instance);
        }
    }
}
