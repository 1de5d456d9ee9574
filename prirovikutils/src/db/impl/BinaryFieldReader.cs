/*
 * Reads one binary column of one row in pieces. The constructor runs a keyed SELECT in
 * sequential-access mode, moves to the first row and records the value's length in Size. Read then
 * copies bytes with GetBytes starting at Position and advances it. Dispose releases the reader and
 * the command.
 */
using System;
using System.Data;
using System.Data.Common;


namespace prirovik.utils.db.impl
{

	internal class BinaryFieldReader : IBinaryFieldReader
	{

		private DbCommand _cmd;
		private DbDataReader _reader;


		public BinaryFieldReader(DbConnection connection, string schema, string table, string read_field, string key_field, object key)
		{
			_cmd = connection.CreateCommand();
			_cmd.CommandTimeout = 300;
			_cmd.CommandText = string.Format("SELECT {0} FROM {1} WHERE {2}=@KeyValue", Helpers.QuoteName(read_field), Helpers.TableSource(schema, table), Helpers.QuoteName(key_field));
			DbParameter param = _cmd.CreateParameter();
			param.ParameterName = "@KeyValue";
			param.Value = key;
			_cmd.Parameters.Add(param);
			_reader = _cmd.ExecuteReader(CommandBehavior.SequentialAccess);
			try
			{
				// If no row matches, Read returns false and the GetBytes call below throws; the
				// reader and the command are then disposed here, as no caller gets them.
				_reader.Read();
				// GetBytes with a null buffer returns the field's full length instead of copying
				// any bytes.
				Size = (int)_reader.GetBytes(0, 0, null, 0, 0);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public virtual int Size
		{
			get;
			private set;
		}

		int _position;
		public virtual int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			try
			{
				int length = (int)_reader.GetBytes(0, Position, buffer, offset, count);
				if (length > 0) Position += length;
				return length;
			}
			catch (IndexOutOfRangeException)
			{
				return 0;
			}
		}

		public virtual void Dispose()
		{
			if (_reader != null)
			{
				_reader.Dispose();
				_reader = null;
			}
			if (_cmd != null)
			{
				_cmd.Dispose();
				_cmd = null;
			}
		}

	}

}
