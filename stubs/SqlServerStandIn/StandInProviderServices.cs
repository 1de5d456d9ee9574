// Stand-in for SQL Server, part of stubs/SqlServerStandIn: EF6 provider services that hand all work
// to System.Data.SQLite.EF6, except that stored procedures (function imports) run the SQLite text of
// their SSDL <CommandText> through FunctionCommand, which also fills output parameters. It mends two
// mismatches between System.Data.SQLite.EF6 1.0.115.5 and System.Data.SQLite 2.0.4: the manifest is
// built without the connection-string parser that 2.0.4 no longer has, and the DML's
// last_rows_affected() (a function of the old native library only) becomes SQLite's changes(); an
// OFFSET without LIMIT (Skip without Take), which SQLite refuses, gets LIMIT -1; and CHARINDEX, which
// its SQL uses, is registered for every connection.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;

namespace SqlServerStandIn
{
    public class StandInProviderServices : DbProviderServices
    {
        public static readonly StandInProviderServices Instance = new StandInProviderServices();

        private static readonly DbProviderServices _sqlite =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        private static readonly Lazy<DbProviderManifest> _manifest = new Lazy<DbProviderManifest>(createManifest);

        static StandInProviderServices()
        {
            SQLiteFunction.RegisterFunction(typeof(CharIndexFunction));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            var function = commandTree as DbFunctionCommandTree;
            if (function != null)
                return CreateCommandDefinition(new FunctionCommand(function.EdmFunction));

            var command = _sqlite.CreateCommandDefinition(manifest, commandTree).CreateCommand();
            command.CommandText = Regex.Replace(command.CommandText.Replace("last_rows_affected()", "changes()"),
                @"(?<!LIMIT \S+) OFFSET ", " LIMIT -1 OFFSET ");
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return _sqlite.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return _manifest.Value;
        }

        /// <summary>
        /// The SQLite manifest with its default options (ISO8601 dates), made without its constructor,
        /// which parses the token with a method that System.Data.SQLite 2.0.4 lacks.
        /// </summary>
        private static DbProviderManifest createManifest()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            var type = typeof(SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            var manifest = RuntimeHelpers.GetUninitializedObject(type);
            var xml = type.GetMethod("GetProviderManifest", flags).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(flags, new[] { typeof(XmlReader) }).Invoke(manifest, new[] { xml });
            type.GetMethod("SetFromOptions", flags).Invoke(manifest, new object[] { new SortedList<string, string>() });
            return (DbProviderManifest)manifest;
        }
    }
}
