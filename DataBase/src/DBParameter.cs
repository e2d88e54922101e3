using System;
using System.Data;

namespace DataBase
{
    /// <summary>
    /// A parameter of a database object, wrapping the provider's own parameter
    /// </summary>
    public class DBParameter
    {
        private DBDataType dbtDataType;

        /// <summary>
        /// The provider's parameter
        /// </summary>
        internal IDbDataParameter InnerParameter;

        /// <summary>
        /// The database object that owns the parameter
        /// </summary>
        internal DBCommon ParentDBObject;

        /// <summary>
        /// Whether the parameter was marked as a search key when it was added
        /// </summary>
        internal bool SearchKey;

        /// <summary>
        /// Gets/Sets the name of the parameter in its "@" form; setting it renames the provider's
        /// parameter
        /// </summary>
        public string ParameterName
        {
            get
            {
                return "@" + InnerParameter.ParameterName.Substring(1);
            }
            set
            {
                ParentDBObject.UpdateParameter(ParameterName, "ParameterName", value);
            }
        }

        /// <summary>
        /// Gets/Sets the table column the parameter stands for
        /// </summary>
        public string SourceColumn
        {
            get
            {
                return InnerParameter.SourceColumn;
            }
            set
            {
                InnerParameter.SourceColumn = value;
            }
        }

        /// <summary>
        /// Gets/Sets the value of the parameter
        /// </summary>
        public object Value
        {
            get
            {
                return InnerParameter.Value;
            }
            set
            {
                InnerParameter.Value = value;
            }
        }

        /// <summary>
        /// Gets/Sets the direction of the parameter
        /// </summary>
        public ParameterDirection Direction
        {
            get
            {
                return InnerParameter.Direction;
            }
            set
            {
                InnerParameter.Direction = value;
            }
        }

        /// <summary>
        /// Gets/Sets the data type of the parameter; the provider converts it to its own type
        /// </summary>
        public DBDataType DBDataType
        {
            get
            {
                return dbtDataType;
            }
            set
            {
                dbtDataType = value;
                ParentDBObject.UpdateParameter(ParameterName, "DBDataType", this);
            }
        }
    }
}
