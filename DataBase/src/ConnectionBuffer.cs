/*
 * Holds one provider connection together with the command, data adapter and command builder wired
 * to it, plus the server, type and host strings it was configured from. Connect and Disconnect
 * keep a reference count, so several users can share one open connection: it is opened on the
 * first Connect if not already open, and closed only when the count falls back to zero. Connection
 * must be set before either method is called.
 */
using System;
using System.Data;
using System.ComponentModel;


namespace DataBase
{
    internal class ConnectionBuffer
    {
        #region Internal Data Members

        private IDbConnection dbcConnection;
        private IDbCommand dbcCommand;
        private IDbDataAdapter dAdapter;
        /// <summary>
        /// Typed as Component so one field can hold any provider's command builder; users cast it
        /// back, as DBMySql casts it to MySqlCommandBuilder.
        /// </summary>
        private Component cbBuilder;
        /// <summary>
        /// Number of Connect calls not yet matched by a Disconnect.
        /// </summary>
        private uint iReferenceCount = 0;
        private string dbtType = "";
        private string dbsServer = "";
        private string sHost = "";
        
        #endregion

        #region Constructors

        internal ConnectionBuffer()
        {
        }
        
        #endregion

        #region Private methods and properties

        internal void Connect()
        {
            // Counted even when the connection is already open, so every Connect needs its own
            // Disconnect: two Connects and one Disconnect leave the count at 1 and the connection
            // open.
            iReferenceCount++;
            if (dbcConnection.State != ConnectionState.Open)
                dbcConnection.Open();
        }

        internal void Disconnect()
        {
            // Stops at zero, so an extra Disconnect cannot wrap the unsigned count around to
            // uint.MaxValue.
            iReferenceCount = iReferenceCount > 0 ? iReferenceCount - 1 : iReferenceCount;
            if (iReferenceCount == 0)
                if (dbcConnection.State == ConnectionState.Open)
                    dbcConnection.Close();
        }

        internal IDbConnection Connection
        {
            get { return this.dbcConnection; }
            set { this.dbcConnection = value; }
        }

        internal IDbCommand Command
        {
            get { return this.dbcCommand; }
            set { this.dbcCommand = value; }
        }

        internal IDbDataAdapter Adapter
        {
            get { return this.dAdapter; }
            set { this.dAdapter = value; }
        }

        internal Component Builder
        {
            get { return this.cbBuilder; }
            set { this.cbBuilder = value; }
        }

        internal string Server
        {
            get { return this.dbsServer; }
            set { this.dbsServer = value; }
        }

        internal string Type
        {
            get { return this.dbtType; }
            set { this.dbtType = value; }
        }

        internal string Host
        {
            get { return this.sHost; }
            set { this.sHost = value; }
        }
        
        #endregion
    }
}
