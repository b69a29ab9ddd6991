/*
 * Represents one report definition chosen for a selection list, keyed by the report definition id,
 * with a sort sequence and a default flag. A typed collection of such values is defined alongside
 * it. The id is the only key field, and ReportDefinition, EntityId and DomainKey are all computed
 * from it, so its setter announces each of them. ToString shows the looked-up report definition's
 * display value. The collection class only adds constructors, one of which fills it from a
 * sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    [UsedImplicitly]
    public class ReportDefinitionSelectionValue : BlobValue, IHasSequence
    {
        [UsedImplicitly]
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ReportDefinitionId);

        private int _reportDefinitionId;
        [UsedImplicitly]
        [DomainKeyField(1)]
        [ProtectedField]
        [RequiredField]
        [JsonProperty("Id")]
        [DatabaseField]
        [FieldToken("Field_ReportDefinition")]
        public int ReportDefinitionId
        {
            get { return _reportDefinitionId; }
            set
            {
                if (_reportDefinitionId == value) return;
                _reportDefinitionId = value;
                // Every value derived from the id, including EntityId, is announced along with the
                // id itself.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ReportDefinition");
                NotifyOfPropertyChange("EntityId");
                NotifyOfPropertyChange("ReportDefinitionId");
            }
        }

        [UsedImplicitly]
        [JsonIgnore]
        public ListReportDefinition ReportDefinition
        {
            get { return GetListObject<ListReportDefinition>(ReportDefinitionId, true); }
        }

        /// <summary>
        /// Sequence is plain stored data here; this class does not keep sequences unique or
        /// ordered.
        /// </summary>
        private int _sequence;
        [JsonProperty("Seq")]
        [DatabaseField]
        public int Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence == value) return;
                _sequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        /// <summary>
        /// Nothing in this class stops several values in one collection from having Default set.
        /// </summary>
        private bool _default;
        [JsonProperty("Default")]
        [DatabaseField]
        public bool Default
        {
            get { return _default; }
            set
            {
                if (_default == value) return;
                _default = value;
                NotifyOfPropertyChange("Default");
            }
        }

        [JsonIgnore]
        public int EntityId => ReportDefinitionId;

        public override string ToString()
        {
            // The cast exposes DisplayValue; if the lookup yields null, reading DisplayValue
            // throws a NullReferenceException.
            var listObject = (ListObject)ReportDefinition;
            return listObject.DisplayValue;
        }
    }

    [UsedImplicitly]
    public class ReportDefinitionSelectionValueCollection : BlobValueCollection<ReportDefinitionSelectionValue>
    {
        public ReportDefinitionSelectionValueCollection() {}

        public ReportDefinitionSelectionValueCollection(IEnumerable<ReportDefinitionSelectionValue> content)
        {
            // Fills the new collection from content in its enumeration order.
            AddRange(content);
        }
    }
}
