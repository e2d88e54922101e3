using System;
using System.Data.Common;

namespace DataBase
{
    /// <summary>
    /// Exception class that is common to all database queries
    /// </summary>
    public class DBException : DbException
    {
        /// <summary>
        /// Stores the error that took place
        /// </summary>
        protected DBError dbeError;
        /// <summary>
        /// Stores the database type that was being used
        /// </summary>
        protected string dbtConnectionType;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="Message">The default message</param>
        /// <param name="Ex">The previous exception</param>
        /// <param name="Error">The default error</param>
        public DBException(string Message, Exception Ex, DBError Error)
            : base(Message, Ex)
        {
            dbeError = Error;
        }

        /// <summary>
        /// This constructor is provided since the previous
        /// exception will be sufficient to define the error type
        /// </summary>
        /// <param name="Message">A user defined error message</param>
        /// <param name="Ex">The previous exception</param>
        public DBException(String Message, Exception Ex)
            : base(Message, Ex)
        {
        }

        /// <summary>
        /// This constructor is provided since no exception exists to
        /// tell us anything about the exception, so we need to create one
        /// </summary>
        /// <param name="Message">A user defined error message</param>
        public DBException(String Message)
            : base(Message)
        {
        }

        /// <summary>
        /// Supplys the name of the server for which this exception was produced
        /// </summary>
        /// <param name="Type"></param>
        internal void SetConnectionType(string Type)
        {
            // Only internal code sets this, so it stays null unless the library fills it in after
            // building the exception.
            dbtConnectionType = Type;
        }

        #region Properties
        /// <summary>
        /// The error that took place
        /// </summary>
        public DBError Error
        {
            // Unknown unless the constructor was given an Error or a subclass sets one.
            get
            {
                return dbeError;
            }
        }

        /// <summary>
        /// Gets the Server Type for theis exception
        /// </summary>
        public String ConnectionType
        {
            // Null when SetConnectionType was never called, since the field has no initializer.
            get
            {
                return dbtConnectionType;
            }
        }
        #endregion
    }
}
