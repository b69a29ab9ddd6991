/*
 * Holds the value of one table-type parameter: the parameter id and its rows, which are stored
 * under the JSON name "V" and as a database field. The parameter and its table layout are read
 * from the list object on demand and are not serialized.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class TableParameterValue : BlobValue
    {
        public TableParameterValue()
        {
        }

        public TableParameterValue(int parameterId)
        {
            ParameterId = parameterId;
        }

        private int _parameterId;
        [DomainKeyField(0)]
        [JsonProperty("Id")]
        public int ParameterId
        {
            get => _parameterId;
            set
            {
                // Changing the id notifies Parameter, TableData and DomainKey, since each derives
                // from it; rows already in the collection are kept as they are.
                if (_parameterId == value) return;
                _parameterId = value;
                NotifyOfPropertyChange(() => Parameter);
                NotifyOfPropertyChange(() => TableData);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ParameterId);
            }
        }

        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

        /// <summary>
        /// Reads Parameter without a null check, so the id must resolve to an existing parameter.
        /// </summary>
        [JsonIgnore]
        public ParameterTableData TableData => Parameter.TableData;

        private TableParameterRowCollection _tableParameterRowCollection = new TableParameterRowCollection();
        [DatabaseField]
        [JsonProperty("V")]
        public TableParameterRowCollection TableParameterRowCollection
        {
            get => _tableParameterRowCollection;
            set
            {
                if (Equals(_tableParameterRowCollection, value)) return;
                _tableParameterRowCollection = value;
                NotifyOfPropertyChange(() => TableParameterRowCollection);
            }
        }

        /// <summary>
        /// The key is the id as plain text; for example, 42 gives "42".
        /// </summary>
        public override string DomainKey => ParameterId.ToString();

        public override string ToString() => string.Empty;
    }
}
