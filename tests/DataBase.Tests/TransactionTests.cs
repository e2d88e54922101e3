/*
 * Checks that DBTransaction commit and rollback control what other connections can see, and that a
 * CommandError handler runs before a failing statement's exception reaches the caller. CountItems
 * opens a separate "TestServer" connection, so it counts only committed rows, never rows still
 * pending in DB's open transaction.
 */
using System;
using System.Data;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class TransactionTests : DatabaseTest
    {
        private long CountItems()
        {
            DBCommon db = DBProvider.Connect("TestServer");
            long count = Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM items"));
            db.Disconnect();
            return count;
        }

        [Fact]
        public void RolledBackInsertIsGone()
        {
            DBTransaction transaction = DB.BeginTransaction();
            Assert.Same(transaction, DB.Transaction);
            InsertItem("rolled back");
            transaction.Rollback();
            Assert.Equal(0, CountItems());
        }

        [Fact]
        public void CommittedInsertIsKept()
        {
            DBTransaction transaction = DB.BeginTransaction(IsolationLevel.ReadCommitted);
            InsertItem("committed");
            // The insert is not yet committed, so the second connection still counts zero rows.
            Assert.Equal(0, CountItems());
            transaction.Commit();
            Assert.Equal(1, CountItems());
        }

        [Fact]
        public void CommandErrorHandlerRollsBackOnDuplicateKey()
        {
            ulong id = InsertItem("first");
            DB.BeginTransaction();
            InsertItem("second");
            DBQueryException raised = null;
            // The handler receives the exception and the connection, rolls back the open
            // transaction and disconnects; the same exception object is then thrown to the caller.
            DB.CommandError += new CommandExceptionDelegate((Exception ex, DBCommon conn) =>
            {
                raised = (DBQueryException)ex;
                if ((ex is DBQueryException) && (conn.Transaction != null)) conn.Transaction.Rollback();
                conn.Disconnect();
            });
            // Reusing the first row's id makes the automatically built insert fail with a
            // duplicate key.
            DB.Parameters.Add("@id", "id", id);
            DB.Parameters.Add("@name", "name", "duplicate");
            DBQueryException caught = Assert.Throws<DBQueryException>(() => DB.ExecuteAutoInsert("items"));
            Assert.Same(raised, caught);
            Assert.Equal(DBError.DuplicateKeyEntry, caught.Error);
            Assert.Equal(DBQueryType.Insert, caught.QueryType);
            Assert.StartsWith("INSERT INTO items", caught.LastCommand);
            Assert.Equal("MySql", caught.ConnectionType);
            // Only "first" remains, because the handler's rollback discarded "second".
            Assert.Equal(1, CountItems());
        }
    }
}
