/*
 * Records a weight for one measure, keyed by the measure id alone. UnitId, Unit and IsLiquid are
 * read through the measure list object looked up from MeasureId on every access, which is why
 * changing MeasureId raises notices for all of them.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class MeasureValue : BlobValue, IHasUnit
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(MeasureId);

        private int _measureId;
        [JsonProperty("Id")]
        [DatabaseField]
        [RequiredField]
        [DomainKeyField(1)]
        public int MeasureId
        {
            get { return _measureId; }
            set
            {
                if (_measureId == value) return;
                _measureId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Measure));
                NotifyOfPropertyChange(nameof(UnitId));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(IsLiquid));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListMeasure Measure => GetListObject<ListMeasure>(MeasureId, true);

        private double? _weight;
        [JsonProperty("W")]
        [DatabaseField]
        [RequiredField]
        public double? Weight
        {
            get { return _weight; }
            set
            {
                if (_weight.Equals(value)) return;
                _weight = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualWeight;
        /// <summary>
        /// Unlike Weight, VisualWeight carries no JSON or database attributes and plays no part in
        /// the key.
        /// </summary>
        public double? VisualWeight { get { return _visualWeight; } set { if (_visualWeight.Equals(value)) return; _visualWeight = value; NotifyOfPropertyChange(); } }

        [JsonIgnore]
        public int UnitId => Measure.UnitId;

        [JsonIgnore]
        public ListUnit Unit => Measure.Unit;

        /// <summary>
        /// True when the name of the measure's unit type equals the name of the volume unit type.
        /// The match is by name, not by instance, and the chain Measure, Unit, UnitType is walked
        /// on every read.
        /// </summary>
        [JsonIgnore]
        public bool IsLiquid => Unit.UnitType.Name == BestmixUnitType.VolumeUnit.Name;

        public MeasureValue()
        {
        }
    }
}
