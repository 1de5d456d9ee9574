/*
 * Writes a whole binary value into one row's column with a single parameterized UPDATE keyed on
 * the key column. The constructor only prepares the command. The first Write sends the bytes and
 * disposes the command, so one Write must carry the whole value and any later Write throws.
 * Position is not supported.
 */
using System.Data;
using System.Data.Common;
using System.Linq;


namespace prirovik.utils.db.impl
{

	internal class BinaryFieldWriter : IBinaryFieldWriter
	{

		private DbCommand _cmd;
		private DbParameter _content;


		public BinaryFieldWriter(DbConnection connection, string schema, string table, string write_field, string key_field, object key)
		{
			_cmd = connection.CreateCommand();
			_cmd.CommandTimeout = 300;
			_cmd.CommandType = CommandType.Text;
			_cmd.CommandText = string.Format("UPDATE {0} SET {1} = @Content WHERE {2} = @KeyValue", Helpers.TableSource(schema, table), Helpers.QuoteName(write_field), Helpers.QuoteName(key_field));

			DbParameter key_param = _cmd.CreateParameter();
			key_param.ParameterName = "@KeyValue";
			key_param.Value = key;
			_cmd.Parameters.Add(key_param);

			_content = _cmd.CreateParameter();
			_content.ParameterName = "@Content";
			_content.DbType = DbType.Binary;
			_cmd.Parameters.Add(_content);
		}

		public int Position
		{
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}

		public virtual void Write(byte[] buffer, int offset, int count)
		{
			if (_cmd == null) throw new System.InvalidOperationException("Sequential write operations are not supported");
			// Copies only the slice starting at offset, up to count bytes, so the parameter holds
			// exactly those bytes.
			buffer = buffer.Skip(offset).Take(count).ToArray();
			_content.Value = buffer;
			_content.Size = buffer.Length;

			_cmd.ExecuteNonQuery();
			Dispose();
		}

		public virtual void Dispose()
		{
			if (_cmd != null)
			{
				_cmd.Dispose();
				_cmd = null;
			}
		}

	}

}
