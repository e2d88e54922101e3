/*
 * Adapts DBCommon to MySQL Connector/Net. It builds the connection string and a ConnectionBuffer
 * holding a MySqlConnection, command, adapter and command builder. Before each command runs, it
 * rewrites parameter markers to the "?" prefix, and it translates MySqlException error numbers
 * into DBError values. On top of the base it reads table schemas, lists the values of ENUM or SET
 * columns through DESCRIBE, and makes sequence numbers with UPDATE ... LAST_INSERT_ID(col + 1).
 * Queries the base cannot classify are matched against MySQL keywords such as SHOW, REPLACE or
 * CALL.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Specialized;

using MySql.Data.MySqlClient;

namespace DataBase
{
    /// <summary>
    /// MySql Provider dependant Implementation
    /// </summary>
    public class DBMySql : DBCommon
    {
        #region Data Members

        private MySqlCommandBuilder cbBuilder = null;

        #endregion

        #region Constructors and Destructors
            
        /// <summary>
        /// Initializes a new instance of the <see cref="DBMySql"/> class.
        /// </summary>
        public DBMySql()
        {
            // MySQL marker prefix; PrepareCommand and UpdateParameter put it in place of the first
            // character of a parameter name, so "@id" becomes "?id".
            sParameterPrefix = "?";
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
            // A qualified name such as "shop.items" switches the connection's database to "shop"
            // and keeps "items" as the table; with more dots, the first part is the database and
            // the last part is the table.
            string[] sArray = Table.Split('.');
            if (sArray.Length > 1)
            {
                ChangeDatabase(sArray[0]);
                Table = sArray[sArray.Length - 1];
            }

            DataSet schemaSet = new DataSet();
            schemaSet.Tables.Add(Table);
            // Only column metadata is wanted, so LIMIT 1 keeps the query small; the SelectCommand
            // is the buffer's shared command, so any text it held before is overwritten.
            cbBuffer.Adapter.SelectCommand.CommandText = "SELECT * FROM " + Table + " LIMIT 1";
            try
            {
                ((MySqlDataAdapter)cbBuffer.Adapter).FillSchema(schemaSet, SchemaType.Source, Table);
            }
            catch (Exception ex)
            {
                // Provider errors are rethrown as a DBQueryException that carries a DBError code.
                throw GetSpecificException(ex);
            }
            // The single table added above, now filled with the schema.
            return schemaSet.Tables[0];
        }

        /// <summary>
        /// Generates the next sequence number for the named sequence
        /// </summary>
        /// <param name="Table">The table.</param>
        /// <returns></returns>
        public override ulong GenerateSequenceNumber(string Table)
        {
            // Uses "idnum" as the sequence column when none is given.
            return GenerateNextSequence(Table, "idnum");
        }

        /// <summary>
        /// Generates the next sequence number for the named sequence
        /// </summary>
        /// <param name="Table">The table.</param>
        /// <param name="Column">The column.</param>
        /// <returns></returns>
        public override ulong GenerateSequenceNumber(string Table, string Column)
        {
            return GenerateNextSequence(Table, Column);
        }

        /// <summary>
        /// Gets the content of an enumeration column
        /// </summary>
        /// <param name="Table">The table name.</param>
        /// <param name="Column">The column name.</param>
        /// <returns>An array of strings with the enumeration values.</returns>
        public override StringCollection GetEnumeration(string Table, string Column)
        {
            // Both checks throw before any query is sent.
            if (Table == null || Column == null)
                throw new DBException("Neither table nor column can be null");

            if (Table.Length == 0 || Column.Length == 0)
                throw new DBException("Neither table nor column can be empty");

            StringCollection enumValues = new StringCollection();
            // Backticks inside the column name are doubled, so the name stays one quoted
            // identifier; the table name goes in as given.
            CommandText = "DESCRIBE " + Table + " `" + Column.Replace("`", "``") + "`";
            DataTable tbl = ExecuteDataTable();
            // No row, or a null Type, means the table or column did not match.
            if (tbl.Rows.Count == 0 || tbl.Rows[0]["Type"].Equals(DBNull.Value))
                throw new DBException("Table [" + Table + "] or Column [" + Column + "] was not found");

            DataRow row = tbl.Rows[0];
            string tempValues= (string)row["Type"];

            // The Type text looks like "enum('small','large')"; only all-lowercase or
            // all-uppercase prefixes are recognized. Traced: removing "enum(" gives
            // "'small','large')", removing ")" gives "'small','large'", removing quotes gives
            // "small,large", and splitting gives "small" and "large".
            if (tempValues.StartsWith("enum") || tempValues.StartsWith("ENUM") || tempValues.StartsWith("set") || tempValues.StartsWith("SET"))
            {
                if (tempValues.StartsWith("enum") || tempValues.StartsWith("ENUM"))
                {
                    tempValues= tempValues.Replace("enum(", "");
                    tempValues= tempValues.Replace("ENUM(", "");
                }
                else if (tempValues.StartsWith("set") || tempValues.StartsWith("SET"))
                {
                    tempValues= tempValues.Replace("set(", "");
                    tempValues= tempValues.Replace("SET(", "");
                }
                tempValues= tempValues.Replace(")", "");
                tempValues= tempValues.Replace("'", "");
                foreach (string str in tempValues.Split(','))
                    enumValues.Add(str);
            }
            else
            {
                // Any other column type, such as varchar, is rejected.
                throw new DBException("Column [" + Column + "] is not a recognized enumeration");
            }
            // Values come back in the order the type text lists them.
            return enumValues;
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
            // The shared command may be set to a stored procedure; it is switched to Text for the
            // query and then set back.
            CommandType tempCommandType= CommandType.Text;
            if (cbBuffer.Command.CommandType != CommandType.Text)
            {
                tempCommandType = cbBuffer.Command.CommandType;
                cbBuffer.Command.CommandType = CommandType.Text;
            }
            
            ulong iID = 0;
            MySqlDataReader dbR = null;
            // Runs on the buffer's own command and connection, because LAST_INSERT_ID is kept per
            // connection; this replaces whatever CommandText the command held.
            cbBuffer.Command.CommandText = "SELECT LAST_INSERT_ID()";
            try
            {
                dbR = (MySqlDataReader)cbBuffer.Command.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw GetSpecificException(ex);
            }
            // With no row returned, the result stays 0.
            if (dbR.Read())
                iID = dbR.GetUInt64(0);
                
            dbR.Close();
            // Restores the type saved above, which is Text if it was already Text.
            cbBuffer.Command.CommandType = tempCommandType;
            return iID;
        }
            
        /// <summary>
        /// Generates the next sequence number for the named sequence
        /// </summary>
        /// <param name="Table">The table.</param>
        /// <param name="Column">The column.</param>
        /// <returns></returns>
        protected ulong GenerateNextSequence(string Table, string Column)
        {
            // Both names are required; either check throws before any SQL is built.
            if (Table == null || Table.Length == 0)
                throw new DBException("Table can not be null or empty");

            if (Column == null || Column.Length == 0)
                throw new DBException("Column can not be nul or empty");

            // With Table "counters" and Column "idnum", this runs "UPDATE counters SET idnum =
            // LAST_INSERT_ID( idnum + 1 )". Every row is incremented, and the new value is stored
            // as the connection's LAST_INSERT_ID; a single row holding 41 yields 42.
            CommandText = "UPDATE " + Table + " SET " + Column + " = LAST_INSERT_ID( " + Column + " + 1 )";
            ExecuteNonQuery();
            // Read only after ExecuteNonQuery, because the value comes from the update above.
            return LastAutoID;
        }
            
        /// <summary>
        /// Returns database error specific to the Provider.
        /// </summary>
        /// <param name="Ex">The DBException to process.</param>
        /// <returns>DBException with specific error.</returns>
        protected override DBQueryException GetSpecificException(Exception Ex)
        {
            // The base builds the exception; this method only refines its error code. Exceptions
            // that are not MySqlException keep whatever the base set.
            DBQueryException dbEx = base.GetSpecificException(Ex);
            if (Ex is MySqlException)
            {
                // The provider's error number is cast to MySqlErrorCode; numbers not listed below
                // map to Unknown.
                switch ((MySqlErrorCode)((MySqlException)Ex).Number)
                {
                    // Both codes map to DuplicateKeyName; only DuplicateKeyEntry maps to the entry
                    // error.
                    case MySqlErrorCode.DuplicateKey:
                    case MySqlErrorCode.DuplicateKeyName:
                        dbEx.SetError(DBError.DuplicateKeyName);
                        break;
                    case MySqlErrorCode.KeyNotFound:
                        dbEx.SetError(DBError.KeyNotFound);
                        break;
                    case MySqlErrorCode.DuplicateKeyEntry:
                        dbEx.SetError(DBError.DuplicateKeyEntry);
                        break;
                    case MySqlErrorCode.HostNotPrivileged:
                        dbEx.SetError(DBError.HostNotPrivileged);
                        break;
                    // No DBError matches an anonymous user, so it is reported as Unknown.
                    case MySqlErrorCode.AnonymousUser:
                        dbEx.SetError(DBError.Unknown);
                        break;
                    case MySqlErrorCode.PasswordNotAllowed:
                        dbEx.SetError(DBError.PasswordNotAllowed);
                        break;
                    case MySqlErrorCode.PasswordNoMatch:
                        dbEx.SetError(DBError.PasswordNoMatch);
                        break;
                    case MySqlErrorCode.PacketTooLarge:
                        dbEx.SetError(DBError.PacketSize);
                        break;
                    default:
                        dbEx.SetError(DBError.Unknown);
                        break;
                }
            }
            return dbEx;
        }

        /// <summary>
        /// Returns the type of query this connection executes
        /// </summary>
        /// <returns>The type of query this connection executes</returns>
        protected override DBQueryType GetQueryType()
        {
            // The base result wins; MySQL keywords are checked only when the base returns Unknown.
            DBQueryType type = base.GetQueryType();
            if (type == DBQueryType.Unknown) //Not Found in Base
            {
                // Matched against uppercase keywords; a keyword not listed leaves the type
                // Unknown.
                string sType = GetQueryTypeString();

                switch (sType)
                {
                    case "DESCRIBE":
                    case "DESC":
                        type = DBQueryType.Describe;
                        break;
                    case "SHOW":
                        type = DBQueryType.Show;
                        break;
                    case "EXPLAIN":
                        type = DBQueryType.Explain;
                        break;
                    case "REPLACE":
                        type = DBQueryType.Replace;
                        break;
                    case "LOCK":
                        type = DBQueryType.Lock;
                        break;
                    case "UNLOCK":
                        type = DBQueryType.Unlock;
                        break;
                    // CALL is classed as a stored procedure.
                    case "CALL": //Mysql Specific Call
                        type = DBQueryType.StoredProcedure;
                        break;
                }
            }
            return type;
        }

        /// <summary>
        /// assign all tasks that must be done BEFORE the command is executed
        /// </summary>
        protected override void PrepareCommand()
        {

            // Each occurrence of a parameter name in the command buffer is replaced as plain text:
            // with "@id", "WHERE id = @id" becomes "WHERE id = ?id".
            if (Parameters.Count > 0)
            {
                //Set MySQL Specific Parameter Tokens
                foreach (DBParameter par in Parameters)
                {
                    sbCommandBuffer.Replace(par.ParameterName, sParameterPrefix + par.ParameterName.Substring(1));
                }
            }

            // Copied after the rewrite, so the provider command receives the ?-prefixed text.
            cbBuffer.Command.CommandText = CommandText;
        }

        /// <summary>
        /// Gets Method to Convert DBDataType to Provider's specific DB Type.
        /// </summary>
        /// <param name="Param">The DBParameter to Process.</param>
        /// <returns>MySqlDbType.</returns>
        protected MySqlDbType GetHelperType(DBParameter Param)
        {
            // VarChar is the result for any DBDataType the switch does not list.
            MySqlDbType dbType = MySqlDbType.VarChar;
            switch (Param.DBDataType)
            {
                case DBDataType.AnsiString:
                case DBDataType.AnsiStringFixedLenth:
                case DBDataType.String:
                case DBDataType.StringFixedLength:
                case DBDataType.VarString:
                case DBDataType.Xml:
                    // All string kinds, Xml included, map to VarString; DBDataType.VarChar maps to
                    // VarChar below.
                    dbType = MySqlDbType.VarString;
                    break;

                case DBDataType.Binary:
                    dbType = MySqlDbType.Blob;
                    break;

                case DBDataType.Boolean:
                    // Boolean is sent as a MySQL BIT.
                    dbType = MySqlDbType.Bit;
                    break;

                case DBDataType.Byte:
                    dbType = MySqlDbType.Byte;
                    break;

                case DBDataType.Date:
                    dbType = MySqlDbType.Date;
                    break;

                case DBDataType.DateTime:
                    dbType = MySqlDbType.DateTime;
                    break;

                case DBDataType.Decimal:
                    dbType = MySqlDbType.Decimal;
                    break;

                case DBDataType.Double:
                    dbType = MySqlDbType.Double;
                    break;

                case DBDataType.Enum:
                    dbType = MySqlDbType.Enum;
                    break;

                case DBDataType.Float:
                    dbType = MySqlDbType.Float;
                    break;

                case DBDataType.Geometry:
                    dbType = MySqlDbType.Geometry;
                    break;

                case DBDataType.Int16:
                    dbType = MySqlDbType.Int16;
                    break;

                case DBDataType.Int24:
                    dbType = MySqlDbType.Int24;
                    break;

                case DBDataType.Int32:
                    dbType = MySqlDbType.Int32;
                    break;

                case DBDataType.Int64:
                    dbType = MySqlDbType.Int64;
                    break;

                case DBDataType.LongBinary:
                    dbType = MySqlDbType.LongBlob;
                    break;

                case DBDataType.MediumBinary:
                    dbType = MySqlDbType.MediumBlob;
                    break;

                case DBDataType.NewDecimal:
                    dbType = MySqlDbType.NewDecimal;
                    break;

                case DBDataType.Set:
                    dbType = MySqlDbType.Set;
                    break;

                case DBDataType.Time:
                    dbType = MySqlDbType.Time;
                    break;

                case DBDataType.TimeStamp:
                    dbType = MySqlDbType.Timestamp;
                    break;

                case DBDataType.TinyBinary:
                    dbType = MySqlDbType.TinyBlob;
                    break;

                case DBDataType.UByte:
                    dbType = MySqlDbType.UByte;
                    break;

                case DBDataType.UInt16:
                    dbType = MySqlDbType.UInt16;
                    break;

                case DBDataType.UInt24:
                    dbType = MySqlDbType.UInt24;
                    break;

                case DBDataType.UInt32:
                    dbType = MySqlDbType.UInt32;
                    break;

                case DBDataType.UInt64:
                    dbType = MySqlDbType.UInt64;
                    break;

                case DBDataType.VarChar:
                    dbType = MySqlDbType.VarChar;
                    break;

                case DBDataType.Year:
                    dbType = MySqlDbType.Year;
                    break;
            }
            return dbType;
        }

        /// <summary>
        /// creates the appropriate CommandBuilder for the specified command type
        /// </summary>
        /// <param name="CommandType">The command type it builds:
        /// this can be UPDATE, INSERT, or DELETE
        /// </param>
        protected override void SetCommand(string CommandType)
        {
            // The builder was bound to the adapter in CreateBuffer, so the commands it generates
            // come from the adapter's current SelectCommand.
            MySqlCommandBuilder scBuilder = (MySqlCommandBuilder)cbBuffer.Builder;

            // Matched case-insensitively; "select" and any other text throw.
            switch (CommandType.ToLower())
	        {
                case "insert":
                    // Replaces the shared command that CreateBuffer assigned with a command
                    // generated by the builder.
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
            // Copies the descriptive settings first, so the buffer keeps them whichever way the
            // connection string is obtained.
            ConnectionBuffer buffer = new ConnectionBuffer();

            buffer.Server = Config.Server;
            buffer.Type = Config.Type;
            buffer.Host = Config.Host;

            // A full connection string in the configuration is used as given; otherwise one is
            // built from the separate settings.
            if (!String.IsNullOrEmpty(Config.ConnectionString))
            {
                buffer.Connection = new MySqlConnection(Config.ConnectionString);
            }
            else
            {
                buffer.Connection = new MySqlConnection(GetConnectionString(Config.Type,
                    Config.Server, Config.Host, Config.DefaultDatabase, Config.Username, Config.Password));
            }

            // Creates one command, adapter and builder for each buffer, all tied to its
            // connection.
            buffer.Command = new MySqlCommand();
            buffer.Adapter = new MySqlDataAdapter();
            buffer.Builder = new MySqlCommandBuilder();
            ((MySqlCommandBuilder)buffer.Builder).DataAdapter = (MySqlDataAdapter)buffer.Adapter;
            buffer.Command.Connection = buffer.Connection;
            // All four adapter commands share this one command, so text set on it runs through any
            // adapter operation until SetCommand swaps one in from the builder.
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
            // Host always appears; Username, Password and Database must not be null, and are left
            // out when empty. With Username "app", an empty Password, Database "shop", pooling on
            // and a timeout of 30, the result ends
            // "Username=app;Database=shop;Pooling=true;Connection Timeout=30;".
            StringBuilder sbConnection = new StringBuilder();
            sbConnection.Append("Host=" + Host + ";");

            if (Username.Length > 0)
                sbConnection.Append("Username=" + Username + ";");

            if (Password.Length > 0)
                sbConnection.Append("Password=" + Password + ";");

            if (Database.Length > 0)
                sbConnection.Append("Database=" + Database + ";");
            // Pooling and timeout come from the static DBProvider settings, so they are the same
            // for every connection built this way.
            sbConnection.Append("Pooling=" + (DBProvider.PoolConnections == true ? "true" : "false") + ";");
            sbConnection.Append("Connection Timeout=" + DBProvider.ConnectionTimeOut + ";");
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
            // The provider parameter is found by its rewritten name: "@id" is looked up as "?id".
            MySqlParameter cbpParam = null;

            // An unknown name returns at once, without changes and without calling the base.
            if (Parameters.Contains(Name))
                cbpParam = ((MySqlParameterCollection)cbBuffer.Command.Parameters)[sParameterPrefix + Name.Substring(1)];
            else
                return;

            // Keys are matched case-insensitively; "isunsigned" and unlisted keys change nothing
            // here but are still passed to the base.
            switch (Key.ToLower())
            {
                case "mysqldbtype":
                    cbpParam.MySqlDbType = (MySqlDbType)Value;
                    break;
                case "isnullable":
                    cbpParam.IsNullable = (bool)Value;
                    break;
                case "dbdatatype":
                    // For this key the Value is the DBParameter itself, not a DBDataType.
                    cbpParam.MySqlDbType = GetHelperType((DBParameter)Value);
                    break;
                case "isunsigned":
                    break;
                default:
                    break;
            }
            // The base renames the parameter, so it runs after the lookup by the old name.
            base.UpdateParameter(Name, Key, Value);
        }
        #endregion

    }
}
