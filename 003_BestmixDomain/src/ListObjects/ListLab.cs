/*
 * Lab list entry keyed by its code and secured by its folder. It optionally links a cross
 * reference table, resolved from the stored id.
 */
using System;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    [Serializable]
    public sealed class ListLab : ListObjectWithCodeDescFolder<Lab>
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private int? crossReferenceTableId;
        public int? CrossReferenceTableId
        {
            get { return crossReferenceTableId; }
            set
            {
                if (Nullable.Equals(crossReferenceTableId, value)) return;
                crossReferenceTableId = value;
                // The resolved CrossReferenceTable is notified before its id, so bound views
                // reload the linked table.
                NotifyOfPropertyChange(nameof(CrossReferenceTable));
                NotifyOfPropertyChange(nameof(CrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable CrossReferenceTable => GetListObject<ListCrossReferenceTable>(CrossReferenceTableId);

    }
}
