using System;

namespace DataBase
{
    /// <summary>
    /// Stores errors relating to connecting to the database
    /// </summary>
    public class DBConnectException : DBException
    {
        /// <summary>
        /// Stores the database server that could not be connected to
        /// </summary>
        private string dbsServer = "";
        /// <summary>
        /// Stores the host name being used in attempting a connection
        /// </summary>
        private string sHost="";
        /// <summary>
        /// Stores the username being used in attempting a connection
        /// </summary>
        private string sUsername ="";
        /// <summary>
        /// Stores the password being used in attempting a connection
        /// </summary>
        private string sPassword ="";

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="Message">The default message</param>
        /// <param name="Ex">The previous exception</param>
        /// <param name="Error">The default error</param>
        public DBConnectException(string Message, Exception Ex, DBError Error)
            : base(Message, Ex, Error)
        {
        }

        /// <summary>
        /// This constructor is provided since the previous
        /// exception will be sufficient to define the error type
        /// </summary>
        /// <param name="Message">A user defined error message</param>
        /// <param name="Ex">The previous exception</param>
        public DBConnectException(String Message, Exception Ex)
            : base(Message, Ex)
        {
        }

        /// <summary>
        /// This constructor is provided since no exception exists to
        /// tell us anything about the exception, so we need to create one
        /// </summary>
        /// <param name="Message">A user defined error message</param>
        public DBConnectException(String Message)
            : base(Message)
        {
        }

        /// <summary>
        /// Sets the server that could not be connected to
        /// </summary>
        /// <param name="Server"></param>
        internal void SetDBServer(string Server)
        {
            // Fields in this class start as empty strings, so getters return "" rather than null
            // when a setter is never called.
            dbsServer = Server;
        }

        /// <summary>
        /// Sets the host name being used in attempting a connection
        /// </summary>
        /// <param name="Host"></param>
        internal void SetHost(string Host)
        {
            // Filled in by internal code after the exception is created.
            sHost = Host;
        }

        /// <summary>
        /// Sets the username used in attempting a connection
        /// </summary>
        /// <param name="Username"></param>
        internal void SetUsername(string Username)
        {
            // Filled in by internal code after the exception is created.
            sUsername = Username;
        }

        /// <summary>
        /// Sets the password being used in attempting a connection
        /// </summary>
        /// <param name="Password"></param>
        internal void SetPassword(string Password)
        {
            // The value is stored as given and is readable through the public Password property by
            // any code that catches this exception.
            sPassword = Password;
        }

        #region Properties
        /// <summary>
        /// Returns the name of the server that could not be connected to
        /// </summary>
        public String Server
        {
            get
            {
                return dbsServer;
            }
        }

        /// <summary>
        /// Returns the host name being used in attempting a connection
        /// </summary>
        public String Host
        {
            get
            {
                return sHost;
            }
        }

        /// <summary>
        /// Returns the username being used in attempting a connection
        /// </summary>
        public String Username
        {
            get
            {
                return sUsername;
            }
        }

        /// <summary>
        /// Returns the password being used in attempting a connection
        /// </summary>
        public String Password
        {
            get
            {
                return sPassword;
            }
        }
        #endregion
    }
}
