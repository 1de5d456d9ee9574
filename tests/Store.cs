using System;
using System.Data.SQLite;
using System.IO;
using prirovik.utils;
using Xunit;

// The config name "prirovik" is one static entry, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace prirovik.tests
{
    /// <summary>
    /// A store of its own for each test: a SQLite file made from the shipped schema script, named by
    /// the config "prirovik" that the program and PRIROVIK read.
    /// </summary>
    public class Store : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("prirovik").FullName;
        private readonly string _connection;

        public Store()
        {
            _connection = "Data Source=" + Path.Combine(Folder, "prirovik.db") + ";BaseSchemaName=prirovik";
            Scalar(System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "prirovik.sql")));
            var config = Path.Combine(Folder, "prirovik.config");
            System.IO.File.WriteAllText(config, "<config><db><provider>System.Data.SQLite.EF6</provider><connection-string>"
                + _connection + "</connection-string></db><commit><branch-lock-timeout>1</branch-lock-timeout></commit></config>");
            Config.Add("prirovik", new Config(config));
        }

        public object Scalar(string sql, params object[] values)
        {
            using (var connection = new SQLiteConnection(_connection))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    return command.ExecuteScalar();
                }
            }
        }

        public void AddUser(string name)
        {
            Scalar("INSERT INTO Users (UserName) VALUES (@p0)", name);
        }

        /// <summary>
        /// Runs the program's own Main with these arguments; returns its exit code and what it printed.
        /// </summary>
        public (int code, string output) Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                var code = (int)typeof(dbfscmd.BranchCommand).Assembly.EntryPoint.Invoke(null, new object[] { args });
                return (code, output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// A local file under the test's folder with the given text; returns its path.
        /// </summary>
        public string Local(string name, string text)
        {
            var path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
