using System;
using System.Xml;

namespace DataBase
{
    /// <summary>
    /// This class process the XML Confugration file for the database library
    /// </summary>
    internal class DBConfiguration
    {
        /// <summary>
        /// Is this database active?
        /// </summary>
        private bool bActive;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="Server">The server if any we are connecting to</param>
        /// <param name="Environment">The server environment</param>
        /// <param name="Path">The path to the configuration file</param>
        public DBConfiguration(string Server, string Environment, string Path)
        {
            // Assign the server we are connecting to
            sServer = Server;
            // Create the xml document
            XmlDocument xdXML = new XmlDocument();
            // With no resolver set, Load does not fetch external DTDs or entities referenced by
            // the configuration file.
            xdXML.XmlResolver = null;
            // Attempt to load the document
            try
            {
                // Path must not be null. A trailing directory separator is added so that "/cfg" and
                // "/cfg/" both resolve to "/cfg/DBConfig.xml".
                if (!Path.EndsWith(System.IO.Path.DirectorySeparatorChar)) { Path += System.IO.Path.DirectorySeparatorChar; }
                // Attempt to load the file
                xdXML.Load(Path + "DBConfig.xml");
            }
            catch (XmlException ex)
            {
                // Only XmlException is wrapped here; file system errors such as a missing file
                // pass through with their own exception type.
                throw new DBConnectException("Configuration file not found", ex);
            }
            // Get the environment to use
            string sEnvironment = "";
            // Handle default lookups
            if (Environment.ToLower() == "default")
            {
                // Get the default environment name
                sEnvironment = xdXML.SelectSingleNode("DBConfig/DefaultEnvironment").InnerText;
            }
            else
            {
                // Otherwise, assign the user defined environment name
                sEnvironment = Environment;
            }
            // Locate the proper environment node
            XmlNodeList xelEnvironments = xdXML.SelectNodes("DBConfig/Environments/Environment");
            // SelectNodes returns an empty list rather than null when nothing matches, so the
            // Count check is the one that usually fires.
            if (xelEnvironments == null || xelEnvironments.Count == 0)
            {
                throw new DBConnectException("XML configuration file did not contain valid environment information");
            }
            // Initialize the environment node
            XmlNode xelEnvironment = null;
            // The first environment whose name matches wins, and the name comparison is case
            // sensitive. An Environment node without an EnvironmentName child throws
            // NullReferenceException.
            foreach (XmlNode xn in xelEnvironments)
            {
                // If this is the environment being used, then set the list and bail
                if (xn.SelectSingleNode("EnvironmentName").InnerText == sEnvironment)
                {
                    xelEnvironment = xn;
                    break;
                }
            }
            // Verify that we got a valid node
            if (xelEnvironment == null)
            {
                // Raised when the requested environment, or the DefaultEnvironment value, matches
                // no Environment node.
                throw new DBConnectException("Environment [" + sEnvironment + "] not deffined in the configuration file");
            }
            // Get the server list
            XmlNode xelServer=null;
            XmlNodeList xelServers = xelEnvironment.SelectNodes("ServerList/Server");
            foreach (XmlNode xn in xelServers)
            {
                // There is no break here, so when two servers share a name the last matching node
                // is used.
                if (xn.SelectSingleNode("ServerName").InnerText == Server.ToString())
                {
                    xelServer = xn;
                }
            }
            if (xelServer == null)
            {
                throw new DBConnectException("Unable to find server " + Server);
            }
            // Host, DefaultDatabase, UserName, UserPassword, Active and ProviderType are required;
            // a missing node throws NullReferenceException. ConnectionString and Logging are
            // optional.
            sHost = xelServer.SelectSingleNode("Host").InnerText;
            sDefaultDB = xelServer.SelectSingleNode("DefaultDatabase").InnerText;
            sUserName = xelServer.SelectSingleNode("UserName").InnerText;
            sPassword = xelServer.SelectSingleNode("UserPassword").InnerText;
            // Convert.ToBoolean accepts only "True" or "False" in any case, with surrounding
            // whitespace allowed; any other text throws FormatException.
            bActive = Convert.ToBoolean(xelServer.SelectSingleNode("Active").InnerText);

            XmlNode xelConString = xelServer.SelectSingleNode("ConnectionString");
            if (xelConString != null)
            {
                sConnectionString = xelConString.InnerText;
            }
            // Get the database type
            dbtType = xelServer.SelectSingleNode("ProviderType").InnerText;
            XmlNode xelLogging = xelServer.SelectSingleNode("Logging");
            if (xelLogging != null)
            {
                sLogLocation = xelLogging.InnerText;
                qtQuery = DBQueryType.AllUpdates;
                // A Logging node must carry a LoggingType attribute, or the lookup returns null
                // and throws. An empty attribute keeps the AllUpdates default.
                if (!string.IsNullOrEmpty(xelLogging.Attributes["LoggingType"].InnerText))
                {
                    // The mask is cleared before the names are OR-ed in, so a list such as
                    // "ins|upd" replaces AllUpdates instead of adding to it. Unknown names
                    // contribute Unknown.
                    qtQuery=DBQueryType.Unknown;
                    string[] sarLogs=xelLogging.Attributes["LoggingType"].InnerText.Split('|');
                    foreach(string type in sarLogs){
                        qtQuery |= StringToQueryType(type);
                    }
                }
            }
        }

