using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation
{
    /// <summary>
    /// Each of the two pending-change flags covers one area, alongside the inherited
    /// HasPendingChanges.
    /// </summary>
    public interface ISharedMaterialEvaluation : ISharedConfiguration
    {
        Formula MainFormula { get; }
        bool HasIngredientsStepPendingChanges { get; set; }
        bool HasMaterialEvaluationPendingChanges { get; set; }
    }
}
