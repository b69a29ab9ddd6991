/*
 * Recipe-project overview list. It limits the templates offered for new projects to batch-project
 * templates the user may create. It enables a view-mode button whose view model comes from the
 * formula project factory.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

public class RecipeProjectOverviewViewModel : FormulaProjectOverviewViewModel<ListRecipeProject, RecipeProject, ListRecipeProjectTemplate>
{
    /// <summary>
    /// Yields false when nothing is selected, when the selection is not a ListRecipeProject, or
    /// when its template is null.
    /// </summary>
    public override bool HasAccessReadOnTemplate => (SelectedItem as ListRecipeProject)?.RecipeProjectTemplate?.HasReadPermission == true;

    #region Construction

    public RecipeProjectOverviewViewModel()
        : base(BestmixToken.MsgBox_NoExistingRecipeProjectTemplates, BestmixToken.UiLabel_CreateNewRecipeProject)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Keeps templates for which the user has Create permission through the ProjectTemplateId
    /// security property, checked against the customer or the general permission version depending
    /// on the flag. Of those, only batch-project subtypes remain.
    /// </summary>
    protected override List<ListRecipeProjectTemplate> FilterTemplatesOnCreatePermission(List<ListRecipeProjectTemplate> templates, bool isCustomerSpecific = false)
    {
        return Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.RecipeProject, "ProjectTemplateId", 
            EntityPermission.Create, 
            new HashSet<string> { isCustomerSpecific ?
                HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name }
        , true)
            .Where(x => x.DomainSubTypeName == BestmixFormulaProjectType.BatchProject.Name).ToList();
    }

    #endregion Methods

    public override bool IsViewModeButtonVisible => true;

    protected override Task<IEditViewModel> CreateViewModeViewModel(ListRecipeProject forListObject)
    {
        // Requires a project template id, because .Value on a null nullable throws
        // InvalidOperationException.
        return CreateViewModeViewModel(forListObject.ProjectTemplateId!.Value);
    }

    protected override Task<IEditViewModel> CreateViewModeViewModel(int templateId)
    {
        var factory = new FormulaProjectEditViewModelFactory();
        // The factory works synchronously, so its result is wrapped in an already completed task.
        return Task.FromResult<IEditViewModel>(factory.CreateRecipeProjectViewModeViewModelOpenedFromOverview(this, TabManager));
    }
}
