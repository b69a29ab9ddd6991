/*
 * UnitSystem stores the chosen units for analysis and composition as integer IDs. Each ID has a
 * read-only companion property that resolves it to a ListUnit through GetListObject on every read.
 * Every setter returns early when the value is unchanged, so notifications fire only on real
 * changes. Base unit IDs are copied in by SetBaseUnits and serve GetParameterDecimalValue as the
 * fallback unit when no stored decimals entry exists, so they should be set before that lookup
 * runs. GetFormatter hands FormatterHelper a nutrient getter that prefers the NutrientById
 * dictionary and otherwise uses the list lookup.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.DomainObjects
{
    public sealed class UnitSystem : DomainObjectWithCodeDescFolder, IUnitSystem
    {
        private int weightBaseForAnalysisUnitId;
        private int compositionUnitId;
        private int? compositionVolumeUnitId;
        private int? analysisVolumeUnitId;
        private int? densityUnitId;
        private ParameterDecimalsValueCollection parameterDecimalsValues;
        private NutrientDisplayFormatterCollection nutrientDisplayFormatters;
        /// <summary>
        /// Null or empty means nutrients are resolved through GetListObject instead, as
        /// NutrientGetter shows.
        /// </summary>
        private Dictionary<int, INutrient> nutrientById;
        /// <summary>
        /// Unlike the unit IDs above, these four base unit fields carry no persistence attributes;
        /// SetBaseUnits fills them from ApplicationSettings.
        /// </summary>
        private int baseUnitWeightId;
        private int? baseUnitVolumeId;
        private int baseUnitCurrencyId;
        private int baseUnitOtherId;

        /// <summary>
        /// Both collections start empty rather than null, but their setters accept null, which is
        /// why GetParameterDecimalValue reads ParameterDecimalsValues with a null-conditional.
        /// </summary>
        public UnitSystem()
        {
            ParameterDecimalsValues = new ParameterDecimalsValueCollection();
            NutrientDisplayFormatters = new NutrientDisplayFormatterCollection();
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [ReadOnlyForExistingEntity]
        [FieldToken("Field_AnalysisWeightUnit")]
        public int WeightBaseForAnalysisUnitId
        {
            get => weightBaseForAnalysisUnitId;
            set
            {
                // The derived WeightBaseForAnalysis has no backing field of its own, so it is
                // announced here together with the ID it is computed from; the same pairing
                // repeats for every unit ID setter below.
                if (weightBaseForAnalysisUnitId == value) { return; }
                weightBaseForAnalysisUnitId = value;
                NotifyOfPropertyChange(nameof(WeightBaseForAnalysis));
                NotifyOfPropertyChange(nameof(WeightBaseForAnalysisUnitId));
            }
        }

        /// <summary>
        /// This is not cached: each read calls GetListObject again with the current ID.
        /// </summary>
        [JsonIgnore]
        [AlwaysAvailableField]
        public ListUnit WeightBaseForAnalysis => GetListObject<ListUnit>(WeightBaseForAnalysisUnitId);

        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_CompositionWeightUnit")]
        public int CompositionUnitId
        {
            get => compositionUnitId;
            set
            {
                if (compositionUnitId == value) { return; }
                compositionUnitId = value;
                NotifyOfPropertyChange(nameof(CompositionUnit));
                NotifyOfPropertyChange(nameof(CompositionUnitId));
            }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        public ListUnit CompositionUnit => GetListObject<ListUnit>(CompositionUnitId);

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_CompositionVolumeUnit")]
        public int? CompositionVolumeUnitId
        {
            get => compositionVolumeUnitId;
            set
            {
                if (compositionVolumeUnitId == value) { return; }
                compositionVolumeUnitId = value;
                NotifyOfPropertyChange(nameof(CompositionVolumeUnit));
                NotifyOfPropertyChange(nameof(CompositionVolumeUnitId));
            }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        public ListUnit CompositionVolumeUnit => GetListObject<ListUnit>(CompositionVolumeUnitId);

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_AnalysisVolumeUnit")]
        public int? AnalysisVolumeUnitId
        {
            get => analysisVolumeUnitId;
            set
            {
                if (analysisVolumeUnitId == value) { return; }
                analysisVolumeUnitId = value;
                NotifyOfPropertyChange(nameof(AnalysisVolumeUnit));
                NotifyOfPropertyChange(nameof(AnalysisVolumeUnitId));
            }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        public ListUnit AnalysisVolumeUnit => GetListObject<ListUnit>(AnalysisVolumeUnitId);

        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_DensityUnit")]
        public int? DensityUnitId
        {
            get => densityUnitId;
            set
            {
                if (densityUnitId == value) { return; }
                densityUnitId = value;
                NotifyOfPropertyChange(nameof(DensityUnit));
                NotifyOfPropertyChange(nameof(DensityUnitId));
            }
        }

        [JsonIgnore]
        [AlwaysAvailableField]
        public ListUnit DensityUnit => GetListObject<ListUnit>(DensityUnitId);

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(122)]
        public ParameterDecimalsValueCollection ParameterDecimalsValues
        {
            get => parameterDecimalsValues;
            set
            {
                // Only replacing the whole collection notifies; edits made inside the existing
                // collection do not pass through this setter.
                if (Equals(parameterDecimalsValues, value)) { return; }
                parameterDecimalsValues = value;
                NotifyOfPropertyChange(nameof(ParameterDecimalsValues));
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(123)]
        public NutrientDisplayFormatterCollection NutrientDisplayFormatters
        {
            get => nutrientDisplayFormatters;
            set
            {
                if (Equals(nutrientDisplayFormatters, value)) { return; }
                nutrientDisplayFormatters = value;
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatters));
            }
        }

        /// <summary>
        /// Returns null for a null ID, otherwise the stored entry or a freshly built default; the
        /// default is never added to ParameterDecimalsValues, so repeated calls for an unstored
        /// parameter build a new object each time.
        /// </summary>
        public ParameterDecimalsValue GetParameterDecimalValue(int? parameterId)
        {
            if (!parameterId.HasValue)
            {
                return null;
            }

            // Entries are keyed by the parameter ID as a string, so parameterId 7 is looked up
            // with the key "7".
            var value = ParameterDecimalsValues?.GetByDomainKey($"{parameterId}");
            if (value == null)
            {
                // The parameter's UnitTypeName decides which of the base unit IDs becomes the
                // default unit.
                var parameter = GetListObject<ListParameter>(parameterId);
                int? unitId;
                switch(parameter.UnitTypeName)
                {
                    case "WeightUnit":
                        unitId = BaseUnitWeightId;
                        break;
                    case "VolumeUnit":
                        unitId = BaseUnitVolumeId;
                        break;
                    case "OtherUnit":
                        unitId = BaseUnitOtherId;
                        break;
                    case "CurrencyUnit":
                        unitId = BaseUnitCurrencyId;
                        break;
                    // Any other unit type name yields a default entry with no unit.
                    default:
                        unitId = null;
                        break;
                }
                // Defaults to 2 decimals on screen and on reports; for example, a "CurrencyUnit"
                // parameter 7 with BaseUnitCurrencyId 3 gives ParameterId 7, ParameterUnitId 3, 2
                // and 2 decimals.
                value = new ParameterDecimalsValue {ParameterId = parameterId.Value, NumberOfDecimals = 2, NumberOfDecimalsOnReport = 2, ParameterUnitId = unitId};
            }
            return value;
        }

        public Dictionary<int, INutrient> NutrientById
        {
            get => nutrientById;
            set
            {
                if (Equals(nutrientById, value)) { return; }
                nutrientById = value;
                // NutrientGetter is listed because its lambda reads this dictionary, so its
                // behaviour changes along with it.
                NotifyOfPropertyChange(nameof(NutrientGetter));
                NotifyOfPropertyChange(nameof(NutrientById));
            }
        }

        /// <summary>
        /// With a non-empty dictionary the indexer is used directly, and an ID missing from it
        /// throws KeyNotFoundException instead of falling back to GetListObject; an empty or null
        /// dictionary always takes the list path.
        /// </summary>
        private Func<int, INutrient> NutrientGetter => nutrientId =>
        {
            if (NutrientById != null && NutrientById.Any())
            {
                return NutrientById[nutrientId];
            }
            var nutrient = GetListObject<ListNutrient>(nutrientId);
            return nutrient;
        };

        /// <summary>
        /// The current unit system and the getter above are passed so the helper can resolve the
        /// nutrient whose formatter it needs.
        /// </summary>
        public NutrientDisplayFormatter GetFormatter(int? nutrientId)
        {
            return FormatterHelper.GetFormatter(this, nutrientId, NutrientGetter);
        }

        public int BaseUnitWeightId
        {
            get => baseUnitWeightId;
            set
            {
                if (baseUnitWeightId == value) { return; }
                baseUnitWeightId = value;
                NotifyOfPropertyChange(nameof(BaseUnitWeightId));
            }
        }

        public int? BaseUnitVolumeId
        {
            get => baseUnitVolumeId;
            set
            {
                if (baseUnitVolumeId == value) { return; }
                baseUnitVolumeId = value;
                NotifyOfPropertyChange(nameof(BaseUnitVolumeId));
            }
        }

        public int BaseUnitCurrencyId
        {
            get => baseUnitCurrencyId;
            set
            {
                if (baseUnitCurrencyId == value) { return; }
                baseUnitCurrencyId = value;
                NotifyOfPropertyChange(nameof(BaseUnitCurrencyId));
            }
        }

        public int BaseUnitOtherId
        {
            get => baseUnitOtherId;
            set
            {
                if (baseUnitOtherId == value) { return; }
                baseUnitOtherId = value;
                NotifyOfPropertyChange(nameof(BaseUnitOtherId));
            }
        }

        public void SetBaseUnits(ApplicationSettings applicationSettings)
        {
            // Missing weight, currency and other settings become 0 through GetValueOrDefault,
            // while a missing volume setting stays null because that property is nullable.
            BaseUnitWeightId = applicationSettings.BaseUnitWeightId.GetValueOrDefault();
            BaseUnitVolumeId = applicationSettings.BaseUnitVolumeId;
            BaseUnitCurrencyId = applicationSettings.BaseUnitCurrencyId.GetValueOrDefault();
            BaseUnitOtherId = applicationSettings.BaseUnitOtherId.GetValueOrDefault();
        }
    }
}
