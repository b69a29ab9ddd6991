/*
 * Operator-and-value view model for formula allergen filters, filled asynchronously from a
 * FormulaAllergenValueFilter; it exposes the operator name and an untyped value.
 */
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public interface IFormulaAllergenOperatorAndValueViewModel : IOperatorAndValueViewModel
{
    Task InitializeFilter(FormulaAllergenValueFilter filter);

    string OperatorName { get; }

    object OperatorValue { get; }
}
