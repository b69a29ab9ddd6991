/*
 * Reads one parameter value row and reduces its stored value to a single string. The raw value at
 * ordinal 2 and the list value at ordinal 5 are both collected first, and only then does
 * ReadParameterValue choose between them.
 */
using System;
using System.Data;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3ParameterValues : IDataMigrationMappingMaster
    {
        public long Id { get; set; }
        public string ParameterCode { get; set; }
        public string Value { get; set; }
        public string LanguageCode { get; set; }
        public string MultilingualValue { get; set; }

        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            ParameterCode = SqlDataReaderHelper.GetCode(reader, 1);
            object rawValue = SqlDataReaderHelper.GetValueWithNullCheck(reader, 2);
            LanguageCode = SqlDataReaderHelper.GetCode(reader, 3);
            MultilingualValue = SqlDataReaderHelper.GetStringWithNullCheck(reader, 4);
            var listValue = SqlDataReaderHelper.GetStringWithNullCheck(reader, 5);
            Value = ReadParameterValue(rawValue, listValue);
        }

        /// <summary>
        /// A list value wins over the raw value; otherwise a null raw value gives null and anything
        /// else becomes text. Example: list "A" with raw 2.5 gives "A", while no list value with
        /// raw 2.5 gives "2.5", or "2,5" under a decimal-comma culture, since double.ToString uses
        /// the current culture.
        /// </summary>
        private static string ReadParameterValue(object parameterValue, string listValue)
        {
            if (listValue != null) { return listValue; }
            if (parameterValue == null) { return null; }
            if (parameterValue is double) { return ((double)parameterValue).ToString(); }
            return parameterValue.ToString();
        }
    }
}
