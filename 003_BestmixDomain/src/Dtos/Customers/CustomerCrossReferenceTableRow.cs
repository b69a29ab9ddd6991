/*
 * A row linking one customer to a cross-reference table under a relation code. Each setter returns
 * early when the value is unchanged, so change notifications fire only on real changes.
 * CrossReferenceTable is not stored. It is looked up from CrossReferenceTableId through
 * GetListObject on every read, and JsonIgnore keeps it out of JSON.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Customers
{
    public class CustomerCrossReferenceTableRow : OverwritableObjectWithListObjects
    {
        private int _crossReferenceTableId;
        private int _customerId;
        private string _relationCode;

        public int CrossReferenceTableId
        {
            get => _crossReferenceTableId;
            set
            {
                if (_crossReferenceTableId == value) return;
                _crossReferenceTableId = value;
                // CrossReferenceTable is computed from this id, so it must be notified together
                // with the id or bound views would keep showing the old table.
                NotifyOfPropertyChange("CrossReferenceTable");
                NotifyOfPropertyChange("CrossReferenceTableId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable CrossReferenceTable => GetListObject<ListCrossReferenceTable>(CrossReferenceTableId);
        
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value) return;
                _customerId = value;
                NotifyOfPropertyChange("CustomerId");
            }
        }

        public string RelationCode
        {
            get => _relationCode;
            set
            {
                // The static string.Equals treats two nulls as equal, so setting null over null
                // raises nothing.
                if (string.Equals(_relationCode, value)) return;
                _relationCode = value;
                NotifyOfPropertyChange("RelationCode");
            }
        }
    }
}
