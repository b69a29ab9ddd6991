/*
 * Builds the form contexts for the batch-processing analysis parameters and for the actions
 * applied to ingredient and customer details, and handles the edit callbacks those forms invoke.
 * Each builder loads lookup lists through ApiClient and narrows them by permissions. It then adds
 * checkbox and lookup fields bound to Entity.Settings and assigns Entity to the context before
 * publishing it as ParameterSettingsFormContext or ActionsSettingsFormContext. The callbacks mark
 * the view model dirty and keep AlternativeEquationIsReadOnly and the preview flag in step. When
 * the parent is a ConfigurationSettingsPerfViewModel, the preview callback also adds or removes a
 * wizard page.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : 
	EditViewModelPartBase<Configuration>
{
	/// <summary>
	/// Equation fields are added only when the UseEquations feature is granted; without it the
	/// published context is empty. The lookup offers only equations whose domain type is Ingredient
	/// and that the user may read.
	/// </summary>
	private async Task SetBatchProcessingIngredientsAnalysisParametersContext(string analaysisDomainTypeName)
	{
		var modelFormContext = new NorrorelFormContext<Configuration>(this);
		if (Permissions.HasFeature(BestmixFeature.UseEquations))
		{
			var equationList = await ApiClient.GetListObjects<ListEquation>();
			var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name);
			equationFilter.AddFilterField(default, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
			modelFormContext.AddFieldCheckBox(BestmixToken.Field_ExecuteIngredientEquationWhenSavingValues, x => x.Settings.ExecuteIngredientEquation,
				OnExecuteIngredientEquationEdited);
			// The analysis domain type name is passed through so the callback can pick the wizard
			// step at which the preview page is inserted.
			modelFormContext.AddFieldCheckBox(BestmixToken.Field_ShowPreview, x => x.Settings.ShowEquationPreview, (showPreview) => OnShowEquationPreviewEdited(showPreview, analaysisDomainTypeName))
				.WithDynamicIsReadOnly(() => AlternativeEquationIsReadOnly).WithIndentation();
			// The information dialog shows the batch-processing image when opened from the wizard
			// and the configuration image otherwise.
			var icon = IsOpenedFromWizard ? BestmixImage.BatchProcessing : BestmixImage.Configuration;
			modelFormContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_AlternativeEquation, x => x.Settings.IngredientEquation,
				    equationList, equationFilter, null, o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.IngredientEquationId)))
				.WithDynamicIsReadOnly(() => AlternativeEquationIsReadOnly).WithInformationTokenDialogCommand(
					FieldInformationDialogViewModel.CreateDialogCommand(icon, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AlternativeEquation), 
						BestmixToken.Field_WhenNotFilledIngredientEquationUsed, this));
			// Sets the initial read-only state from the execute flag. If Entity or Settings is
			// null the expression is null, and ?? turns it into true, so the fields start
			// read-only.
			AlternativeEquationIsReadOnly = !Entity?.Settings?.ExecuteIngredientEquation ?? true;
		}
		modelFormContext.Entity = Entity;
		ParameterSettingsFormContext = modelFormContext;
	}

	/// <summary>
	/// Always marks the form dirty. Wizard pages are touched only when the parent view model is the
	/// wizard-hosted ConfigurationSettingsPerfViewModel.
	/// </summary>
	private Task OnShowEquationPreviewEdited(bool showPreview, string analaysisDomainTypeName)
	{
		IsDirty = true;
		if (_parentViewModel is ConfigurationSettingsPerfViewModel wizardVm)
		{
			// The index stays -1 when the name matches none of the listed types. For example,
			// Ingredient gives 5, and Site or Customer gives 6.
			var previewStepIndex = -1;
			if (analaysisDomainTypeName == BestmixDomainType.Ingredient.Name)
			{
				previewStepIndex = 5;
			}
			else if (analaysisDomainTypeName == BestmixDomainType.Site.Name || analaysisDomainTypeName == BestmixDomainType.Customer.Name)
			{
				previewStepIndex = 6;
			}

			if (showPreview)
			{
				// The page is created over the wizard's SharedState cast to
				// ISharedEquationPreview.
				var previewStep = new IngredientEquationPreviewViewModel((ISharedEquationPreview)wizardVm.SharedState);
				wizardVm.Wizard.RegisterPage(previewStep, previewStepIndex);
			}
			else
			{
				wizardVm.Wizard.UnregisterPage<IngredientEquationPreviewViewModel>();
			}
			// Called after either branch, once the set of registered pages has changed.
			wizardVm.Wizard.RegisterFinisher(null);
		}
		return Task.CompletedTask;
	}

	/// <summary>
	/// Unchecking makes the alternative equation read-only and also clears ShowEquationPreview.
	/// Checking only unlocks the field and leaves the preview flag as it was.
	/// </summary>
	private Task OnExecuteIngredientEquationEdited(bool value)
	{
		AlternativeEquationIsReadOnly = !value;
		if (!value)
		{
			Entity.Settings.ShowEquationPreview = false;
		}
		IsDirty = true;
		return Task.CompletedTask;
	}
		
	/// <summary>
	/// Adds one equation lookup to a context the caller supplies. Unlike the ingredient variant, it
	/// applies no feature check and neither assigns Entity nor publishes the context; those steps
	/// are left to the caller.
	/// </summary>
	private void SetBatchProcessingLotsAnalysisParametersContext(NorrorelFormContext<Configuration> ctx, IList<ListEquation> equations, NorrorelFilter<ListEquation> equationFilter)
	{
		ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ExecuteIngredientEquationWhenSavingValues, x => x.Settings.IngredientEquation,
			equations, equationFilter, null, o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.IngredientEquationId)));
	}
		
    /// <summary>
    /// Stores the checkbox state and marks the form dirty; returns a completed task because the
    /// form expects an async callback.
    /// </summary>
    private Task OnExecuteSaveAsIngredient(bool value)
    {
        IsPPMBSaveAsIngredientChecked = value;
        IsDirty = true;
        return Task.CompletedTask;
    }

    private Task OnExecuteSubSaveAsIngredient(bool value)
    {
        IsPPMBSubSaveAsIngredientChecked = value;
        IsDirty = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each action is a checkbox with TriggersOnPropertyChanged set, followed by an indented
    /// default-value field. That field's dynamic visibility reads the same flag in Entity.Settings,
    /// so the field shows only while its checkbox is on.
    /// </summary>
    private async Task CreateAndSetIngredientDetailActionsSettingsFormContext()
    {
        var ingredientTemplates = await ApiClient.GetListObjects<ListIngredientTemplate>();
        // Keeps only the templates the user may at least read through the Ingredient TemplateId
        // property.
        ingredientTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(ingredientTemplates, BestmixDomainType.Ingredient, nameof(Ingredient.TemplateId), minimumRequiredPermission: EntityPermission.Read);

        var equationList = await ApiClient.GetListObjects<ListEquation>();
        var equationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name);
        // Same equation filter as the parameter form: Ingredient domain type and read permission.
        equationFilter.AddFilterField(default, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
        
        var modelFormContext = new NorrorelFormContext<Configuration>(this);
        if (_appSettings.UseStatuses)
        {
            // Statuses are filtered on the server by read permission and then narrowed here to
            // those for the Ingredient domain type.
            var statusList = (await ApiClient.GetListObjects<ListStatus>(new ApiFilter { { nameof(ListStatus.HasReadPermission), "True" } }))
                .Where(status => status.ForDomainTypeName == BestmixDomainType.Ingredient.Name)
                .ToList();
            modelFormContext.AddFieldCheckBox(BestmixToken.Field_Status, x => x.Settings.DoChangeStatus, OnDoChangeStatus).TriggersOnPropertyChanged = true;
            modelFormContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeStatus, statusList, null, null,
                    OnStatusValueChanged).WithDynamicIsVisible(() => Entity.Settings.DoChangeStatus)
                .WithIndentation();
        }
        modelFormContext.AddFieldCheckBox(BestmixToken.Field_Template, x => x.Settings.DoChangeTemplate, OnDoChangeEdited).TriggersOnPropertyChanged = true;
        modelFormContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeIngredientTemplate, ingredientTemplates, null, null,
                o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeIngredientTemplateId), true)).WithDynamicIsVisible(() => Entity.Settings.DoChangeTemplate)
            .WithIndentation();
        modelFormContext.AddFieldCheckBox(BestmixToken.Field_AnalysisBase, x => x.Settings.DoChangeAnalysisBase, OnDoChangeAnalysisBase).TriggersOnPropertyChanged = true;
        // The analysis base default is an enum lookup over every BestmixAnalysisBase value, and
        // WithHideClear(false) is applied to it. Its callback writes the setting by property name.
        modelFormContext.AddFieldEnumLookup(BestmixToken.Field_DefaultValue, x => x.Settings.IngredientDetailAnalysisBaseName, BestmixAnalysisBase.GetAll(),
                o => SetSettingsEnum(o, nameof(ConfigurationSettings.IngredientDetailAnalysisBaseName), true), displayWidth: DisplayWidth.W300)
            .WithDynamicIsVisible(() => Entity.Settings.DoChangeAnalysisBase).WithIndentation().WithHideClear(false);
        // The price base action appears only when ShowPrices is true, so the form may hold three
        // or four action pairs, plus the status pair when statuses are used.
        if (ShowPrices)
        {
            modelFormContext.AddFieldCheckBox(BestmixToken.Field_PriceBase, x => x.Settings.DoChangePriceBase, OnDoChangePriceBase).TriggersOnPropertyChanged = true;
            modelFormContext.AddFieldEnumLookup(BestmixToken.Field_DefaultValue, x => x.Settings.IngredientDetailPriceBaseName, BestmixPriceBase.GetAll(),
                    o => SetSettingsEnum(o, nameof(ConfigurationSettings.IngredientDetailPriceBaseName), true), displayWidth: DisplayWidth.W300)
                .WithDynamicIsVisible(() => Entity.Settings.DoChangePriceBase).WithIndentation().WithHideClear(false);
        }
        modelFormContext.AddFieldCheckBox(BestmixToken.Field_Equation, x => x.Settings.DoChangeEquation, OnDoChangeEquation).TriggersOnPropertyChanged = true;
        modelFormContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_DefaultValue, x => x.Settings.ChangeEquation, equationList, equationFilter, null,
                o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeEquationId), true)).WithDynamicIsVisible(() => Entity.Settings.DoChangeEquation)
            .WithIndentation();
        // Entity is assigned after all fields are added, and the context is published only once it
        // is complete.
        modelFormContext.Entity = Entity;
        ActionsSettingsFormContext = modelFormContext;
    }

    /// <summary>
    /// Gérer la création du contexte pour le formulaire des actions lors de l'importation des clients
    /// <para>Si on a les droits, on peut ajouter le responsable & le modèle</para>
    /// </summary>
    private async Task CreateAndSetCustomerActionsSettingsFormContext()
    {
        // Only users the current user may read through Customer.ResponsibleId are offered, and the
        // lookup applies the default user filter on top of that.
        var userList = await ApiClient.GetListObjects<ListUser>();
        var responsibleList = Permissions.FilterForGivenDomainTypeSecurityProperty(userList, BestmixDomainType.Customer, nameof(Customer.ResponsibleId), minimumRequiredPermission: EntityPermission.Read);
            
        var directoryobjectTemplateList = await ApiClient.GetListObjects<ListCustomerTemplate>();
        var templateList = Permissions.FilterForGivenDomainTypeSecurityProperty(directoryobjectTemplateList, BestmixDomainType.Customer, nameof(Customer.TemplateId), minimumRequiredPermission: EntityPermission.Read);
        var modelFormContext = new NorrorelFormContext<Configuration>(this);
        // Unlike the ingredient form, the default-value fields here carry no dynamic visibility
        // and the checkboxes do not set TriggersOnPropertyChanged.
        modelFormContext.AddFieldCheckBox(BestmixToken.UiLabel_ChangeResponsible, x => x.Settings.DoChangeResponsible, OnDoChangeResponsibleEdited);
        modelFormContext.AddFieldForeignKeyLookup(
            null,
            this,
            BestmixToken.Field_DefaultValue,
            x => x.Settings.ChangeResponsible,
            responsibleList,
            UserHelper.GetDefaultUserFilter(),
            null,
            o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeResponsibleId), true)).WithIndentation();
        // Reuses the DoChangeTemplate flag and OnDoChangeEdited callback of the ingredient form,
        // but writes the default into ChangeCustomerTemplateId.
        modelFormContext.AddFieldCheckBox(BestmixToken.UiLabel_ChangeTemplate, x => x.Settings.DoChangeTemplate, OnDoChangeEdited);
        modelFormContext.AddFieldForeignKeyLookup(
                null,
                this,
                BestmixToken.Field_DefaultValue,
                x => x.Settings.ChangeCustomerTemplate,
                templateList,
                null,
                null,
                o => SetSettingsForeignKey(o, nameof(ConfigurationSettings.ChangeCustomerTemplateId), true))
            .WithIndentation();
        // As with the ingredient form, Entity is set before the context replaces
        // ActionsSettingsFormContext.
        modelFormContext.Entity = Entity;
        ActionsSettingsFormContext = modelFormContext;
    }
}
