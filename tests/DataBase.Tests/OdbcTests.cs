/*
 * Tests of the ODBC object: positional markers, auto statements, @name markers, refused MySQL-only
 * helpers, and the driver name taken from DBProvider.Provider.
 */
using System;
using System.Data;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class OdbcTests : DatabaseTest
    {
        [Fact]
        public void OdbcProfileRunsStatementsWithMarkers()
        {
            DBCommon odbc = DBProvider.Connect("OdbcServer");
            Assert.IsType<DBOdbc>(odbc);
            odbc.Parameters.Add("@name", "odbc item");
            // ODBC binds "?" markers by position, so the single parameter fills the only marker.
            Assert.Equal(1, odbc.ExecuteNonQuery("INSERT INTO items (name) VALUES (?)"));
            ulong id = odbc.LastAutoID;
            Assert.True(id > 0);
            odbc.Parameters.Clear();
            // Marking @id as a key makes ExecuteAutoUpdate limit the update to this row.
            odbc.Parameters.Add("@id", "id", (long)id, true);
            IDataReader reader = odbc.ExecuteReader("SELECT name FROM items WHERE id = ?");
            Assert.True(reader.Read());
            Assert.Equal("odbc item", reader.GetString(0));
            reader.Close();

            // "@name" markers are bound in the order in which they stand in the text.
            odbc.Parameters.Add("@name", "name", "renamed");
            Assert.Equal(1, odbc.ExecuteAutoUpdate("items"));
            // The three markers bind @name, @id, @name in text order, so both @name markers get
            // "renamed".
            Assert.Equal(1L, odbc.ExecuteScalar("SELECT count(*) FROM items WHERE name = @name OR id = @id AND name = @name"));
            // Both helpers are expected to throw DBException on the ODBC object.
            Assert.Throws<DBException>(() => odbc.GenerateSequenceNumber("counter"));
            Assert.Throws<DBException>(() => odbc.GetEnumeration("items", "color"));
            odbc.Disconnect();
        }

        [Fact]
        public void OdbcDriverComesFromProvider()
        {
            // Provider names the driver only for connection strings built from explicit values;
            // the base class's Dispose resets it to "".
            DBProvider.Provider = "MariaDB Unicode";
            DBCommon odbc = DBProvider.Connect("Odbc", "ExplicitOdbc", "localhost", "dbtest", "dbuser", "dbpass");
            Assert.Equal("dbtest", odbc.ExecuteScalar("SELECT DATABASE()"));
            odbc.Disconnect();
        }
    }
}
