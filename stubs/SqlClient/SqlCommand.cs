// Stand-in for System.Data.SqlClient's command, parameters, adapter and command builder: SQL Server can't be had
// here, so each call hands on to MySqlConnector against MariaDB, behaving for DataMain as SQL Server would
// (@RETURN_VALUE from a procedure's OUT RETURN_VALUE, values converted by SqlDbType, rows affected).
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlCommand : IDisposable
	{
		// Procedures (by database and name) whose OUT parameter RETURN_VALUE carries the return code.
		static readonly ConcurrentDictionary<string, bool> HasReturnValue = new ConcurrentDictionary<string, bool>();

		readonly string text;
		internal readonly SqlConnection Connection;

		public SqlCommand(string text, SqlConnection connection)
		{
			this.text = text;
			Connection = connection;
			Parameters = new SqlParameterCollection();
			CommandType = CommandType.Text;
		}

		public CommandType CommandType { get; set; }
		public SqlTransaction Transaction { get; set; }
		public SqlParameterCollection Parameters { get; private set; }

		public int ExecuteNonQuery()
		{
			using (MySqlCommand command = Build())
			{
				int rows = command.ExecuteNonQuery();
				CopyOut(command);
				return rows;
			}
		}

		public void Dispose()
		{
		}

		static string Key(SqlConnection connection, string procedure)
		{
			return connection.Inner.Database + "." + procedure.ToLowerInvariant();
		}

		internal MySqlCommand Build()
		{
			var command = new MySqlCommand(CommandType == CommandType.Text ? Rewrite(text) : text,
				Connection.Inner, Transaction == null ? null : Transaction.Inner);
			command.CommandType = CommandType;
			foreach (SqlParameter p in Parameters)
			{
				if (p.Direction == ParameterDirection.ReturnValue)
				{
					bool has;
					// Unlike SqlClient, which reads a procedure's return status on every call,
					// this binds @RETURN_VALUE only if Derive already ran for the same database
					// and lower-cased procedure name and found an OUT parameter named
					// RETURN_VALUE. Otherwise CopyOut sets the value to 0.
					if (HasReturnValue.TryGetValue(Key(Connection, text), out has) && has)
						command.Parameters.Add(new MySqlParameter("@RETURN_VALUE", MySqlDbType.Int32) { Direction = ParameterDirection.Output });
					continue;
				}
				var inner = new MySqlParameter(p.ParameterName, p.Direction == ParameterDirection.Output ? null : p.Converted());
				inner.Direction = p.Direction;
				command.Parameters.Add(inner);
			}
			return command;
		}

		internal void CopyOut(MySqlCommand command)
		{
			foreach (SqlParameter p in Parameters)
			{
				if (p.Direction == ParameterDirection.ReturnValue)
					p.Value = command.Parameters.Contains("@RETURN_VALUE") ? command.Parameters["@RETURN_VALUE"].Value : 0;
				else if (p.Direction != ParameterDirection.Input)
					p.Value = command.Parameters[p.ParameterName].Value;
			}
		}

		// The T-SQL that MariaDB lacks and the given SQL uses; nothing else is touched.
		static string Rewrite(string sql)
		{
			// SqlClient would send these T-SQL forms untouched. Here TABLOCK hints are removed,
			// '3/7/2024' becomes '2024-03-07', convert(datetime, x, 108) becomes
			// TIMESTAMP('1900-01-01', x), and a number run into and/or, as in 5and, gets a space
			// before the keyword.
			sql = Regex.Replace(sql, @"\s+WITH\s*\(\s*TABLOCK\s*\)", "", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"'(\d{1,2})/(\d{1,2})/(\d{4})'", m => "'" + m.Groups[3].Value + "-" + m.Groups[1].Value.PadLeft(2, '0') + "-" + m.Groups[2].Value.PadLeft(2, '0') + "'");
			sql = Regex.Replace(sql, @"\bconvert\s*\(\s*datetime\s*,\s*([^,()]+?)\s*,\s*108\s*\)", "TIMESTAMP('1900-01-01', $1)", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\b(\d+)(and|or)\b", "$1 $2", RegexOptions.IgnoreCase);
			return sql;
		}

		// SqlCommandBuilder.DeriveParameters: @RETURN_VALUE first, then each procedure parameter as @name.
		internal static void Derive(SqlCommand command)
		{
			command.Parameters.Clear();
			command.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4) { Direction = ParameterDirection.ReturnValue });
			bool found = false, hasReturn = false;
			using (var query = new MySqlCommand(
				"SELECT r.ROUTINE_NAME, p.PARAMETER_MODE, p.PARAMETER_NAME, p.DATA_TYPE, p.DTD_IDENTIFIER, p.CHARACTER_MAXIMUM_LENGTH " +
				"FROM information_schema.ROUTINES r LEFT JOIN information_schema.PARAMETERS p " +
				"ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.ROUTINE_NAME AND p.ROUTINE_TYPE = r.ROUTINE_TYPE " +
				"WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_NAME = @name AND r.ROUTINE_TYPE = 'PROCEDURE' " +
				"ORDER BY p.ORDINAL_POSITION", command.Connection.Inner, command.Transaction == null ? null : command.Transaction.Inner))
			{
				query.Parameters.AddWithValue("@name", command.text);
				using (MySqlDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						found = true;
						if (reader.IsDBNull(2))
							continue;
						string name = reader.GetString(2);
						if (string.Equals(name, "RETURN_VALUE", StringComparison.OrdinalIgnoreCase))
						{
							hasReturn = true;
							continue;
						}
						string mode = reader.GetString(1);
						long length = reader.IsDBNull(5) ? 0 : reader.GetInt64(5);
						var p = new SqlParameter("@" + name, TypeOf(reader.GetString(3), reader.GetString(4)),
							length > int.MaxValue ? -1 : (int)length);
						p.Direction = mode == "OUT" ? ParameterDirection.Output
							: mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.Input;
						command.Parameters.Add(p);
					}
				}
			}
			if (!found)
				throw new InvalidOperationException("Could not find stored procedure '" + command.text + "'.");
			HasReturnValue[Key(command.Connection, command.text)] = hasReturn;
		}

		static SqlDbType TypeOf(string dataType, string declared)
		{
			switch (dataType.ToLowerInvariant())
			{
				case "int": case "mediumint": return SqlDbType.Int;
				case "bigint": return SqlDbType.BigInt;
				case "smallint": return SqlDbType.SmallInt;
				case "tinyint": return declared.StartsWith("tinyint(1)", StringComparison.OrdinalIgnoreCase) ? SqlDbType.Bit : SqlDbType.TinyInt;
				case "bit": return SqlDbType.Bit;
				case "char": return SqlDbType.Char;
				case "text": case "tinytext": case "mediumtext": case "longtext": return SqlDbType.Text;
				case "datetime": case "timestamp": return SqlDbType.DateTime;
				case "date": return SqlDbType.Date;
				case "time": return SqlDbType.Time;
				case "decimal": return SqlDbType.Decimal;
				case "double": return SqlDbType.Float;
				case "float": return SqlDbType.Real;
				default: return SqlDbType.VarChar;
			}
		}
	}

	public sealed class SqlParameter
	{
		public SqlParameter(string parameterName, SqlDbType dbType, int size)
		{
			ParameterName = parameterName;
			SqlDbType = dbType;
			Size = size;
			Direction = ParameterDirection.Input;
		}

		public string ParameterName { get; set; }
		public SqlDbType SqlDbType { get; set; }
		public int Size { get; set; }
		public ParameterDirection Direction { get; set; }
		public object Value { get; set; }
		public bool IsNullable { get; set; }

		// The value as SqlClient would send it: converted to the parameter's type in the current culture.
		internal object Converted()
		{
			if (Value == null || Value is DBNull)
				return DBNull.Value;
			try
			{
				switch (SqlDbType)
				{
					case SqlDbType.Int: return Convert.ChangeType(Value, typeof(int), CultureInfo.CurrentCulture);
					case SqlDbType.BigInt: return Convert.ChangeType(Value, typeof(long), CultureInfo.CurrentCulture);
					case SqlDbType.SmallInt: return Convert.ChangeType(Value, typeof(short), CultureInfo.CurrentCulture);
					case SqlDbType.TinyInt: return Convert.ChangeType(Value, typeof(byte), CultureInfo.CurrentCulture);
					case SqlDbType.Bit: return Convert.ChangeType(Value, typeof(bool), CultureInfo.CurrentCulture);
					case SqlDbType.Decimal: return Convert.ChangeType(Value, typeof(decimal), CultureInfo.CurrentCulture);
					case SqlDbType.Float: return Convert.ChangeType(Value, typeof(double), CultureInfo.CurrentCulture);
					case SqlDbType.Real: return Convert.ChangeType(Value, typeof(float), CultureInfo.CurrentCulture);
					case SqlDbType.DateTime: case SqlDbType.Date: return Convert.ChangeType(Value, typeof(DateTime), CultureInfo.CurrentCulture);
					case SqlDbType.Time: return TimeSpan.Parse(Convert.ToString(Value, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture);
				}
			}
			catch (Exception e)
			{
				throw new FormatException("Failed to convert parameter value from a " + Value.GetType().Name + " to a " + SqlDbType + ".", e);
			}
			string text = Convert.ToString(Value, CultureInfo.CurrentCulture);
			return Size > 0 && text.Length > Size ? text.Substring(0, Size) : text;
		}
	}

	public sealed class SqlParameterCollection : IEnumerable
	{
		readonly List<SqlParameter> items = new List<SqlParameter>();

		public SqlParameter Add(SqlParameter value)
		{
			items.Add(value);
			return value;
		}

		internal void Clear()
		{
			items.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}

	public sealed class SqlDataAdapter : IDisposable
	{
		public SqlCommand SelectCommand { get; set; }

		public int Fill(DataSet dataSet, string srcTable)
		{
			using (MySqlCommand command = SelectCommand.Build())
			using (var adapter = new MySqlDataAdapter(command))
			{
				int rows = adapter.Fill(dataSet, srcTable);
				SelectCommand.CopyOut(command);
				return rows;
			}
		}

		public void Dispose()
		{
		}
	}

	public static class SqlCommandBuilder
	{
		public static void DeriveParameters(SqlCommand command)
		{
			SqlCommand.Derive(command);
		}
	}
}
