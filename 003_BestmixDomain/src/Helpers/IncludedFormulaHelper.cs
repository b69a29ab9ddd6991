using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Helpers;

/// <summary>
/// Vervangt de SubRecipes en SubProducten van de opgenomen formule door die van de hoofdformule.
/// </summary>
public class IncludedFormulaHelper
{
    private Formula _includedSubFormula;
    private Norrorel.Framework.Core.OverwritableCollection<Recipe> _includedSubRecipes;
    private Norrorel.Framework.Core.OverwritableCollection<Product> _includedSubProducts;

    public IncludedFormulaHelper(Formula mainFormula, Formula includedSubFormula)
    {
        _includedSubFormula = includedSubFormula;
        _includedSubRecipes = includedSubFormula.IncludedSubRecipes;
        _includedSubProducts = includedSubFormula.IncludedSubProducts;
        // The original collections are kept above before the references are swapped, so Restore
        // can put them back. The included formula then shares the main formula's collection
        // instances rather than copies.
        includedSubFormula.IncludedSubRecipes = mainFormula.IncludedSubRecipes;
        includedSubFormula.IncludedSubProducts = mainFormula.IncludedSubProducts;
    }

    /// <summary>
    /// Herstelt de originele SubRecipes en SubProducten.
    /// </summary>
    public void Restore()
    {
        // This must be called once the shared use ends, or the included formula keeps pointing at
        // the main formula's collections.
        _includedSubFormula.IncludedSubRecipes = _includedSubRecipes;
        _includedSubFormula.IncludedSubProducts = _includedSubProducts;
    }
}
