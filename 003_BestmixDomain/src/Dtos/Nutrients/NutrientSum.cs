/*
 * Represents one entry of a nutrient sum: a nutrient id that alone forms the domain key, plus an
 * optional factor. Setters skip unchanged values and otherwise raise change notifications.
 * Changing the id also notifies DomainKey and Nutrient, since both are derived from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Nutrients {
    public class NutrientSum : BlobValue {
        [JsonIgnore] public override string DomainKey => OverwritableObject.CreateDomainKey(NutrientId);

        /// <summary>
        /// Unlike NutrientRatio's ids, this is a non-nullable int, so an entry whose id was never
        /// set has id 0.
        /// </summary>
        private int _nutrientId;

        [DomainKeyField(1)]
        [ProtectedField]
        public int NutrientId {
            get => _nutrientId;
            set {
                if(_nutrientId == value) return;

                _nutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        private double? _factor;

        [ParticipatesInHasChanges]
        public double? Factor {
            get => _factor;
            set {
                if(_factor == value) return;

                _factor = value;
                NotifyOfPropertyChange(nameof(Factor));
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);
    }
}
