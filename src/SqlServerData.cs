/*
 * Performs create, read, update, soft-delete and delete of objects of type T against SQL Server by
 * building SQL text from each object's mirrored field list. Each method opens its own connection
 * using the connection string and schema name held by the shared SqlServerDatabaseContext, so Init
 * on that database must have succeeded first. Create, Update, Get, List and GetRecordCount take
 * the table and columns from an ObjectToDatabaseTableMirror over a T instance, while MarkDeleted,
 * MarkUndeleted and Delete form the table name as schema, dot, type name. Update, Get, List and by
 * default GetRecordCount ignore rows whose Deleted column holds the database string for true. Rows
 * read back are copied into new T instances by SqlServerDataToTTypeData.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using MzDataAccess;

namespace MzDataAccessSqlServer
{
    /// <summary>
    /// T needs a parameterless constructor because Get, List and GetRecordCount build a blank T to
    /// read its field layout, and List builds one per row.
    /// </summary>
    public class SqlServerData<T> :
        Data<T>
        where T : class, new()
    {
        /// <summary>
        /// Inserts every mirrored field except Id, so the database assigns Id, and returns the new
        /// Id through the OUTPUT clause; fields Id, Name, Age give the column list (Name,Age) and
        /// the converted values in the same order.
        /// </summary>
        public override int Create(
           T dataObject)
        {
            // A null object has nothing to mirror, so -1 is returned before any connection is
            // opened.
            if (dataObject == null)
            {
                return -1;
            }

            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                ObjectToDatabaseTableMirror objectToDatabaseTableMirror = new ObjectToDatabaseTableMirror(
                    dataObject, SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName());

                // With no mirrored fields there is no column list to insert, so -1 signals
                // failure.
                if (objectToDatabaseTableMirror.TableFieldList.Count == 0)
                {
                    return -1;
                }

                // Write field and values.
                string fieldString = "(";
                string valueString = "(";
                // The last non-Id field marks where commas stop and the closing parentheses go;
                // the match on "Id" here is case-sensitive.
                ObjectToDatabaseTableFieldMirror lastField = objectToDatabaseTableMirror.TableFieldList.LastOrDefault(
                    field => field.FieldName != "Id");
                foreach (ObjectToDatabaseTableFieldMirror field in objectToDatabaseTableMirror.TableFieldList)
                {
                    if (field.FieldName == "Id")
                    {
                        continue;
                    }

                    fieldString += field.FieldName;

                    // Null values become the SQL literal NULL; all others are rendered as SQL text
                    // by DataHelper.
                    if (field.FieldValue == null)
                    {
                        valueString += "NULL";
                    }
                    else
                    {
                        valueString += DataHelper.ValueToSqlStringConvertion(field.FieldValue);
                    }

                    // Compared by reference against the chosen last field, so only that entry
                    // closes both lists.
                    if (field != lastField)
                    {
                        fieldString += ",";
                        valueString += ",";
                    }
                    else
                    {
                        fieldString += ")";
                        valueString += ")";
                    }
                }

                SqlCommand command = connection.CreateCommand();
                string strCommand = "INSERT INTO " + objectToDatabaseTableMirror.TableName +
                    " " + fieldString + " OUTPUT Inserted.Id VALUES " + valueString;
                command.CommandText = strCommand;

                // ExecuteScalar returns the single Inserted.Id value; Convert.ToInt32 turns a null
                // result into 0.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        // Mark the object as deleted.
        public override int MarkDeleted(
           int id)
        {
            // Negative ids are rejected with -1 without touching the database.
            if (id < 0)
            {
                return -1;
            }

            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                // The table name comes from the schema and the type name rather than the mirror,
                // so the table must be named exactly after T.
                string tableName = SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName() + "." + typeof(T).Name;
                SqlCommand command = connection.CreateCommand();
                // The Deleted value is the database string for true wrapped in quotes, the same
                // form the other queries compare against.
                string deletedValue = "'" + DataHelper.BoolTypeToDatabaseString(true) + "'";
                // OUTPUT Inserted.Id returns the updated row's id; when no row has that id,
                // ExecuteScalar gives null and the method returns 0.
                string strCommand = "UPDATE " + tableName + " SET Deleted=" + deletedValue + " OUTPUT Inserted.Id WHERE ID=" + id.ToString();
                command.CommandText = strCommand;

                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Reverses MarkDeleted by writing the database string for false into Deleted, with the
        /// same id check and return values.
        /// </summary>
        public override int MarkUndeleted(
            int id)
        {
            if (id < 0)
            {
                return -1;
            }

            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                string tableName = SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName() + "." + typeof(T).Name;
                SqlCommand command = connection.CreateCommand();
                string deletedValue = "'" + DataHelper.BoolTypeToDatabaseString(false) + "'";
                string strCommand = "UPDATE " + tableName + " SET Deleted = " + deletedValue + " OUTPUT Inserted.Id WHERE ID=" + id.ToString();
                command.CommandText = strCommand;

                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        // Delete the object.
        public override int Delete(
           int id)
        {
            // Removes the row outright, unlike MarkDeleted; the id comes back through OUTPUT
            // Deleted.Id, or 0 when nothing matched.
            if (id < 0)
            {
                return -1;
            }

            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                string tableName = SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName() + "." + typeof(T).Name;
                SqlCommand command = connection.CreateCommand();
                string strCommand = "DELETE FROM " + tableName + " OUTPUT Deleted.Id WHERE ID=" + id.ToString();
                command.CommandText = strCommand;

                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        // Update the object.
        public override int Update(
           int id,
           T dataObject)
        {
            // A null object or negative id returns -1 before any connection is opened.
            if (dataObject == null || id < 0)
            {
                return -1;
            }

            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                ObjectToDatabaseTableMirror objectToDatabaseTableMirror = new ObjectToDatabaseTableMirror(
                    dataObject, SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName());

                if (objectToDatabaseTableMirror.TableFieldList.Count == 0)
                {
                    return -1;
                }

                string fieldString = string.Empty;
                // The Id test here uses ToUpper, so a field named ID, Id or id is left out of the
                // SET list and never overwritten.
                ObjectToDatabaseTableFieldMirror lastField = objectToDatabaseTableMirror.TableFieldList.LastOrDefault(
                    field => field.FieldName.ToUpper() != "ID");
                foreach (ObjectToDatabaseTableFieldMirror field in objectToDatabaseTableMirror.TableFieldList)
                {
                    if (field.FieldName.ToUpper() == "ID" )
                    {
                        continue;
                    }
                    // Builds comma-separated pairs; fields Id, Name, Age give "Name = <value>,Age
                    // = <value>", with NULL for null values.
                    if (field.FieldValue == null)
                    {
                        fieldString += field.FieldName + " = NULL";
                    }
                    else
                    {
                        fieldString += field.FieldName + " = " +
                            DataHelper.ValueToSqlStringConvertion(field.FieldValue);
                    }
                    if (field != lastField)
                    {
                        fieldString += ",";
                    }
                }

                SqlCommand command = connection.CreateCommand();
                string deletedValue = "'" + DataHelper.BoolTypeToDatabaseString(false) + "'";
                // Only rows not marked deleted are updated, so updating a soft-deleted id matches
                // nothing and returns 0.
                string strCommand = "UPDATE " + objectToDatabaseTableMirror.TableName + " SET " + fieldString +
                     " OUTPUT Inserted.Id WHERE Deleted=" + deletedValue + " AND ID=" + id.ToString();
                command.CommandText = strCommand;

                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Reads the non-deleted row with this id into a new T; when no row matches, the blank T
        /// built for the mirror is returned with its default property values rather than null.
        /// </summary>
        public override T Get(
            int id)
        {
            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                T dataObject = new T();
                ObjectToDatabaseTableMirror objectToDatabaseTableMirror = new ObjectToDatabaseTableMirror(
                    dataObject, SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName());

                if (objectToDatabaseTableMirror.TableFieldList.Count == 0)
                {
                    // Null is returned only when T mirrors no fields.
                    return null;
                }

                string fieldString = string.Empty;
                // Last() cannot throw here because the check above leaves at least one field.
                ObjectToDatabaseTableFieldMirror lastField = objectToDatabaseTableMirror.TableFieldList.Last();
                // Every field, Id included, goes into the select list so each mirrored property
                // can be filled.
                foreach (ObjectToDatabaseTableFieldMirror field in objectToDatabaseTableMirror.TableFieldList)
                {
                    fieldString += field.FieldName;
                    if (field != lastField)
                    {
                        fieldString += ",";
                    }
                }

                SqlCommand command = connection.CreateCommand();
                string deletedValue = "'" + DataHelper.BoolTypeToDatabaseString(false) + "'";
                string strCommand = "SELECT " + fieldString + " FROM " +
                    objectToDatabaseTableMirror.TableName + " WHERE Deleted=" + deletedValue + " AND ID=" + id.ToString();
                command.CommandText = strCommand;

                SqlDataReader reader = command.ExecuteReader();
                // If several rows share the id, each overwrites the same object and the last row
                // read wins.
                while (reader.Read())
                {
                    SqlServerDataToTTypeData(reader, objectToDatabaseTableMirror.TableFieldList, ref dataObject);
                }
                reader.Close();

                return dataObject;
            }
        }

        /// <summary>
        /// Returns non-deleted rows, optionally narrowed by where and like filters, ordered, and
        /// paged by initialRecord and numRecords; -1 in a paging argument leaves that bound unset,
        /// and both at -1 turns paging off.
        /// </summary>
        public override List<T> List(
            DataWhereFilter whereFilter = null,
            DataLikeFilter likeFilter = null,
            DataOrderByFilter orderByFilter = null,
            int initialRecord = -1, int numRecords = -1)
        {
            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                List<T> result = new List<T>();

                T dataObject = new T();
                ObjectToDatabaseTableMirror objectToDatabaseTableMirror = new ObjectToDatabaseTableMirror(
                    dataObject, SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName());

                if (objectToDatabaseTableMirror.TableFieldList.Count == 0)
                {
                    // An empty list, not null, is returned when T mirrors no fields.
                    return result;
                }

                string fieldString = string.Empty;
                ObjectToDatabaseTableFieldMirror lastField = objectToDatabaseTableMirror.TableFieldList.Last();
                foreach (ObjectToDatabaseTableFieldMirror field in objectToDatabaseTableMirror.TableFieldList)
                {
                    fieldString += field.FieldName;
                    if (field != lastField)
                    {
                        fieldString += ",";
                    }
                }

                // Each filter's SQL is appended as an extra AND group after the Deleted test, so
                // filters narrow the non-deleted rows rather than replace that test.
                string whereSql = string.Empty;
                if (whereFilter != null)
                {
                    whereSql = " AND (" + whereFilter.GetSqlStatement() + ")";
                }
                string likeSql = string.Empty;
                if (likeFilter != null)
                {
                    likeSql = " AND (" + likeFilter.GetSqlStatement() + ")";
                }
                string orderSql = string.Empty;
                if (orderByFilter != null)
                {
                    // When paging, the ordering goes into ROW_NUMBER's OVER clause because the
                    // rows are numbered inside an inner query that the outer query then cuts;
                    // without paging, a plain ORDER BY ends the query.
                    if (initialRecord != -1 || numRecords != -1)
                    {
                        orderSql = " OVER (ORDER BY " + orderByFilter.GetSqlStatement() + ")";
                    }
                    else
                    {
                        orderSql = " ORDER BY " + orderByFilter.GetSqlStatement();
                    }
                }
                else if (initialRecord != -1 || numRecords != -1)
                {
                    // Paging without an order-by filter numbers the rows in Id order.
                    orderSql = " OVER (ORDER BY Id)";
                }

                // ROW_NUMBER is prepended as column RN, which the outer query filters on.
                if (initialRecord != -1 || numRecords != -1)
                {
                    if (fieldString != string.Empty)
                        fieldString = "ROW_NUMBER() " + orderSql + " AS RN, " + fieldString;
                    else
                        fieldString = " ROW_NUMBER() " + orderSql + " AS RN ";
                }

                string deletedValue = "'" + DataHelper.BoolTypeToDatabaseString(false) + "'";
                string strCommand = string.Empty;
                // The paged inner query has no trailing ORDER BY, since its ordering already sits
                // in the OVER clause.
                if (initialRecord != -1 || numRecords != -1)
                {
                    strCommand = "SELECT " + fieldString + " FROM " +
                    objectToDatabaseTableMirror.TableName + " WHERE Deleted=" + deletedValue +
                    whereSql + likeSql;
                }
                else
                {
                    strCommand = "SELECT " + fieldString + " FROM " +
                    objectToDatabaseTableMirror.TableName + " WHERE Deleted=" + deletedValue +
                    whereSql + likeSql + orderSql;
                }
                if (initialRecord != -1 || numRecords != -1)
                {
                    // Wraps the numbered query so RN can be filtered; initialRecord 10 and
                    // numRecords 5 give RN > 10 AND RN <= 15, rows 11 to 15.
                    strCommand = "SELECT * FROM (" + strCommand + ") T WHERE ";
                    // An unset start (-1) becomes 0, so numRecords 5 alone gives RN > 0 AND RN <=
                    // 5, the first five rows.
                    initialRecord = Math.Max(initialRecord, 0);
                    if (initialRecord != -1)
                    {
                        strCommand += "RN > " + initialRecord.ToString();
                    }
                    // With numRecords at -1 only the lower bound applies, returning every row
                    // after initialRecord.
                    if (numRecords != -1)
                    {
                        strCommand += " AND RN <= " + (initialRecord + numRecords).ToString();
                    }
                }

                SqlCommand command = new SqlCommand(strCommand, connection);

                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // A fresh T per row keeps each list entry a separate object.
                    T dataObjectPerRow = new T();
                    SqlServerDataToTTypeData(reader, objectToDatabaseTableMirror.TableFieldList, ref dataObjectPerRow);
                    if (dataObjectPerRow != null)
                    {
                        result.Add(dataObjectPerRow);
                    }
                }
                reader.Close();

                return result;
            }
        }

        /// <summary>
        /// Counts rows with COUNT(*), leaving out soft-deleted rows unless includeDeleted is true;
        /// -1 when T mirrors no fields.
        /// </summary>
        public override int GetRecordCount(
            bool includeDeleted = false)
        {
            using (SqlConnection connection = new SqlConnection(
                SqlServerDatabaseContext.Instance.Database.GetDatabaseConnectionString()))
            {
                connection.Open();

                T dataObject = new T();
                ObjectToDatabaseTableMirror objectToDatabaseTableMirror = new ObjectToDatabaseTableMirror(
                    dataObject, SqlServerDatabaseContext.Instance.Database.GetDatabaseSchemaName());

                if (objectToDatabaseTableMirror.TableFieldList.Count == 0)
                {
                    return -1;
                }

                SqlCommand command = connection.CreateCommand();
                string deletedValue = "'" + DataHelper.BoolTypeToDatabaseString(false) + "'";
                string strCommand = string.Empty;
                if (includeDeleted)
                {
                    strCommand = "SELECT COUNT(*) FROM " +
                                 objectToDatabaseTableMirror.TableName;
                }
                else
                {
                    strCommand = "SELECT COUNT(*) FROM " +
                                 objectToDatabaseTableMirror.TableName +
                                 " WHERE Deleted=" + deletedValue;
                }
                command.CommandText = strCommand;

                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Copies the reader's current row into dataObject by matching each mirrored field name to
        /// a column and to a property of the same name; the caller must have called Read first, and
        /// every field name must appear among the query's columns.
        /// </summary>
        public static void SqlServerDataToTTypeData(
            SqlDataReader reader,
            List<ObjectToDatabaseTableFieldMirror> fieldList,
            ref T dataObject)
        {
            foreach (var field in fieldList)
            {
                object obj = reader[field.FieldName];
                // Database NULLs are skipped, leaving the property at the value the new T gave it.
                if (DBNull.Value.Equals(obj))
                {
                    continue;
                }
                // Any field type outside the System namespace is set from the value's string form
                // through DataHelper, not assigned directly.
                if (field.CType.Namespace != "System")
                {
                    // This is considered an enum.
                    dataObject.GetType().GetProperty(field.FieldName).SetValue(
                        dataObject, DataHelper.DatabaseStringToEnumType(obj.ToString()));
                    continue;
                }
                // Booleans are stored as database strings, so they are parsed back with DataHelper
                // rather than assigned.
                if (field.CType.Name == "Boolean")
                {
                    dataObject.GetType().GetProperty(field.FieldName).SetValue(
                        dataObject, DataHelper.DatabaseStringToBoolType(obj.ToString()));
                }
                else
                {
                    // Other System types are assigned as the reader returned them, so the property
                    // type must accept that value directly.
                    dataObject.GetType().GetProperty(field.FieldName).SetValue(
                        dataObject, obj);
                }
            }
        }
    }
}
