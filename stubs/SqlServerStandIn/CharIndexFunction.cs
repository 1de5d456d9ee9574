// Stand-in for SQL Server, part of stubs/SqlServerStandIn: SQL Server's CHARINDEX(find, search),
// which System.Data.SQLite.EF6 writes for String.StartsWith and IndexOf, and which SQLite lacks. It
// returns the 1-based position of find in search, or 0.
using System;
using System.Data.SQLite;

namespace SqlServerStandIn
{
    [SQLiteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
    public class CharIndexFunction : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] is DBNull || args[1] is DBNull)
                return DBNull.Value;
            return (long)(Convert.ToString(args[1]).IndexOf(Convert.ToString(args[0]), StringComparison.Ordinal) + 1);
        }
    }
}
