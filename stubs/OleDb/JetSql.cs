// Stand-in for the Access (Jet) engine: turns the Jet SQL that the data-access layer sends into SQLite
// SQL, only where SQLite lacks a form, and reads results back typed as Access gives them.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    internal static class JetSql
    {
        /// <summary>The one text form in which dates are stored, so that comparisons and ORDER BY agree.</summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly string[] LiteralFormats =
        {
            "d/MMM/yyyy", "d/MMM/yyyy H:mm:ss", "M/d/yyyy", "M/d/yyyy H:mm:ss", "yyyy-MM-dd", DateFormat
        };

        // A quoted string is kept as it is; the other alternatives are the Jet forms to turn.
        private static readonly Regex JetForms = new Regex(
            @"'(?:[^']|'')*'|#(?<date>[^#']+)#|(?<marker>\?)|(?<identity>@@IDENTITY\b)|(?<isnull>\bIsNull)\s*\(",
            RegexOptions.IgnoreCase);

        private static readonly Regex CreateTable = new Regex(@"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase);
        private static readonly Regex Counter = new Regex(@"\bCOUNTER(\s+PRIMARY\s+KEY)?", RegexOptions.IgnoreCase);
        private static readonly Regex Memo = new Regex(@"\bMEMO\b", RegexOptions.IgnoreCase);
        private static readonly Regex Literal = new Regex(@"\G\s*('(?:[^']|'')*'|#[^#]*#|[^,]*?)\s*(,|$)");

        internal static string DateText(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        internal static DateTime ParseDate(string text)
        {
            DateTime value;
            foreach (CultureInfo culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture })
            {
                if (DateTime.TryParseExact(text.Trim(), LiteralFormats, culture, DateTimeStyles.AllowWhiteSpaces, out value))
                    return value;
            }
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        /// <summary>A value as the engine stores it when no OleDbType says otherwise.</summary>
        internal static object EngineValue(object value)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;
            if (value is DateTime)
                return DateText((DateTime)value);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            return value;
        }

        /// <summary>Turns the Jet forms of one statement into SQLite; each ? marker becomes @pN,
        /// N counting from 1 in the order of the markers.</summary>
        internal static string Translate(string sql)
        {
            int marker = 0;
            string result = JetForms.Replace(sql, match =>
            {
                if (match.Groups["date"].Success)
                    return "'" + DateText(ParseDate(match.Groups["date"].Value)) + "'";
                if (match.Groups["marker"].Success)
                    return "@p" + (++marker);
                if (match.Groups["identity"].Success)
                    return "last_insert_rowid()";
                if (match.Groups["isnull"].Success)
                    return "JetIsNull(";
                return match.Value;
            });
            if (CreateTable.IsMatch(result))
                result = Memo.Replace(Counter.Replace(result, "INTEGER PRIMARY KEY AUTOINCREMENT"), "TEXT");
            return result;
        }

        /// <summary>The comma-separated literals of an EXEC: numbers, 'text', #date#, NULL, TRUE, FALSE.</summary>
        internal static List<object> ParseLiterals(string text)
        {
            List<object> values = new List<object>();
            if (text.Trim().Length == 0)
                return values;
            int position = 0;
            while (position < text.Length)
            {
                Match match = Literal.Match(text, position);
                string literal = match.Groups[1].Value;
                double number;
                if (literal.StartsWith("'") && literal.Length > 1 && literal.EndsWith("'"))
                    values.Add(literal.Substring(1, literal.Length - 2).Replace("''", "'"));
                else if (literal.StartsWith("#") && literal.Length > 1 && literal.EndsWith("#"))
                    values.Add(DateText(ParseDate(literal.Substring(1, literal.Length - 2))));
                else if (literal.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                    values.Add(DBNull.Value);
                else if (literal.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || literal.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
                    values.Add(literal.Equals("TRUE", StringComparison.OrdinalIgnoreCase) ? 1L : 0L);
                else if (double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    values.Add(number == Math.Floor(number) && !literal.Contains(".") ? (object)(long)number : number);
                else
                    throw new OleDbException("Syntax error in the arguments of EXECUTE: " + text, null);
                if (match.Groups[2].Value.Length == 0)
                    break;
                position = match.Index + match.Length;
            }
            return values;
        }

        /// <summary>Reads all rows into the table, typed as Access gives them: whole numbers as Int32 where
        /// they fit, DATETIME columns as DateTime, BIT columns as Boolean, real numbers as Double.</summary>
        internal static void Load(SqliteDataReader reader, DataTable table)
        {
            DataTable schema = reader.GetSchemaTable();
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            for (int i = 0; i < reader.FieldCount; i++)
            {
                DataRow column = schema.Rows[i];
                // Columns with no declared type, such as Count(*) or MAX(x)+1, take their type
                // from the values read in this stub, so one holding only nulls becomes Object,
                // unlike Access, where each result column has the type the engine gives it
                // whatever the rows hold.
                string declared = Convert.ToBoolean(column["IsExpression"]) ? "" : Convert.ToString(column["DataTypeName"]).ToUpperInvariant();
                Type type = ColumnType(declared, rows, i);
                table.Columns.Add(reader.GetName(i), type);
                foreach (object[] values in rows)
                {
                    if (values[i] != DBNull.Value && type != typeof(object))
                        values[i] = type == typeof(DateTime) ? ParseDate(Convert.ToString(values[i], CultureInfo.InvariantCulture))
                            : type == typeof(bool) ? Convert.ToInt64(values[i]) != 0
                            : Convert.ChangeType(values[i], type, CultureInfo.InvariantCulture);
                }
            }
            table.BeginLoadData();
            foreach (object[] values in rows)
                table.LoadDataRow(values, true);
            table.EndLoadData();
        }

        private static Type ColumnType(string declared, List<object[]> rows, int index)
        {
            if (declared.Contains("DATE") || declared.Contains("TIME"))
                return typeof(DateTime);
            if (declared.Contains("BIT") || declared.Contains("BOOL") || declared.Contains("YESNO"))
                return typeof(bool);
            if (declared.Contains("CHAR") || declared.Contains("TEXT") || declared.Contains("MEMO"))
                return typeof(string);
            if (declared.Contains("DOUBLE") || declared.Contains("SINGLE") || declared.Contains("REAL") || declared.Contains("FLOAT"))
                return typeof(double);
            bool whole = declared.Contains("INT") || declared.Contains("LONG") || declared.Contains("SHORT") || declared.Contains("BYTE");
            Type found = null;
            foreach (object[] values in rows)
            {
                object value = values[index];
                Type type = value is long ? (Convert.ToInt64(value) >= int.MinValue && Convert.ToInt64(value) <= int.MaxValue ? typeof(int) : typeof(long))
                    : value == DBNull.Value ? null : value.GetType();
                if (type == null || type == found)
                    continue;
                if (found == null || (found == typeof(int) && type == typeof(long)))
                    found = type;
                else if ((found == typeof(int) || found == typeof(long)) && type == typeof(double) || found == typeof(double) && (type == typeof(int) || type == typeof(long)))
                    found = typeof(double);
                else if (!(found == typeof(long) && type == typeof(int)))
                    return typeof(object);
            }
            return found ?? (whole ? typeof(int) : typeof(object));
        }
    }
}
