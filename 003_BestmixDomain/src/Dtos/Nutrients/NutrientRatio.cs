/*
 * Stores one nutrient ratio as a blob value. The numerator and denominator ids together form the
 * domain key, and an optional multiplication factor goes with them. Each setter returns early when
 * the value is unchanged and otherwise raises change notifications. The id setters also notify
 * DomainKey and the matching nutrient property, because both are derived from that id.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Nutrients {
    public class NutrientRatio : BlobValue {
        /// <summary>
        /// Recomputed on every read from both ids, in the order given by their DomainKeyField
        /// numbers, and not serialized.
        /// </summary>
        [JsonIgnore] public override string DomainKey => OverwritableObject.CreateDomainKey(NumeratorNutrientId, DenominatorNutrientId);

        private int? _numeratorNutrientId;
        [DomainKeyField(1)]
        [ProtectedField]
        [ParticipatesInHasChanges]
        public int? NumeratorNutrientId {
            get => _numeratorNutrientId;
            set {
                // Lifted int? equality treats null and any number as different, so switching
                // between null and a set id still notifies.
                if(_numeratorNutrientId == value) return;

                _numeratorNutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NumeratorNutrient));
                NotifyOfPropertyChange(nameof(NumeratorNutrientId));
            }
        }

        private int? _denominatorNutrientId;

        [DomainKeyField(2)]
        [ProtectedField]
        [ParticipatesInHasChanges]
        public int? DenominatorNutrientId {
            get => _denominatorNutrientId;
            set {
                if(_denominatorNutrientId == value) return;

                _denominatorNutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DenominatorNutrient));
                NotifyOfPropertyChange(nameof(DenominatorNutrientId));
            }
        }

        private double? _multiplicationFactor;
        [FieldToken("Field_Factor")]
        [ParticipatesInHasChanges]
        public double? MultiplicationFactor {
            get => _multiplicationFactor;

            set {
                if(_multiplicationFactor == value) return;

                _multiplicationFactor = value;
                NotifyOfPropertyChange(nameof(MultiplicationFactor));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_Numerator")]
        public ListNutrient NumeratorNutrient => GetListObject<ListNutrient>(_numeratorNutrientId, true);

        [JsonIgnore]
        [FieldToken("Field_Denominator")]
        public ListNutrient DenominatorNutrient => GetListObject<ListNutrient>(_denominatorNutrientId, true);

    }
}
