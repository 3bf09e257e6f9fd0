/*
 * Turns .NET values into SQL literal text, and database strings back into bool and enum values.
 * The filter classes build their conditions with it. Numbers are written in the invariant culture,
 * so the decimal point does not depend on the machine's locale.
 */
using System;
using System.Globalization;

namespace MzDataAccess
{
    public static class DataHelper
    {
        // The SQL literal of a value.
        public static string ValueToSqlStringConvertion(
            object value)
        {
            if (value is bool)
            {
                return "'" + BoolTypeToDatabaseString((bool)value) + "'";
            }
            // Enums become their number: Shelf.Science gives 1 and Kind.Admin gives 2.
            if (value is Enum)
            {
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            }
            if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint ||
                value is long || value is ulong || value is float || value is double || value is decimal)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Anything else, strings included, is quoted with each single quote doubled, so
            // O'Brien becomes 'O''Brien'.
            return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        public static string BoolTypeToDatabaseString(
            bool value)
        {
            return value ? "1" : "0";
        }

        public static bool DatabaseStringToBoolType(
            string value)
        {
            // Accepts the "1" that BoolTypeToDatabaseString writes and also "True". Anything else,
            // null included, gives false.
            return value == "1" || value == "True";
        }

        public static int DatabaseStringToEnumType(
            string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
