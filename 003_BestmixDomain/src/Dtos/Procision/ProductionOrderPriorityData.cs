/*
 * Holds one priority cell: a loosely typed value, a read-only flag, and its data type stored by
 * name.
 */
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderPriorityData
    {
        public object Value { get; set; }
        public bool IsReadOnly { get; set; }
        public string DataTypeName { get; set; }

        /// <summary>
        /// Looked up from DataTypeName on each read and left out of serialization, so only the name
        /// is stored.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType { get => NorrorelDataType.GetByName(DataTypeName); }

        public int NumberOfDecimals { get; set; }
    }
}
