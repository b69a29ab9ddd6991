/*
 * Carries one nutrient's analysis figures for a recipe overview. It has the same stored fields and
 * the same computed nutrient, unit, sequence id and formatter as the product overview row. It adds
 * two flags computed on read: HasValue, whether a value is present, and HasConstraint, whether any
 * of minimum, maximum, lower limit, upper limit or target is set. Every setter whose field feeds
 * one of these flags notifies that flag before its own property, so views can show or hide
 * constraint columns as values change.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class RecipeOverviewAnalysisRow : OverwritableObjectWithListObjects
    {
        public RecipeOverviewAnalysisRow()
        {
        }

        private int nutrientId;

        public int NutrientId
        {
            get => nutrientId;
            set
            {
                // All four computed members read NutrientId, so all are notified on a change.
                if (nutrientId == value) return;
                nutrientId = value;
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => Unit);
                NotifyOfPropertyChange(() => SequenceId);
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        private BestmixFormulaNutrientValueType nutrientValueType;

        public BestmixFormulaNutrientValueType NutrientValueType
        {
            get => nutrientValueType;
            set
            {
                // Static Equals, so two null value types count as equal.
                if (Equals(nutrientValueType, value)) return;
                nutrientValueType = value;
                NotifyOfPropertyChange(() => NutrientValueTypeName);
                NotifyOfPropertyChange(() => SequenceId);
                NotifyOfPropertyChange(() => NutrientValueType);
            }
        }

        public string NutrientValueTypeName => NutrientValueType.Name;

        /// <summary>
        /// Recomputed on read from NutrientId and NutrientValueType; both setters notify it.
        /// </summary>
        public int SequenceId =>
            NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

        private double? value;

        public double? Value
        {
            get => value;
            set
            {
                // Null equals null under lifted comparison, so clearing an empty value raises
                // nothing; NaN never equals itself and always notifies.
                if (this.value == value) return;
                this.value = value;
                // HasValue is derived from this field alone.
                NotifyOfPropertyChange(() => HasValue);
                NotifyOfPropertyChange(() => Value);
            }
        }

        private double? minimum;

        public double? Minimum
        {
            get => minimum;
            set
            {
                if (minimum == value) return;

                minimum = value;
                // Each of the five constraint setters raises HasConstraint, because the flag ORs
                // all five fields.
                NotifyOfPropertyChange(() => HasConstraint);
                NotifyOfPropertyChange(() => Minimum);
            }
        }

        private double? maximum;

        public double? Maximum
        {
            get => maximum;
            set
            {
                if (maximum == value) return;

                maximum = value;
                NotifyOfPropertyChange(() => HasConstraint);
                NotifyOfPropertyChange(() => Maximum);
            }
        }

        private double? lowerLimit;

        public double? LowerLimit
        {
            get => lowerLimit;
            set
            {
                if (lowerLimit == value) return;

                lowerLimit = value;
                NotifyOfPropertyChange(() => HasConstraint);
                NotifyOfPropertyChange(() => LowerLimit);
            }
        }

        private double? upperLimit;

        public double? UpperLimit
        {
            get => upperLimit;
            set
            {
                if (upperLimit == value) return;

                upperLimit = value;
                NotifyOfPropertyChange(() => HasConstraint);
                NotifyOfPropertyChange(() => UpperLimit);
            }
        }

        private double? target;

        public double? Target
        {
            get => target;
            set
            {
                if (target == value) return;

                target = value;
                NotifyOfPropertyChange(() => HasConstraint);
                NotifyOfPropertyChange(() => Target);
            }
        }

        private int? unitSystemId;

        public int? UnitSystemId
        {
            get => unitSystemId;
            set
            {
                if (unitSystemId == value) return;
                
                unitSystemId = value;
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        /// <summary>
        /// Dereferences Nutrient directly, so NutrientId must resolve to a nutrient.
        /// </summary>
        public string Unit => Nutrient.WeightBaseUnit.DescriptionText;

        private int numberOfDecimals;

        public int NumberOfDecimals
        {
            get => numberOfDecimals;
            set
            {
                if (numberOfDecimals == value) return;
                
                numberOfDecimals = value;
                NotifyOfPropertyChange(() => NumberOfDecimals);
            }
        }

        /// <summary>
        /// Null when no unit system is found for UnitSystemId; NumberOfDecimals does not take part.
        /// </summary>
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);

        public bool HasValue => Value.HasValue;

        /// <summary>
        /// Example: with only Target = 5 set, the flag is true. Setting Target back to null while
        /// the other four are null makes it false, and the Target setter raises that change.
        /// </summary>
        public bool HasConstraint =>
            Minimum.HasValue || Maximum.HasValue || LowerLimit.HasValue || UpperLimit.HasValue || Target.HasValue;
    }
}
