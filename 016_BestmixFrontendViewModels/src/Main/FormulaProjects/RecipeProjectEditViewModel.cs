/*
 * Specializes the generic formula project editor for recipe projects. It maps each feature switch
 * and tab visibility to recipe-project permissions, supplies the recipe-specific validator, form
 * settings and child view models, and chooses the starting tab. Each tab's visibility combines a
 * permission check with the project template's tab settings. When the template's default tab is
 * hidden, the default-tab logic falls back to the General tab. Export and reporting both act only
 * on the single open project, identified by its Id. User settings turn automatic equation runs on
 * when no stored value comes back.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

[UseViewFromAttribute(typeof(FormulaProjectEditViewModel<,,,,>))]
public class RecipeProjectEditViewModel :
    FormulaProjectEditViewModel<RecipeProject, RecipeProjectTemplate, Recipe, RecipeTemplate, ListRecipe>
{
    public override NorrorelImage ExportFormulaProjectImage => BestmixImage.ExportRecipeProjects;
    public override NorrorelTranslateToken ExportFormulaProjectToken => BestmixToken.Button_ExportRecipeProject;

    public RecipeProjectEditViewModel() : base(BestmixUserSettingCategory.RecipeProject)
    {
    }

    /// <summary>
    /// Unlike the other switches, optimization is checked through a permission built from the
    /// domain type and API function rather than a named permission constant.
    /// </summary>
    protected override bool HasFunctionOptimize =>
        Permissions.HasFunctionPermission(
            NorrorelFunctionPermission.GetFunctionPermission(Domain.DomainTypes.BestmixDomainType.RecipeProject, Domain.ApiFunctions.ApiFunction.ProjectOptimize));

    protected override bool HasFunctionProjectEquation =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_ProjectEquation);

    protected override bool HasFunctionItemReport =>
        Permissions.HasFunctionPermission(
            BestmixFunctionPermission.RecipeProjectFunction_ItemReport);

    /// <summary>
    /// A CustomerId of -1 marks a project not tied to a customer. A null Entity also gives false,
    /// so the check is safe before the entity loads.
    /// </summary>
    public bool IsCustomerSpecific => Entity != null && Entity.CustomerId != -1;

    /// <summary>
    /// Both conditions must hold. A project with CustomerId -1 hides customer values even for a
    /// user who holds the permission.
    /// </summary>
    public override bool HasFunctionCustomerValues =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_CustomerValues) && IsCustomerSpecific;
    
    protected override bool HasFunctionEvaluationParametrics =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_EvalParametrics);

    /// <summary>
    /// The three formula-level equation switches check RecipeFunction permissions, not
    /// RecipeProjectFunction ones, so they follow the user's rights on individual recipes.
    /// </summary>
    protected override bool HasFunctionFormulaRequirementsEquation =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ReqEquation);

    protected override bool HasFunctionFormulaEvaluationEquation =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_EvalEquation);
    
    protected override bool HasFunctionFormulaFinancialEquation =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_FinanEquation);

    protected override bool HasFunctionSiteFilter =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_SiteFilter);
    
    protected override bool HasFunctionFormulaProjectExport =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_ExportRecipeProjects);

    /// <summary>
    /// Managing result parameter values, targets and min/max is not permission-gated for recipe
    /// projects. Only showing result parameters is gated.
    /// </summary>
    protected override bool HasFunctionManageResultParameterValues => true;

    protected override bool HasFunctionManageResultParameterTargets => true;

    protected override bool HasFunctionManageResultParameterMinMax => true;

    protected override bool HasFunctionShowResultParameters =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectFunction_ShowResultParameters);

    /// <summary>
    /// The validator is built synchronously and wrapped in a completed task. It receives this view
    /// model, the project template and the current data language.
    /// </summary>
    protected override Task<IValidator> CreateValidator() =>
        Task.FromResult<IValidator>(new RecipeProjectValidator(this, ProjectTemplate, Wds.DataLanguageId));

    protected override async Task ActivateDefaultTab()
    {
        // The tab name is matched as an exact, case-sensitive string. A name matching no case
        // activates no tab at all, while a hidden tab falls back to General.
        switch (ProjectTemplate.TemplateSettings.TabSettings.DefaultTabName)
        {
            case "General":
                await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
            case "Parameters":
                if (IsParametersVisible)
                    await ActivateItemAsync(FormulaProjectParameterViewModel, CancellationToken.None);
                else
                    await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
            // "Recipes" opens the formulas tab, because recipes are this project type's formulas.
            case "Recipes":
                if (IsFormulasVisible)
                    await ActivateItemAsync(FormulaProjectFormulasViewModel, CancellationToken.None);
                else
                    await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
            case "Materials":
                if (IsMaterialsVisible)
                    await ActivateItemAsync(FormulaProjectMaterialsViewModel, CancellationToken.None);
                else
                    await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
            case "Nutrients":
                if (IsNutrientsVisible)
                    await ActivateItemAsync(FormulaProjectNutrientsViewModel, CancellationToken.None);
                else
                    await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
            // "Overview" opens the parameters overview view model.
            case "Overview":
                if (IsOverviewVisible)
                    await ActivateItemAsync(FormulaProjectParametersOverviewViewModel, CancellationToken.None);
                else
                    await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
            case "SideBySide":
                if (IsSideBySideVisible)
                    await ActivateItemAsync(FormulaProjectSideBySideViewModel, CancellationToken.None);
                else
                    await ActivateItemAsync(FormulaProjectGeneralViewModel, CancellationToken.None);
                break;
        }
    }

    protected override async Task ExportFormulaProject()
    {
        // If pending changes are not resolved, the method returns false and the export is
        // abandoned before any ids are collected.
        if (!(await HandlePendingChanges())) return;

        // Only the currently open project is exported, even though the wizard takes a list.
        var selectedRecipeProjectIds = new List<int> { Entity.Id };
        // Blocked parameter selections in the template are excluded. For example, three selections
        // with one blocked yield two parameter ids.
        var parameterIds = ProjectTemplate.ParameterSelections
            .Where(p => !p.IsBlocked)
            .Select(p => p.ParameterId)
            .ToList();

        await new ImportExportWizardHelper(this)
            .ShowExportFormulaProjectWizardFromWithinFormulaProject(
                new SelectedEntitiesForConfiguration(selectedRecipeProjectIds, parameterIds, true), Domain.DomainTypes.BestmixDomainType.RecipeProject);
    }

    /// <summary>
    /// The edit form fields come from the template's intermediate screen settings, resolved for the
    /// template's domain type and subtype.
    /// </summary>
    internal override List<NorrorelFormTemplateSetting> GetPropertySettings() =>
        TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaProjectFormFieldKey>(ProjectTemplate.TemplateSettings.IntermediateScreenSettings, ProjectTemplate.ForDomainType, ProjectTemplate.DomainSubType);

    /// <summary>
    /// Each factory call returns a fresh instance. Of these factories, only the formulas view model
    /// receives the Controller.
    /// </summary>
    protected override IFormulaProjectParameterViewModel<RecipeProject> GetFormulaProjectParameterViewModel() =>
        new RecipeProjectParameterViewModel();

    protected override IFormulaProjectFormulasViewModel GetFormulaProjectFormulasViewModel() =>
        new RecipeProjectFormulasViewModel(Controller);

    protected override IFormulaProjectNutrientsViewModel GetFormulaProjectNutrientsViewModel() =>
        new RecipeProjectNutrientsViewModel();

    protected override IFormulaProjectSideBySideViewModel GetFormulaProjectSideBySideViewModel() =>
        new RecipeProjectSideBySideViewModel();

    /// <summary>
    /// The null-conditional chain is compared to true, so a missing template, template settings or
    /// tab settings hides the tab instead of throwing.
    /// </summary>
    public override bool IsParametersVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectEdit_Tab_Parameters) &&
        ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Parameters.Name) == true;

    public override bool IsFormulasVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectEdit_Tab_Recipes) &&
        ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Recipes.Name) == true;

    public override bool IsMaterialsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectEdit_Tab_Materials) &&
        ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Materials.Name) == true;

    public override bool IsNutrientsVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectEdit_Tab_Nutrients) &&
        ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Nutrients.Name) == true;

    public override bool IsOverviewVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectEdit_Tab_Overview) &&
        ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Overview.Name) == true;

    /// <summary>
    /// Side-by-side needs a third condition beyond the permission and template visibility:
    /// SideBySideAllowed must also be true.
    /// </summary>
    public override bool IsSideBySideVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeProjectEdit_Tab_SidebySide) &&
        SideBySideAllowed &&
        ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.SideBySide.Name) == true;

    protected override void GetUserSettings()
    {
        // GetValueForKey and FromJson<bool?> may yield null, and the ?? turns that into true.
        // Automatic evaluation therefore defaults to on until the user stores false.
        AutomaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;


        // The financial setting is read independently with the same default-to-true rule. Either
        // setting can be off while the other stays on.
        AutomaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
    }

    protected override async Task ShowReportWizard()
    {
        // The permission is checked again here, so calling this method directly without
        // item-report rights does nothing.
        if(!HasFunctionItemReport) return;

        var selectedRecipeProjectIds = new List<int> { Entity.Id };

        var helper = new ReportWizardHelper<RecipeProject, Domain.ListObjects.Formulas.ListRecipeProject>(this, true, this);

        // Report definitions are limited to those selected in the project template. An empty
        // selection gives an empty id list for the filter.
        var filterValues = ProjectTemplate.ReportDefinitionSelections.Select(rd => rd.ReportDefinitionId).ToList();

        // The single-entry id list ties the report to this project. The remaining nulls leave the
        // wizard's other optional inputs unset.
        await helper.ShowReportWizard(Entity, new NorrorelFilter<Domain.ListObjects.ListReportDefinition>(x => x.Id, filterValues, true), null, null, selectedRecipeProjectIds, null);
    }
}
