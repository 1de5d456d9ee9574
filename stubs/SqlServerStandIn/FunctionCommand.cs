// Stand-in for SQL Server, part of stubs/SqlServerStandIn: runs one stored procedure of the model,
// that is the SQLite text in its SSDL <CommandText>, on the SQLite connection and transaction that
// EF hands it. Input parameters are bound by name (@name); output parameters take the columns of the
// same name from the last row that the text returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;

namespace SqlServerStandIn
{
    public class FunctionCommand : DbCommand, ICloneable
    {
        private readonly EdmFunction _function;
        private readonly ParameterList _parameters = new ParameterList();
        private DbCommand _running;

        public FunctionCommand(EdmFunction function)
        {
            _function = function;
            CommandText = (string)function.MetadataProperties["CommandTextAttribute"].Value;
            foreach (var p in function.Parameters)
                _parameters.Add(new Parameter
                {
                    ParameterName = p.Name,
                    Direction = p.Mode == ParameterMode.In ? ParameterDirection.Input
                        : p.Mode == ParameterMode.Out ? ParameterDirection.Output
                        : p.Mode == ParameterMode.InOut ? ParameterDirection.InputOutput
                        : ParameterDirection.ReturnValue,
                    ClrType = ((PrimitiveType)p.TypeUsage.EdmType).ClrEquivalentType
                });
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public object Clone()
        {
            return new FunctionCommand(_function)
            {
                CommandTimeout = CommandTimeout,
                DbConnection = DbConnection,
                DbTransaction = DbTransaction
            };
        }

        /// <summary>
        /// Runs the whole text and returns its reader read to the end but open, so that
        /// RecordsAffected counts the rows that the text changed.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            _running = DbConnection.CreateCommand();
            _running.Transaction = DbTransaction;
            _running.CommandText = CommandText;
            // CommandType, CommandTimeout and the behavior argument are not passed to the inner
            // command; the text always runs as plain SQL.
            foreach (Parameter p in _parameters)
            {
                if (p.Direction != ParameterDirection.Input && p.Direction != ParameterDirection.InputOutput)
                    continue;
                var bound = _running.CreateParameter();
                bound.ParameterName = "@" + p.ParameterName;
                bound.Value = p.Value ?? DBNull.Value;
                _running.Parameters.Add(bound);
            }

            DbDataReader reader = null;
            try
            {
                reader = _running.ExecuteReader();
                var last = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                do
                {
                    while (reader.Read())
                        for (int i = 0; i < reader.FieldCount; i++)
                            last[reader.GetName(i)] = reader.GetValue(i);
                } while (reader.NextResult());

                foreach (Parameter p in _parameters)
                {
                    object value;
                    // Output parameters take their values from the column of the same name,
                    // matched without regard to case, in the last row read, not from values that
                    // the procedure sets as in SQL Server; a parameter with no such column keeps
                    // its old value.
                    if (p.Direction != ParameterDirection.Input && last.TryGetValue(p.ParameterName, out value))
                        p.Value = value is DBNull ? value : Convert.ChangeType(value, p.ClrType, CultureInfo.InvariantCulture);
                }
                // The reader comes back already read to its end, so a caller sees none of its
                // rows, unlike SqlCommand, whose reader yields the procedure's result sets.
                return reader;
            }
            catch
            {
                reader?.Dispose();
                _running.Dispose();
                _running = null;
                throw;
            }
        }

        public override int ExecuteNonQuery()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.RecordsAffected;
        }

        public override object ExecuteScalar()
        {
            // Always throws here, where SqlCommand returns the first column of the first row.
            throw new NotSupportedException();
        }

        public override void Cancel()
        {
            _running?.Cancel();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new Parameter();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _running != null)
            {
                _running.Dispose();
                _running = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A parameter whose direction may be Output, unlike SQLite's own.
        /// </summary>
        public class Parameter : DbParameter
        {
            public Type ClrType { get; set; }
            public override DbType DbType { get; set; }
            public override ParameterDirection Direction { get; set; }
            public override bool IsNullable { get; set; }
            public override string ParameterName { get; set; }
            public override int Size { get; set; }
            public override string SourceColumn { get; set; }
            public override bool SourceColumnNullMapping { get; set; }
            public override object Value { get; set; }

            public override void ResetDbType()
            {
                DbType = DbType.Object;
            }
        }

        private class ParameterList : DbParameterCollection
        {
            private readonly List<DbParameter> _items = new List<DbParameter>();

            public override int Count => _items.Count;
            public override object SyncRoot => _items;

            public override int Add(object value)
            {
                _items.Add((DbParameter)value);
                return _items.Count - 1;
            }

            public override void AddRange(Array values)
            {
                foreach (var value in values)
                    Add(value);
            }

            public override void Clear() => _items.Clear();
            public override bool Contains(object value) => _items.Contains((DbParameter)value);
            public override bool Contains(string value) => IndexOf(value) >= 0;
            public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
            public override IEnumerator GetEnumerator() => _items.GetEnumerator();
            public override int IndexOf(object value) => _items.IndexOf((DbParameter)value);
            public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);
            public override void Insert(int index, object value) => _items.Insert(index, (DbParameter)value);
            public override void Remove(object value) => _items.Remove((DbParameter)value);
            public override void RemoveAt(int index) => _items.RemoveAt(index);
            public override void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));
            protected override DbParameter GetParameter(int index) => _items[index];
            protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
            protected override void SetParameter(int index, DbParameter value) => _items[index] = value;
            protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = value;
        }
    }
}
