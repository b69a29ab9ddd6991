/*
 * Holds a field name and its Type; only the constructor sets them, and other classes can read them
 * but not change them.
 */
using System;
namespace Norrorel.Framework.DynamicQueries
{
    public class NorrorelDynamicQueryField
    {
        public string FieldName { get; private set; }
        public Type FieldType { get; private set; }
        public NorrorelDynamicQueryField(string fieldName, Type fieldType)
        {
            FieldType = fieldType;
            FieldName = fieldName;
        }
    }
}
