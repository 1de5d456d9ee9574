/*
 * Writes a binary column through SQL Server text pointers. The constructor stores a non-NULL
 * placeholder, reads the row's 16-byte TEXTPTR through an output parameter, and prepares an
 * UPDATETEXT command. Each Write then inserts a chunk at Position and advances it. The table name
 * is not schema-qualified.
 */
using System.Data;
using System.Data.Common;
using System.Linq;


namespace prirovik.utils.db.impl.mssql
{

	internal class MsSqlImageFieldWriter : IBinaryFieldWriter
	{

		private byte[] _pointer;
		private DbCommand _cmd;
		private DbParameter _pointerParam;
		private DbParameter _offsetParam;
		private DbParameter _deleteParam;
		private DbParameter _bytesParam;


		public MsSqlImageFieldWriter(DbConnection connection, string table, string write_field, string key_field, object key)
		{
			using (DbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 300;
				// The placeholder makes the value non-NULL, so TEXTPTR returns a usable pointer.
				cmd.CommandText = string.Format("UPDATE {1} SET {0}=0x0 WHERE {2}=@KeyValue; SELECT @Pointer=TEXTPTR({0}) FROM {1} WHERE {2}=@KeyValue", Helpers.QuoteName(write_field), Helpers.QuoteName(table), Helpers.QuoteName(key_field));

				DbParameter key_value_param = cmd.CreateParameter();
				key_value_param.ParameterName = "@KeyValue";
				key_value_param.Value = key;
				cmd.Parameters.Add(key_value_param);

				DbParameter pointer_param = cmd.CreateParameter();
				pointer_param.ParameterName = "@Pointer";
				pointer_param.DbType = DbType.Binary;
				pointer_param.Size = 16;
				pointer_param.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(pointer_param);

				cmd.ExecuteNonQuery();

				_pointer = (byte[])pointer_param.Value;
			}

			_cmd = connection.CreateCommand();
			_cmd.CommandTimeout = 300;
			_cmd.CommandType = CommandType.Text;
			_cmd.CommandText = string.Format("UPDATETEXT {1}.{0} @Pointer @Offset @Delete @Bytes", Helpers.QuoteName(write_field), Helpers.QuoteName(table));

			_pointerParam = _cmd.CreateParameter();
			_pointerParam.ParameterName = "@Pointer";
			_pointerParam.DbType = DbType.Binary;
			_pointerParam.Size = 16;
			_cmd.Parameters.Add(_pointerParam);

			_offsetParam = _cmd.CreateParameter();
			_offsetParam.ParameterName = "@Offset";
			_offsetParam.DbType = DbType.Int32;
			_cmd.Parameters.Add(_offsetParam);

			_deleteParam = _cmd.CreateParameter();
			_deleteParam.ParameterName = "@Delete";
			_deleteParam.DbType = DbType.Int32;
			// Delete starts at 1, so the constructor's empty write at offset 0 removes the
			// one-byte placeholder. After each execution it drops to 0, so later chunks are
			// inserted without deleting anything.
			_deleteParam.Value = 1;
			_cmd.Parameters.Add(_deleteParam);

			_bytesParam = _cmd.CreateParameter();
			_bytesParam.ParameterName = "@Bytes";
			_bytesParam.DbType = DbType.Binary;
			_cmd.Parameters.Add(_bytesParam);

			// After this call the column is empty. A 10-byte Write then inserts at offset 0 with
			// delete 0 and leaves Position at 10.
			Write(new byte[0], 0, 0);
		}

		int _position;
		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			// Slices the chunk starting at offset, up to count bytes, before sending it.
			buffer = buffer.Skip(offset).Take(count).ToArray();
			_pointerParam.Value = _pointer;
			_offsetParam.Value = Position;
			_bytesParam.Value = buffer;
			_bytesParam.Size = buffer.Length;

			_cmd.ExecuteNonQuery();
			_deleteParam.Value = 0;

			Position += buffer.Length;
		}

		public void Dispose()
		{
			// Only the first call releases the command and the pointer; later calls do nothing.
			if (_cmd != null)
			{
				_pointerParam = null;
				_offsetParam = null;
				_deleteParam = null;
				_bytesParam = null;
				_cmd.Dispose();
				_cmd = null;
				_pointer = null;
			}
		}

	}

}
