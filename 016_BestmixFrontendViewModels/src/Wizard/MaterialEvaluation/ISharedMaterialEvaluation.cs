/*
 * Declares the state that material evaluation wizard steps share: the shared configuration plus a
 * main formula and unsaved-edit flags.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;

public interface ISharedMaterialEvaluation : ISharedConfiguration
{
    Formula MainFormula { get; }

    #region pending changes tracking
    /// <summary>
    /// Setters are part of the contract so that each step can flag its own pending edits.
    /// </summary>
    public bool HasIngredientsStepPendingChanges { get; set; }
    public bool HasMaterialEvaluationPendingChanges { get; set; }
    #endregion 
}
