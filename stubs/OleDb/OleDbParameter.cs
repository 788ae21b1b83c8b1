// Stand-in for System.Data.OleDb (Windows-only): the types and parameter of the OleDb provider that
// the data-access layer uses. Values are handed to the SQLite engine as their OleDbType says.
using System.Collections.Generic;
using System.Data;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        BigInt, Boolean, Char, Date, DBDate, Double, Integer, Single, SmallInt, TinyInt, VarChar, Variant
    }

    public class OleDbParameter : IDbDataParameter
    {
        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
            OleDbType = dataType;
        }

        public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType)
        {
            Size = size;
        }

        public OleDbType OleDbType { get; set; }
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public bool IsNullable => true;
        public string ParameterName { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public object Value { get; set; }
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public int Size { get; set; }

        /// <summary>The value as the engine stores it: whole numbers as Int64, once they fit the
        /// OleDbType's size (TinyInt is a signed byte), Single and Double as double, dates in the one
        /// text form, Boolean as 1 or 0, text as text, DBNull as NULL.</summary>
        internal object EngineValue()
        {
            if (Value == null || Value == DBNull.Value)
                return DBNull.Value;
            switch (OleDbType)
            {
                case OleDbType.BigInt:
                    return Convert.ToInt64(Value);
                case OleDbType.Integer:
                    return (long)Convert.ToInt32(Value);
                case OleDbType.SmallInt:
                    return (long)Convert.ToInt16(Value);
                case OleDbType.TinyInt:
                    return (long)Convert.ToSByte(Value);
                case OleDbType.Single:
                case OleDbType.Double:
                    return Convert.ToDouble(Value);
                case OleDbType.Boolean:
                    return Convert.ToBoolean(Value) ? 1L : 0L;
                case OleDbType.Date:
                    return JetSql.DateText(Convert.ToDateTime(Value));
                case OleDbType.DBDate:
                    return JetSql.DateText(Convert.ToDateTime(Value).Date);
                case OleDbType.Char:
                case OleDbType.VarChar:
                    return Convert.ToString(Value);
                default:
                    return JetSql.EngineValue(Value);
            }
        }
    }

    /// <summary>The command's parameters, bound by position.</summary>
    public class OleDbParameterCollection : List<IDbDataParameter>
    {
    }
}
