/*
 * Generic over a Formula subtype, it exposes the FormulaExtraInformationViewModel of that same
 * type.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Interfaces.Formulas;

public interface IFormulaCompositionViewModelConductor<TFormula> where TFormula : Formula
{
    FormulaExtraInformationViewModel<TFormula> ExtraInformationViewModel { get; }
}
