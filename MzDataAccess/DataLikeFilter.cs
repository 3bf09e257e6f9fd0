/*
 * Builds a LIKE condition for one column. The column name goes in as given and the pattern as a
 * quoted literal, so Title with D% gives Title LIKE 'D%'.
 */
namespace MzDataAccess
{
    public class DataLikeFilter
    {
        public DataLikeFilter(
            string fieldName,
            string pattern)
        {
            FieldName = fieldName;
            Pattern = pattern;
        }

        public string GetSqlStatement()
        {
            return FieldName + " LIKE " + DataHelper.ValueToSqlStringConvertion(Pattern);
        }

        private readonly string FieldName;
        private readonly string Pattern;
    }
}
