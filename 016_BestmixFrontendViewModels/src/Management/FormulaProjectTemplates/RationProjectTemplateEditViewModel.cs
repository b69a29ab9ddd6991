/*
 * Sets up the ration-project version of the formula project template editor. Each tab's visibility
 * comes from a function permission, and each grid's layout is stored under its own ration-specific
 * user setting key. When an entity opens, the base handling runs first, then parameter list
 * objects are loaded to build the validator, and last the general settings form is built with
 * batch weight and composition fields. Report definition selections are not created for multiblend
 * subtypes.
 */
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Management.Common;

namespace Bestmix.Frontend.ViewModels.Management.FormulaProjectTemplates
{
	/// <summary>
	/// Supplies the ration-specific permissions, settings keys and form fields to the generic
	/// template editor, bound to RationProjectTemplate.
	/// </summary>
	public class RationProjectTemplateEditViewModel : FormulaProjectTemplateEditViewModel<RationProjectTemplate>
	{
		protected override NorrorelDomainType FormulaProjectType => BestmixDomainType.RationProject;

		public override bool IsScreenSettingsVisible =>
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectTemplateEdit_Tab_ScreenSettings, false);

		public override bool IsNutrientSelectionsVisible =>
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectTemplateEdit_Tab_NutrientSelections,
				false);

		public override bool IsParametersVisible =>
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectTemplateEdit_Tab_Parameters, false);

		public override bool IsReportsVisible =>
			Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectTemplateEdit_Tab_Reports, false);

		public override bool IsExtraInformationOnTopVisible => Permissions.HasFunctionPermission(
			BestmixFunctionPermission.RationProjectTemplateEdit_Tab_ExtraInformationOnTop, false);

		public override async Task OnAfterEntityOpened()
		{
			// The base handling finishes before the validator and form are built, so both are
			// created after whatever the base prepares on open.
			await base.OnAfterEntityOpened();
			// Parameters are fetched again on every open and passed straight to the validator
			// rather than kept on this view model.
			var parameters = await ApiClient.GetListObjects<ListParameter>();
			Validator = new RationProjectTemplateValidator(this, parameters);
			// The form is built last, after Validator has been replaced.
			await CreateGeneralSettingsFormContextForRationProjectTemplate();
		}

		protected override NorrorelUserSettingKey FieldConfigurationsGridUserSettingKey =>
			UserSettingKey.RationProjectTemplate_Edit_FieldConfigurationsGrid;

		protected override NorrorelUserSettingKey TabsGridUserSettingKey =>
			UserSettingKey.RationProjectTemplate_Edit_TabsGrid;

		protected override NorrorelUserSettingKey CompositionColumnsGridUserSettingKey =>
			UserSettingKey.RationProjectTemplate_Edit_CompositionColumnsGrid;

		protected override NorrorelUserSettingKey AnalysisColumnsGridUserSettingKey =>
			UserSettingKey.RationProjectTemplate_Edit_AnalysisColumnsGrid;

		public async Task CreateGeneralSettingsFormContextForRationProjectTemplate()
		{
			// The base method supplies the shared general settings fields; the ration-only fields
			// below are appended to that same context.
			var generalSettingsFormContext = await CreateGeneralSettingsFormContext();

			var workingDataSet = new WorkingDataSet(this.ClientContext);

			// With no unit system the text is null, and that null is what reaches the postfix
			// token two lines down.
			var compositionUnitText = workingDataSet.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;

			// The field shows VisualBatchWeight and sends edits through SetBatchWeight instead of
			// writing the property directly.
			var batchWeightField = generalSettingsFormContext.AddFieldNumeric(BestmixToken.Field_BatchWeight,
				x => x.VisualBatchWeight, (DisplayWidth)150, SetBatchWeight);
			batchWeightField.PostfixToken = NorrorelTranslateToken.FromText(compositionUnitText);
			batchWeightField.NumberOfDecimals = 2;

			var compositionDisplayTypes = BestmixCompositionDisplayType.GetAll();

			// The lookup offers every composition display type, and a change is sent through the
			// change-composition-type API function instead of being set locally.
			generalSettingsFormContext.AddFieldEnumLookup(this, BestmixToken.Navigation_Composition,
				x => x.CompositionTypeName, compositionDisplayTypes,
				Domain.ApiFunctions.ApiFunction.RationProjectTemplateChangeCompositionType).WithIsRequired();

			// A delegate rather than a captured value, so the form always reads whatever Entity
			// currently is.
			generalSettingsFormContext.DynamicEntity = () => Entity;
			// Assigned only once all fields have been added.
			GeneralSettingsFormContext = generalSettingsFormContext;
		}

		public override void CreateReportDefinitionSelections()
		{
			// For a multiblend subtype this returns early and leaves
			// ProjectItemReportDefinitionSelection as it was.
			if (Entity.DomainSubTypeName == BestmixFormulaProjectType.MultiblendProject.Name) return;

			// The generic argument is the base editor type, and the grid layout key is the shared
			// formula project template key, not a ration-specific one.
			ProjectItemReportDefinitionSelection =
				ReportDefinitionSelectionValueViewModel<
						FormulaProjectTemplateEditViewModel<RationProjectTemplate>>.Build(this,
					UserSettingKey.FormulaProjectTemplate_Edit_ReportDefinitionSelectionGrid,
					false);
		}
	}
}
