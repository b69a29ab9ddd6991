/*
 * Holds the settable state shared across material evaluation wizard steps. PropertyChanged weaves
 * change notifications into it, so bound views react when the formula or a pending-changes flag
 * changes.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;

[AddINotifyPropertyChangedInterface]
public class SharedMaterialEvaluation : SharedConfiguration, ISharedMaterialEvaluation
{
    public Formula? MainFormula { get; set; }

    #region pending changes tracking

    public bool HasIngredientsStepPendingChanges { get; set; }
    public bool HasMaterialEvaluationPendingChanges { get; set; }

    #endregion
}
