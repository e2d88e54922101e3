/*
 * Logging tests that check which statements reach a log file, and in what text, for loggers added
 * directly and through a profile.
 */
using System;
using System.IO;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class LoggingTests : DatabaseTest
    {
        private static string NewLog(string Name)
        {
            string path = Path.Combine(Path.GetTempPath(), Name);
            // Deleting any leftover file lets ReadAllLines see only this test's lines; File.Delete
            // does not throw when the file is missing.
            File.Delete(path);
            return path;
        }

        [Fact]
        public void AddLoggerWritesChosenTypesWithValues()
        {
            string path = NewLog("updates.log");
            DB.AddLogger(path, DBQueryType.AllUpdates);
            InsertItem("logged");
            DB.ExecuteScalar("SELECT COUNT(*) FROM items");
            // With AllUpdates, only the INSERT is logged and the SELECT is not; @name appears with
            // its quoted value substituted.
            Assert.Equal(new[] { "INSERT INTO items (name, qty) VALUES ('logged', 1)" }, File.ReadAllLines(path));
        }

        [Fact]
        public void SecondAddLoggerReplacesTheFirst()
        {
            string first = NewLog("first.log");
            string second = NewLog("second.log");
            DB.AddLogger(first, DBQueryType.AllTypes);
            DB.ExecuteScalar("SELECT 1");
            DB.AddLogger(second, DBQueryType.AllTypes);
            DB.ExecuteScalar("SELECT 2");
            // Each file holds only the statement run while it was the logger, so the second
            // AddLogger replaced the first.
            Assert.Equal(new[] { "SELECT 1" }, File.ReadAllLines(first));
            Assert.Equal(new[] { "SELECT 2" }, File.ReadAllLines(second));
        }

        [Fact]
        public void AddLoggerRefusesAnEmptyPath()
        {
            Assert.Throws<ArgumentException>(() => DB.AddLogger("", DBQueryType.AllTypes));
        }

        [Fact]
        public void ProfileLoggingNodeLogsItsTypes()
        {
            // The relative name resolves against the working directory.
            File.Delete("profile.log");
            DBCommon db = DBProvider.Connect("LoggedServer");
            db.ExecuteNonQuery("INSERT INTO items (name) VALUES ('profile')");
            db.ExecuteNonQuery("UPDATE items SET qty = 2");
            db.ExecuteScalar("SELECT qty FROM items");
            db.Disconnect();
            // The UPDATE is missing, so the profile's query type covers inserts and selects but
            // not updates.
            Assert.Equal(new[] { "INSERT INTO items (name) VALUES ('profile')", "SELECT qty FROM items" }, File.ReadAllLines("profile.log"));
        }
    }
}
