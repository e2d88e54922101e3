using System;
using System.Data.Common;

namespace DataBase
{
    /// <summary>
    /// Stores errors relating to query execution
    /// </summary>
    public class DBQueryException : DBException
    {
        /// <summary>
        /// Stores the last command that was being processed
        /// </summary>
        private string sLastCommand="";
        /// <summary>
        /// Stores the type of query that was being ran.
        /// </summary>
        private DBQueryType qtType;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="Message">A user defined error message</param>
        /// <param name="Ex">The previous exception</param>
        /// <param name="Error">The default errorm</param>
        public DBQueryException(string Message, Exception Ex, DBError Error)
            : base(Message, Ex, Error)
        {
        }

        /// <summary>
        /// This constructor is provided since the previous
        /// exception will be sufficient to define the error type
        /// </summary>
        /// <param name="Message">A user defined error message</param>
        /// <param name="Ex">The previous exception</param>
        public DBQueryException(string Message, Exception Ex)
            : base(Message, Ex)
        {
        }

        /// <summary>
        /// Supplies the last command that was being processed leading to the current error.
        /// </summary>
        /// <param name="Command">The last command</param>
        internal void SetLastCommand(string Command)
        {
            // Called after construction, so LastCommand reads as the empty string until the
            // library supplies the text.
            sLastCommand = Command;
        }

        /// <summary>
        /// Supplies the type of query that was being ran leading to the current error
        /// </summary>
        /// <param name="Type"></param>
        internal void SetQueryType(DBQueryType Type)
        {
            // Left unset, QueryType keeps the enum's default value.
            qtType = Type;
        }

        /// <summary>
        /// Sets the overall error type
        /// </summary>
        /// <param name="Error"></param>
        internal void SetError(DBError Error)
        {
            // Replaces the Error given to the constructor, if any.
            dbeError = Error;
        }

        #region Properties
        /// <summary>
        /// Gets the last command being processed
        /// </summary>
        public string LastCommand
        {
            get
            {
                return sLastCommand;
            }
        }

        /// <summary>
        /// The type of query that was being ran.
        /// </summary>
        public DBQueryType QueryType
        {
            get
            {
                return qtType;
            }
        }
        #endregion
    }
}
