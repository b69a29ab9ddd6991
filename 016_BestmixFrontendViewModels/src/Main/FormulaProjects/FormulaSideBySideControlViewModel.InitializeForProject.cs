/*
 * Sets up the side-by-side comparison view model for a formula project. It stores the project,
 * permissions and user-setting keys, and reads the remembered value types and
 * automatic-calculation flags. It then calls the InitializeSideBySide API function, adopts the
 * returned side-by-side entity and registers it as a working copy. Last, it restores saved view
 * and filter choices and builds the composition, analysis, nutrient selection table and parameter
 * contexts in a fixed order. A wait cursor and a busy indicator stay active for the whole
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

public partial class FormulaSideBySideControlViewModel : ViewModelBase, IFormulaSideBySideControlViewModel, IHasEntity<SideBySide>, IHasEntity, IHasNutrientSelectionTable, ICanHaveMultipleViews
{
	public async Task InitializeForProject(
		FormulaProject project,
		FormulaProjectTemplate projectTemplate,
		NorrorelUserSettingKey formulaAnalysisNstKey,
		NorrorelUserSettingKey formulaCompositionFilterKey,
		NorrorelUserSettingKey formulaAnalysisViewKey,
		NorrorelUserSettingKey formulaAnalysisFilterKey,
		NorrorelUserSettingKey formulaCompositionValueTypeSettingKey,
		NorrorelUserSettingKey formulaAnalysisValueTypeSettingKey,
		NorrorelUserSettingKey formulaCompositionGridSettingKey,
		NorrorelUserSettingKey formulaAnalysisGridSettingKey,
		NorrorelUserSettingKey formulaParametersGridSettingKey,
		int formulaSiteIdForFilter)
	{
		// Both using blocks dispose when the method leaves, including by exception, so the wait
		// cursor and busy state never outlive the initialization.
		using (WaitCursor.CreateWaitCursor())
		using (var busyIndicator = new Norrorel.Framework.Frontend.Classes.BusyIndicator(this, CompositionGridContext, AnalysisGridContext, ParameterGridContext))
		{
			Project = project;

			// Only recipe and ration projects set the two permission flags; any other project type
			// leaves their current values unchanged.
			if (Project is RecipeProject)
			{
				HasFunctionManageLowerAndUpperLimits = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits);
				HasFunctionManageNutrientTargets = Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ManageNutrientTargets);
			}
			else if (Project is RationProject)
			{
				HasFunctionManageLowerAndUpperLimits = Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);
				HasFunctionManageNutrientTargets = Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageNutrientTargets);
			}

			_projectTemplate = projectTemplate;
			// The application settings object is built from the client context and supplies the
			// system dry matter nutrient id read on the next line.
			_applicationSettings = new(ClientContext);
			DryMatterId = _applicationSettings.SystemNutrientDryMatterId;
			FormulaAnalysisNstSettingKey = formulaAnalysisNstKey;
			FormulaCompositionFilterSettingKey = formulaCompositionFilterKey;
			FormulaAnalysisViewSettingKey = formulaAnalysisViewKey;
			FormulaAnalysisFilterSettingKey = formulaAnalysisFilterKey;
			FormulaCompositionValueTypeSettingKey = formulaCompositionValueTypeSettingKey;
			FormulaAnalysisValueTypeSettingKey = formulaAnalysisValueTypeSettingKey;
			FormulaCompositionGridSettingKey = formulaCompositionGridSettingKey;
			FormulaAnalysisGridSettingKey = formulaAnalysisGridSettingKey;
			FormulaParametersGridSettingKey = formulaParametersGridSettingKey;
			_formulaSiteIdForFilter = formulaSiteIdForFilter;

			MandatoryNST = _projectTemplate.MandatoryNST;

			var valueTypeFromGrid = UserSettingsService.Data.GetValueForKey(FormulaCompositionValueTypeSettingKey.Name);
			// With no stored setting, the composition column falls back to Amount, and the
			// analysis column below falls back to Value.
			var compositionType = valueTypeFromGrid ?? BestmixSideBySideCompositionColumn.Amount.Name;

			var valueFromGridAnalysis = UserSettingsService.Data.GetValueForKey(formulaAnalysisValueTypeSettingKey.Name);
			var analysisType = valueFromGridAnalysis ?? BestmixSideBySideAnalysisColumn.Value.Name;

			// The API function receives these values in list order: the composition type then the
			// analysis type, and the composition decimals then the price decimals.
			List<string> arguments = [compositionType, analysisType];
			List<int> intArguments = [_controller.CompositionDecimals, _controller.PriceValuesDecimals];

			// Any project that is not a recipe reads the ration key, and when the lookup yields no
			// boolean the flag defaults to true, as does the financial flag below.
			AutomaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(Project is RecipeProject
					? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name
					: UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name)
				.FromJson<bool?>() ?? true;
			AutomaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(Project is RecipeProject
					? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name
					: UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name)
				.FromJson<bool?>() ?? true;

			FunctionResponse response = await ExecuteFunction(ApiFunction.InitializeSideBySide, Project, new FunctionArgument().WithStringList(arguments).WithIntList(intArguments));
			// The overlay call is awaited after the API call returns but before its response is
			// read.
			await SetIngredientsWithOverlays();

			var dto = response.Result.Json.FromJson<Bestmix.Domain.Dtos.Projects.InitializeSideBySideResponse>();
			// The reference setup runs on the deserialized side-by-side before it becomes Entity
			// and gets the translated enum token.
			dto.SideBySide.SetSideBySideReference();
			Entity = dto.SideBySide;
			Entity.TranslatedEnumKey = _controller.ProjectTranslatedEnumHelper.Token;

			// The new entity is registered as a sub working copy belonging to Project.
			ApiClient.RegisterSubWorkingCopies(Project, [ Entity ]);
			
			// The backup state is extended with whichever newly opened formulas the response
			// lists: recipes for a recipe project, rations for every other project.
			if (Project is RecipeProject)
			{
				await _controller.ExtendBackupState(dto.NewlyOpenedRecipes);
			}
			else
			{
				await _controller.ExtendBackupState(dto.NewlyOpenedRations);
			}

			string? compositionView = UserSettingsService.Data.GetValueForKey(formulaCompositionFilterKey.Name);
			// Saved view names replace the current ones only when a setting exists, so otherwise
			// the existing names stay.
			if (compositionView != null)
			{
				MaterialViewName = compositionView;
			}

			string? analysisView = UserSettingsService.Data.GetValueForKey(formulaAnalysisViewKey.Name);
			if (analysisView != null)
			{
				AnalysisNutrientViewName = analysisView;
			}

			string? analysisFilter = UserSettingsService.Data.GetValueForKey(formulaAnalysisFilterKey.Name);
			// A blank or missing filter selects every non-concentrate value type for the formula's
			// liquid recipe; otherwise the saved JSON list of names is mapped back to value types.
			UserSelectedAnalysisBaseValues = string.IsNullOrWhiteSpace(analysisFilter)
				? FormulaNutrientConstraintHelper.GetAllNonConcentrate(_controller.Formula.LiquidRecipe)
				: analysisFilter.FromJson<List<string>>().Select(BestmixFormulaNutrientValueType.GetByName).ToList();
			// InConcentrate is removed in both cases, so a saved filter cannot bring it back.
			UserSelectedAnalysisBaseValues.Remove(BestmixFormulaNutrientValueType.InConcentrate);
			// _filtersAnalysis receives the same list instance, so later changes to either list
			// show in both.
			_filtersAnalysis = UserSelectedAnalysisBaseValues;
			
			CreateAndSetCompositionValueFormContext();
            CreateAndSetCompositionGridContext();
            CreateAndSetCompositionButtons();
            ApplyCompositionFilters();
            CreateAndSetAnalysisValueFormContext();
            await CreateAnalysisFilterContext();
            await CreateAndSetNutrientSelectionTableFormContext();
            // Candidate nutrient selection tables come from the project template, and the saved
            // key decides which one is selected.
            var possibleNutrientSelectionTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_projectTemplate);
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTables, formulaAnalysisNstKey);
            await Initialize();
            CreateAndSetAnalysisGridContext();
            SetViewAndFilterAnalysis();
            CreateAndSetParameterGridContext();
		}
	}

    private void CreateAndSetCompositionValueFormContext()
    {
       NorrorelFormContext<SideBySide> context = new();
       var validTypes = FormulaProjectTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedSideBySideCompositionColumnTypes(_controller.ProjectTranslatedEnumHelper.Token);
       // The combobox offers only the composition column types translated under the controller's
       // token and calls SetCompositionValueType when the user picks one.
       context.AddFieldComboboxStyleLookup(NorrorelTranslateToken.Empty, x => x.CompositionValueTypeDto, () => validTypes, SetCompositionValueType)
           .WithDisplayWidth(DisplayWidth.Super);
       context.ShowLabels = false;
       // The lambda reads Entity each time it is used, so the form follows any later replacement
       // of the entity.
       context.DynamicEntity = () => Entity;
       CompositionValueFormContext = context;
   }
}
