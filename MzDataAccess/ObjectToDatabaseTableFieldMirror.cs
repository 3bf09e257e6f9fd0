/*
 * Holds one property's name, current value and declared type.
 */
using System;

namespace MzDataAccess
{
    public class ObjectToDatabaseTableFieldMirror
    {
        public string FieldName { get; set; }

        public object FieldValue { get; set; }

        public Type CType { get; set; }
    }
}
