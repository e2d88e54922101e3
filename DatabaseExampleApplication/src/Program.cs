using System;
using System.Data;
using DataBase;
namespace DatabaseExampleApplication
{
	class Program
	{
		/// <summary> 
		/// This is a sample application designed to demonstrate how to use the Sapphire .NET Code Library DataBase.DLL file
		/// A complete set of examples are in the guide provided with the library
		/// View your configuration file (DBConfig.xml) to see how these parameters are set up here in the code
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			DBCommon DB;
			DBCommon MainDB;

			// connect to a database and run an automatic select
			DB = DBProvider.Connect("ReportingOnlyServer");
			DB.Parameters.Add("@accnum", "AccountNumber", 12345, true);
			DataTable Table;
			Table = DB.ExecuteAutoSelect("Accounts");
			// Parameters stay on the connection, so clear them before the next command on it.
			DB.Parameters.Clear();

			// switch the environment to Production and connect to a database, then update a row
			DBProvider.Environment = "Production";
			// Environment is set before Connect so this connection uses the Production settings.
			MainDB = DBProvider.Connect("MainCompanyDatabase");
			MainDB.Parameters.Add("@fname", "FirstName", "Jane");
			MainDB.Parameters.Add("@accnum", "AccountNumber", 12345, true);
			MainDB.ExecuteAutoUpdate("Accounts");
			MainDB.Parameters.Clear();

			// add a logger, run a select and read from the IDataReader
			DB.AddLogger(@"C:\Database\Logs\MyDatabaseLog.log", DBQueryType.AllTypes);
			DB.Parameters.Add("@accnum", "AccountNumber", 12345, true);
			DB.CommandText = "SELECT * FROM Accounts WHERE AccountNumber = @accnum";
			IDataReader Reader = DB.ExecuteReader();
			DB.Parameters.Clear();
			Reader.Read();
			Reader.Close();

			// perform an auto update that uses the primary key (or unique constraints) to auto search for records to update..
			MainDB.AutoDiscoverSearchKeys = true;
			MainDB.Parameters.Add("@lname", "LastName", "Doe");
			// This call drops the trailing true passed at the other Add calls and relies on
			// AutoDiscoverSearchKeys to find the search key.
			MainDB.Parameters.Add("@accnum", "AccountNumber", 12345);
			MainDB.ExecuteAutoUpdate("Accounts");
			MainDB.Parameters.Clear();

			// get a table schema
			DataTable Schema;
			Schema = DB.GetTableSchema("Accounts");

			// get the key count
			int Keys = DB.GetKeyCount("Accounts", "AccountNumber", 12345);

			// begin a transaction and attach an error handler
			DBTransaction Transaction = MainDB.BeginTransaction();
			// The handler is attached after the transaction starts so a failed query can roll it
			// back.
			MainDB.CommandError += new CommandExceptionDelegate(DB_Error);

			// OK, done close the connections
			DB.Disconnect();
			MainDB.Disconnect();
		}
		static void DB_Error(Exception ex, DBCommon Conn)
		{
			// Only query failures roll back an open transaction; every error disconnects the
			// connection.
			if (((ex is DBQueryException) && (Conn.Transaction != null))) Conn.Transaction.Rollback();
			Conn.Disconnect();
		}
	}
}
