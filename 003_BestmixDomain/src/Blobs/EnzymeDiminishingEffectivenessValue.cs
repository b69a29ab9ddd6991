/*
 * Holds, for one nutrient, NSP protease values on ingredient and on composition. Both are stored
 * as fractions, with percent views that multiply or divide by 100. NutrientId is the only key
 * field and also selects the nutrient's display formatter, together with UnitSystemId. Each setter
 * skips unchanged values and notifies the properties derived from it.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class EnzymeDiminishingEffectivenessValue : BlobValue
    {
        #region FIELDS

        /// <summary>
        /// Sole domain key field. It also feeds Nutrient and NutrientDisplayFormatter.
        /// </summary>
        private int _nutrientId;
        private double? _nspProteaseOnIngredient;
        private double? _nspProteaseOnComposition;
        /// <summary>
        /// Not marked as a database or JSON field, unlike the other fields. It only selects the
        /// unit system used for formatting.
        /// </summary>
        private int _unitSystemId;

        #endregion

        #region PROPERTIES
        [DomainKeyField(1), JsonProperty("NutId"), DatabaseField]
        public int NutrientId
        {
            get { return _nutrientId; }
            set
            {
                if (_nutrientId == value)
                    return;

                _nutrientId = value;

                // Nutrient, DomainKey and NutrientDisplayFormatter are all computed from
                // NutrientId, so each is refreshed on a change.
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get { return GetListObject<ListNutrient>(NutrientId); }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(NutrientId); }
        }

        [JsonProperty("NSPProteaseOnIng"), DatabaseField]
        public double? NspProteaseOnIngredient
        {
            get { return _nspProteaseOnIngredient; }
            set
            {
                if (Nullable.Equals(_nspProteaseOnIngredient, value))
                    return;

                _nspProteaseOnIngredient = value;

                // The percent view is derived from this fraction, so it is notified as well.
                NotifyOfPropertyChange(() => NspProteaseOnIngredientPercent);
                NotifyOfPropertyChange(() => NspProteaseOnIngredient);
            }
        }


        [JsonProperty("NSPProteaseOnComp"), DatabaseField]
        public double? NspProteaseOnComposition
        {
            get { return _nspProteaseOnComposition; }
            set
            {
                if (Nullable.Equals(_nspProteaseOnComposition, value))
                    return;

                _nspProteaseOnComposition = value;

                NotifyOfPropertyChange(() => NspProteaseOnCompositionPercent);
                NotifyOfPropertyChange(() => NspProteaseOnComposition);
            }
        }

        [JsonIgnore]
        public double? NspProteaseOnIngredientPercent
        {
            // Lifted multiplication: null stays null, and a stored 0.25 reads as 25.
            get { return NspProteaseOnIngredient * 100d; }
            set
            {
                // Compares in percent terms against the current derived value, so writing back the
                // value just read does nothing.
                if (Nullable.Equals(NspProteaseOnIngredientPercent, value))
                    return;

                // Converts back to a fraction and stores it through the raw setter, which raises
                // its own notifications. For example, 25 becomes 0.25, and null stays null.
                NspProteaseOnIngredient = value / 100d;

                NotifyOfPropertyChange(() => NspProteaseOnIngredientPercent);
            }
        }

        [JsonIgnore]
        public double? NspProteaseOnCompositionPercent
        {
            // Same rule as the ingredient view: null stays null, and a fraction of 0.1 reads as
            // 10.
            get { return NspProteaseOnComposition * 100d; }
            set
            {
                if (Nullable.Equals(NspProteaseOnCompositionPercent, value))
                    return;

                // For example, 10 is stored as 0.1 through the composition setter.
                NspProteaseOnComposition = value / 100d;

                NotifyOfPropertyChange(() => NspProteaseOnCompositionPercent);
            }
        }

        public int UnitSystemId
        {
            get { return _unitSystemId; }
            set
            {
                if (_unitSystemId == value)
                    return;

                _unitSystemId = value;

                // The formatter depends on the unit system, so it is refreshed along with this id.
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter
        {
            // Looked up on each read: the unit system list object for UnitSystemId supplies the
            // formatter for the current NutrientId.
            get { return GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId); }
        }
        #endregion
    }
}
