/*
 * Overview list of ration projects. It supplies the ration-specific messages to the base view
 * model, decides when a template may be read, and filters the templates offered for creating a
 * project by create permission and customer scope. It always shows the view-mode button. It opens
 * view mode through the formula project edit factory, which is given this overview and the tab
 * manager.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

public class RationProjectOverviewViewModel :
    FormulaProjectOverviewViewModel<ListRationProject, RationProject, ListRationProjectTemplate>
{
    /// <summary>
    /// This is true only when the selected item is a ListRationProject whose template exists and
    /// allows reading. Null or another item type gives false.
    /// </summary>
    public override bool HasAccessReadOnTemplate =>
        (this.SelectedItem as ListRationProject)?.RationProjectTemplate?.HasReadPermission == true;

    public RationProjectOverviewViewModel() : base(BestmixToken.MsgBox_NoExistingRationProjectTemplates, BestmixToken.UiLabel_CreateNewRationProject)
    {

    }

    /// <summary>
    /// When isCustomerSpecific is false, only the General customer permission version is passed to
    /// the permission filter. When it is true, only the Customer version is passed. The security
    /// property checked is the project template id on RationProject.
    /// </summary>
    protected override List<ListRationProjectTemplate> FilterTemplatesOnCreatePermission(List<ListRationProjectTemplate> templates, bool isCustomerSpecific = false)
    {
        return Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.RationProject, nameof(Bestmix.Domain.DomainObjectInterfaces.IHasFormulaProjectTemplate.ProjectTemplateId), Norrorel.Framework.Enums.EntityPermission.Create, isCustomerSpecific == false ? [PermissionVersions.HasCustomerPermissionVersion.General.Name] : [PermissionVersions.HasCustomerPermissionVersion.Customer.Name]);
    }

    public override bool IsViewModeButtonVisible => true;

    protected override Task<IEditViewModel> CreateViewModeViewModel(ListRationProject forListObject)
    {
        // ProjectTemplateId must have a value here. The null-forgiving Value access throws if it
        // is null.
        return CreateViewModeViewModel(forListObject.ProjectTemplateId!.Value);
    }

    /// <summary>
    /// The factory receives only this overview and TabManager. Its result is wrapped in a completed
    /// task, so nothing is awaited.
    /// </summary>
    protected override  Task<IEditViewModel> CreateViewModeViewModel(int templateId)
    {
        var viewModel = new FormulaProjectEditViewModelFactory();
        return Task.FromResult<IEditViewModel>(viewModel.CreateRationProjectViewModeViewModelOpenedFromOverview(this, TabManager));
    }
}
