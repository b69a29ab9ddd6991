/*
 * Adapts the generic formula-project editor to ration projects. It supplies ration-specific
 * permission checks, tab visibility, child tab view models, a validator, user-setting defaults,
 * and the export, report and CalveTix actions. It keeps the project's material list in step with
 * the project: RefreshMaterials runs after the entity is opened, after a pricelist change, and
 * after formulas or ingredients are added or removed, unless a blocking formula stops it. The
 * EntityOpened flag gates OnSelectionTabChanged, which the parameter tab calls back into to rerun
 * the project equation. AppSettings is built once the entity is open and is handed to the CalveTix
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Formula = Bestmix.Domain.DomainObjects.Formulas.Formula;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
	/// <summary>
	/// The generic arguments bind the shared formula-project base to the ration project, ration
	/// template, ration and ration list types.
	/// </summary>
	public class RationProjectEditViewModel :
		FormulaProjectEditViewModel<RationProject, RationProjectTemplate, Ration, RationTemplate, ListRation>
	{
		public override NorrorelImage ExportFormulaProjectImage => BestmixImage.ExportRationProjects;

		public override NorrorelTranslateToken ExportFormulaProjectToken => BestmixToken.Button_ExportRationProject;

		/// <summary>
		/// Unlike the flags below, this permission is looked up from the domain type and API
		/// function pair rather than from a named permission constant.
		/// </summary>
		protected override bool HasFunctionOptimize
		{
			get
			{
				return Permissions.HasFunctionPermission(
					NorrorelFunctionPermission.GetFunctionPermission(BestmixDomainType.RationProject,
						ApiFunction.ProjectOptimize));
			}
		}

		protected override bool HasFunctionProjectEquation
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ProjectEquation);
			}
		}

		protected override bool HasFunctionItemReport
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ItemReport);
			}
		}

		/// <summary>
		/// A CustomerId of -1 counts as not customer-specific. A null Entity, as before opening,
		/// also yields false.
		/// </summary>
		public bool IsCustomerSpecific
		{
			get { return Entity != null && ((RationProject)Entity).CustomerId != -1; }
		}

		/// <summary>
		/// Needs both the permission and a customer-specific project. With the permission but
		/// CustomerId -1, the result is false.
		/// </summary>
		public override bool HasFunctionCustomerValues
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_CustomerValues) && IsCustomerSpecific;
			}
		}

		protected override bool HasFunctionEvaluationParametrics
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_EvalParametrics);
			}
		}

		/// <summary>
		/// These three equation flags check RationFunction_ permissions, the keys for single
		/// rations, rather than the RationProjectFunction_ keys used by the other flags.
		/// </summary>
		protected override bool HasFunctionFormulaRequirementsEquation
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ReqEquation);
			}
		}

		protected override bool HasFunctionFormulaEvaluationEquation
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_EvalEquation);
			}
		}

		protected override bool HasFunctionFormulaFinancialEquation
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_FinanEquation);
			}
		}

		protected override bool HasFunctionShowResultParameters
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ShowResultParameters);
			}
		}

		protected override bool HasFunctionSiteFilter
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_SiteFilter);
			}
		}

		protected override bool HasFunctionFormulaProjectExport
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ExportRationProjects);
			}
		}

		protected override bool HasFunctionManageResultParameterValues
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ManageResultParameterValues);
			}
		}

		protected override bool HasFunctionManageResultParameterTargets
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ManageResultParameterTargets);
			}
		}

		protected override bool HasFunctionManageResultParameterMinMax
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectFunction_ManageResultParameterMinMax);
			}
		}

		/// <summary>
		/// Stays null until OnAfterEntityOpened assigns it. The CalveTix button reads it only when
		/// clicked.
		/// </summary>
		private ApplicationSettings mAppSettings;
		private ApplicationSettings AppSettings
		{
			get { return mAppSettings; }
			set
			{
				if (Equals(mAppSettings, value)) return;
				mAppSettings = value;
				OnPropertyChanged(nameof(AppSettings));
			}
		}

		private bool mEntityOpened;
		/// <summary>
		/// Set to true once the entity is opened and never reset here. It raises a change
		/// notification only when the value actually changes.
		/// </summary>
		public bool EntityOpened
		{
			get { return mEntityOpened; }
			private set
			{
				if (mEntityOpened == value) return;
				mEntityOpened = value;
				OnPropertyChanged(nameof(EntityOpened));
			}
		}

		/// <summary>
		/// Hides the base class's manual refresh button. This class refreshes materials itself
		/// after opening and after each formula, ingredient or pricelist change.
		/// </summary>
		protected override bool HasRefreshMaterialsButton { get { return false; } }

		/// <summary>
		/// Passes the ration-project user-setting category to the base constructor.
		/// </summary>
		public RationProjectEditViewModel()
			: base(BestmixUserSettingCategory.RationProject)
		{
		}

		/// <summary>
		/// Runs the base open logic first, then builds settings and sets the flag. The flag is set
		/// before the material refresh is awaited, so tab-change handling is already active while
		/// that refresh runs.
		/// </summary>
		public override async Task OnAfterEntityOpened()
		{
			await base.OnAfterEntityOpened();
			AppSettings = new ApplicationSettings(ClientContext);
			EntityOpened = true;
			await RefreshMaterials();
		}

		/// <summary>
		/// Declared async void because it is passed as a plain callback to the parameter view
		/// model, so callers cannot await it or observe its exceptions. The equation runs only if
		/// all four conditions hold. For example, with the entity open, an input changed, automatic
		/// run on and the equation runnable, switching tabs runs it once. The flag reset then
		/// prevents reruns until another input changes.
		/// </summary>
		public async void OnSelectionTabChanged()
		{
			if (EntityOpened && (InputParameterValueChanged && AutomaticRunEquation && CanRunEquation))
			{
				await RunProjectEquation();
				// The bit flags name the child views whose data is refreshed from the equation
				// result: formulas, materials, nutrients and the parameters overview.
				await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas | FormulaProjectViewModelType.Materials | FormulaProjectViewModelType.Nutrients | FormulaProjectViewModelType.ParametersOverview);
				InputParameterValueChanged = false;
			}
		}

		public override async Task OnAfterPricelistChanged()
		{
			// Unless a formula blocks the project (the refresh is then skipped), prices from the
			// previous pricelist are dropped first, so the refresh fills prices only from the new
			// pricelist and no old price survives on a material.
			if (!FormulaProjectHelper.HasBlockingFormula(Entity))
			{
				Entity.Materials.ForEach(x => x.Prices.Clear());
			}
			// Updates the pricelist information display before the materials are refreshed.
			SetPricelistExtraInformationOnTop();
			await RefreshMaterials();
			// Unlike OnSelectionTabChanged, this path does not require an input change. It reruns
			// the equation whenever the automatic-run condition allows, because the prices have
			// changed.
			if (CanAutomaticRunEquationInRationProject)
			{
				await RunProjectEquation();
				await OnAfterExecuteProjectEquation(FormulaProjectViewModelType.Formulas | FormulaProjectViewModelType.Materials | FormulaProjectViewModelType.Nutrients | FormulaProjectViewModelType.ParametersOverview);
			}
		}

		/// <summary>
		/// In this handler and the three after it, materials are refreshed before the base handler
		/// runs.
		/// </summary>
		public override async Task OnAfterFormulasAdded()
		{
			await RefreshMaterials();
			await base.OnAfterFormulasAdded();
		}

		public override async Task OnAfterFormulasRemoved(IEnumerable<NorrorelTypedId> formulaTypedIds)
		{
			await RefreshMaterials();
			await base.OnAfterFormulasRemoved(formulaTypedIds);
		}

		public override async Task OnAfterIngredientAdded()
		{
			await RefreshMaterials();
			await base.OnAfterIngredientAdded();
		}

		public override async Task OnAfterIngredientRemoved()
		{
			await RefreshMaterials();
			await base.OnAfterIngredientRemoved();
		}

		/// <summary>
		/// Picks the start tab from the template's DefaultTabName. Every named tab except General
		/// falls back to General when it is hidden. For example, "Nutrients" with
		/// IsNutrientsVisible false activates General. An unrecognised name, or the case mismatch
		/// of "general", activates nothing.
		/// </summary>
		protected override async Task ActivateDefaultTab()
		{
			switch (ProjectTemplate.TemplateSettings.TabSettings.DefaultTabName)
			{
				case "General":
					await ActivateItemAsync(FormulaProjectGeneralViewModel);
					break;
				case "Parameters":
					if (IsParametersVisible)
					{
						await ActivateItemAsync(FormulaProjectParameterViewModel);
					}
					else
					{
						await ActivateItemAsync(FormulaProjectGeneralViewModel);
					}
					break;
				// The template name for the formulas tab is "Rations", matching the Rations tab
				// key used in IsFormulasVisible.
				case "Rations":
					if (IsFormulasVisible)
					{
						await ActivateItemAsync(FormulaProjectFormulasViewModel);
					}
					else
					{
						await ActivateItemAsync(FormulaProjectGeneralViewModel);
					}
					break;
				case "Materials":
					if (IsMaterialsVisible)
					{
						await ActivateItemAsync(FormulaProjectMaterialsViewModel);
					}
					else
					{
						await ActivateItemAsync(FormulaProjectGeneralViewModel);
					}
					break;
				case "Nutrients":
					if (IsNutrientsVisible)
					{
						await ActivateItemAsync(FormulaProjectNutrientsViewModel);
					}
					else
					{
						await ActivateItemAsync(FormulaProjectGeneralViewModel);
					}
					break;
				case "Overview":
					if (IsOverviewVisible)
					{
						await ActivateItemAsync(FormulaProjectParametersOverviewViewModel);
					}
					else
					{
						await ActivateItemAsync(FormulaProjectGeneralViewModel);
					}
					break;
				case "SideBySide":
					if (IsSideBySideVisible)
					{
						await ActivateItemAsync(FormulaProjectSideBySideViewModel);
					}
					else
					{
						await ActivateItemAsync(FormulaProjectGeneralViewModel);
					}
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Exports only when HandlePendingChanges returns true; otherwise nothing happens.
		/// </summary>
		protected override async Task ExportFormulaProject()
		{
			if (await HandlePendingChanges())
			{
				// Selects just this project's id plus every parameter id from the template that is
				// not blocked.
				var entitySelection = new SelectedEntitiesForConfiguration(new List<int> { Entity.Id },
					ProjectTemplate.ParameterSelections
						.Where(p => !p.IsBlocked)
						.Select(p => p.ParameterId)
						.ToList(), true);
				var importExportWizardHelper = new ImportExportWizardHelper(this);
				await importExportWizardHelper.ShowExportFormulaProjectWizardFromWithinFormulaProject(entitySelection, BestmixDomainType.RationProject);
			}
		}

		/// <summary>
		/// The validator gets this view model, the project template and the current data language
		/// id.
		/// </summary>
		protected override Task<IValidator> CreateValidator()
		{
			return Task.FromResult<IValidator>(new RationProjectValidator(this, ProjectTemplate, Wds.DataLanguageId));
		}

		/// <summary>
		/// Hands OnSelectionTabChanged to the parameter tab, which is how tab switches there can
		/// trigger an automatic equation run.
		/// </summary>
		protected override IFormulaProjectParameterViewModel<RationProject> GetFormulaProjectParameterViewModel()
		{
			return new RationProjectParameterViewModel(OnSelectionTabChanged);
		}

		protected override IFormulaProjectFormulasViewModel GetFormulaProjectFormulasViewModel()
		{
			// Only the formulas tab receives the Controller; the nutrients and side-by-side tabs
			// are built without arguments.
			return new RationProjectFormulasViewModel(Controller);
		}

		protected override IFormulaProjectNutrientsViewModel GetFormulaProjectNutrientsViewModel()
		{
			return new RationProjectNutrientsViewModel();
		}

		protected override IFormulaProjectSideBySideViewModel GetFormulaProjectSideBySideViewModel()
		{
			return new RationProjectSideBySideViewModel();
		}

		/// <summary>
		/// Each tab needs its permission and a template setting marking it visible. A null
		/// template, settings or tab settings makes the chain null, and the == true comparison then
		/// gives false. The side-by-side tab also requires SideBySideAllowed.
		/// </summary>
		public override bool IsParametersVisible
		{
			get
			{
				return
					Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectEdit_Tab_Parameters) &&
					ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Parameters.Name) == true;
			}
		}

		public override bool IsFormulasVisible
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectEdit_Tab_Rations) &&
					ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Rations.Name) == true;
			}
		}

		public override bool IsMaterialsVisible
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectEdit_Tab_Materials) &&
					ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Materials.Name) == true;
			}
		}

		public override bool IsNutrientsVisible
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectEdit_Tab_Nutrients) &&
					ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Nutrients.Name) == true;
			}
		}

		public override bool IsOverviewVisible
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectEdit_Tab_Overview) &&
					ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.Overview.Name) == true;
			}
		}

		public override bool IsSideBySideVisible
		{
			get
			{
				return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationProjectEdit_Tab_SidebySide) && SideBySideAllowed &&
					ProjectTemplate?.TemplateSettings?.TabSettings?.IsTabVisible(FormulaProjectTabKey.SideBySide.Name) == true;
			}
		}

		/// <summary>
		/// Builds the edit form's field settings from the template's intermediate screen settings
		/// for its domain type and subtype.
		/// </summary>
		internal override List<NorrorelFormTemplateSetting> GetPropertySettings()
		{
			return TemplateSettingsHelper.GetFormTemplateSettingsForEdit<FormulaProjectFormFieldKey>(
				ProjectTemplate.TemplateSettings.IntermediateScreenSettings,
				ProjectTemplate.ForDomainType,
				ProjectTemplate.DomainSubType);
		}

		/// <summary>
		/// Each value is read as JSON from the user-settings vault. A missing or null value falls
		/// back to a default: true for the evaluation and financial equations, false for the
		/// project equation. So a new user gets automatic ration equations but no automatic project
		/// equation.
		/// </summary>
		protected override void GetUserSettings()
		{
			AutomaticRunEvaluationEquation =
				((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.
					UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;
			AutomaticRunFinancialEquation =
				((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.
					UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
			AutomaticRunEquation =
				((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.
					UserSettingsRationProject_AutomaticEquation.Name).FromJson<bool?>() ?? false;
		}

		/// <summary>
		/// Without the item report permission, this returns silently.
		/// </summary>
		protected override async Task ShowReportWizard()
		{
			if (!HasFunctionItemReport)
			{
				return;
			}

			List<int> additionalFormulaProjectIds = new List<int>() { Entity.Id };
			var helper = new ReportWizardHelper<RationProject, ListRationProject>(this, true, this);
			// Offers only the report definitions selected in the ration-project template, and
			// passes this project's id as the selected item.
			List<int> reportDefinitionIds = ((RationProjectTemplate)ProjectTemplate).ReportDefinitionSelections.Select(rd => rd.ReportDefinitionId).ToList();
			await helper.ShowReportWizard(Entity, new NorrorelFilter<ListReportDefinition>(filterProperty: x => x.Id, reportDefinitionIds), selectedEntityItems: additionalFormulaProjectIds);
		}

		/// <summary>
		/// Adds the CalveTix button after the base buttons are built, and only when at least one of
		/// the three LCIA features is present. The button is enabled while HasAccessRead is true.
		/// </summary>
		public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
		{
			await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
			if (Permissions.HasFeature(BestmixFeature.CalveTixLCIAPigs, false) ||
				Permissions.HasFeature(BestmixFeature.CalveTixLCIADairy, false) ||
				Permissions.HasFeature(BestmixFeature.CalveTixLCIAPoultry, false))
			{
				buttonGroupsCollection.AddToSpecificGroup(80,
					new NorrorelMenuButton(BestmixToken.Button_CalveTix, BestmixImage.CalveTix,
						CommandBuilder.CreateAsync(() => OpenCalveTixHelper.OpenCalveTix(this, AppSettings)),
						() => HasAccessRead, 235));
			}
		}

		/// <summary>
		/// Returns at once when a blocking formula is present, so neither the server refresh, the
		/// warning, nor the price and site updates happen.
		/// </summary>
		private async Task RefreshMaterials()
		{
			if (FormulaProjectHelper.HasBlockingFormula(Entity))
			{
				return;
			}

			// Runs the server-side refresh on the entity. Afterwards, HasRemovedMaterials reports
			// whether materials were dropped, and a warning box is shown when they were.
			await ExecuteFunction(ApiFunction.ProjectRefreshMaterials, Entity);
			if (Entity.HasRemovedMaterials)
			{
				DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_FormulaProjectMaterialPermissionsMessage, NorrorelTranslateToken.NullToken, MsgBoxButton.OK, MsgBoxImage.Warning, showAsPopup: false, disableOwner: false, defaultButton: MsgBoxResult.Yes);
			}

			// Reapplies the site-filter flags and then the material prices for the currently
			// selected site, since the refresh may have changed the material list.
			FormulaProjectHelper.ApplyHasFormulasForSiteFilter(Entity, SelectedSiteForFilter.Id);
			FormulaProjectHelper.ApplyMaterialPrices(Entity, SelectedSiteForFilter.Id, true);
			// The null-conditional call skips notifying the materials tab when its view model is
			// null.
			FormulaProjectMaterialsViewModel?.OnAfterRefreshMaterials();
		}
	}
}
