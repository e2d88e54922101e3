using System;
using System.Collections;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Collections.Specialized;
using System.Text.RegularExpressions;


namespace DataBase
{
    /// <summary>
    /// ODBC Provider dependant Implementation.
    /// </summary>
    public class DBOdbc : DBCommon
    {
        // Copies that bind a parameter whose marker stands more than once in the last command
        private ArrayList alCopies = new ArrayList();

        #region Constructors and Destructors
            
        /// <summary>
        /// Initializes a new instance of the <see cref="DBOdbc"/> class.
        /// </summary>
        public DBOdbc()
        {
            // ODBC keeps the "@" prefix; PrepareCommand swaps the markers for positional "?".
            sParameterPrefix = "@";
        }
        
        #endregion
            
        #region Public Methods
            
        /// <summary>
        /// Gets the schema of the specified table.
        /// </summary>
        /// <param name="Table">The table.</param>
        /// <returns>DataTable</returns>
        public override DataTable GetTableSchema(string Table)
        {
            string[] sArray = Table.Split('.');
            if (sArray.Length > 1)
            {
                ChangeDatabase(sArray[0]);
                Table = sArray[sArray.Length - 1];
            }

            DataSet schemaSet = new DataSet();
            schemaSet.Tables.Add(Table);
            // No row limit is applied, so the adapter may start reading rows even though only the
            // schema is kept.
            cbBuffer.Adapter.SelectCommand.CommandText = "SELECT * FROM " + Table;
            try
            {
                ((OdbcDataAdapter)cbBuffer.Adapter).FillSchema(schemaSet, SchemaType.Source, Table);
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            return schemaSet.Tables[0];
        }

        /// <summary>
        /// Generates the next sequence number for the named sequence
        /// </summary>
        /// <param name="Table">The table.</param>
        /// <returns></returns>
        public override ulong GenerateSequenceNumber(string Table)
        {
            // Sequence numbers are not available for ODBC; both forms always throw.
            throw new DBException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Generates the next sequence number for the named sequence
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DBException">Method not available</exception>
        public override ulong GenerateSequenceNumber(string Table, string Column)
        {
            throw new DBException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets the content of an enumeration column
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <param name="Column">The column name.</param>
        /// <returns>An array of strings with the enumeration values.</returns>
        public override StringCollection GetEnumeration(string Table, string Column)
        {
            throw new DBException("The method or operation is not implemented.");
        }
        #endregion
            
        #region Internal Methods
            
        /// <summary>
        /// Returns the AUTO_INCREMENT generated value of the connection.
        /// Only one value per connection is returned by this method.
        /// </summary>
        /// <returns>Last Generated AUTO_INCREMENT.</returns>
        protected override ulong GetLastAutoNumber()
        {
            CommandType tempCommandType = CommandType.Text;
            if (cbBuffer.Command.CommandType != CommandType.Text)
            {
                tempCommandType = cbBuffer.Command.CommandType;
                cbBuffer.Command.CommandType = CommandType.Text;
            }

            ulong iID = 0;
            // @@IDENTITY is sent as raw SQL, so the result depends on the driver and server behind
            // the DSN.
            cbBuffer.Command.CommandText = "SELECT @@IDENTITY";
            object tempID = null;
            try
            {
                tempID = cbBuffer.Command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            // A NULL result, meaning nothing was inserted, leaves the id at 0.
            if (tempID != DBNull.Value)
                iID = Convert.ToUInt64(tempID);
                
            // The saved command type is only put back if the query succeeds.
            cbBuffer.Command.CommandType = tempCommandType;
            return iID;
        }

        /// <summary>
        /// assign all tasks that must be done BEFORE the command is executed
        /// </summary>
        protected override void PrepareCommand()
        {
            // ODBC binds "?" markers by position: each "@name" marker of a parameter becomes "?",
            // and the parameters move to the front in the order of their markers. A marker that
            // stands again is bound through a copy, which the next command drops.
            IList lBound = cbBuffer.Command.Parameters;
            foreach (object copy in alCopies)
                if (lBound.Contains(copy))
                    lBound.Remove(copy);
            alCopies.Clear();
            int index = 0;
            cbBuffer.Command.CommandText = Regex.Replace(CommandText, @"(?<!@)@\w+", delegate(Match marker)
            {
                foreach (DBParameter par in Parameters)
                {
                    if (par.ParameterName == marker.Value)
                    {
                        object bound = par.InnerParameter;
                        if (lBound.IndexOf(bound) < index)
                        {
                            bound = ((ICloneable)bound).Clone();
                            alCopies.Add(bound);
                        }
                        else
                            lBound.Remove(bound);
                        lBound.Insert(index++, bound);
                        return "?";
                    }
                }
                return marker.Value;
            });
        }
            
        /// <summary>
        /// Returns the type of query this connection executes
        /// </summary>
        /// <returns>The type of query this connection executes</returns>
        protected override DBQueryType GetQueryType()
        {
            return base.GetQueryType();
        }

        /// <summary>
        /// creates the appropriate CommandBuilder for the specified command type
        /// </summary>
        /// <param name="CommandType">The command type it builds:
        /// this can be UPDATE, INSERT, or DELETE
        /// </param>
        protected override void SetCommand(string CommandType)
        {
            OdbcCommandBuilder scBuilder = (OdbcCommandBuilder)cbBuffer.Builder;

            switch (CommandType.ToLower())
        	{
                case "insert":
                    cbBuffer.Adapter.InsertCommand = scBuilder.GetInsertCommand();
                    break;

                case "update":
                    cbBuffer.Adapter.UpdateCommand = scBuilder.GetUpdateCommand();
                    break;

                case "delete":
                    cbBuffer.Adapter.DeleteCommand = scBuilder.GetDeleteCommand();
                    break;

            	default:
                    throw new DBException("Unknown command type");
        	}
        }
        #endregion
            
        #region IDBCommon Members

        /// <summary>
        /// Creates a ConnectionBuffer with specified configuration.
        /// </summary> 
        /// <param name="Config">The DBConfiguration to create the connection buffer</param> 
        /// <returns>A ConnectionBuffer with specified configuration.</returns> 
        internal override ConnectionBuffer CreateBuffer(DBConfiguration Config)
        {
            ConnectionBuffer buffer = new ConnectionBuffer();

            buffer.Server = Config.Server;
            buffer.Type = Config.Type;
            buffer.Host = Config.Host;
            if (!String.IsNullOrEmpty(Config.ConnectionString))
            {
                // A full connection string in the configuration takes priority over the separate
                // fields.
                buffer.Connection = new OdbcConnection(Config.ConnectionString);
            }
            else
            {
                buffer.Connection = new OdbcConnection(GetConnectionString(Config.Type,
                    Config.Server, Config.Host, Config.DefaultDatabase, Config.Username, Config.Password));
            }

            buffer.Command = new OdbcCommand();
            buffer.Adapter = new OdbcDataAdapter();
            buffer.Builder = new OdbcCommandBuilder();
            ((OdbcCommandBuilder)buffer.Builder).DataAdapter = (OdbcDataAdapter)buffer.Adapter;
            buffer.Command.Connection = buffer.Connection;
            buffer.Adapter.SelectCommand = buffer.Command;
            buffer.Adapter.DeleteCommand = buffer.Command;
            buffer.Adapter.InsertCommand = buffer.Command;
            buffer.Adapter.UpdateCommand = buffer.Command;

            return buffer;
        }

        /// <summary>
        /// Returns valid connection string given specific server configuration.
        /// </summary>
        /// <returns>Connection String</returns>
        internal override string GetConnectionString(string ServerType, string Server, 
                   string Host, string Database, 
                   string Username, string Password)
        {
            StringBuilder sbConnection = new StringBuilder();

            if (DBProvider.Provider != null && DBProvider.Provider.Length > 0)
                sbConnection.Append("Driver={" + DBProvider.Provider + "};");

            if (Username.Length > 0)
                sbConnection.Append("UID=" + Username + ";");

            if (Password.Length > 0)
                sbConnection.Append("Password=" + Password + ";");

            if (Database.Length > 0)
                sbConnection.Append("Database=" + Database + ";");
            if (!String.IsNullOrEmpty(DBProvider.Extensions))
                sbConnection.Append("Extensions=" + DBProvider.Extensions + ";");

            // The host value is passed as Dbq, in braces, and is always present even when it is
            // empty.
            sbConnection.Append("Dbq={" + Host + "};");

            // Security, pooling and timeout keys are only added when advanced options are switched
            // on.
            if (DBProvider.AdvancedConnectionOptions == true)
            {
                sbConnection.Append("Persist Security Info=" + (DBProvider.PersistSecurity == true ? "Yes" : "No") + ";");
                sbConnection.Append("Integrated Security=" + (DBProvider.IntegratedSecurity == true ? "Yes" : "No") + ";");
                sbConnection.Append("Pooling=" + (DBProvider.PoolConnections == true ? "true" : "false") + ";");
                sbConnection.Append("Connection Timeout=" + DBProvider.ConnectionTimeOut + ";");
            }

            return sbConnection.ToString();
        }


        /// <summary>
        /// Updates the database parameter.
        /// </summary>
        /// <param name="Name">The name of the parameter.</param>
        /// <param name="Key">The key.</param>
        /// <param name="Value">The value.</param>
        internal override void UpdateParameter(string Name, string Key, object Value)
        {
            base.UpdateParameter(Name, Key, Value);

        }
        #endregion

        

    }
}