        /// <summary>
        /// Overloaded constructor
        /// </summary>
        /// <param name="ServerType">The connection type to use</param>
        /// <param name="Server">The server name to use</param>
        /// <param name="Host">The host name to use</param>
        /// <param name="Database">The default database to use</param>
        /// <param name="Username">The username to use</param>
        /// <param name="Password">The password to use</param>
        public DBConfiguration(string ServerType, string Server, string Host, string Database, string Username, string Password)
        {
            // No XML is read on this path, so Active stays false and LogLocation, ConnectionString
            // and QueryType keep their defaults.
            dbtType = ServerType;
            sServer = Server;
            sHost = Host;
            sDefaultDB = Database;
            sUserName = Username;
            sPassword = Password;
        }

        /// <summary>
        /// Converts a string to a query type enumeration
        /// </summary>
        /// <param name="QueryString">The query type string to convert</param>
        /// <returns>Returns the DBQueryType enum</returns>
        private DBQueryType StringToQueryType(string QueryString)
        {
            // Matching ignores case and surrounding whitespace, so " SEL " maps to Select.
            switch (QueryString.ToLower().Trim())
            {
                case "select":
                case  "sel":
                    return DBQueryType.Select;
                case "describe":
                case "desc":
                    return DBQueryType.Describe;
                case "show":
                    return DBQueryType.Show;
                case "explain":
                case "exp":
                    return DBQueryType.Explain;
                case "insert":
                case "ins":
                    return DBQueryType.Insert;
                case "update":
                case "upd":
                    return DBQueryType.Update;
                case "delete":
                case "del":
                    return DBQueryType.Delete;
                case "lock":
                    return DBQueryType.Lock;
                case "unlock":
                    return DBQueryType.Unlock;
                case "replace":
                    return DBQueryType.Replace;
                case "storedprocedure":
                case "sp":
                    return DBQueryType.StoredProcedure;
                case "allselects":
                    return DBQueryType.AllSelects;
                case "allupdates":
                    return DBQueryType.AllUpdates;
                case "alltypes":
                case "all":
                    return DBQueryType.AllTypes;
                // Unrecognized names map to Unknown.
                default:
                    return DBQueryType.Unknown;
            }
        }

        #region Properties
        /// <summary>
        /// Stays empty unless the server node has a ConnectionString element.
        /// </summary>
        string sConnectionString = "";
        public string ConnectionString
        {
            get { return sConnectionString; }
        }
        /// <summary>
        /// The Path to the database
        /// </summary>
        string sHost = "";
        public string Host
        {
            get { return sHost; }
        }

        /// <summary>
        /// The default database to attach to
        /// </summary>
        string sDefaultDB = "";
        public string DefaultDatabase
        {
            get { return sDefaultDB; }
        }

        /// <summary>
        /// The username to use to connect to the database with
        /// </summary>
        string sUserName = "";
        public string Username
        {
            get { return sUserName; }
        }

        /// <summary>
        /// The password to use to connect to the database with
        /// </summary>
        string sPassword = "";
        public string Password
        {
            get { return sPassword; }
        }

        /// <summary>
        /// Stores the type of database server we are connecting to
        /// </summary>
        string dbtType = "";
        public string Type
        {
            get { return dbtType; }
        }

        /// <summary>
        /// Stores if this connection type is active or not
        /// </summary>
        public bool Active
        {
            get { return bActive; }
        }

        /// <summary>
        /// Stores the path to the log file if any
        /// </summary>
        string sLogLocation = "";
        public string LogLocation
        {
            get{return sLogLocation;}
        }

        /// <summary>
        /// Stores the name of the server
        /// </summary>
        string sServer = "";
        public string Server
        {
            get{return sServer;}
        }

        /// <summary>
        /// Stores the types of queries to be logged
        /// </summary>
        DBQueryType qtQuery;
        public DBQueryType QueryType
        {
            get { return qtQuery; }
        }
        #endregion
    }
}
