/*
 * Records whether one report-definition type property is selected, keyed by the property's name. A
 * matching collection type is defined alongside it, and its WithoutEmpty keeps only the selected
 * entries. Only the name is stored and serialized. ReportDefinitionTypeProperty converts that name
 * to a BestmixReportDefinitionType on each read, and ToString shows that object's display value.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    [UsedImplicitly]
    public class ReportDefinitionTypeValue : BlobValue
    {
        [UsedImplicitly]
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(ReportDefinitionTypePropertyName);

        private string _reportDefinitionTypePropertyName;
        [DomainKeyField(1)]
        [UsedImplicitly]
        [RequiredField]
        [JsonProperty("PropName")]
        [DatabaseField]
        [EnumNameField("ReportDefinitionTypeProperty")]
        public string ReportDefinitionTypePropertyName
        {
            get { return _reportDefinitionTypePropertyName; }
            set
            {
                if (string.Equals(_reportDefinitionTypePropertyName, value)) return;
                _reportDefinitionTypePropertyName = value;
                // DomainKey and ReportDefinitionTypeProperty both read the name, so each is
                // announced when it changes.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ReportDefinitionTypeProperty");
                NotifyOfPropertyChange("ReportDefinitionTypePropertyName");
            }
        }

        [UsedImplicitly]
        [JsonIgnore]
        public BestmixReportDefinitionType ReportDefinitionTypeProperty
        {
            // Read-only, so the type can be changed only by setting the name.
            get => BestmixReportDefinitionType.GetByName(ReportDefinitionTypePropertyName);
        }

        private bool _selected;
        [JsonProperty("S")]
        [DatabaseField]
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value) return;
                _selected = value;
                NotifyOfPropertyChange("Selected");
            }
        }

        public override string ToString()
        {
            // If GetByName yields null for the current name, this throws instead of returning
            // text.
            return ReportDefinitionTypeProperty.DisplayValue;
        }
    }

    [UsedImplicitly]
    public class ReportDefinitionTypeValueCollection : BlobValueCollection<ReportDefinitionTypeValue>
    {
        public ReportDefinitionTypeValueCollection() {}

        public ReportDefinitionTypeValueCollection(IEnumerable<ReportDefinitionTypeValue> content)
        {
            AddRange(content);
        }

        public override BlobValueCollection<ReportDefinitionTypeValue> WithoutEmpty()
        {
            // Here empty means not selected. From A (selected), B (not selected) and C (selected),
            // the result holds A and C in that order, as a new collection that leaves this one
            // unchanged.
            return new ReportDefinitionTypeValueCollection(this.Where(x => x.Selected));
        }
    }
}
