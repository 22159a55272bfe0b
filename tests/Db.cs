using MySqlConnector;

namespace Norbevik.Tests
{
	// Runs one statement on the test database, for the rows that no call of the library makes; @p0, @p1... are args.
	internal static class Db
	{
		public static object Sql(string text, params object[] args)
		{
			using (var c = new MySqlConnection("Server=127.0.0.1;Database=norbevik;User ID=norbevik;AllowUserVariables=true"))
			using (var cmd = new MySqlCommand(text, c))
			{
				c.Open();
				for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
				return cmd.ExecuteScalar();
			}
		}
	}
}
