/*
 * Holds the numeric operator, amount base and value for an inclusion-rate filter, with one error
 * flag per field. Value stores a fraction and VisualValue shows it scaled by 100; typing 25 stores
 * 0.25 and reading back gives 25. Each setter clears its own error flag only on a real change,
 * while Validate recomputes all three flags. The constructor defaults the base to OnProduct and
 * the operator to IsGreaterThan.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using PropertyChanged;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas
{
    [AddINotifyPropertyChangedInterface]
    public class InclusionRateOperatorAndValueViewModel : IOperatorAndValueViewModel
    {
        private AmountBase _inclusionRateBase;
        private const int Factor = 100;

        private NumericFilterOperator _operators;

        public InclusionRateOperatorAndValueViewModel()
        {
            InclusionRateBases = NorrorelEnum.GetAll<AmountBase>().ToReadOnlyCollection();
            Operators = NorrorelEnum.GetAll<NumericFilterOperator>().ToReadOnlyCollection();
            InclusionRateBase = AmountBase.OnProduct;
            Operator = NumericFilterOperator.IsGreaterThan;
        }

        public IReadOnlyCollection<AmountBase> InclusionRateBases { get; }

        public AmountBase InclusionRateBase
        {
            get => _inclusionRateBase;
            set
            {
                // Re-assigning the same base leaves its error flag as it is.
                if (Equals(_inclusionRateBase, value)) return;
                _inclusionRateBase = value;
                InclusionRateBaseHasErrors = false;
            }
        }

        public IReadOnlyCollection<NumericFilterOperator> Operators { get; }

        public NumericFilterOperator Operator
        {
            get => _operators;
            set
            {
                if (Equals(_operators, value)) return;
                _operators = value;
                OperatorHasErrors = false;
            }
        }

        public double? Value { get; set; }

        public double? VisualValue
        {
            // A null Value reads back as null, because the lifted multiplication propagates null.
            get => Value * Factor;
            set
            {
                // The comparison is made in displayed units. Entering 25 while Value is 0.25
                // changes nothing and keeps any value error.
                if (VisualValue == value) return;
                // A double divided by the int factor stays a double, so 25 becomes 0.25 and null
                // stays null.
                Value = value / Factor;
                ValueHasErrors = false;
            }
        }

        public bool ValueHasErrors { get; private set; }
        public bool OperatorHasErrors { get; private set; }
        public bool InclusionRateBaseHasErrors { get; private set; }
        /// <summary>
        /// Operator and base errors are tracked but don't count towards HasErrors.
        /// </summary>
        public bool HasErrors => ValueHasErrors;

        public void Validate()
        {
            ValueHasErrors = !Value.HasValue;
            OperatorHasErrors = string.IsNullOrEmpty(Operator?.Name);
            InclusionRateBaseHasErrors = string.IsNullOrEmpty(InclusionRateBase?.Name);
        }
    }
}
