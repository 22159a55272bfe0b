/*
 * Runs CustomDataMain on a table made for the test under a random name and dropped in the finally
 * block even when an assert fails. It inserts a row, reads it, updates one column by key, deletes
 * it, and then checks two failures. The name with a quote and the note with a backslash must come
 * back unaltered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Norbevik.Core.Config;
using Xunit;

namespace Norbevik.Tests
{
	public class Part004CustomDataTests
	{
		[Fact]
		public void RowsAreInsertedReadUpdatedAndDeleted()
		{
			string table = "t004_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Db.Sql("CREATE TABLE " + table + " (ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), Note TEXT)");
			try
			{
				CustomDataMain.enumReturn ret;
				using (var custom = new CustomDataMain(0, out ret))
				{
					Column key;
					Assert.True(custom.AddCustomData(table, new List<Column> { new Column("Name", "O'Neil"), new Column("Note", @"a\b") }, out key, out ret));
					// The returned key has no name. Its data holds the new auto-increment ID.
					Assert.Null(key.Name);
					Assert.True(int.Parse(key.Data) > 0);
					DataTable rows;
					Assert.True(custom.GetCustomData(table, out rows, out ret));
					Assert.Equal("O'Neil", rows.Rows[0]["Name"]);
					Assert.Equal(@"a\b", rows.Rows[0]["Note"]);

					var id = new Column("ID", key.Data);
					// Only Name is listed, so Note keeps its old value. The key goes in by ref and
					// comes back with the same ID.
					Assert.True(custom.UpdateCustomData(table, ref id, new List<Column> { new Column("Name", "Ada") }, out ret));
					Assert.Equal(key.Data, id.Data);
					custom.GetCustomData(table, out rows, out ret);
					Assert.Equal("Ada", rows.Rows[0]["Name"]);
					Assert.Equal(@"a\b", rows.Rows[0]["Note"]);

					Assert.True(custom.DeleteCustomData(table, id, out ret));
					custom.GetCustomData(table, out rows, out ret);
					Assert.Equal(0, rows.Rows.Count);

					// unknown table; a column without data
					Assert.False(custom.GetCustomData(table + "x", out rows, out ret));
					Assert.Equal(CustomDataMain.enumReturn.ProcessRequestFailed, ret);
					// A column with null data is refused with Unknown.
					Assert.False(custom.AddCustomData(table, new List<Column> { new Column("Name", null) }, out key, out ret));
					Assert.Equal(CustomDataMain.enumReturn.Unknown, ret);
				}
			}
			finally
			{
				Db.Sql("DROP TABLE " + table);
			}
		}
	}
}
