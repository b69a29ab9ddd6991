/*
 * Declares the formula project edit view model. It adds a header form context, the formulas part
 * and a settable database-values backup. It also provides notifications for formula changes, for
 * analysis changes by nutrient and constraint type, and for composition changes by material.
 */
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaProjectEditViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModel, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasHeaderFormContext
    {
        IFormulaProjectFormulasViewModel FormulaProjectFormulasViewModel { get; }

        /// <summary>
        /// formulaId is nullable, so callers may pass null in place of a formula.
        /// </summary>
        void SetHasChangesFormula(int? formulaId, bool hasChanges, bool updateOptimizationStatus);

        void FormulaAnalysisChanged(int nutrientId, Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType constraintType);

        void FormulaCompositionChanged(Norrorel.Framework.Core.NorrorelTypedId materialTypedId);

        Bestmix.Domain.Dtos.Projects.FormulaProjectFormulasDatabaseValues Backup { get; set; }
    }
}
