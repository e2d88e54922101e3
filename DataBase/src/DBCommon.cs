using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DataBase
{
    /// <summary>
    /// Base database class for all database connectors to use
    /// </summary>
    public abstract class DBCommon
    {
        // Make some protected variables
        protected StringBuilder sbCommandBuffer;
        protected String sParameterPrefix ="";
        protected ulong ulLastAutoID;
        protected DBParameterCollection dbpcParameters;
        protected Logging.CompositeLogger lComposite;
        protected StringBuilder sbLoggerBuffer;
        protected DBQueryType dbqtLogType;
        protected int iRowsAffected;
        protected DBTransaction dbtTransaction;
        protected bool bAutoDiscoverUpdateKeys;
        // How many of the buffer's connects this object holds
        private uint iConnections = 0;

        /// <summary>
        /// When DBProvider.Singleton is set, cbBuffer is shared with every other DBCommon instance
        /// that matched the same buffer in Connect. Command, parameters and transaction state are
        /// then shared as well.
        /// </summary>
        internal ConnectionBuffer cbBuffer;
        internal static List<ConnectionBuffer> __conBuffer;
        internal static List<ConnectionBuffer> ConBuffer
        {
            get
            {
                // The lazy creation has no lock, so two threads reaching this at the same time can
                // each create a list and one list is lost.
                if (__conBuffer == null)
                {
                    __conBuffer=new List<ConnectionBuffer>();
                }
                return __conBuffer;
            }
        }

        /// <summary>
        /// Performs any preliminary steps that need to be done before a query is executed
        /// </summary>
        protected abstract void PrepareCommand();
        
        /// <summary>
        /// Gets a database specific number representing an autonumbering sequence
        /// </summary>
        /// <returns></returns>
        protected abstract ulong GetLastAutoNumber();

        /// <summary>
        /// Creates a new connection buffer for the current connection
        /// </summary>
        /// <param name="Config">The DBConfiguration to create the buffer from</param>
        /// <returns></returns>
        internal abstract ConnectionBuffer CreateBuffer(DBConfiguration Config);

        /// <summary>
        /// Creates a connection string for either server profile or explicit connection parameters
        /// </summary>
        /// <param name="ServerType">The server type to create from</param>
        /// <param name="Server">The server to create from</param>
        /// <param name="Host">The host to create from</param>
        /// <param name="Database">The default database to attach to</param>
        /// <param name="Username">The username to use when connecting</param>
        /// <param name="Password">The password to use when connecting</param>
        /// <returns>A string containing the connection string for the current database</returns>
        internal abstract string GetConnectionString(string ServerType, string Server, string Host, string Database, string Username, string Password);
        
        /// <summary>
        /// Gets the underlying table schema for the table in question
        /// </summary>
        /// <param name="Table">The table for which to get the schema</param>
        /// <returns>A DataTable containing the schema of the table in the database</returns>
        public abstract DataTable GetTableSchema(string Table);

        /// <summary>
        /// Generates a unique sequence number for the table in question
        /// </summary>
        /// <param name="Table">The table for which to generate the number</param>
        /// <returns>The newly generated sequence number</returns>
        public abstract ulong GenerateSequenceNumber(String Table);

        /// <summary>
        /// Generates a unique sequence number for the column in question
        /// </summary>
        /// <param name="Table">The table containing the column for which to  generate the sequence number</param>
        /// <param name="Column">The column for which to genereate the sequence number</param>
        /// <returns></returns>
        public abstract ulong GenerateSequenceNumber(String Table, String Column);

        /// <summary>
        /// Gets the defined enumeration types for a database column
        /// </summary>
        /// <param name="Table">The table for which to get the enumeration</param>
        /// <param name="Column">The column for which to get the enumeration</param>
        /// <returns>A string collection containing the enumeration values</returns>
        public abstract StringCollection GetEnumeration(String Table, String Column);

        /// <summary>
        /// Sets a new command builder type for the database type in question
        /// </summary>
        /// <param name="CommandType">The new command builder type</param>
        protected abstract void SetCommand(String CommandType);

        /// <summary>
        /// Default constructor
        /// </summary>
        internal DBCommon()
        {
            sbCommandBuffer = new StringBuilder();

            SortedList slParams = new SortedList();
            slParams["subject"] = "Database Query Error";
            // Fixed subject and sender settings used by the composite logger for the messages it
            // sends.
            slParams["from"] = "dblibrary@mailhost.example";
            lComposite = new Logging.CompositeLogger("DB Query Log", slParams); 
            sbLoggerBuffer = new StringBuilder();
            dbpcParameters = new DBParameterCollection();
            dbpcParameters.ParentDBObject = this;
        }

        /// <summary>
        /// The destructor
        /// </summary>
        ~DBCommon()
        {
            try
            {
                // The finalizer may run after cbBuffer has been finalized, or on an object that
                // never connected, so all exceptions are swallowed here. Only the connects this
                // object still holds are released, so the other users of a shared buffer stay
                // connected.
                Disconnect();
            }
            catch { }
        }

        //
        // Public Methods
        //
        /// <summary>
        /// Adds a Logger Object To The Database Class.
        /// Only One Logger Of Type File, EMail, Or Database Can Be Added.
        /// Any Previous Loggers Will Be Overwritten.
        /// </summary>
        /// <param name="Path">Path is Required For File And EMail Loggers To Know Who To Send The Email To Or Where To Save The File.</param>
        public void AddLogger(string Path, DBQueryType Type)
        {
            // Throw An Exception, If They Didn't Supply Us With A Path
            if ((Path == null) || (Path == ""))
                throw new ArgumentException("Paramater must not be null or empty", "Name");

            // Set the logging type
            dbqtLogType = Type;

            // The ArgumentException above names "Name" even though the parameter is called Path.
            // Type replaces the previous log mask rather than adding to it.
            lComposite.AddChild("File", Path, Logging.LogBucket.Sql);
        }

        /// <summary>
        /// Begins a database transaction with the default isolation level
        /// </summary>
        /// <returns>The begun transaction</returns>
        public DBTransaction BeginTransaction()
        {
            // Passing the new transaction through the Transaction setter attaches it to
            // cbBuffer.Command, so later Execute calls run inside it.
            Transaction = new DBTransaction(cbBuffer.Connection.BeginTransaction());
            return Transaction;
        }

        /// <summary>
        /// Begins a database transaction with the desired isolation level
        /// </summary>
        /// <param name="Level">The isolation level to begin the transaction with</param>
        /// <returns>The begun transaction</returns>
        public DBTransaction BeginTransaction(IsolationLevel Level)
        {
            Transaction = new DBTransaction(cbBuffer.Connection.BeginTransaction(Level));
            return Transaction;
        }

        /// <summary>
        /// Changes the current default database against which operations are performed
        /// </summary>
        /// <param name="Database">The name of the database to connect to</param>
        public void ChangeDatabase(String Database)
        {
            try
            {
                cbBuffer.Connection.ChangeDatabase(Database);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
        }

        /// <summary>
        /// Connects the object
        /// </summary>
        public void Connect()
        {
            cbBuffer.Connect();
            iConnections++;
        }

        /// <summary>
        /// Disconnects the object
        /// </summary>
        public void Disconnect()
        {
            if (iConnections > 0)
            {
                iConnections--;
                cbBuffer.Disconnect();
            }
        }

        /// <summary>
        /// Executes a DELETE command against the database automagically generating
        /// the where clause based on the parameters as search keys objects.
        /// Supply a source column to the parameter for full functionality
        /// </summary>
        /// <param name="Table">The name of the table to delete from</param>
        /// <returns>The number of rows affected</returns>
        public int ExecuteAutoDelete(string Table)
        {
            if (Table == null || Table.Length == 0)
            {
                throw new DBException("Table cannot be empty");
            }
            // Get the update keys
            DBParameterCollection sKeys = Parameters.GetUpdateKeys(Table);
            // Begin generating the command
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            // Table is concatenated directly into the SQL text. With no update keys the statement
            // has no WHERE clause and deletes every row.
            sbCommandBuffer.Append("DELETE FROM " + Table);
            // If we have any search keys, generate the where clause
            if (sKeys.Count > 0)
            {
                // Begin the search key section
                sbCommandBuffer.Append(" WHERE ");
                // Loop the search key collection
                int index = 0;
                foreach (DBParameter par in sKeys)
                {
                    // No source columns, big problem!
                    if (par.SourceColumn == null || par.SourceColumn == "")
                    {
                        throw new DBException("Source Column can not be empty");
                    }
                    // Example: keys (id, @id) and (ver, @ver) produce "id = @id AND ver = @ver".
                    sbCommandBuffer.Append(((index == 0) ? par.SourceColumn + " = " + par.ParameterName : " AND " + par.SourceColumn + " = " + par.ParameterName));
                    index++;
                }
            }
            // The command text is built in the same buffer that CommandText reads, so
            // ExecuteNonQuery runs this statement.
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Executes an INSERT command against the database automagically generating
        /// the insert columns and value placeholders based on the parameters as search keys objects.
        /// Supply a source column to the parameter for full functionality
        /// </summary>
        /// <param name="Table">The name of the table to insert into</param>
        /// <returns>The The number of rows affected</returns>
        public int ExecuteAutoInsert(string Table)
        {
            if (Table == null || Table.Length == 0)
            {
                throw new DBException("You must specify a database table");
            }
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            int index = 0;
            sbCommandBuffer.Append("INSERT INTO " + Table + " ( ");
            // Column order and placeholder order both follow the order of Parameters, which keeps
            // each column paired with its value.
            foreach (DBParameter par in Parameters)
            {
                if (string.IsNullOrEmpty(par.SourceColumn))
                {
                    throw new DBException("Parameter " + par.ParameterName + " does not have an associated column");
                }
                if (index > 0)
                {
                    sbCommandBuffer.Append(", ");
                }
                sbCommandBuffer.Append(par.SourceColumn);
                index++;
            }
            sbCommandBuffer.Append(" ) VALUES ( ");
            index = 0;
            foreach (DBParameter par in Parameters)
            {
                if (index > 0)
                {
                    sbCommandBuffer.Append(", ");
                }
                sbCommandBuffer.Append(par.ParameterName);
                index++;
            }
            sbCommandBuffer.Append(" )");
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Executes a SELECT command against the database automagically generating
        /// the where clause based on the parameters as search keys objects.
        /// Supply a source column to the parameter for full functionality
        /// </summary>
        /// <param name="Table">The name of the table to SELECT against</param>
        /// <returns>The datatable containing the search results</returns>
        public DataTable ExecuteAutoSelect(string Table)
        {
            // Table must not be null. Unlike the other Auto methods, this one has no empty check
            // here.
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            // Get the update keys
            DBParameterCollection sKeys = Parameters.GetUpdateKeys(Table);
            // Default variable to hold our schema
            string[] sarSchema = Table.Split('.');
            // Only the last dot-separated part is used for the schema lookup, so "db.orders" looks
            // up the schema of "orders" while the query still selects from "db.orders".
            DataTable dtTable = GetTableSchema(sarSchema[sarSchema.Length-1]);
            sbCommandBuffer.Append("SELECT * FROM " + Table);
            // If we have any search keys, generate the where clause
            if (sKeys.Count > 0)
            {
                // Begin the search key section
                sbCommandBuffer.Append(" WHERE ");
                // Loop the search key collection
                int index = 0;
                foreach (DBParameter par in sKeys)
                {
                    // No source columns, big problem!
                    if (par.SourceColumn == null || par.SourceColumn == "")
                    {
                        throw new DBException("Source Column can not be empty");
                    }
                    sbCommandBuffer.Append(((index == 0) ? par.SourceColumn + " = " + par.ParameterName : " AND " + par.SourceColumn + " = " + par.ParameterName));
                    index++;
                }
            }
            // The schema table is filled in place, so the returned table has the schema's columns
            // plus the result rows.
            Fill(dtTable);
            return dtTable;
        }

        /// <summary>
        /// Executes an UPDATE command against the database automagically generating
        /// the update columns and value placeholders as well as the where clause based
        /// on the parameters as search keys objects.
        /// Supply a source column to the parameter for full functionality
        /// </summary>
        /// <param name="Table">THe name of the table to UPDATE against</param>
        /// <returns>The number of rows affected.</returns>
        public int ExecuteAutoUpdate(string Table)
        {
            if (Table == null || Table.Length == 0)
            {
                throw new DBException("You must specify a database table");
            }
            sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
            sbCommandBuffer.Append("UPDATE " + Table + " SET ");
            int index=0;
            DBParameterCollection dbSearchKeys = Parameters.GetUpdateKeys(Table);
            foreach (DBParameter par in Parameters)
            {
                if (par.SourceColumn==null||par.SourceColumn.Length==0)
                {
                    throw new DBException("Parameter " + par.ParameterName + " does not have an associated column");
                }
                // Parameters that are update keys are left out of the SET list and appear only in
                // the WHERE clause. If every parameter is a key, the text ends in "SET " and is
                // not valid SQL.
                if (!dbSearchKeys.Contains(par.ParameterName))
                {
                    sbCommandBuffer.Append((index != 0 ? ", " : "") + par.SourceColumn +" = "+par.ParameterName);
                    index++;
                }
            }
            // When there are no keys the UPDATE has no WHERE clause and changes every row.
            if (dbSearchKeys.Count > 0)
            {
                index=0;
                sbCommandBuffer.Append(" WHERE ");
                foreach (DBParameter par in dbSearchKeys)
                {
                    sbCommandBuffer.Append((index == 0 ? "" : " AND ") + par.SourceColumn + " = " + par.ParameterName);
                    index++;
                }
            }
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Performs a query that will allow the calling class to then process the 
        /// results of the query.
        /// </summary>
        /// <returns>A database dependant data reader</returns>
        public IDataReader ExecuteReader()
        {
            // Create a default variable to hold our return value
            IDataReader datareader = null;
            
            // Prepare the command to execute
            LogCurrentQuery();

            // Perform any preliminarly steps to prepare the command
            PrepareCommand();

            // Assign the command text
            cbBuffer.Command.CommandText = CommandText;

            // Execute the reader
            try 
            {
                // The caller owns the reader and must close it. On a shared buffer an open reader
                // can block other commands on the same connection.
                datareader = cbBuffer.Command.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            } 

            // And return it up to the callee
            return datareader;
        }

        /// <summary>
        /// Overloaded version to allow query to be passed in
        /// </summary>
        /// <param name="Query">The query to use.</param>
        /// <returns>A database dependant data reader</returns>
        public IDataReader ExecuteReader(string Query)
        {
            // The overloads that take a string set CommandText and then fall through to the
            // parameterless versions, so logging and PrepareCommand run the same way.
            CommandText = Query;
            return ExecuteReader();
        }

        /// <summary>
        /// Performs a query that will allow the calling class to then process the 
        /// results of the query.  Uses the supplied CommandBehavior to assist in performing
        /// the query.
        /// </summary>
        /// <param name="Behavior">The behavior to use in performing the query</param>
        /// <returns>A database dependant data reader</returns>
        public IDataReader ExecuteReader(CommandBehavior Behavior)
        {
            // Create a default variable to hold our return value
            IDataReader datareader = null;

            // Prepare the command to execute
            LogCurrentQuery();

            // Perform any preliminarly steps to prepare the command
            PrepareCommand();

            // Assign the command text
            cbBuffer.Command.CommandText = CommandText;

            // Execute the reader
            try
            {
                datareader = cbBuffer.Command.ExecuteReader(Behavior);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }

            // And return it up to the callee
            return datareader;
        }

        /// <summary>
        /// Returns a new table on each call; the schema comes from whatever the current command
        /// returns.
        /// </summary>
        public DataTable ExecuteDataTable()
        { 
            DataTable dtTemp = new DataTable();
            Fill(dtTemp);
            return dtTemp; 
        }
        
        public DataTable ExecuteDataTable(string Query) 
        {
            CommandText = Query;
            return ExecuteDataTable(); 
        }

        /// <summary>
        /// Executes a command returning only the first field
        /// </summary>
        /// <returns>The value of the first field</returns>
        public object ExecuteScalar()
        {
            LogCurrentQuery();
            PrepareCommand();
            object oValue = DBNull.Value;
            try
            {
                // This path never copies CommandText into the command, so it relies on
                // PrepareCommand or an earlier ExecuteReader having set it. The initial
                // DBNull.Value is returned only if ExecuteScalar itself is never reached.
                oValue = cbBuffer.Command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }

            return oValue;
        }

        /// <summary>
        /// Executes a command returning only the first field
        /// </summary>
        /// <param name="Command">The command to ExecuteScalars with</param>
        /// <returns>The value of the first field</returns>
        public object ExecuteScalar(string Command)
        {
            CommandText = Command;
            return ExecuteScalar();
        }

        /// <summary>
        /// Executes a generic non-querying query
        /// </summary>
        /// <returns>The number of rows affected</returns>
        public int ExecuteNonQuery()
        {
            LogCurrentQuery();
            PrepareCommand();
            try
            {
                iRowsAffected = cbBuffer.Command.ExecuteNonQuery();
                // LastAutoID is refreshed after every non-query, including updates and deletes, so
                // read it right after the insert it belongs to.
                ulLastAutoID = GetLastAutoNumber();
            }
            catch (DBException)
            {
                // DBException is rethrown unchanged so that errors already typed by this library,
                // such as from GetLastAutoNumber, are not wrapped a second time.
                throw; // If we got one of our errors, pass it up
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRowsAffected;
        }

        /// <summary>
        /// Executes a generic non-querying query
        /// </summary>
        /// <param name="Query">The non-querying query to execute</param>
        /// <returns>The number of rows affected</returns>
        public int ExecuteNonQuery(string Query)
        {
            CommandText = Query;
            return ExecuteNonQuery();
        }

        /// <summary>
        /// Populates a DataSet based on the command text
        /// </summary>
        /// <param name="Set">The data set to populate</param>
        /// <returns>The number of rows affected</returns>
        public int Fill(DataSet Set)
        {
            LogCurrentQuery();
            PrepareCommand();
            int iRows=0;
            try
            {
                // The adapter's SelectCommand is used, so the text must already have been placed
                // on it by PrepareCommand.
                iRows = cbBuffer.Adapter.Fill(Set);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRows;
        }

        /// <summary>
        /// An overloaded version of the fill command which allows the data table name
        /// to be set
        /// </summary>
        /// <param name="Set">The data set to populate</param>
        /// <param name="TableName">The table name to use</param>
        /// <returns>The number of rows affected</returns>
        public int Fill(DataSet Set, string TableName)
        {
            LogCurrentQuery();
            PrepareCommand();
            int iRows=0;
            try
            {
                // The cast is needed because IDataAdapter has no Fill(DataSet, string) overload;
                // it throws InvalidCastException if the adapter is not a DbDataAdapter.
                iRows=((DbDataAdapter)cbBuffer.Adapter).Fill(Set, TableName);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRows;
        }

        /// <summary>
        /// Overloaded version of the fill command which takes a data table as a value
        /// as supposed to using a dataset.
        /// </summary>
        /// <param name="Table">The data table to populate</param>
        /// <returns>The number of rows affected</returns>
        public int Fill(DataTable Table)
        {
            LogCurrentQuery();
            PrepareCommand();
            int iRows=0;
            try
            {
                // The cast is needed because IDataAdapter has no Fill(DataTable) overload.
                iRows=((DbDataAdapter)cbBuffer.Adapter).Fill(Table);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRows;
        }

        /// <summary>
        /// Retrieves the number of matched records for a given table
        /// </summary>
        /// <param name="Table">The table against which to perform the count</param>
        /// <param name="Key">The name of the key column</param>
        /// <param name="value">The value of the key to check</param>
        /// <returns></returns>
        public int GetKeyCount(string Table, string Key, object value)
        {
            int rVal=0;
            string key="pk_search_";
            // Adding the temporary parameter under a fixed prefix keeps it from colliding with the
            // caller's own names. Example: Key "id" gives @pk_search_id.
            Parameters.Add("@" + key + Key, value);
            IDataReader dataReader = null;
            // This replaces any command text the caller had set.
            CommandText = "SELECT count(*) FROM " + Table + " WHERE " + Key + " = @" + key + Key;
            try
            {
                dataReader=ExecuteReader();
                if (dataReader.Read())
                {
                    rVal=dataReader.GetInt32(0);
                }
            }
            finally
            {
                // The reader is closed and the added search key removed even when the query fails.
                if (dataReader != null)
                    dataReader.Close();
                Parameters.RemoveAt("@" + key + Key);
            }
            return rVal;
        }

        /// <summary>
        /// Gets all the column names for a given table
        /// </summary>
        /// <param name="Table">The table for which to get the column names</param>
        /// <returns>A string collection containing the column names</returns>
        public StringCollection GetTableColumns(string Table)
        {
            StringCollection scReturn = new StringCollection();
            DataTable sTable=GetTableSchema( Table);
                
            // This null check runs after GetTableSchema has already been called with Table.
            if (Table != null)
            {
                foreach (DataColumn dc in sTable.Columns)
                {
                    scReturn.Add(dc.ColumnName);
                }
            }

            return scReturn;
        }

        /// <summary>
        /// Sets the command builder type
        /// </summary>
        /// <param name="ComType"></param>
        public void SetCommandBuilder(CommandBuilderType ComType)
        {
            SetCommand(ComType.ToString());
        }

        /// <summary>
        /// Updates a dataset in the database if it has been changed
        /// </summary>
        /// <param name="Set">The dataset to update</param>
        /// <returns>The number of affected rows</returns>
        public int Update(DataSet Set)
        {
            int iRows=0;
            try
            {
                iRows=cbBuffer.Adapter.Update(Set);
                // AcceptChanges runs after a successful Update, so rows stay marked as changed if
                // the update throws.
                Set.AcceptChanges();
                ulLastAutoID=GetLastAutoNumber();
                // The generated commands are cleared after each successful Update so that the next
                // Update builds fresh ones against the current SelectCommand.
                cbBuffer.Adapter.InsertCommand=null;
                cbBuffer.Adapter.DeleteCommand=null;
                cbBuffer.Adapter.UpdateCommand=null;
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRows;
        }

        /// <summary>
        /// Updates a datatable in the database if it has been changed
        /// </summary>
        /// <param name="Table">The datatable to update</param>
        /// <returns>The number of affected rows</returns>
        public int Update(DataTable Table)
        {
            int iRows=0;
            try
            {
                iRows=((DbDataAdapter)cbBuffer.Adapter).Update(Table);
                // The order differs from Update(DataSet): here the auto id is read before
                // AcceptChanges.
                ulLastAutoID=GetLastAutoNumber();
                Table.AcceptChanges();
                cbBuffer.Adapter.InsertCommand=null;
                cbBuffer.Adapter.DeleteCommand=null;
                cbBuffer.Adapter.UpdateCommand=null;
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return iRows;
        }

        /// <summary>
        /// Gets the database specific error if any and returns it to the caller
        /// </summary>
        /// <param name="Ex">The generic exception to check from</param>
        /// <returns>A database specific exception</returns>
        protected virtual DBQueryException GetSpecificException(Exception Ex)
        {
            DBQueryException dbException = new DBQueryException(Ex.Message, Ex);
            // This reads the command's own text, which can differ from CommandText when the
            // failure happens before PrepareCommand copies the buffer.
            dbException.SetLastCommand(cbBuffer.Command.CommandText);
            dbException.SetConnectionType(ServerType);
            dbException.SetQueryType(GetQueryType());
            // Subscribers are notified before the exception is thrown, so they run even if the
            // caller catches it later.
            if (CommandError != null)
            {
                CommandError(dbException, this);
            }
            return dbException;
        }

        /// <summary>
        /// Logs the current query
        /// </summary>
        protected void LogCurrentQuery()
        {
            if (lComposite.LoggerCount == 0)
            {
                return;
            }
            string sQuery=CommandText;
            // Text commands are always logged as-is at this point; the type filter is applied
            // later by OKToLog.
            if (CommandType == CommandType.Text)
            {
                sQuery = CommandText;
            }
            else if (CommandType == CommandType.StoredProcedure && (dbqtLogType & DBQueryType.StoredProcedure) == DBQueryType.StoredProcedure)
            {
                sQuery = GetStoredProcedureString();
            }
            // Any other command type logs CommandText.
            LogCurrentQuery(sQuery, true);
        }

        /// <summary>
        /// Sends the current set of logging information
        /// </summary>
        /// <param name="Command">The command to log</param>
        /// <param name="replaceParams">Should the parameters be replaced inside the query</param>
        protected void LogCurrentQuery(string Command, bool replaceParams)
        {
            if (lComposite.LoggerCount>0 && OKToLog())
            {
                sbLoggerBuffer.Remove(0, sbLoggerBuffer.Length);
                sbLoggerBuffer.Append(Command);
                if (replaceParams)
                {
                    foreach (DBParameter dp in Parameters)
                    {
                        // Values are placed as plain quoted text for the log only. A name that is
                        // a prefix of another, such as @id and @id2, also replaces part of the
                        // longer name.
                        sbLoggerBuffer.Replace(dp.ParameterName, "'" + dp.Value + "'");
                    }
                }
                lComposite.Log(sbLoggerBuffer.ToString(), Logging.LogBucket.Sql);
            }
        }

        /// <summary>
        /// Gets the first word of the current query in upper case
        /// </summary>
        /// <returns></returns>
        protected string GetQueryTypeString()
        {
            // This clears the shared logger buffer, so it must not be called while a log message
            // is still being built in it.
            sbLoggerBuffer.Remove(0, sbLoggerBuffer.Length);
            string query = CommandText;
            for (int i = 0; i < query.Length; i++)
            {
                // Stops at the first whitespace. Leading whitespace gives an empty string, which
                // falls to Unknown.
                if (Regex.IsMatch(query[i].ToString(), @"\s")) { break; }
                sbLoggerBuffer.Append(query[i]);
            }
            
            return sbLoggerBuffer.ToString().ToUpper();
        }

        /// <summary>
        /// Retieves the query type by running a regular expression
        /// </summary>
        /// <returns></returns>
        protected virtual DBQueryType GetQueryType()
        {
            DBQueryType queryType=DBQueryType.Unknown;
            string type = GetQueryTypeString();
             switch (type)
            {
                // Only these four keywords are recognized; SHOW, CALL, REPLACE and others give
                // Unknown.
                case "SELECT":
                    queryType=DBQueryType.Select;
                    break;
                case "INSERT":
                    queryType=DBQueryType.Insert;
                    break;
                case "UPDATE":
                    queryType=DBQueryType.Update;
                    break;
                case "DELETE":
                    queryType=DBQueryType.Delete;
                    break;
                default:
                    break;
            }
            return queryType;
        }

        /// <summary>
        /// Returns the actual SQL needed to execute the stored procedure againsta the SQL connection.
        /// </summary>
        /// <returns>THe actual SQL needed to execute the the stored procedure.</returns>
        protected string GetStoredProcedureString()
        {
            StringBuilder sbReturn = new StringBuilder();

            // Grab any Out parameters
            int i = 0;
            foreach (DBParameter dbParam in Parameters)
            {
                if (dbParam.Direction==ParameterDirection.ReturnValue)
                {
                    // ReturnValue parameter names are listed before CALL. The counter increases
                    // for every parameter, so a separator comma depends on the parameter's
                    // position rather than on how many names have been written.
                    sbReturn.Append((i == 0 ? dbParam.ParameterName + " " : ", " + dbParam.ParameterName + " "));
                }
                i++;
            }

            // The procedure name is taken from the command buffer, so CommandText must hold only
            // the procedure name.
            sbReturn.Append("CALL " + sbCommandBuffer.ToString() + "( ");
            i = 0;
            foreach (DBParameter dbParam in Parameters)
            {
                // Handle input parameters
                if (dbParam.Direction==ParameterDirection.Input)
                {
                    // Input values are written inline with quotes, for the log text only; they are
                    // not escaped.
                    sbReturn.Append((i == 0 ? "'" + dbParam.Value + "'" : ", '" + dbParam.Value + "'"));
                    i++;
                }
                else if (dbParam.Direction==ParameterDirection.ReturnValue)
                {
                    continue;  // Skip this parameter since it was added to the return value clause above
                }
                else
                {
                    sbReturn.Append((i == 0 ? dbParam.ParameterName : ", " + dbParam.ParameterName));
                    i++;
                }
            }
            sbReturn.Append(" )");

            return sbReturn.ToString();
        }

        /// <summary>
        /// This tells us if the query being logged is of the type that we are set to log.
        /// IF so, it returns true.  If not, we return false.
        /// </summary>
        /// <returns></returns>
        protected virtual bool OKToLog()
        {
            bool bReturn = false;
            // Get the query type of the current statement
            DBQueryType current = GetQueryType();
            // See if the current type is within our defined bounds
            if ((current & dbqtLogType) == current)
            {
                // If so, we need to log the query
                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Connects the object to the database using the supplied configuration
        /// </summary>
        /// <param name="Config">The configuration object to use</param>
        internal void Connect(DBConfiguration Config)
        {
            // If we are dealing with a pooled/singleton connection, check the tree to see if the connection
            // already exists.  If so, assign the current buffer / member to that connection for reuse.
            if (DBProvider.Singleton)
            {
                foreach (ConnectionBuffer conBuffer in ConBuffer)
                {
                    // A buffer is reused when the server names match, or when the types and the
                    // hosts match.
                    if ((!String.IsNullOrEmpty(conBuffer.Server) && conBuffer.Server == Config.Server) || ((conBuffer.Type==Config.Type) && conBuffer.Host == Config.Host))
                    {
                        // Assign the buffer to our current buffer
                        cbBuffer = conBuffer;
                        // And exit the loop
                        break;
                    }
                }
                // Only an unset cbBuffer triggers creation; calling Connect again on an instance
                // that already has a buffer keeps the old one.
                if (cbBuffer == null)
                {
                    // Create our instance of the current database type
                    cbBuffer = CreateBuffer(Config);
                    // And assign it to our tree node
                    ConBuffer.Add(cbBuffer);
                }
            }
            else
            {
                cbBuffer = CreateBuffer(Config);
            }
            // Each connect resets the per-instance flag back to the provider-wide default.
            bAutoDiscoverUpdateKeys = DBProvider.AutoDiscoverSearchKeys;
            Connect();
        }

        internal DBParameter CreateParameter(string parameterName)
        {
	        IDbDataParameter dbDataParameter = cbBuffer.Command.CreateParameter();
	        // The first character of the name is replaced with the provider's prefix; for example,
	        // "@id" with prefix "?" becomes "?id". The name must not be empty.
	        dbDataParameter.ParameterName = sParameterPrefix + parameterName.Substring(1);
	        DBParameter dbParameter = new DBParameter();
	        dbParameter.InnerParameter = dbDataParameter;
	        dbParameter.ParentDBObject = this;
	        cbBuffer.Command.Parameters.Add(dbDataParameter);
	        return dbParameter;
        }

        /// <summary>
        /// Removes a parameter from the parameter list
        /// </summary>
        /// <param name="Name">The name of the parameter to remove</param>
        internal virtual void RemoveParameter(string Name)
        {
	        // The name is mapped the same way as in CreateParameter, so callers pass it in "@"
	        // form.
	        cbBuffer.Command.Parameters.RemoveAt(sParameterPrefix + Name.Substring(1));
        }

        /// <summary>
        /// Removes a parameter from the parameter list
        /// </summary>
        /// <param name="Param">The database parameter to remove</param>
        internal virtual void RemoveParameter(DBParameter Param)
        {
            foreach (IDbDataParameter p in cbBuffer.Command.Parameters)
            {
	            // Matching requires equal names and equal values; a null value matches a null value.
	            if (p.ParameterName==sParameterPrefix + Param.ParameterName.Substring(1) && Equals(p.Value, Param.Value))
                {
	                cbBuffer.Command.Parameters.Remove(p);
	                break;
	            }
            }
        }

        /// <summary>
        /// Updates the defined parameter to have the desired value
        /// </summary>
        /// <param name="Name">The name of the parameter to update</param>
        /// <param name="Key">The type of the value being changed(Source/Type/Name)</param>
        /// <param name="Value">The new value (Must be either DbType for Source/Type or String/base data type for name)</param>
        internal virtual void UpdateParameter(string Name, string Key, object Value)
        {
	        IDbDataParameter dbDataParameter = null;
	        // Unknown names are ignored without an error. Only the "parametername" key is acted
	        // on; other keys are ignored.
	        if (Parameters.Contains(Name))
            {
                dbDataParameter = (IDbDataParameter)cbBuffer.Command.Parameters[sParameterPrefix + Name.Substring(1)];
            }
	        else
            {
		        return;
	        }
	        switch (Key.ToLower())
            {
	            case "parametername":
	                dbDataParameter.ParameterName = sParameterPrefix + ((String)Value).Substring(1);
	                break;
	            default:
		            break;
	        }
        }

        /// <summary>
        /// Clears the current set of parameters
        /// </summary>
        internal void ClearParameters()
        {
            cbBuffer.Command.Parameters.Clear();
        }

        //
        // The methods below allow us to toggle whether or not to perform automatic issueing of 
        // parameters based on search keys
        //
        /// <summary>
        /// Setting this property to true will cause the object to automatically populate parameters based
        /// on query type.  Some querys may not succeed if the information is incorrect.
        /// </summary>
        public bool AutoDiscoverSearchKeys
        {
            get
            {
                return bAutoDiscoverUpdateKeys;
            }
            set
            {
                bAutoDiscoverUpdateKeys = value;
            }
        }

        //
        // The methods below are typically inherited from and present on most database objects
        // see the MSDN for .Net (SqlClient,OleDb, etc)
        //
        /// <summary>
        /// Gets/Sets the CommandText of the object
        /// </summary>
        public string CommandText
        {
            get
            {
                return sbCommandBuffer.ToString();
            }
            set
            {
                // Setting CommandText replaces the whole buffer, including any statement built by
                // the Auto methods.
                sbCommandBuffer.Remove(0, sbCommandBuffer.Length);
                sbCommandBuffer.Append(value);
            }
        }

        /// <summary>
        /// Gets/Sets the CommandTimeout of the object
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return cbBuffer.Command.CommandTimeout;
            }
            set
            {
                cbBuffer.Command.CommandTimeout = value;
            }
        }

        /// <summary>
        /// Gets/Sets the CommandType of the object
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return cbBuffer.Command.CommandType;
            }
            set
            {
                cbBuffer.Command.CommandType = value;
            }
        }
        
        /// <summary>
        /// Gets the ConnectionState of the object
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                return cbBuffer.Connection.State;
            }
        }
        
        /// <summary>
        /// Gets the current connection string
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return cbBuffer.Connection.ConnectionString;
            }
        }
        
        /// <summary>
        /// Gets the parameters of the object
        /// </summary>
        public DBParameterCollection Parameters
        {
            get
            {
                return dbpcParameters;
            }
        }

        /// <summary>
        /// After calling do call the Execute command, this property
        /// will contain the id of the new record.
        /// </summary>
        public ulong LastAutoID
        {
            get
            {
                return ulLastAutoID;
            }
        }

        /// <summary>
        /// After executing a query, this will show the number of affected rows
        /// </summary>
        public int RowsAffected
        {
            get
            {
                return iRowsAffected;
            }
        }

        /// <summary>
        /// Retrieves the name of the server
        /// </summary>
        public string Server
        {
            get
            {
                return cbBuffer.Server;
            }
        }

        /// <summary>
        /// Gets the type of the server being used
        /// </summary>
        public string ServerType
        {
            get
            {
                return cbBuffer.Type;
            }
        }

        /// <summary>
        /// Sets/Gets the transaction for this database object
        /// </summary>
        public DBTransaction Transaction
        {
            get
            {
                return dbtTransaction;
            }
            set
            {
                // Null detaches the command from any transaction but does not roll back or commit
                // the previous one.
                if (value == null)
                {
                    cbBuffer.Command.Transaction = null;
                }
                else
                {
                    cbBuffer.Command.Transaction = value.InnerTransaction;
                }
                dbtTransaction = value;
            }
        }
        
        /// <summary>
        /// The definition of the event that gets called when an exception happens on an object
        /// </summary>
        /// <param name="Ex">The exception that happened.</param>
        /// <param name="sender">The behavior that threw the exception</param>
        public delegate void CommandExceptionDelegate(DBException Ex, object sender);
        /// <summary>
        /// Adds an event handler that is called when an exception happens on an object
        /// </summary>
        public event DataBase.CommandExceptionDelegate CommandError;
    }
}
