/*
 * Writes a SQL Server binary value in chunks. The constructor first sets the column to an empty
 * value, then prepares an UPDATE that uses the .WRITE clause. Each Write sends one chunk at
 * Position and advances it. The reset has to come first because .WRITE cannot change a NULL value.
 */
using System.Data;
using System.Data.Common;
using System.Linq;


namespace prirovik.utils.db.impl.mssql
{

	internal class MsSqlBinaryFieldWriter : IBinaryFieldWriter
	{

		private DbCommand _cmd;
		private DbParameter _bytesParam;
		private DbParameter _offsetParam;
		private DbParameter _lengthParam;


		public MsSqlBinaryFieldWriter(DbConnection connection, string schema, string table, string write_field, string key_field, object key)
		{
			using (DbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 300;
				cmd.CommandText = string.Format("UPDATE {0} SET {1} = @Bytes WHERE {2} = @KeyValue", Helpers.TableSource(schema, table), Helpers.QuoteName(write_field), Helpers.QuoteName(key_field));

				DbParameter key_param = cmd.CreateParameter();
				key_param.ParameterName = "@KeyValue";
				key_param.Value = key;
				cmd.Parameters.Add(key_param);

				DbParameter bytes_param = cmd.CreateParameter();
				bytes_param.ParameterName = "@Bytes";
				bytes_param.DbType = DbType.Binary;
				bytes_param.Size = 0;
				bytes_param.Value = new byte[0];
				cmd.Parameters.Add(bytes_param);

				// Setting an empty, non-NULL value clears the old content and gives .WRITE a value
				// to extend.
				cmd.ExecuteNonQuery();
			}

			_cmd = connection.CreateCommand();
			_cmd.CommandTimeout = 300;
			_cmd.CommandType = CommandType.Text;
			_cmd.CommandText = string.Format("UPDATE {0} SET {1} .WRITE (@Bytes, @Offset, @Length) WHERE {2} = @KeyValue", Helpers.TableSource(schema, table), Helpers.QuoteName(write_field), Helpers.QuoteName(key_field));

			DbParameter param;

			param = _cmd.CreateParameter();
			param.ParameterName = "@KeyValue";
			param.Value = key;
			_cmd.Parameters.Add(param);

			_bytesParam = _cmd.CreateParameter();
			_bytesParam.ParameterName = "@Bytes";
			_bytesParam.DbType = DbType.Binary;
			_cmd.Parameters.Add(_bytesParam);

			_offsetParam = _cmd.CreateParameter();
			_offsetParam.ParameterName = "@Offset";
			_offsetParam.DbType = DbType.Double;
			_cmd.Parameters.Add(_offsetParam);

			_lengthParam = _cmd.CreateParameter();
			_lengthParam.ParameterName = "@Length";
			_lengthParam.DbType = DbType.Double;
			_cmd.Parameters.Add(_lengthParam);
		}

		int _position;
		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			buffer = buffer.Skip(offset).Take(count).ToArray();
			// Offset is the current Position and Length is the chunk size, so each chunk lands at
			// the running end of the value. Writes of 4096 then 1000 bytes go to offsets 0 and
			// 4096 and leave Position at 5096.
			_offsetParam.Value = Position;
			_lengthParam.Value = buffer.Length;
			_bytesParam.Value = buffer;
			_bytesParam.Size = buffer.Length;

			_cmd.ExecuteNonQuery();

			Position += buffer.Length;
		}

		public void Dispose()
		{
			// Only the first call disposes the command; later calls find it null and do nothing.
			if (_cmd != null)
			{
				_bytesParam = null;
				_offsetParam = null;
				_lengthParam = null;
				_cmd.Dispose();
				_cmd = null;
			}
		}

	}

}
