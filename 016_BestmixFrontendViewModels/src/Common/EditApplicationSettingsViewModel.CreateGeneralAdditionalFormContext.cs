/*
 * Builds the form for the additional-options section of the application settings dialog. It adds a
 * title, then a run of checkboxes bound to ApplicationSettings properties, each followed by an
 * explanatory label except the last. Every checkbox gets an information dialog command built from
 * an image, a title token and a message token. Read-only state is fixed for one field, computed on
 * demand from view model properties for most others, and not set for the approval-role and
 * customer-filter fields. The dimensions pair is added only when permissions include the dimension
 * feature, and the finished form is bound to WorkingCopy before it is returned.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
	/// <summary>
	/// Creates a new context on each call and hands it to the caller. The Add calls run in
	/// sequence, so fields are registered in the order they are written here.
	/// </summary>
	private NorrorelFormContext<ApplicationSettings> CreateGeneralAdditionalFormContext(Expression<Func<bool>> areDetailsScreenOpen)
	{
		// Passing this links the form context to this view model. The same instance is also passed
		// to every information dialog command below.
		NorrorelFormContext<ApplicationSettings> generalAdditionalFormContext = new NorrorelFormContext<ApplicationSettings>(this);
		generalAdditionalFormContext.AddFieldTitle(BestmixToken.Field_EnableAdditionalOptions);
		// Recipe versions is marked read-only with a constant true, so this checkbox cannot be
		// edited here whatever the dialog state.
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseRecipeVersions.TranslateToken, (ApplicationSettings entity) => entity.UseRecipeVersions).WithIsReadOnly(true).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_UseRecipeVersionInfoTitle, BestmixToken.UiLabel_UseRecipeVersionsInfoMessage, this));
		// The lambda reads UseRecipeStatusesReadOnly each time it is invoked. The read-only state
		// therefore follows the property's current value rather than a value captured when the
		// form is built.
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseRecipeStatuses.TranslateToken, (ApplicationSettings entity) => entity.UseRecipeStatuses).WithDynamicIsReadOnly(() => UseRecipeStatusesReadOnly).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_EnableRecipeStatuses, BestmixToken.UiLabel_UseRecipeStatusesInfoMessage, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteStatusesRecipe);
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseStatuses.TranslateToken, (ApplicationSettings entity) => entity.UseStatuses).WithDynamicIsReadOnly(() => UseStatusesReadOnly).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_EnableOtherStatuses, BestmixToken.UiLabel_UseOtherStatusesInfoMessage, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteStatusesOther);
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.EnablePackaging.TranslateToken, (ApplicationSettings entity) => entity.EnablePackaging).WithDynamicIsReadOnly(() => EnablePackagingReadOnly).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_EnablePackagingInfoTitle, BestmixToken.UiLabel_EnablePackagingInfoMessage, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteEnablePackaging);
		// The Bestmix feature value is cast to the framework's feature type for the permission
		// check. Without the feature, neither the dimensions checkbox nor its label is added.
		if (base.Permissions.HasFeature((NorrorelFeature)BestmixFeature.Dimension, false))
		{
			generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseDimensions.TranslateToken, (ApplicationSettings entity) => entity.UseDimensions).WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_UseDimensionsInformation, BestmixToken.UiLabel_WhenCheckingUseDimensions, this));
			generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteDimensions);
		}
		// Articles, premix and dimensions all use AreDetailsScreenFromMainTabOpened as their
		// read-only condition, so they lock and unlock together.
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseArticles.TranslateToken, (ApplicationSettings entity) => entity.UseArticles).WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_UseArticlesInformation, BestmixToken.UiLabel_WhenCheckingUseArticles, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteArticles);
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UsePremix.TranslateToken, (ApplicationSettings entity) => entity.UsePremix).WithDynamicIsReadOnly(() => AreDetailsScreenFromMainTabOpened).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_PremixInformation, BestmixToken.UiLabel_WhenCheckedUsePremix, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeletePremixRecipesAndTemplates);
		// Approval roles has no read-only condition attached here, unlike the surrounding status,
		// packaging and compendium fields.
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseApprovalRoles.TranslateToken, (ApplicationSettings entity) => entity.UseApprovalRoles).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_UseApprovalRolesInformation, BestmixToken.UiLabel_WhenCheckedUseApprovalRoles, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteApprovalRoles);
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.UseCompendiumRules.TranslateToken, (ApplicationSettings entity) => entity.UseCompendiumRules).WithDynamicIsReadOnly(() => CompendiumRuleReadOnly).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, BestmixToken.UiLabel_UseCompendiumRulesInformationTitle, BestmixToken.UiLabel_UseCompendiumRulesInformationMessage, this));
		generalAdditionalFormContext.AddFieldLabel(BestmixToken.Field_DeleteCompendiumRules);
		// The customer filter is the only field whose dialog tokens come from
		// NorrorelTranslateToken instead of BestmixToken. It is also the only checkbox with no
		// label after it.
		generalAdditionalFormContext.AddFieldCheckBox(BestmixApplicationSettingKey.EnableCustomerOverViewFilter.TranslateToken, (ApplicationSettings entity) => entity.EnableCustomerOverviewFilter).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.General, NorrorelTranslateToken.UILabel_EnableCustomerFilterInfoTitle, NorrorelTranslateToken.UILabel_EnableCustomerFilterInfoMessage, this));
		// Assigned after all fields are added. The property selectors above, such as entity =>
		// entity.UseArticles, apply to this WorkingCopy instance.
		generalAdditionalFormContext.Entity = WorkingCopy;
		return generalAdditionalFormContext;
	}
}
