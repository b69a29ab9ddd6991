/*
 * Side-by-side comparison for ration projects, which fixes the generic base view model's type
 * arguments to the ration types and reuses its view.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

[UseViewFrom(typeof(FormulaProjectSideBySideViewModel<,,,,>))]
public sealed class RationProjectSideBySideViewModel : FormulaProjectSideBySideViewModel<
    RationProject,
    RationProjectTemplate,
    Ration,
    RationTemplate,
    ListRation>
{
}
