/*
 * Parameter tests: auto insert, update, select and delete with search keys that are marked or
 * discovered, parameter removal and renaming, typed values, sequence numbers and enumeration
 * columns.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class ParameterTests : DatabaseTest
    {
        [Fact]
        public void AutoInsertSetsLastAutoID()
        {
            // Each SourceColumn names the column that ExecuteAutoInsert writes the value to.
            DB.Parameters.Add("@name", "name", "widget");
            DB.Parameters.Add("@qty", "qty", 5);
            Assert.Equal(1, DB.ExecuteAutoInsert("items"));
            Assert.True(DB.LastAutoID > 0);
            DB.Parameters.Clear();
            Assert.Equal(5, DB.ExecuteScalar("SELECT qty FROM items WHERE id = " + DB.LastAutoID));
        }

        [Fact]
        public void KeyMarkedAtAddLimitsAutoUpdateAndAutoSelect()
        {
            ulong id = InsertItem("first");
            InsertItem("second");
            DB.Parameters.Add("@name", "name", "changed");
            // Key true sets SearchKey, which GetUpdateKeys always includes, so only the row with
            // this id changes although two rows exist.
            DB.Parameters.Add("@id", "id", id, true);
            Assert.Equal(1, DB.ExecuteAutoUpdate("items"));
            DB.Parameters.Clear();
            DB.Parameters.Add("@id", "id", id, true);
            DataTable table = DB.ExecuteAutoSelect("items");
            Assert.Single(table.Rows);
            Assert.Equal("changed", table.Rows[0]["name"]);
        }

        [Fact]
        public void AutoDiscoveredPrimaryKeyLimitsAutoUpdateAndAutoSelect()
        {
            ulong id = InsertItem("first");
            InsertItem("second");
            // With AutoDiscoverSearchKeys on, GetUpdateKeys adds parameters whose SourceColumn,
            // compared ignoring case, is in the schema's primary key, so @id is a key here without
            // being marked.
            DB.AutoDiscoverSearchKeys = true;
            DB.Parameters.Add("@name", "name", "changed");
            DB.Parameters.Add("@id", "id", id);
            Assert.Equal(1, DB.ExecuteAutoUpdate("items"));
            // RemoveAt drops @name from both the provider and the list, leaving @id as the only
            // filter for the auto select.
            DB.Parameters.RemoveAt("@name");
            DataTable table = DB.ExecuteAutoSelect("items");
            Assert.Single(table.Rows);
            Assert.Equal("changed", table.Rows[0]["name"]);
        }

        [Fact]
        public void AutoDiscoveredUniqueConstraintLimitsAutoDelete()
        {
            DB.ExecuteNonQuery("INSERT INTO codes VALUES ('A1', 'one'), ('B2', 'two')");
            // The DBProvider value applies only to objects as they connect, so DB is left
            // unchanged and a new object is opened to pick it up.
            DBProvider.AutoDiscoverSearchKeys = true;
            DBCommon db = DBProvider.Connect("TestServer");
            db.Parameters.Add("@code", "code", "A1");
            // codes is expected to have only a unique key, which the schema reports as its primary
            // key, so only A1 is deleted and one row remains.
            Assert.Equal(1, db.ExecuteAutoDelete("codes"));
            db.Disconnect();
            Assert.Equal(1L, DB.ExecuteScalar("SELECT COUNT(*) FROM codes"));
        }

        [Fact]
        public void AutoStatementsRefuseAnEmptyTable()
        {
            DB.Parameters.Add("@id", "id", 1, true);
            // An empty or null table name is expected to be refused with DBException before any
            // statement runs.
            Assert.Throws<DBException>(() => DB.ExecuteAutoInsert(""));
            Assert.Throws<DBException>(() => DB.ExecuteAutoUpdate(""));
            Assert.Throws<DBException>(() => DB.ExecuteAutoDelete(null));
        }

        [Fact]
        public void GetKeyCountCountsAndRemovesItsParameter()
        {
            ulong id = InsertItem("first");
            Assert.Equal(1, DB.GetKeyCount("items", "id", id));
            Assert.Equal(0, DB.GetKeyCount("items", "id", id + 1));
            // GetKeyCount is expected to remove the parameter it added, leaving the collection
            // empty.
            Assert.Equal(0, DB.Parameters.Count);
        }

        [Fact]
        public void RenamedParameterIsUsedUnderItsNewName()
        {
            DBParameter par = DB.Parameters.Add("@old", 41);
            // The setter calls UpdateParameter under the old name; the getter then rebuilds "@new"
            // from the provider parameter's name by putting "@" in front of all but its first
            // character.
            par.ParameterName = "@new";
            Assert.True(DB.Parameters.Contains("@new"));
            // 41 + 1 gives 42; the conversion keeps the check independent of the integer type the
            // server returns.
            Assert.Equal(42L, Convert.ToInt64(DB.ExecuteScalar("SELECT @new + 1")));
        }

        [Fact]
        public void RemovedParametersLeaveTheProvider()
        {
            DBParameter par = DB.Parameters.Add("@a", 1);
            DB.Parameters.Add("@b", 2);
            DB.Parameters.Remove(par);
            // Remove takes @a out of the provider as well as the list, so the statement fails with
            // DBQueryException while @b still binds.
            Assert.Throws<DBQueryException>(() => DB.ExecuteScalar("SELECT @a"));
            Assert.Equal(2, DB.ExecuteScalar("SELECT @b"));
            DB.Parameters.Clear();
            Assert.Throws<DBQueryException>(() => DB.ExecuteScalar("SELECT @b"));
        }

        [Fact]
        public void DBDataTypeReachesTheServer()
        {
            DB.Parameters.Add("@name", "name", "typed");
            // The DBDataType setter stores the type, then calls UpdateParameter so the provider
            // converts it; 3.7 sent as Int32 is stored as 4 and read back as 4.0.
            DB.Parameters.Add("@price", "price", 3.7).DBDataType = DBDataType.Int32;
            DB.ExecuteAutoInsert("items");
            DB.Parameters.Clear();
            Assert.Equal(4.0, DB.ExecuteScalar("SELECT price FROM items WHERE id = " + DB.LastAutoID));
            DB.Parameters.Add("@name", "name", "untyped");
            DB.Parameters.Add("@price", "price", 3.7);
            DB.ExecuteAutoInsert("items");
            DB.Parameters.Clear();
            Assert.Equal(3.7, DB.ExecuteScalar("SELECT price FROM items WHERE id = " + DB.LastAutoID));
        }

        [Fact]
        public void SequenceNumbersFollowEachOther()
        {
            ulong first = DB.GenerateSequenceNumber("counter");
            DB.ExecuteScalar("SELECT 1");
            // The next number follows the previous one even with another statement run in between.
            Assert.Equal(first + 1, DB.GenerateSequenceNumber("counter"));
            ulong other = Convert.ToUInt64(DB.ExecuteScalar("SELECT other FROM counter"));
            // The two-argument form advances the column named "other", read here before the call.
            Assert.Equal(other + 1, DB.GenerateSequenceNumber("counter", "other"));
        }

        [Fact]
        public void GetEnumerationReadsEnumAndSetColumns()
        {
            StringCollection colors = DB.GetEnumeration("items", "color");
            // The enum values come back in the order red, green, blue; the set column tags has two
            // members.
            Assert.Equal(new[] { "red", "green", "blue" }, new[] { colors[0], colors[1], colors[2] });
            Assert.Equal(2, DB.GetEnumeration("items", "tags").Count);
            // A column that is neither enum nor set, and a column that does not exist, both throw
            // DBException.
            Assert.Throws<DBException>(() => DB.GetEnumeration("items", "name"));
            Assert.Throws<DBException>(() => DB.GetEnumeration("items", "nosuchcolumn"));
        }
    }
}
