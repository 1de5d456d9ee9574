/*
 * Extension methods on DbConnection that read or write one binary column of one row, chosen by a
 * key column and value. Each is offered either as a reader/writer object or wrapped as a Stream.
 * Every path goes through GetDirectConnection, which swaps an EntityConnection for its store
 * connection and opens it if needed. The EntityReference overloads take the first entity key
 * member as key column and value, and the target role name as an unqualified table. A
 * SqlConnection gets MsSqlBinaryFieldWriter, which writes in chunks; other providers get
 * BinaryFieldWriter, which takes the whole value in one write.
 */
using prirovik.utils.db.impl;
using prirovik.utils.db.impl.mssql;
using System.Data;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.IO;


namespace prirovik.utils.db
{
	public static class DatabaseUtils
	{
		public static IBinaryFieldReader GetFieldReader(this DbConnection connection, string schema, string table, string read_field, string key_field, object key)
		{
			return new BinaryFieldReader(GetDirectConnection(connection), schema, table, read_field, key_field, key);
		}

		public static Stream GetFieldReaderStream(this DbConnection connection, string schema, string table, string read_field, string key_field, object key)
		{
			return new FieldReaderStream(GetFieldReader(connection, schema, table, read_field, key_field, key));
		}

		public static IBinaryFieldReader GetFieldReader(this DbConnection connection, EntityReference reference, string field)
		{
			// Only the first key member is used, so a composite key is matched on its first part
			// alone. schema stays null, so the table name is not schema-qualified.
			EntityKeyMember mbr = reference.EntityKey.EntityKeyValues[0];
			string schema = null, table = reference.TargetRoleName;
			return GetFieldReader(connection, schema, table, field, mbr.Key, mbr.Value);
		}

		public static Stream GetFieldReaderStream(this DbConnection connection, EntityReference reference, string field)
		{
			return new FieldReaderStream(GetFieldReader(connection, reference, field));
		}

		public static IBinaryFieldWriter GetFieldWriter(this DbConnection connection, string schema, string table, string write_field, string key_field, object key)
		{
			connection = GetDirectConnection(connection);
			// The type test runs on the unwrapped connection, so an EntityConnection over SQL
			// Server also gets the chunked writer.
			if (connection is SqlConnection)
				return new MsSqlBinaryFieldWriter(connection, schema, table, write_field, key_field, key);
			return new BinaryFieldWriter(connection, schema, table, write_field, key_field, key);
		}

		public static Stream GetFieldWriterStream(this DbConnection connection, string schema, string table, string write_field, string key_field, object key)
		{
			return new FieldWriterStream(GetFieldWriter(connection, schema, table, write_field, key_field, key));
		}

		public static IBinaryFieldWriter GetFieldWriter(this DbConnection connection, EntityReference reference, string field)
		{
			EntityKeyMember mbr = reference.EntityKey.EntityKeyValues[0];
			string schema = null, table = reference.TargetRoleName;
			return GetFieldWriter(connection, schema, table, field, mbr.Key, mbr.Value);
		}

		public static Stream GetFieldWriterStream(this DbConnection connection, EntityReference reference, string field)
		{
			return new FieldWriterStream(GetFieldWriter(connection, reference, field));
		}

		public static void SetFieldFromStream(this DbConnection connection, Stream stream, string schema, string table, string write_field, string key_field, object key)
		{
			// The writer stream is disposed whether the copy ends normally or throws.
			using (Stream db = GetFieldWriterStream(connection, schema, table, write_field, key_field, key))
			{
				FileUtils.SaveToStream(stream, db);
			}
		}

		public static void SetFieldFromStream(this DbConnection connection, Stream stream, EntityReference reference, string field)
		{
			EntityKeyMember mbr = reference.EntityKey.EntityKeyValues[0];
			string schema = null, table = reference.TargetRoleName;
			SetFieldFromStream(connection, stream, schema, table, field, mbr.Key, mbr.Value);
		}

		public static void SetFieldFromFile(this DbConnection connection, string filename, EntityReference reference, string field)
		{
			using (FileStream fs = File.OpenRead(filename))
			{
				SetFieldFromStream(connection, fs, reference, field);
			}
		}

		private static DbConnection GetDirectConnection(DbConnection connection)
		{
			EntityConnection entity_connection = connection as EntityConnection;
			if (entity_connection != null) connection = entity_connection.StoreConnection;
			// Opens the connection only if it is not already open, and returns it open.
			if (connection.State != ConnectionState.Open) connection.Open();
			return connection;
		}
	}

}
