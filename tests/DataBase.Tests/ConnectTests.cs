/*
 * Connection tests, each starting from the TestServer object that the base class opens. They cover
 * profiles of the default and another environment, refused profiles, the details a failed connect
 * carries, explicit values, and connection sharing when DBProvider.Singleton is on. Settings
 * changed here are put back by the base class's Dispose.
 */
using System;
using System.Data;
using System.Runtime.CompilerServices;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class ConnectTests : DatabaseTest
    {
        [Fact]
        public void ProfileOfDefaultEnvironmentConnectsAndReconnects()
        {
            Assert.Equal(ConnectionState.Open, DB.ConnectionState);
            Assert.Equal("TestServer", DB.Server);
            Assert.Equal("MySql", DB.ServerType);
            DB.Disconnect();
            Assert.Equal(ConnectionState.Closed, DB.ConnectionState);
            // After Disconnect, the parameterless Connect is expected to reopen the same database,
            // as the DATABASE() check shows.
            DB.Connect();
            Assert.Equal("dbtest", DB.ExecuteScalar("SELECT DATABASE()"));
        }

        [Fact]
        public void ProfileOfAnotherEnvironmentConnects()
        {
            DBProvider.Environment = "Staging";
            DBCommon staging = DBProvider.Connect("StagingServer");
            Assert.Equal(ConnectionState.Open, staging.ConnectionState);
            staging.Disconnect();
            // With Environment now Staging, the TestServer profile is expected to be refused, so
            // profile lookup depends on DBProvider.Environment.
            Assert.Throws<DBConnectException>(() => DBProvider.Connect("TestServer"));
        }

        [Fact]
        public void ConnectionStringWinsOverTheProfileFields()
        {
            DBCommon db = DBProvider.Connect("ConnectionStringServer");
            Assert.Equal("dbuser@localhost", db.ExecuteScalar("SELECT CURRENT_USER()"));
            db.Disconnect();
        }

        [Fact]
        public void UnusableProfilesAreRefused()
        {
            // DBProvider.Connect checks Config.Active before any connect attempt and throws with
            // DBError.InactiveServer when it is false.
            DBConnectException inactive = Assert.Throws<DBConnectException>(() => DBProvider.Connect("InactiveServer"));
            Assert.Equal(DBError.InactiveServer, inactive.Error);
            Assert.Throws<DBConnectException>(() => DBProvider.Connect("NoSuchServer"));
            Assert.Throws<DBConnectException>(() => DBProvider.Connect("UnknownProviderServer"));
            DBProvider.Environment = "NoSuchEnvironment";
            Assert.Throws<DBConnectException>(() => DBProvider.Connect("TestServer"));
        }

        [Fact]
        public void WrongPasswordEndsInConnectException()
        {
            DBConnectException ex = Assert.Throws<DBConnectException>(() => DBProvider.Connect("WrongPasswordServer"));
            // The catch in DBProvider's private Connect copies the configuration's server, host,
            // username and type onto the exception and keeps the provider's error as its inner
            // exception.
            Assert.Equal("WrongPasswordServer", ex.Server);
            Assert.Equal("localhost", ex.Host);
            Assert.Equal("dbuser", ex.Username);
            Assert.Equal("MySql", ex.ConnectionType);
            Assert.NotNull(ex.InnerException);
        }

        [Fact]
        public void ExplicitValuesConnect()
        {
            DBCommon db = DBProvider.Connect("MySql", "Explicit", "localhost", "dbtest", "dbuser", "dbpass");
            Assert.Equal("Explicit", db.Server);
            Assert.Equal("dbtest", db.ExecuteScalar("SELECT DATABASE()"));
            db.Disconnect();
        }

        [Fact]
        public void SingletonInstancesShareOneConnection()
        {
            // With Singleton on, objects matching the same server share one connection, so both
            // queries report one connection id.
            DBProvider.Singleton = true;
            DBCommon first = DBProvider.Connect("TestServer");
            DBCommon second = DBProvider.Connect("TestServer");
            object id = first.ExecuteScalar("SELECT CONNECTION_ID()");
            Assert.Equal(id, second.ExecuteScalar("SELECT CONNECTION_ID()"));
            first.Disconnect();
            // Disconnecting one sharer is expected to leave the shared connection open until the
            // last sharer disconnects.
            Assert.Equal(ConnectionState.Open, second.ConnectionState);
            second.Disconnect();
            Assert.Equal(ConnectionState.Closed, second.ConnectionState);

            // A host inside another is another server.
            DBCommon local = DBProvider.Connect("MySql", "Local", "localhost", "dbtest", "dbuser", "dbpass");
            DBCommon shortHost = DBProvider.Connect("ShortHostServer");
            // The dbexample result shows that ShortHostServer got its own connection instead of
            // reusing Local's, whose database is dbtest.
            Assert.Equal("dbexample", shortHost.ExecuteScalar("SELECT DATABASE()"));
            shortHost.Disconnect();

            // A collected object that has disconnected leaves the others connected.
            ConnectAndDisconnect("Local");
            // Collecting and finalizing the object made in ConnectAndDisconnect must not close the
            // connection that local still uses for the server named Local.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal("dbtest", local.ExecuteScalar("SELECT DATABASE()"));
            local.Disconnect();
        }

        /// <summary>
        /// NoInlining keeps the helper's object out of the test's own frame, so nothing in the test
        /// still holds it when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ConnectAndDisconnect(string Server)
        {
            DBProvider.Connect("MySql", Server, "localhost", "dbtest", "dbuser", "dbpass").Disconnect();
        }
    }
}
