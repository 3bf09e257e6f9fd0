/*
 * Builds one ORDER BY term from a column name, ascending unless descending is set. For example,
 * Pages with true gives "Pages DESC".
 */
namespace MzDataAccess
{
    public class DataOrderByFilter
    {
        public DataOrderByFilter(
            string fieldName,
            bool descending = false)
        {
            FieldName = fieldName;
            Descending = descending;
        }

        public string GetSqlStatement()
        {
            return Descending ? FieldName + " DESC" : FieldName;
        }

        private readonly string FieldName;
        private readonly bool Descending;
    }
}
