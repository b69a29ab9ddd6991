/*
 * Represents one row of a table parameter, keyed by its Index, with its cells stored under the
 * JSON name "Input". HasValues tells whether any cell carries content.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class TableParameterRow : BlobValue
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Index);

        public TableParameterRow()
        {
        }

        public TableParameterRow(int index)
        {
            Index = index;
        }

        private int _index;
        [DomainKeyField(1)]
        [ProtectedField]
        [JsonProperty("Idx")]
        [RequiredField]
        [DatabaseField]
        public int Index
        {
            get => _index;
            set
            {
                if (_index == value) return;
                _index = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Index);
            }
        }

        /// <summary>
        /// Starts as an empty collection, so HasValues can be read on a new row.
        /// </summary>
        private TableParameterCellValueCollection _parameterValues = new TableParameterCellValueCollection();
        [DatabaseField]
        [JsonProperty("Input")]
        public TableParameterCellValueCollection ParameterValues
        {
            get => _parameterValues;
            set
            {
                if (Equals(_parameterValues, value)) return;
                _parameterValues = value;
                NotifyOfPropertyChange(() => HasValues);
                NotifyOfPropertyChange(() => ParameterValues);
            }
        }

        /// <summary>
        /// A cell counts only if its stored string is non-empty and not the literal "false". A row
        /// whose cells read "" and "false", or a row with no cells, yields false.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => ParameterValues.Any(x => !string.IsNullOrEmpty(x.PersistedValue) && x.PersistedValue != "false");
    }
}
