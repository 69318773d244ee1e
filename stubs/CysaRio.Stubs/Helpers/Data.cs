// Stand-in for the maker's library CysaRio.Helpers.Data, which no registry serves: only the members
// that CysaRio.MyPolicy.Logic calls. SQL Server can't run here, so each SqlClient command that the
// providers build is run on PostgreSQL through Npgsql (see README.md).
using System.Data;
using Microsoft.Data.SqlClient;
using Npgsql;
using NpgsqlTypes;

namespace CysaRio.Helpers.Data
{
    public static class DataExtensions
    {
        public static bool IsNullOrMissing(this DataRow row, string column)
        {
            return !row.Table.Columns.Contains(column) || row.IsNull(column);
        }

        public static bool IsNullOrEmpty(this DataTable table)
        {
            return table == null || table.Rows.Count == 0;
        }
    }

    public abstract class SqlDataHelper
    {
        public string ConnectionString { get; set; }

        public SqlConnection Connection { get; set; }

        public abstract SqlConnection NewConnection();

        public abstract SqlConnection NewConnection(string connectionString);

        protected virtual SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            return new SqlCommand(text, connection ?? NewConnection(), transaction);
        }

        public virtual SqlCommand NewSproc(string text)
        {
            SqlCommand cmd = NewCommand(text, null, null);
            cmd.CommandType = CommandType.StoredProcedure;
            return cmd;
        }

        public virtual SqlCommand NewQuery(string text)
        {
            return NewCommand(text, null, null);
        }

        public void AddParameter(SqlCommand cmd, string name, SqlDbType type, object value)
        {
            cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value;
        }

        public DataTable FillTable(SqlCommand cmd)
        {
            using NpgsqlConnection connection = Open(cmd);
            using NpgsqlCommand command = Translate(cmd, connection);
            using NpgsqlDataReader reader = command.ExecuteReader();
            DataTable table = new DataTable();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                table.Columns.Add(reader.GetName(i), ColumnType(reader, i));
            }
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    Type type = table.Columns[i].DataType;
                    values[i] = reader.IsDBNull(i) ? DBNull.Value
                        : type == typeof(DateTimeOffset) ? reader.GetFieldValue<DateTimeOffset>(i)
                        : type == typeof(DateTime) ? reader.GetFieldValue<DateTime>(i) : reader.GetValue(i);
                }
                table.Rows.Add(values);
            }
            return table;
        }

        public T ExecuteScalar<T>(SqlCommand cmd)
        {
            DataTable table = FillTable(cmd);
            object value = table.IsNullOrEmpty() ? null : table.Rows[0][0];
            if (value == null || value == DBNull.Value)
                return default;
            return value is T result ? result : (T)Convert.ChangeType(value, typeof(T));
        }

        public int ExecuteNonQuery(SqlCommand cmd)
        {
            using NpgsqlConnection connection = Open(cmd);
            using NpgsqlCommand command = Translate(cmd, connection);
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// The code reads a timestamptz column with Field&lt;DateTimeOffset&gt;, and a date column, as
        /// SqlClient gives it, with Field&lt;DateTime&gt;; every other column is as Npgsql gives it.
        /// </summary>
        private static Type ColumnType(NpgsqlDataReader reader, int i)
        {
            return reader.GetDataTypeName(i) switch
            {
                "timestamp with time zone" => typeof(DateTimeOffset),
                "date" => typeof(DateTime),
                _ => reader.GetFieldType(i)
            };
        }

        /// <summary>
        /// Opens a PostgreSQL connection made from the SqlClient connection string of the command
        /// (Data Source host,port; Initial Catalog; User ID; Password).
        /// </summary>
        private static NpgsqlConnection Open(SqlCommand cmd)
        {
            SqlConnectionStringBuilder sql = new SqlConnectionStringBuilder(cmd.Connection.ConnectionString);
            string[] source = sql.DataSource.Split(',');
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder
            {
                Host = source[0],
                Database = sql.InitialCatalog,
                Username = sql.UserID,
                Password = sql.Password
            };
            if (source.Length > 1)
                builder.Port = int.Parse(source[1]);
            NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A stored procedure runs as SELECT * FROM schema.name($1, $2, ...) with the parameters in
        /// the order they were added; a text query keeps its named parameters. Brackets are taken off.
        /// </summary>
        private static NpgsqlCommand Translate(SqlCommand cmd, NpgsqlConnection connection)
        {
            string text = cmd.CommandText.Replace("[", "").Replace("]", "");
            bool sproc = cmd.CommandType == CommandType.StoredProcedure;
            if (sproc)
            {
                // Unlike SqlClient, which passes stored procedure parameters by name, here they
                // bind by position, so a provider must add them in the function's argument order.
                IEnumerable<string> places = Enumerable.Range(1, cmd.Parameters.Count).Select(i => "$" + i);
                text = $"SELECT * FROM {text}({string.Join(", ", places)})";
            }
            NpgsqlCommand command = new NpgsqlCommand(text, connection);
            foreach (SqlParameter parameter in cmd.Parameters)
            {
                object value = parameter.Value;
                // Npgsql writes a timestamptz only from a DateTimeOffset with offset zero, so the
                // value is moved to UTC first; the instant stays the same.
                if (value is DateTimeOffset offset)
                    value = offset.ToUniversalTime();
                // Npgsql refuses a DateTime of Kind Utc for a timestamp parameter, which SqlClient
                // accepts for datetime, so the kind is cleared and the clock value is kept.
                if (value is DateTime date)
                    value = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
                NpgsqlParameter target = new NpgsqlParameter { NpgsqlDbType = ToNpgsql(parameter.SqlDbType), Value = value };
                if (!sproc)
                    target.ParameterName = parameter.ParameterName;
                command.Parameters.Add(target);
            }
            return command;
        }

        private static NpgsqlDbType ToNpgsql(SqlDbType type)
        {
            // Any SqlDbType not listed, such as BigInt or Date, throws here, where SqlClient would
            // accept it.
            return type switch
            {
                SqlDbType.Int => NpgsqlDbType.Integer,
                SqlDbType.VarChar or SqlDbType.NVarChar => NpgsqlDbType.Varchar,
                SqlDbType.Bit => NpgsqlDbType.Boolean,
                SqlDbType.Decimal => NpgsqlDbType.Numeric,
                SqlDbType.DateTime => NpgsqlDbType.Timestamp,
                SqlDbType.DateTimeOffset => NpgsqlDbType.TimestampTz,
                SqlDbType.UniqueIdentifier => NpgsqlDbType.Uuid,
                SqlDbType.VarBinary => NpgsqlDbType.Bytea,
                _ => throw new NotSupportedException(type.ToString())
            };
        }
    }
}
