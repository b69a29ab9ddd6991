/*
 * Links a dimension to one ration by its id and holds three constraint collections for that
 * pairing: basis nutrient, concentrate nutrient and general constraints. The domain key combines
 * the dimension id with the ration id, and the security key is a fixed constant. Ration, Formula
 * and DisplayValue have no backing fields and are worked out from the ration id on every read. For
 * that reason the ration id setter raises change notifications for each of them, so bound views
 * refresh with it.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class RationDimension : FormulaDimension
    {
        private int _FormulaId;
        private NutrientConstraintCollection _BasisNutrientConstraints;
        private NutrientConstraintCollection _ConcentrateNutrientConstraints;
        private GeneralConstraintCollection _GeneralConstraints;

        /// <summary>
        /// The three collections are assigned here, so a new dimension starts with empty, non-null
        /// collections that callers can add to straight away.
        /// </summary>
        public RationDimension()
        {
            InitializeFormulaDimension();
            BasisNutrientConstraints = new NutrientConstraintCollection();
            ConcentrateNutrientConstraints = new NutrientConstraintCollection();
            GeneralConstraints = new GeneralConstraintCollection();
        }

        /// <summary>
        /// Two rations that use the same dimension get two distinct keys, because the ration id is
        /// part of the key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(DimensionId, FormulaId);

        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        [ProtectedField]
        [DomainKeyField(2)]
        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Ration")]
        public override int FormulaId
        {
            get => _FormulaId;
            set
            {
                // When the id is unchanged the setter returns early, so setting the same value
                // raises no notifications.
                if (_FormulaId == value)
                {
                    return;
                }

                _FormulaId = value;
                // DomainKey, Ration, Formula and DisplayValue are all derived from this id and
                // cache nothing, so each one is notified here to keep readers from showing stale
                // values.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Ration));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }

        [DatabaseField]
        [RefMapId(18)]
        public NutrientConstraintCollection BasisNutrientConstraints
        {
            get => _BasisNutrientConstraints;
            set
            {
                // The static Equals counts two nulls as equal and otherwise defers to the
                // collection's own Equals.
                if (Equals(_BasisNutrientConstraints, value))
                {
                    return;
                }

                _BasisNutrientConstraints = value;
                NotifyOfPropertyChange(nameof(BasisNutrientConstraints));
            }
        }

        [DatabaseField]
        [RefMapId(19)]
        public NutrientConstraintCollection ConcentrateNutrientConstraints
        {
            get => _ConcentrateNutrientConstraints;
            set
            {
                if (Equals(_ConcentrateNutrientConstraints, value))
                {
                    return;
                }

                _ConcentrateNutrientConstraints = value;
                NotifyOfPropertyChange(nameof(ConcentrateNutrientConstraints));
            }
        }

        [DatabaseField]
        [RefMapId(20)]
        public GeneralConstraintCollection GeneralConstraints
        {
            get => _GeneralConstraints;
            set
            {
                if (Equals(_GeneralConstraints, value))
                {
                    return;
                }

                _GeneralConstraints = value;
                NotifyOfPropertyChange(nameof(GeneralConstraints));
            }
        }

        [JsonIgnore]
        public ListRation Ration => GetListObject<ListRation>(FormulaId, true);

        [JsonIgnore]
        public override IListFormula Formula => Ration;

        [JsonIgnore]
        public override string DisplayValue
            => $"{Dimension.Code} - {Dimension.DescriptionOrNoDescription} - {TranslateTokens.BestmixToken.Field_Ration.TokenTranslatedValue} {Ration?.DescriptionOrNoDescription}";
    }
}
