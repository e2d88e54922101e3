using System;

namespace DataBase
{
    /// <summary>
    /// Creates connected database objects from the DBConfig.xml server profiles or from explicit
    /// values, and holds the settings shared by every connection
    /// </summary>
    public static class DBProvider
    {
        /// <summary>
        /// The environment of DBConfig.xml to read server profiles from; "Default" uses the
        /// file's DefaultEnvironment
        /// </summary>
        public static string Environment { get; set; } = "Default";

        /// <summary>
        /// Lets objects that match the same server share one connection
        /// </summary>
        public static bool Singleton { get; set; }

        /// <summary>
        /// The AutoDiscoverSearchKeys value every object starts with when it connects
        /// </summary>
        public static bool AutoDiscoverSearchKeys { get; set; }

        /// <summary>
        /// The ODBC driver to name in connection strings built from explicit values
        /// </summary>
        public static string Provider { get; set; } = "";

        /// <summary>
        /// The ODBC Extensions value to add to connection strings built from explicit values
        /// </summary>
        public static string Extensions { get; set; } = "";

        /// <summary>
        /// Adds the security, pooling and timeout keys to ODBC connection strings
        /// </summary>
        public static bool AdvancedConnectionOptions { get; set; }

        /// <summary>
        /// The Persist Security Info value of ODBC connection strings
        /// </summary>
        public static bool PersistSecurity { get; set; }

        /// <summary>
        /// The Integrated Security value of ODBC connection strings
        /// </summary>
        public static bool IntegratedSecurity { get; set; }

        /// <summary>
        /// Whether connections are pooled
        /// </summary>
        public static bool PoolConnections { get; set; } = true;

        /// <summary>
        /// The connection timeout in seconds
        /// </summary>
        public static int ConnectionTimeOut { get; set; } = 15;

        /// <summary>
        /// Connects to a server profile of the current environment in DBConfig.xml, which is read
        /// from the application's base directory
        /// </summary>
        /// <param name="Server">The name of the server profile</param>
        /// <returns>The connected database object</returns>
        public static DBCommon Connect(string Server)
        {
            DBConfiguration Config = new DBConfiguration(Server, Environment, AppContext.BaseDirectory);
            if (!Config.Active)
            {
                throw new DBConnectException("Server [" + Server + "] is not active", null, DBError.InactiveServer);
            }
            DBCommon DB = Connect(Config);
            if (Config.LogLocation.Length > 0)
            {
                DB.AddLogger(Config.LogLocation, Config.QueryType);
            }
            return DB;
        }

        /// <summary>
        /// Connects with explicit values instead of a server profile
        /// </summary>
        /// <param name="ServerType">The provider type, MySql or Odbc</param>
        /// <param name="Server">The server name to use</param>
        /// <param name="Host">The host name to use</param>
        /// <param name="Database">The default database to use</param>
        /// <param name="Username">The username to use</param>
        /// <param name="Password">The password to use</param>
        /// <returns>The connected database object</returns>
        public static DBCommon Connect(string ServerType, string Server, string Host, string Database, string Username, string Password)
        {
            return Connect(new DBConfiguration(ServerType, Server, Host, Database, Username, Password));
        }

        /// <summary>
        /// Creates the provider's database object and connects it
        /// </summary>
        /// <param name="Config">The configuration to connect with</param>
        /// <returns>The connected database object</returns>
        private static DBCommon Connect(DBConfiguration Config)
        {
            DBCommon DB;
            switch (Config.Type.ToLower())
            {
                case "mysql":
                    DB = new DBMySql();
                    break;
                case "odbc":
                    DB = new DBOdbc();
                    break;
                default:
                    throw new DBConnectException("Unknown provider type [" + Config.Type + "]");
            }
            try
            {
                DB.Connect(Config);
            }
            catch (Exception ex)
            {
                DBConnectException dbEx = new DBConnectException("Unable to connect to server [" + Config.Server + "]", ex);
                dbEx.SetDBServer(Config.Server);
                dbEx.SetHost(Config.Host);
                dbEx.SetUsername(Config.Username);
                dbEx.SetPassword(Config.Password);
                dbEx.SetConnectionType(Config.Type);
                throw dbEx;
            }
            return DB;
        }
    }
}
