/*
 * Runs the DBCommon statement methods against a MySQL test database reached through the inherited
 * DB connection: plain statements, scalars, readers, DataTable and DataSet fills, a stored
 * procedure, timeouts, schema lookups, saving changed tables and error reporting. Several calls
 * take no SQL and run whatever CommandText the connection holds, so each test sets that text, or
 * passes it to another overload, before relying on it.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class StatementTests : DatabaseTest
    {
        [Fact]
        public void NonQueryAndScalarWithParameters()
        {
            DB.Parameters.Add("@name", "plain");
            Assert.Equal(1, DB.ExecuteNonQuery("INSERT INTO items (name) VALUES (@name)"));
            Assert.Equal(1, DB.RowsAffected);
            // LastAutoID reports the key the insert generated, so any positive value shows it was
            // read back.
            Assert.True(DB.LastAutoID > 0);
            Assert.Equal("plain", DB.ExecuteScalar("SELECT name FROM items WHERE name = @name"));
        }

        [Fact]
        public void ExecuteReaderInItsThreeForms()
        {
            InsertItem("a");
            InsertItem("b");
            DB.CommandText = "SELECT name FROM items ORDER BY id";
            IDataReader reader = DB.ExecuteReader();
            Assert.True(reader.Read());
            Assert.Equal("a", reader.GetString(0));
            reader.Close();
            reader = DB.ExecuteReader("SELECT name FROM items ORDER BY id DESC");
            Assert.True(reader.Read());
            Assert.Equal("b", reader.GetString(0));
            reader.Close();
            // No SQL is passed here; closing a reader opened with CloseConnection also closes the
            // connection, which the following assertion checks.
            reader = DB.ExecuteReader(CommandBehavior.CloseConnection);
            reader.Close();
            Assert.Equal(ConnectionState.Closed, DB.ConnectionState);
        }

        [Fact]
        public void DataTableAndFillForms()
        {
            InsertItem("a");
            InsertItem("b");
            Assert.Equal(2, DB.ExecuteDataTable("SELECT * FROM items").Rows.Count);
            DataSet set = new DataSet();
            // Fill takes no SQL and runs the connection's current command text; each form returns
            // the number of rows loaded, 2 here.
            Assert.Equal(2, DB.Fill(set));
            Assert.Equal(2, DB.Fill(set, "named"));
            Assert.Equal(2, set.Tables["named"].Rows.Count);
            DataTable table = new DataTable();
            Assert.Equal(2, DB.Fill(table));
        }

        [Fact]
        public void StoredProcedureWithOutputParameter()
        {
            DB.CommandType = CommandType.StoredProcedure;
            DB.CommandText = "add_item";
            DB.Parameters.Add("@p_name", "from procedure");
            DB.Parameters.Add("@p_qty", 3);
            // The output parameter starts with a null value and holds the procedure's new id once
            // ExecuteNonQuery returns.
            DBParameter id = DB.Parameters.Add("@p_id", null);
            id.Direction = ParameterDirection.Output;
            DB.ExecuteNonQuery();
            // Clearing the parameters and returning to CommandType.Text lets the follow-up SELECT
            // run as plain SQL, not as a procedure call carrying the old parameters.
            DB.Parameters.Clear();
            DB.CommandType = CommandType.Text;
            Assert.Equal(3, DB.ExecuteScalar("SELECT qty FROM items WHERE id = " + id.Value));
        }

        [Fact]
        public void CommandTimeoutStopsALongStatement()
        {
            // SLEEP(5) outlasts the one-second timeout, and the timeout surfaces as a
            // DBQueryException.
            DB.CommandTimeout = 1;
            Assert.Throws<DBQueryException>(() => DB.ExecuteScalar("SELECT SLEEP(5)"));
        }

        [Fact]
        public void TableSchemaAndColumns()
        {
            DataTable schema = DB.GetTableSchema("items");
            Assert.Equal("id", schema.PrimaryKey[0].ColumnName);
            StringCollection columns = DB.GetTableColumns("codes");
            Assert.Equal(new[] { "code", "label" }, new[] { columns[0], columns[1] });
        }

        [Fact]
        public void DottedTableNameChangesTheDatabase()
        {
            // This separate connection is opened without a usable default database; the dotted
            // name in GetTableSchema switches it to dbtest, which DATABASE() then reports.
            DBCommon db = DBProvider.Connect("MySql", "NoDatabase", "localhost", "", "dbuser", "dbpass");
            Assert.Equal(6, db.GetTableSchema("dbtest.items").Columns.Count);
            Assert.Equal("dbtest", db.ExecuteScalar("SELECT DATABASE()"));
            db.Disconnect();
        }

        /// <summary>
        /// Makes one edit, one delete and one insert, so a later Update writes 3 rows; builders for
        /// all three change kinds are registered before Update is called.
        /// </summary>
        private void ChangeAddAndDelete(DataTable table)
        {
            table.Rows[0]["name"] = "changed";
            table.Rows[1].Delete();
            DataRow row = table.NewRow();
            row["name"] = "added";
            table.Rows.Add(row);
            DB.SetCommandBuilder(CommandBuilderType.Update);
            DB.SetCommandBuilder(CommandBuilderType.Insert);
            DB.SetCommandBuilder(CommandBuilderType.Delete);
        }

        /// <summary>
        /// Returns the stored names sorted and comma-joined, so after the changes "a" becomes
        /// "changed", "b" is gone, and "added" sorts first.
        /// </summary>
        private string StoredNames()
        {
            DB.CommandText = "SELECT GROUP_CONCAT(name ORDER BY name) FROM items";
            return (string)DB.ExecuteScalar();
        }

        [Fact]
        public void UpdateSavesAChangedDataSet()
        {
            InsertItem("a");
            InsertItem("b");
            DataSet set = new DataSet();
            DB.CommandText = "SELECT * FROM items";
            DB.Fill(set);
            ChangeAddAndDelete(set.Tables[0]);
            Assert.Equal(3, DB.Update(set));
            Assert.Equal("added,changed", StoredNames());
        }

        [Fact]
        public void UpdateSavesAChangedDataTable()
        {
            InsertItem("a");
            InsertItem("b");
            DataTable table = DB.ExecuteDataTable("SELECT * FROM items");
            ChangeAddAndDelete(table);
            Assert.Equal(3, DB.Update(table));
            Assert.Equal("added,changed", StoredNames());
        }

        [Fact]
        public void SelectCommandBuilderIsRefused()
        {
            // Select is the one builder kind the code refuses, and it does so with a plain
            // DBException.
            Assert.Throws<DBException>(() => DB.SetCommandBuilder(CommandBuilderType.Select));
        }

        [Fact]
        public void FailingStatementNamesItself()
        {
            // The query exception carries the failing SQL text and the kind of statement that
            // failed.
            DBQueryException ex = Assert.Throws<DBQueryException>(() => DB.ExecuteDataTable("SELECT * FROM missing_table"));
            Assert.Equal("SELECT * FROM missing_table", ex.LastCommand);
            Assert.Equal(DBQueryType.Select, ex.QueryType);
        }
    }
}
