/*
 * Adapts the template-based overview to formula projects by supplying the domain image,
 * restricting copying and passing new-entity creation to a shared helper bound to the formula
 * project create dialog.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

public abstract class FormulaProjectOverviewViewModel<TList, TProject, TTemplate> : HasTemplateOverviewViewModel<TList, TProject, TTemplate>
    where TList : class, IListFormulaProject, new()
    where TProject : FormulaProject, new()
    where TTemplate : class, IListFormulaProjectTemplate, new()
{
    protected override NorrorelImage EntityImage => DomainType.Image;

    /// <summary>
    /// Copy to new needs the base permission and a selected item whose CustomerId is exactly -1.
    /// </summary>
    public override bool AllowCopyToNew => base.AllowCopyToNew && ((SelectedItem as IHasCustomer).CustomerId == -1);

    /// <summary>
    /// Copying into an existing entity is always off, whatever the base allows.
    /// </summary>
    public override bool AllowCopyToExisting => false;

    protected FormulaProjectOverviewViewModel(NorrorelTranslateToken noExistingTemplatesToken, NorrorelTranslateToken createNewToken)
        : base(noExistingTemplatesToken, createNewToken)
    {
    }

    protected override Task<TProject> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        // Each call builds a fresh helper around this view model, and the dialog type argument
        // fixes which dialog creates the project.
        return new HasTemplateOverviewViewModelHelper<TList, TProject, TTemplate, FormulaProjectCreateDialogViewModel<TProject, TTemplate>>(this).CreateNewEntity(subtype);
    }
}
