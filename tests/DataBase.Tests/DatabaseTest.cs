using System;
using DataBase;
using Xunit;

// DBProvider's settings are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataBase.Tests
{
    /// <summary>
    /// Connects to the TestServer profile with the test tables emptied, and puts DBProvider's
    /// settings back afterwards.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected DBCommon DB;

        protected DatabaseTest()
        {
            DB = DBProvider.Connect("TestServer");
            DB.ExecuteNonQuery("DELETE FROM items");
            DB.ExecuteNonQuery("DELETE FROM codes");
        }

        protected ulong InsertItem(string Name)
        {
            DB.Parameters.Add("@name", Name);
            DB.ExecuteNonQuery("INSERT INTO items (name, qty) VALUES (@name, 1)");
            DB.Parameters.Clear();
            return DB.LastAutoID;
        }

        public void Dispose()
        {
            DB.Disconnect();
            DBProvider.Environment = "Default";
            DBProvider.Singleton = false;
            DBProvider.AutoDiscoverSearchKeys = false;
            DBProvider.Provider = "";
        }
    }
}
