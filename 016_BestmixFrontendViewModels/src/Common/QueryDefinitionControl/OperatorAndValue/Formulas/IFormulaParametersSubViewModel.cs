/*
 * Validation contract for formula parameter sub view models: Validate plus a HasErrors flag.
 */
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public interface IFormulaParametersSubViewModel
{
    void Validate();

    bool HasErrors { get; }
}
