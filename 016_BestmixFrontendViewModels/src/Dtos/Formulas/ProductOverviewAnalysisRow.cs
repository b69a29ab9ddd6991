/*
 * Carries one nutrient's analysis figures for a product overview: a value, minimum, maximum, lower
 * and upper limit and target, all nullable, plus a unit system and a decimal count. The nutrient,
 * its unit, the sequence id and the display formatter are not stored. They are computed on read
 * from the ids, through the inherited list-object lookup and a sequence helper. Each setter
 * returns early on an unchanged value; otherwise it notifies its own property plus every computed
 * property that reads it, so bound views refresh the derived columns.
 */
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class ProductOverviewAnalysisRow : OverwritableObjectWithListObjects
    {
        public ProductOverviewAnalysisRow()
        {
        }

        private int nutrientId;

        public int NutrientId
        {
            get => nutrientId;
            set
            {
                // Nutrient, Unit, SequenceId and NutrientDisplayFormatter all read NutrientId, so
                // each is notified here before NutrientId itself.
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
                // Uses static Equals, so two null value types compare equal and no event is
                // raised.
                if (Equals(nutrientValueType, value)) return;
                nutrientValueType = value;
                NotifyOfPropertyChange(() => NutrientValueTypeName);
                NotifyOfPropertyChange(() => SequenceId);
                NotifyOfPropertyChange(() => NutrientValueType);
            }
        }

        public string NutrientValueTypeName => NutrientValueType.Name;

        /// <summary>
        /// Depends on both NutrientId and NutrientValueType, which is why both setters notify it.
        /// </summary>
        public int SequenceId =>
            NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType);

        private double? value;

        public double? Value
        {
            get => value;
            set
            {
                // Lifted nullable comparison: null equals null, but NaN never equals itself, so
                // assigning NaN notifies every time.
                if (this.value == value) return;
                this.value = value;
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
        /// Reads through Nutrient without a null check, so it relies on NutrientId resolving to a
        /// nutrient.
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
        /// Null when no unit system is found for UnitSystemId; otherwise the unit system supplies a
        /// formatter for this nutrient. NumberOfDecimals is not consulted here.
        /// </summary>
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId);
    }
}
