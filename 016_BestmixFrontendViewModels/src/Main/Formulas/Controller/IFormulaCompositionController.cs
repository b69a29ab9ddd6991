using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Controller
{
	/// <summary>
	/// Contract the formula edit screen offers its child controls, so they can reach the shared
	/// formula, template and caches and ask for refreshes without knowing the screen itself.
	/// </summary>
	public interface IFormulaCompositionController
	{
		Formula Formula { get; }

		IFormulaRelatedTemplate FormulaRelatedTemplate { get; }

		FormulaTranslatedEnumHelper TranslatedEnumHelper { get; }

		bool ShowReference { get; }

		IFormulaEditLockStrategy FormulaEditLockStrategy { get; }

		FormulaPushPullFrameworkCacheHelper FormulaPushPullFrameworkCacheHelper { get; }

		/// <summary>
		/// Set when the window is current displaying a single formula. This to set back Min- and Max inclusion rate.
		/// </summary>
		Action<double?, double?> InclusionRateSet { get; set; }

		/// <summary>
		/// Returns ingredient overlay descriptions keyed by int id; the flag chooses between the
		/// concentrate and the non-concentrate set.
		/// </summary>
		Task<Dictionary<int, string>> GetIngredientOverlayDescriptionsForCustomer(bool isConcentrate);
		/// <summary>
		/// Each tuple pairs a row with the rounded weight to show; a null weight is part of the
		/// accepted input, so callers may pass rows without a value.
		/// </summary>
		Task SetVisualRoundedWeight(List<(CompositionRow CompositionRow, double? VisualRoundedWeight)> rowsToSet);
		void RefreshExtraInformationOnTop();
		void RefreshPriceComparisonScreen();
		void RefreshAllergensAndClaims();
		void ReportUnavailableAndUnUsedMaterials();
		/// <summary>
		/// Takes a setting key and returns the key to use for the user's template, creating it when
		/// none exists yet.
		/// </summary>
		NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey settingKey);
		/// <summary>
		/// The constraint type tells which kind of nutrient value was set, so only the matching
		/// follow-up runs.
		/// </summary>
		void OnFormulaNutrientValueSet(int nutrientId, BestmixFormulaNutrientValueType constraintType);

		/// <summary>
		/// When the user modified a formula-material (offered or included), 
		/// sometimes the framework must be re-executed, to get the real outcome in the ui for a material for instance. [See task 100118]
		/// </summary>
		/// <param name="rowMaterialTypedId"></param>
		void SetMaterialHasChanges(NorrorelTypedId rowMaterialTypedId);

		Task RebindAnalysisAndApplyNutrientSelection();
		bool GetTemplateMandatoryNST();

		/// <summary>
		/// The possible NST could be limited, dependent on the group-access rights, but also by the nutrienttemplate-ingredients [see dialogs 'Copy Formula Into' and 'Replace Ingredient By'.]
		/// Then we only show those NST's the templates nutrienttemplate is based upon.
		/// </summary>
		/// <returns></returns>
		NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables();

		/// <summary>
		/// The flag chooses whether the entity behind the control is invalidated too, or only its
		/// display.
		/// </summary>
		Task InvalidateNutrientControl(bool invalidateEntity);
		Task InvalidateAllergenControl(bool invalidateEntity = false);
		Task InvalidateClaimControl(bool invalidateEntity = false);
		Task OnAfterIncludedIngredientEdited(int ingredientId);
		Task OnAfterIncludedMaterialEdited();

		bool IsViewMode { get; }

		/// <summary>
		/// Used by those child controllers that need to add 'manual' nutrients for those nutrient types to the
		/// cached collections, as they use shared collections. [see the sumnutrients and constructsupply for instance]
		/// </summary>
		/// <param name="formula"></param>
		void OnNutrientConstraintEdited(Formula formula);

		/// <summary>
		/// Called from the analysisviewmodel, when a real analysis value has been edited
		/// </summary>
		/// <param name="formula"></param>
		Task OnAnalysisValueChanged(Formula formula);
		/// <summary>
		/// The changes argument defaults to None, so callers that do not say what changed pass no
		/// extra change information.
		/// </summary>
		void OnMaterialConstraintEdited(Formula formula, SingleFormulaChanges singleFormulaChanges = SingleFormulaChanges.None);
		Task RoundProduct();
		void OnNutrientDeviationsEdited(Formula formula);
	}
}
