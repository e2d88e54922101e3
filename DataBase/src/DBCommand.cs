using System;

namespace DataBase
{
    #region Enumerations

    /// <summary>
    /// Describes Query Types
    /// </summary>
    [FlagsAttribute]
    public enum DBQueryType : uint
    {
        /// <summary>
        /// Describes an unknown QueryType
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Describes a Select QueryType
        /// </summary>
        Select = 2,
        /// <summary>
        /// Describes a Describe QueryType
        /// </summary>
        Describe = 4,
        /// <summary>
        /// Describes a Show QueryType
        /// </summary>
        Show = 8,
        /// <summary>
        /// Describes an Explain QueryType
        /// </summary>
        Explain = 16,
        /// <summary>
        /// Describes an Insert QueryType
        /// </summary>
        Insert = 32,
        /// <summary>
        /// Describes an Update QueryType
        /// </summary>
        Update = 64,
        /// <summary>
        /// Describes a Delete QueryType
        /// </summary>
        Delete = 128,
        /// <summary>
        /// Describes a Lock QueryType
        /// </summary>
        Lock = 256,
        /// <summary>
        /// Describes an Unlock QueryType
        /// </summary>
        Unlock = 512,
        /// <summary>
        /// Describes a Replace QueryType
        /// </summary>
        Replace = 1024,
        /// <summary>
        /// Describes a StoredProcedure QueryType
        /// </summary>
        StoredProcedure = 2048,
        /// <summary>
        /// Mask to query all select operations
        /// </summary>
        AllSelects = Select | Describe | Show | Explain,
        /// <summary>
        /// Mask to query all writable operations
        /// </summary>
        AllUpdates = Insert | Update | Delete | Lock | Unlock | Replace,
        /// <summary>
        /// Mask to query all defined operations
        /// </summary>
        AllTypes = Select | Describe | Show | Explain |
                    Insert | Update | Delete | Lock | Unlock |
                    Replace | StoredProcedure
    }

    /// <summary>
    /// Defines the type of command to build
    /// </summary>
    public enum CommandBuilderType
    {
        /// <summary>
        /// A Select Command would be built
        /// </summary>
        Select = 1,
        /// <summary>
        /// An Update Command would be built
        /// </summary>
        Update,
        /// <summary>
        /// A Delete Command would be built
        /// </summary>
        Delete,
        /// <summary>
        /// An Insert Command would be built
        /// </summary>
        Insert
    }

    /// <summary>
    /// Database datatype enumeration.
    /// Used in DBParameter for specifying database data types.
    /// </summary>
    /// <example>
    /// DBParameter par = new DBParameter("MyParam", DBDataType.String);
    /// //converted to specific datatype of the provider.
    /// 
    /// With MySql Connector/Net
    /// 
    /// par = MySqlDbType.VarChar;
    /// MySqlCommand.Parameters.Add(par); 
    /// 
    /// With Odbc.NET Data Provider
    /// 
    /// par = OdbcType.VarChar;
    /// OdbcCommand.Parameters.Add(par);
    /// </example>
    public enum DBDataType
    {
        /// <summary>
        /// An ANSI string
        /// </summary>
        AnsiString,
        /// <summary>
        /// A fixed length ANSI string
        /// </summary>
        AnsiStringFixedLenth,
        /// <summary>
        /// A Binary value
        /// </summary>
        Binary,
        /// <summary>
        /// Boolean value
        /// </summary>
        Boolean,
        /// <summary>
        /// Byte value
        /// </summary>
        Byte,
        /// <summary>
        /// Date
        /// </summary>
        Date,
        /// <summary>
        /// DateTime
        /// </summary>
        DateTime,
        /// <summary>
        /// A fixed point number
        /// </summary>
        Decimal,
        /// <summary>
        /// Double 64bit number
        /// </summary>
        Double,
        /// <summary>
        /// The enum data type
        /// </summary>
        Enum,
        /// <summary>
        /// A 32bit number
        /// </summary>
        Float,
        /// <summary>
        /// A geometry object
        /// </summary>
        Geometry,
        /// <summary>
        /// A 16 bit signed number
        /// </summary>
        Int16,
        /// <summary>
        /// A 24 bit signed integer
        /// </summary>
        Int24,
        /// <summary>
        /// A 32 bit signed number
        /// </summary>
        Int32,
        /// <summary>
        /// A 64 bit signed integer
        /// </summary>
        Int64,
        /// <summary>
        /// A long binary data type
        /// </summary>
        LongBinary,
        /// <summary>
        /// A medium binary data type
        /// </summary>
        MediumBinary,
        /// <summary>
        /// A high precision number
        /// </summary>
        NewDecimal,
        /// <summary>
        /// The set data type
        /// </summary>
        Set,
        /// <summary>
        /// An ansi string
        /// </summary>
        String,
        /// <summary>
        /// A fixed length ansi string
        /// </summary>
        StringFixedLength,
        /// <summary>
        /// A time value
        /// </summary>
        Time,
        /// <summary>
        /// A time stamp value
        /// </summary>
        TimeStamp,
        /// <summary>
        /// A tiny binary data type
        /// </summary>
        TinyBinary,
        /// <summary>
        /// An unsigned byte value
        /// </summary>
        UByte,
        /// <summary>
        /// An unsigned 16 bit number
        /// </summary>
        UInt16,
        /// <summary>
        /// An unsigned 24 bit number
        /// </summary>
        UInt24,
        /// <summary>
        /// An unsigned 32 bit number
        /// </summary>
        UInt32,
        /// <summary>
        /// An unsigned 64 bit number
        /// </summary>
        UInt64,
        /// <summary>
        /// A variable character string
        /// </summary>
        VarChar,
        /// <summary>
        /// A variable length ansi string
        /// </summary>
        VarString,
        /// <summary>
        /// An xml encoded string
        /// </summary>
        Xml,
        /// <summary>
        /// A year value
        /// </summary>
        Year
    }

    #endregion

    /// <summary>
    /// Represents exception that could occur during a 
    /// command execution.
    /// </summary>
    /// <param name="Ex">The exception that caused the error originaly.</param>
    /// <param name="DB">DBCommon class where the exception is occured.</param>
    public delegate void CommandExceptionDelegate(Exception Ex, DBCommon DB);
}
