/*
 * Runs the example application as a separate process and checks the account change and the log
 * line it leaves behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using DataBase;
using Xunit;

namespace DataBase.Tests
{
    public class ExampleProgramTests
    {
        [Fact]
        public void ExampleProgramRunsToItsEnd()
        {
            DBCommon db = DBProvider.Connect("MySql", "Example", "localhost", "dbexample", "dbuser", "dbpass");
            // Resets the account to John Smith first, so that the later Jane Doe check can only
            // pass if the run made the change.
            db.ExecuteNonQuery("UPDATE Accounts SET FirstName = 'John', LastName = 'Smith' WHERE AccountNumber = 12345");
            string root = AppContext.BaseDirectory;
            // Walks up from the base directory until a parent holds the project; if none does,
            // GetDirectoryName ends in null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(root, "DatabaseExampleApplication")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string workDir = Directory.CreateTempSubdirectory().FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "run --project \"" + Path.Combine(root, "DatabaseExampleApplication") + "\"");
            start.WorkingDirectory = workDir;
            Process example = Process.Start(start);
            // The test waits at most 300000 ms, which is five minutes.
            Assert.True(example.WaitForExit(300000));
            Assert.Equal(0, example.ExitCode);
            Assert.Equal("Jane Doe", db.ExecuteScalar("SELECT CONCAT(FirstName, ' ', LastName) FROM Accounts WHERE AccountNumber = 12345"));
            db.Disconnect();
            // Path.Combine returns the second path unchanged when it is rooted, as a drive path is
            // on Windows.
            string log = File.ReadAllText(Path.Combine(workDir, @"C:\Database\Logs\MyDatabaseLog.log"));
            Assert.Contains("SELECT * FROM Accounts WHERE AccountNumber = '12345'", log);
            Directory.Delete(workDir, true);
        }
    }
}
