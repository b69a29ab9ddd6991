/*
 * Holds one value in a material bin allocation, with a flag marking it read-only. The data type is
 * kept as its name so it round-trips through JSON as a string. The DataType property turns that
 * name back into a NorrorelDataType.
 */
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    [AddINotifyPropertyChangedInterface]
    public class RecipeMultiblendMaterialBinAllocationValue
    {
        /// <summary>
        /// For JSON use
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialBinAllocationValue()
        {
        }

        public RecipeMultiblendMaterialBinAllocationValue(int id, object value, NorrorelDataType norrorelDataType, bool isReadOnly = false)
        {
            Id = id;
            Value = value;
            // Only the name is stored; DataType resolves it back on read.
            DataTypeName = norrorelDataType.Name;
            IsReadOnly = isReadOnly;
        }

        public int Id { get; set; }

        public object? Value { get; set; }

        public string DataTypeName { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Resolved through GetByName on every read and left out of JSON, so DataTypeName is the
        /// single serialized source.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);
    }
}
