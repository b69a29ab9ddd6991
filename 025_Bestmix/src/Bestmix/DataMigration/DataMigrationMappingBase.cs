/*
 * Turns database field values into strings: DBNull becomes null, a double is formatted with commas
 * replaced by dots, and any other value is cast to string.
 */
using System;

namespace Bestmix.DataMigration
{
    public abstract class DataMigrationMappingBase
    {
        protected static string GetString(object value)
        {
            if (value == DBNull.Value)
            {
                return null;
            }

            if (value is double)
            {
                return Convert.ToString(value).Replace(",", ".");
            }
            else
            {
                return (string)value;
            }
        }
    }
}
