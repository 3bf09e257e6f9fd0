/*
 * Copies an object's public instance properties into a table description. The table name is the
 * schema, a dot and the object's runtime class name. Each property becomes a field with its name,
 * its value at construction and its type, so a Book in schema Library gives Library.Book with Id,
 * Title, Pages, Lent and Shelf.
 */
using System.Collections.Generic;
using System.Reflection;

namespace MzDataAccess
{
    public class ObjectToDatabaseTableMirror
    {
        public ObjectToDatabaseTableMirror(
            object dataObject,
            string schemaName)
        {
            TableName = schemaName + "." + dataObject.GetType().Name;
            foreach (PropertyInfo property in dataObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                TableFieldList.Add(new ObjectToDatabaseTableFieldMirror
                {
                    FieldName = property.Name,
                    FieldValue = property.GetValue(dataObject),
                    CType = property.PropertyType
                });
            }
        }

        public string TableName { get; }

        public List<ObjectToDatabaseTableFieldMirror> TableFieldList { get; } = new List<ObjectToDatabaseTableFieldMirror>();
    }
}
