// Stand-in for System.Data.SqlClient: SQL Server can't be had here, so this connection hands on to
// MySqlConnector against the MariaDB that stands in for the database. Only what DataMain calls.
using System.Collections.Generic;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlConnection : IDisposable
	{
		internal readonly MySqlConnection Inner;

		public SqlConnection(string connectionString)
		{
			Inner = new MySqlConnection(Translate(connectionString));
		}

		// SQL Server keys to MySqlConnector's; a repeated key takes its last value; keys MariaDB has no use for are dropped.
		static string Translate(string connectionString)
		{
			var keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in connectionString.Split(';'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
					keys[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
			var builder = new MySqlConnectionStringBuilder { AllowUserVariables = true };
			foreach (KeyValuePair<string, string> key in keys)
			{
				switch (key.Key.ToLowerInvariant())
				{
					case "server": case "database": case "user id": case "password": case "pooling":
					case "connection lifetime": case "connection reset": case "max pool size": case "min pool size":
						builder[key.Key] = key.Value;
						break;
					case "enlist":
						builder.AutoEnlist = bool.Parse(key.Value);
						break;
				}
			}
			return builder.ConnectionString;
		}

		public ConnectionState State
		{
			get { return Inner.State; }
		}

		// As SQL Server knows the client's workstation (HOST_NAME()), the session's @HostName holds this machine's name.
		public void Open()
		{
			Inner.Open();
			using (var host = new MySqlCommand("SET @HostName = @machineName", Inner))
			{
				host.Parameters.AddWithValue("@machineName", Environment.MachineName);
				host.ExecuteNonQuery();
			}
		}

		public void Close()
		{
			Inner.Close();
		}

		public void Dispose()
		{
			Inner.Dispose();
		}

		public SqlTransaction BeginTransaction()
		{
			return new SqlTransaction(Inner.BeginTransaction());
		}
	}

	// Stand-in for SQL Server's transaction, over MySqlConnector's.
	public sealed class SqlTransaction
	{
		internal readonly MySqlTransaction Inner;

		internal SqlTransaction(MySqlTransaction inner)
		{
			Inner = inner;
		}

		public void Commit()
		{
			Inner.Commit();
		}

		public void Rollback()
		{
			Inner.Rollback();
		}
	}
}
