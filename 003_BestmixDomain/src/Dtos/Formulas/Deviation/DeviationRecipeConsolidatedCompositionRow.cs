/*
 * Builds one row of a deviation report for a single ingredient in a consolidated recipe
 * composition, with properties that notify on change. The constructor takes the identity and
 * material fields from a ListIngredient, the amounts and constraint type from a
 * ConsolidatedCompositionRow, and the visual limits from an optional
 * ConsolidatedMaterialConstraint. It then passes the on-type amount and each limit pair to
 * DeviationReportHelper.CalculateDeviation, once absolute and once percentual, giving four
 * deviations. SetFrameworkMaterialConstraint later replaces one limit pair, scaled by a factor,
 * and recomputes only that pair's deviations. ClearMaterialConstraint nulls all limits and
 * deviations.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    public class DeviationRecipeConsolidatedCompositionRow : OverwritableObject, IHasCustomRowColor
    {
        #region Fields

        private int _id;
        private string _materialTypeName;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _customer;
        private string _status;
        private double? _visualAmountAbsolute;
        private double? _visualAmountPercentage;
        private double? _visualAmountOnType;
        private double? _minimum;
        private double? _maximum;
        private double? _lowerLimit;
        private double? _upperLimit;
        private string _constraintTypeName;
        private double? _absoluteDeviationMinMax;
        private double? _percentualDeviationMinMax;
        private double? _absoluteDeviationLowerUpper;
        private double? _percentualDeviationLowerUpper;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        #endregion

        #region Constructors

        /// <summary>
        /// Used when deserializing from JSON; it sets nothing itself, so deviations are not
        /// recalculated and keep whatever values were serialized.
        /// </summary>
        [JsonConstructor]
        public DeviationRecipeConsolidatedCompositionRow()
        {
        }

        /// <summary>
        /// Both ingredient and sourceRow are dereferenced, and so is sourceRow.ConstraintType, so
        /// they must not be null. materialConstraint may be null, which leaves all four limits null
        /// before the deviations are computed.
        /// </summary>
        public DeviationRecipeConsolidatedCompositionRow(ListIngredient ingredient, ConsolidatedCompositionRow sourceRow, ConsolidatedMaterialConstraint materialConstraint)
        {
            // Id and MaterialTypeName together form the domain key (key fields 1 and 2); this
            // constructor always uses the Ingredient type name.
            Id = ingredient.Id;
            MaterialTypeName = BestmixDomainType.Ingredient.Name;
            // Description is taken from the source row afterwards, not from the ingredient, so
            // SetMaterial deliberately leaves it alone.
            SetMaterial(ingredient);
            Description = sourceRow.MaterialDescription;
            VisualAmountAbsolute = sourceRow.VisualAmountAbsolute;
            VisualAmountPercentage = sourceRow.VisualAmountPercentage;
            VisualAmountOnType = sourceRow.VisualAmountOnType;
            ConstraintTypeName = sourceRow.ConstraintType.Name;
            Minimum = materialConstraint?.VisualMinimum;
            Maximum = materialConstraint?.VisualMaximum;
            LowerLimit = materialConstraint?.VisualLowerLimit;
            UpperLimit = materialConstraint?.VisualUpperLimit;
            // The limits must be assigned first, because these calls read the Minimum, Maximum,
            // LowerLimit and UpperLimit properties just set. All four deviations measure
            // VisualAmountOnType, not the absolute or percentage amount; the last flag is false
            // for the absolute values and true for the percentual ones.
            AbsoluteDeviationMinMax = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
            PercentualDeviationMinMax = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
            AbsoluteDeviationLowerUpper = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, false);
            PercentualDeviationLowerUpper = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, true);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting a new Id also notifies MaterialTypedId, because that value is built from Id; an
        /// equal value returns early and raises nothing.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;

            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;

            set
            {
                if (string.Equals(_materialTypeName, value))
                {
                    return;
                }

                _materialTypeName = value;
                // MaterialType and MaterialTypedId are both computed from this name, so bindings
                // to them are told to refresh as well.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Excluded from JSON and looked up from MaterialTypeName on every get, so after
        /// deserialization it follows whatever name was stored.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Code and ExtendedDescription are copied directly; Customer and Status become null when
        /// the ingredient has no customer or status, through the null-conditional access.
        /// </summary>
        private void SetMaterial(ListIngredient ingredient)
        {
            Code = ingredient.Code;
            ExtendedDescription = ingredient.ExtendedDescriptionText;
            Customer = ingredient.Customer?.DescriptionOrNoDescription;
            Status = ingredient.Status?.DescriptionOrNoDescription;
        }

        /// <summary>
        /// Like the other string setters, this one compares with string.Equals, an ordinal check
        /// where null equals null, and notifies only on a real change.
        /// </summary>
        public string Code
        {
            get => _code;

            set
            {
                if (string.Equals(_code, value))
                {
                    return;
                }

                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;

            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }

                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;

            set
            {
                if (string.Equals(_extendedDescription, value))
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string Customer
        {
            get => _customer;

            set
            {
                if (string.Equals(_customer, value))
                {
                    return;
                }

                _customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        public string Status
        {
            get => _status;

            set
            {
                if (string.Equals(_status, value))
                {
                    return;
                }

                _status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal and null versus a number as different, so
        /// clearing a set amount still raises a notification.
        /// </summary>
        public double? VisualAmountAbsolute
        {
            get => _visualAmountAbsolute;

            set
            {
                if (Nullable.Equals(_visualAmountAbsolute, value))
                {
                    return;
                }

                _visualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
            }
        }

        public double? VisualAmountPercentage
        {
            get => _visualAmountPercentage;

            set
            {
                if (Nullable.Equals(_visualAmountPercentage, value))
                {
                    return;
                }

                _visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }

        public double? VisualAmountOnType
        {
            get => _visualAmountOnType;

            set
            {
                if (Nullable.Equals(_visualAmountOnType, value))
                {
                    return;
                }

                _visualAmountOnType = value;
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
            }
        }

        /// <summary>
        /// Setting a limit here does not recompute any deviation; only the constructor and
        /// SetFrameworkMaterialConstraint keep the deviations in step with the limits.
        /// </summary>
        public double? Minimum
        {
            get => _minimum;

            set
            {
                if (Nullable.Equals(_minimum, value))
                {
                    return;
                }

                _minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        public double? Maximum
        {
            get => _maximum;

            set
            {
                if (Nullable.Equals(_maximum, value))
                {
                    return;
                }

                _maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        public double? LowerLimit
        {
            get => _lowerLimit;

            set
            {
                if (Nullable.Equals(_lowerLimit, value))
                {
                    return;
                }

                _lowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        public double? UpperLimit
        {
            get => _upperLimit;

            set
            {
                if (Nullable.Equals(_upperLimit, value))
                {
                    return;
                }

                _upperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        /// <summary>
        /// Serialized under the short JSON key "CTName"; the attribute ties this name to the
        /// ConstraintType property that is derived from it.
        /// </summary>
        [EnumNameField(nameof(ConstraintType))]
        [JsonProperty("CTName")]
        public string ConstraintTypeName
        {
            get => _constraintTypeName;

            set
            {
                if (string.Equals(_constraintTypeName, value))
                {
                    return;
                }

                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Resolved by name on every get and excluded from JSON, so only ConstraintTypeName is
        /// stored.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ConstraintType => BestmixFormulaConsolidatedMaterialConstraintType.GetByName(ConstraintTypeName);

        /// <summary>
        /// Gives the typed id followed by the code, joined by " - ".
        /// </summary>
        public override string ToString()
        {
            return $"{MaterialTypedId} - {Code}";
        }

        /// <summary>
        /// Computed from VisualAmountOnType against Minimum and Maximum. It can also be set
        /// directly, which does not change the limits.
        /// </summary>
        public double? AbsoluteDeviationMinMax
        {
            get => _absoluteDeviationMinMax;

            set
            {
                if (Nullable.Equals(_absoluteDeviationMinMax, value))
                {
                    return;
                }

                _absoluteDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationMinMax));
            }
        }

        public double? PercentualDeviationMinMax
        {
            get => _percentualDeviationMinMax;

            set
            {
                if (Nullable.Equals(_percentualDeviationMinMax, value))
                {
                    return;
                }

                _percentualDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationMinMax));
            }
        }

        /// <summary>
        /// Computed from VisualAmountOnType against LowerLimit and UpperLimit, separately from the
        /// Min/Max pair.
        /// </summary>
        public double? AbsoluteDeviationLowerUpper
        {
            get => _absoluteDeviationLowerUpper;

            set
            {
                if (Nullable.Equals(_absoluteDeviationLowerUpper, value))
                {
                    return;
                }

                _absoluteDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationLowerUpper));
            }
        }

        public double? PercentualDeviationLowerUpper
        {
            get => _percentualDeviationLowerUpper;

            set
            {
                if (Nullable.Equals(_percentualDeviationLowerUpper, value))
                {
                    return;
                }

                _percentualDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationLowerUpper));
            }
        }

        /// <summary>
        /// The setter compares with Equals, so assigning an equal colour raises no notification.
        /// </summary>
        public NorrorelColor RowColor
        {
            get => _rowColor;

            set
            {
                if (Equals(_rowColor, value))
                {
                    return;
                }

                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;

            set
            {
                if (Equals(_alternateRowColor, value))
                {
                    return;
                }

                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only RestoreMinMax and RestoreUpperLower do anything; any other mode leaves the row
        /// unchanged. In those two modes frameworkMaterialConstraint is dereferenced and must not
        /// be null. The raw Minimum/Maximum or LowerLimit/UpperLimit are used, not the visual ones,
        /// and are multiplied by factor: Minimum 2 and Maximum 5 with factor 10 give 20 and 50.
        /// Only that pair's two deviations are recomputed.
        /// </summary>
        public void SetFrameworkMaterialConstraint(ConsolidatedMaterialConstraint frameworkMaterialConstraint, FormulaPushPullRestoreMode formulaPushPullRestoreMode, double factor)
        {
            if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
            {
                Minimum = frameworkMaterialConstraint.Minimum * factor;
                Maximum = frameworkMaterialConstraint.Maximum * factor;
                AbsoluteDeviationMinMax = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, false);
                PercentualDeviationMinMax = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, Minimum, Maximum, true);
                // Returning here ends the call after the Min/Max update, so the upper/lower branch
                // is not reached in this mode.
                return;
            }

            if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreUpperLower)
            {
                LowerLimit = frameworkMaterialConstraint.LowerLimit * factor;
                UpperLimit = frameworkMaterialConstraint.UpperLimit * factor;
                AbsoluteDeviationLowerUpper = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, false);
                PercentualDeviationLowerUpper = Frontend.ViewModels.Helpers.DeviationReportHelper.CalculateDeviation(VisualAmountOnType, LowerLimit, UpperLimit, true);
            }
        }

        /// <summary>
        /// Nulls the four limits and the four deviations together, so no deviation is left from a
        /// cleared limit; identity, amounts and constraint type stay as they are.
        /// </summary>
        public void ClearMaterialConstraint()
        {
            Minimum = null;
            Maximum = null;
            LowerLimit = null;
            UpperLimit = null;
            AbsoluteDeviationMinMax = null;
            PercentualDeviationMinMax = null;
            AbsoluteDeviationLowerUpper = null;
            PercentualDeviationLowerUpper = null;
        }
        #endregion
    }
}
