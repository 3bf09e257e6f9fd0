/*
 * Builds an equality condition on one column with the value as a SQL literal. For example,
 * Shelf.Fiction gives "Shelf = 0".
 */
namespace MzDataAccess
{
    public class DataWhereFilter
    {
        public DataWhereFilter(
            string fieldName,
            object value)
        {
            FieldName = fieldName;
            Value = value;
        }

        public string GetSqlStatement()
        {
            return FieldName + " = " + DataHelper.ValueToSqlStringConvertion(Value);
        }

        private readonly string FieldName;
        private readonly object Value;
    }
}
