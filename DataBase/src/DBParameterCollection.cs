using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace DataBase
{
    /// <summary>
    /// The parameters of a database object, in the order they were added
    /// </summary>
    public class DBParameterCollection : IEnumerable
    {
        private List<DBParameter> lParameters = new List<DBParameter>();

        /// <summary>
        /// The database object that owns the parameters
        /// </summary>
        internal DBCommon ParentDBObject;

        /// <summary>
        /// Adds a parameter
        /// </summary>
        /// <param name="Name">The name of the parameter, starting with "@"</param>
        /// <param name="Value">The value of the parameter</param>
        /// <returns>The new parameter</returns>
        public DBParameter Add(string Name, object Value)
        {
            return Add(Name, "", Value, false);
        }

        /// <summary>
        /// Adds a parameter that stands for a table column
        /// </summary>
        /// <param name="Name">The name of the parameter, starting with "@"</param>
        /// <param name="SourceColumn">The column the parameter stands for</param>
        /// <param name="Value">The value of the parameter</param>
        /// <returns>The new parameter</returns>
        public DBParameter Add(string Name, string SourceColumn, object Value)
        {
            return Add(Name, SourceColumn, Value, false);
        }

        /// <summary>
        /// Adds a parameter that stands for a table column, optionally marked as a search key
        /// </summary>
        /// <param name="Name">The name of the parameter, starting with "@"</param>
        /// <param name="SourceColumn">The column the parameter stands for</param>
        /// <param name="Value">The value of the parameter</param>
        /// <param name="Key">Whether the parameter is a search key of the automatic statements</param>
        /// <returns>The new parameter</returns>
        public DBParameter Add(string Name, string SourceColumn, object Value, bool Key)
        {
            DBParameter dbParameter = ParentDBObject.CreateParameter(Name);
            dbParameter.SourceColumn = SourceColumn;
            dbParameter.Value = Value;
            dbParameter.SearchKey = Key;
            lParameters.Add(dbParameter);
            return dbParameter;
        }

        /// <summary>
        /// Removes the parameter with the given name
        /// </summary>
        /// <param name="Name">The name of the parameter, starting with "@"</param>
        public void RemoveAt(string Name)
        {
            ParentDBObject.RemoveParameter(Name);
            lParameters.RemoveAll(par => par.ParameterName == Name);
        }

        /// <summary>
        /// Removes a parameter
        /// </summary>
        /// <param name="Param">The parameter to remove</param>
        public void Remove(DBParameter Param)
        {
            ParentDBObject.RemoveParameter(Param);
            lParameters.Remove(Param);
        }

        /// <summary>
        /// Removes all parameters
        /// </summary>
        public void Clear()
        {
            ParentDBObject.ClearParameters();
            lParameters.Clear();
        }

        /// <summary>
        /// Tells whether a parameter of the given name exists
        /// </summary>
        /// <param name="Name">The name of the parameter, starting with "@"</param>
        /// <returns>True if the parameter exists</returns>
        public bool Contains(string Name)
        {
            return lParameters.Exists(par => par.ParameterName == Name);
        }

        /// <summary>
        /// Gets the parameters that are search keys for the table: those marked when they were
        /// added and, when AutoDiscoverSearchKeys is on, those whose column is in the table's
        /// primary key as GetTableSchema reports it
        /// </summary>
        /// <param name="Table">The table the keys are for</param>
        /// <returns>A collection of the search key parameters</returns>
        public DBParameterCollection GetUpdateKeys(string Table)
        {
            HashSet<string> hsKeyColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (ParentDBObject.AutoDiscoverSearchKeys)
            {
                DataTable dtSchema = ParentDBObject.GetTableSchema(Table);
                // The schema's primary key is the table's primary key or, where it has none, the
                // unique key that the server reports in its place.
                foreach (DataColumn dc in dtSchema.PrimaryKey)
                {
                    hsKeyColumns.Add(dc.ColumnName);
                }
            }
            DBParameterCollection dbpcKeys = new DBParameterCollection();
            dbpcKeys.ParentDBObject = ParentDBObject;
            foreach (DBParameter par in lParameters)
            {
                if (par.SearchKey || hsKeyColumns.Contains(par.SourceColumn))
                {
                    dbpcKeys.lParameters.Add(par);
                }
            }
            return dbpcKeys;
        }

        /// <summary>
        /// Gets the number of parameters
        /// </summary>
        public int Count
        {
            get
            {
                return lParameters.Count;
            }
        }

        /// <summary>
        /// Enumerates the parameters as DBParameter objects
        /// </summary>
        /// <returns>The enumerator</returns>
        public IEnumerator GetEnumerator()
        {
            return lParameters.GetEnumerator();
        }
    }
}
