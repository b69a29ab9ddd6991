/*
 * Decides whether a formula may be optimized, feeds the optimizer its inputs (overruling prices,
 * declaration constraint sets, a price cache), writes a solver solution back onto the formula, and
 * can save and later restore a formula tree's solution state. Its only shared state is the
 * injected business services, which it passes to every helper it creates. IsOptimizable is the
 * gate to run first. SolutionModel expects a solved model and mutates the formula in place.
 * BackupSolution and RestoreSolution work as a pair: restore needs the dictionary that backup
 * returned for the same main formula and the same formula objects.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using System;
using Bestmix.Optimization.Solvers;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Concurrent;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers
{
	public class FormulaOptimizationHelper
	{
		/// <summary>
		/// Provides the permission context checked in IsOptimizable and is handed to every helper
		/// constructed in this class.
		/// </summary>
		private readonly IBestmixSharedBusinessServices _businessServices;

		/// <summary>
		/// Helper voor het parsen van sheet formulas naar solver model
		/// Stelt ook reports samen die gebruikt worden om de formules aan te passen op basis van de solver resultaten
		/// </summary>
		/// <param name="businessServices"></param>
		public FormulaOptimizationHelper(IBestmixSharedBusinessServices businessServices)
		{
			_businessServices = businessServices;
		}

		/// <summary>
		/// Checks if a formula is optimizable, and also checks of conditioned constraints are eligible
		/// </summary>
		/// <param name="mainFormula"></param>
		/// <param name="optimizationType"></param>
		/// <returns></returns>
		public async Task<TokenWithParameters?> IsOptimizable(Formula mainFormula, OptimizationType optimizationType)
		{
			// Null means the formula may be optimized; otherwise the token names the first check
			// that failed in the chain below, so the order of the checks decides which message the
			// user gets.
			TokenWithParameters? isOptimizable = null;
			// if no ingredient pricelist: not optimizable
			if (!mainFormula.IngredientPricelistId.HasValue)
			{
				isOptimizable = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNoPricelist);
			}
			// if no materials: not optimizable
			else if (!mainFormula.MaterialConstraints.Any())
			{
				isOptimizable = new TokenWithParameters(BestmixToken.ErrMsg_CannotOptimizeNoMaterials);
			}
			// if formula is manual or fixed, not optimizable
			else if (mainFormula.CompositionStateName != null && mainFormula.CompositionStateName
					!= BestmixFormulaCompositionState.Free.Name)
			{
				// A null composition state counts as free; Manual gets its own message and every
				// other non-free state gets the fixed message.
				isOptimizable = new TokenWithParameters(
					mainFormula.CompositionStateName == BestmixFormulaCompositionState.Manual.Name
						? BestmixToken.ErrMsg_OptimizeForManualNotAllowed
						: BestmixToken.ErrMsg_OptimizeForFixedNotAllowed);
			}
			// if a child was manual/semi-fixed and when we can't open children for optimization
			// and the same fixed/manual item occurs free we are also not allowed to optimize
			else if (FormulaHelper.HasFixedWithFreeFormula(mainFormula))
			{
				isOptimizable = new TokenWithParameters(
					BestmixToken.ErrMsg_OptimizeFixedOrManualIncludedSubRecipesWithFreeIncludedSubRecipesNotAllowed);
			}
			else if ((!_businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization))
				&& SolverHelper.IsNonLinearBecauseOfMultipleOccurrencesOfSameFreeInclude(mainFormula))
			{
				// This check only runs without the integer optimization feature, so with that
				// feature a recipe included free more than once is allowed through.
				isOptimizable = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMultipleTimesSameRecipe);
			}
			// Otherwise, check constraints
			else
			{
				var validator = new FormulaConstraintsValidator(_businessServices);
				// Only reached when every structural check passed; the validator's result, null or
				// a token, is returned unchanged.
				isOptimizable = await validator.Validate(mainFormula, optimizationType);
			}
			return isOptimizable;
		}

		/// <summary>
		/// Replaces each price whose site id, ingredient pricelist id and material typed id match
		/// an entry in the three-level lookup; a null or empty lookup, or a formula without prices,
		/// leaves the formula untouched.
		/// </summary>
		public static void OverrulePrices(Formula mainFormula, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>? overrulingPrices)
		{
			if (overrulingPrices != null)
			{
				if (overrulingPrices.Any() && mainFormula.Prices.Any())
				{
					var oldPrices = mainFormula.Prices;
					// Prices becomes a clone before any edits and the loop walks a list taken from
					// the old collection, so removals and additions land on the clone and never on
					// the sequence being enumerated.
					mainFormula.Prices = NorrorelCloner.Clone(oldPrices)!;

					foreach (var priceRecord in oldPrices.ToList())
					{
						// The ?. chain stops at the first level that yields null, so a site,
						// pricelist or material absent from the lookup leaves that price record as
						// it was.
						var price = overrulingPrices.GetValueForKey(priceRecord.SiteId)?
						.GetValueForKey(priceRecord.IngredientPricelistId)?
						.GetValueForKey(priceRecord.MaterialTypedId);


						if (price is not null)
						{
							// Every other field is copied from the existing record; only the two
							// visual prices and the source site and customer ids come from the
							// overruling price.
							var newPrice = new PriceData(priceRecord) { VisualPrice = price.VisualPrice, VisualPriceOnProduct = price.VisualPriceOnProduct, IngredientPriceSiteId = price.IngredientPriceSiteId, IngredientPriceCustomerId = price.IngredientPriceCustomerId };

							// Removing by domain key before adding keeps one record per key in the
							// cloned collection.
							mainFormula.Prices.RemoveByDomainKey(priceRecord.DomainKey);
							mainFormula.Prices.Add(newPrice);
						}
					}
				}
			}
		}

		/// <summary>
		/// Calculates declaration sets and returns the solver models based on these constraints for a formula.
		/// The OptimizeResultHelper class needs to know the order of the SolverModels to know what consolidated models were built in what order
		/// </summary>
		public async Task<List<DeclarationConstraintSet>> GetDeclarationConstraintSets(Formula mainFormula)
		{
			// Non-recipes, and recipes without ingredient list settings for optimization, get an
			// empty list.
			var declarationConstraintSets = new List<DeclarationConstraintSet>();
			if (mainFormula is Recipe mainRecipe)
			{
				var listIngredientsSettingValuesForOptimization = mainFormula.ListIngredientsSettingValuesForOptimization();
				if (listIngredientsSettingValuesForOptimization != null && listIngredientsSettingValuesForOptimization.Any())
				{
					var formulaHelper = new FormulaHelper(_businessServices);
					// Refreshes FormulaRelatedData first; the lookups below index its dictionaries
					// by DeclarationSetId and would throw on a set that was not loaded.
					await formulaHelper.UpdateDeclarationData(mainFormula);

					// Pairs each settings value with each of its detail entries and keeps only
					// pairs flagged UseForOptimization; for example, two settings values with
					// three details each, one flagged per value, give two pairs and so two sets.
					var detailRows = listIngredientsSettingValuesForOptimization
						   .SelectMany(x => x.Collection, (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue) =>
							   (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue))
						   .Where(x => x.LabelingComponentSettingsIngredientDetailsValue.Settings.UseForOptimization);

					foreach (var item in detailRows)
					{
						var labelingComponentSettingsIngredientDetailsValue = item.LabelingComponentSettingsIngredientDetailsValue;
						var listIngredientsSettingValue = item.ListIngredientsSettingValue;
						// Filled by HydrateDeclarationRows and then turned into constraints, so a
						// fresh list is needed for each pair.
						var rows = new List<LabelingListOfIngredientDetailRow>();

						// Hydrate the declaration constraints set rows according to the current ingredient setting without showall ingredients
						var listIngredientSettingHelper = new ListIngredientSettingHelper(_businessServices, mainRecipe);
						var setName = await listIngredientSettingHelper.HydrateDeclarationRows(rows, listIngredientsSettingValue.DeclarationSetId, labelingComponentSettingsIngredientDetailsValue.LayoutComponentId, listIngredientsSettingValue.AlternativeSetId,
							false, labelingComponentSettingsIngredientDetailsValue.Settings.LabelingDeclareAsName, labelingComponentSettingsIngredientDetailsValue.Settings.SplitCategory,
							mainFormula.FormulaRelatedData.DeclarationIngredientsByIdByDeclarationSetId[listIngredientsSettingValue.DeclarationSetId],
							mainFormula.FormulaRelatedData.DeclarationCategoriesByIdByDeclarationSetId[listIngredientsSettingValue.DeclarationSetId],
							mainRecipe.FormulaRelatedData.FormulaCache.IngredientsById);

						// Collectie van ingredienten voorkeuren, elk van die ingredienten voorkeuren leidt tot 1 solverModel
						var constraints = DeclarationRowsBuilder.CreateDeclarationConstraints(labelingComponentSettingsIngredientDetailsValue, rows);
						// One set per kept pair, added in enumeration order, which is the order
						// the result handling depends on.
						declarationConstraintSets.Add(new DeclarationConstraintSet(setName, constraints, labelingComponentSettingsIngredientDetailsValue.Details.ExtraConstraints));
					}
				}
			}
			return declarationConstraintSets;
		}


		/// <summary>
		/// Original structur was a dictionary of dictionaries: Outer dictionary for customer, inner dictionary for sites
		/// </summary>
		/// <param name="prices"></param>
		/// <returns></returns>
		public ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>> PricesCacheByCustomerSiteAndPriceListId(OverwritableCollection<PriceData>? prices)
		{
			//A customer can have multiple sites
			//A customer + site is unique combination, but also should be sorted by them for readability to trace issues
			var pricesCacheByCustomerSiteAndPriceListId = new ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>>();
			// Levels are customer id, then site id, then ingredient pricelist id, then material
			// typed id; a null collection gives an empty cache.
			if (prices != null)
			{
				
				// Prices without VisualPriceOnProduct never enter any level, so a customer whose
				// prices all lack it gets no entry.
				prices.Where(x => x.VisualPriceOnProduct.HasValue) //Only include prices which have a visualPriceOnProduct, others are not relevant
					.GroupBy(x => x.CustomerId)
					.ForEach(c =>
					{
						var pricesCacheBySiteAndPriceListId = new ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>>();

						// GroupBy keys are distinct within their group, so TryAdd succeeds at each
						// level here and at the site level below.
						pricesCacheByCustomerSiteAndPriceListId.TryAdd(c.Key, pricesCacheBySiteAndPriceListId);
						c.GroupBy(x => x.SiteId)
							.ForEach(x =>
							{
								pricesCacheBySiteAndPriceListId.TryAdd(x.Key, x.GroupBy(x => x.IngredientPricelistId)
									.ToConcurrentDictionary(x => x.Key, x => x.ToConcurrentDictionary(x => x.MaterialTypedId)));
							});
					});
			}
			return pricesCacheByCustomerSiteAndPriceListId;
		}

		/// <summary>
		/// Maakt grammen en prijzen zichtbaar in de formula
		/// </summary>
		public async Task SolutionModel(Optimizer optimizer, SolverModel model, List<SolverColumn> solverColumns, int? mappedDimensionId,
			Formula mainFormula, SolverSolution solverSolution)
		{
			// Unpacks solver values into material amounts, recomputes composition, fills every
			// sensitivity kind and, when the solve was optimal, sets the total prices; the steps
			// run in this order because later ones read what earlier ones wrote.
			var mainFormulaId = mainFormula.GetTypedId();
			// The two callbacks mark each changed sub formula; the main changed entity is flagged
			// true and others false.
			optimizer.GetMaterialAmounts(model, mappedDimensionId, mainFormula, "", mainFormula,
				true,
				solverSolution,
				1,
				changedEntity: delegate (ICanOptimize entity) { mainFormula.SetChangedSubFormula(entity.GetTypedId(), false, "SolutionModel"); },
				mainChangedEntity: delegate (ICanOptimize entity) { mainFormula.SetChangedSubFormula(entity.GetTypedId(), true, "SolutionModel"); },
				isBlocked: false);

			// Applied once after all marks are collected by GetMaterialAmounts.
			mainFormula.SyncChangedSubFormulas();
			var formulaHelper = new FormulaHelper(_businessServices);
			var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices, formulaHelper);
			// Amounts are recalculated before sensitivity is computed, so the sensitivity helper
			// sees the new composition.
			await formulaCalculateCompositionAmountsHelper.CalculateAmounts(mainFormula);

			// The same model, solution and dimension used for the amounts are passed here so
			// sensitivities match the written solution.
			var sensitivityHelper = new SensitivityHelper(_businessServices, optimizer, model, solverSolution, mappedDimensionId, mainFormula, 1);
			sensitivityHelper.InitSensitivityData();
			sensitivityHelper.SetMaterialsSensitivity();
			sensitivityHelper.SetGeneralConstraintSensitivity();
			sensitivityHelper.SetConsolidatedMaterialSensitivity();
			sensitivityHelper.SetInternalMaterialConstraintSensitivity();
			sensitivityHelper.SetExternalMaterialConstraintSensitivity();
			sensitivityHelper.SetNutrientConstraintSensitivity();
			//only calculate concentrate ratio constraint sensitivity if 'Formulate as concentrate' sub option is enabled in properties tab
			if (mainFormula.FormulateAsConcentrate)
			{
				// Basis and concentrate nutrient sensitivity need FormulateAsConcentrate;
				// concentrate ratio and declaration priority sensitivity below run regardless.
				sensitivityHelper.SetBasisNutrientConstraintSensitivity();
				sensitivityHelper.SetConcentrateNutrientConstraintSensitivity();
			}
			sensitivityHelper.SetConcentrateRatioConstraintSensitivity();
			sensitivityHelper.SetDeclarationPrioritySensitivity();
			if (solverSolution.Status == SolverStatus.Optimal)
			{
				// Both totals start as the objective value; only VisualTotalPrice may be rescaled
				// below, so VisualTotalPriceOnProduct keeps the raw objective.
				mainFormula.VisualTotalPrice = mainFormula.VisualTotalPriceOnProduct = solverSolution.ObjectiveValue();
				if (OptimizeMinPricePerRefNutr(mainFormula))
				{
					// Sums each column's solved value times its reference nutrient factor, divides
					// by ReferenceNutrientValue and scales the total price; for example values 0.6
					// and 0.4 with factors 10 and 20 give 14, a reference value of 7 gives factor
					// 2, so an objective of 100 shows as 200.
					var priceFactor = 0.0;
					foreach (var column in solverColumns)
					{
						var percentage = solverSolution.VariableValue(column.SolverVariable);
						// A zero value adds nothing, so the factor lookup is skipped for it.
						if (percentage != 0)
						{ 
							percentage *= optimizer.ResolveNutrientValueFactor(column, mainFormula, null, mainFormula.ReferenceNutrientId!.ToString()); 
						}
						priceFactor += percentage;
					}
					// ReferenceNutrientId and ReferenceNutrientValue are only dereferenced after
					// OptimizeMinPricePerRefNutr confirmed HasValidReferenceNutrientAndValue.
					priceFactor /= mainFormula.ReferenceNutrientValue!.Value; 

					mainFormula.VisualTotalPrice *= priceFactor; 
				} 
			}
		}

		/// <summary>
		/// Snapshot of one formula's results; each dictionary is keyed by the composition or
		/// constraint objects themselves, so a restore finds values by those objects.
		/// </summary>
		public class FormulaSolution
		{
			public IBackup BackupData { get; set; }
			public Dictionary<CompositionValue, (double? AmountOnBase, double? AmountAbsolute)> Composition { get; private set; }
			public SensitivityData SensitivityData { get; set; }
			public Dictionary<MaterialConstraint, (double? LowerPrice, double? VisualLowerPrice, double? UpperPrice, double? VisualUpperPrice, double? FromValue)> MaterialAdditionalSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> MaterialConstraintsSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> GeneralConstraintsSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> ConsolidatedMaterialConstraintsSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> InternalMaterialConstraintsSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> ExternalMaterialConstraintsSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> NutrientConstraintsSensitivities { get; private set; }
			public Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> ConcentrateRatioConstraintsSensitivities { get; private set; }
			public FormulaSolution()
			{
				Composition = [];
				MaterialAdditionalSensitivities = [];
				MaterialConstraintsSensitivities = [];
				GeneralConstraintsSensitivities = [];
				ConsolidatedMaterialConstraintsSensitivities = [];
				InternalMaterialConstraintsSensitivities = [];
				ExternalMaterialConstraintsSensitivities = [];
				NutrientConstraintsSensitivities = [];
				ConcentrateRatioConstraintsSensitivities = [];
			}
		}

		/// <summary>
		/// Snapshots every include and then the main formula; Dictionary.Add throws if the same
		/// formula appears twice in that list.
		/// </summary>
		public Dictionary<ICanOptimize, FormulaSolution> BackupSolution(ICanOptimize mainFormula)
		{
			var solutionDic = new Dictionary<ICanOptimize, FormulaSolution>();
			var formulaList = mainFormula.Includes.Append(mainFormula);
			foreach (var formula in formulaList)
			{
				BackupFormulaSolution(formula, solutionDic);
			}
			return solutionDic;
		}

		private void BackupFormulaSolution(ICanOptimize formula, Dictionary<ICanOptimize, FormulaSolution> solutionDic)
		{
			var formulaSolution = new FormulaSolution();
			solutionDic.Add(formula, formulaSolution);
			// Generic backup taken first; the fields that follow are stored separately and
			// reapplied after it on restore.
			formulaSolution.BackupData = formula.CreateBackup();

			foreach (CompositionValue materialComposition in formula.Composition)
			{
				formulaSolution.Composition.Add(materialComposition, (materialComposition.AmountOnBase, materialComposition.AmountAbsolute));
			}

			// The sensitivity object moves into the snapshot and the formula gets an empty one, so
			// after a backup the live formula has no sensitivity data until a new solution fills
			// it.
			formulaSolution.SensitivityData = formula.SensitivityData;
			formula.SensitivityData = new SensitivityData();

			foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints)
			{
				// Material constraints also store their price range and FromValue here, besides
				// the cost fields stored by BackupFormulaSensitivity below.
				formulaSolution.MaterialAdditionalSensitivities.Add(materialConstraint, (materialConstraint.LowerPrice, materialConstraint.VisualLowerPrice, materialConstraint.UpperPrice, materialConstraint.VisualUpperPrice, materialConstraint.FromValue));
			}

			BackupFormulaSensitivity(formula.MaterialConstraints, formulaSolution.MaterialConstraintsSensitivities);
			BackupFormulaSensitivity(formula.GeneralConstraints, formulaSolution.GeneralConstraintsSensitivities);
			BackupFormulaSensitivity(formula.ConsolidatedMaterialConstraints, formulaSolution.ConsolidatedMaterialConstraintsSensitivities);
			BackupFormulaSensitivity(formula.InternalMaterialConstraints, formulaSolution.InternalMaterialConstraintsSensitivities);
			BackupFormulaSensitivity(formula.ExternalMaterialConstraints, formulaSolution.ExternalMaterialConstraintsSensitivities);
			BackupFormulaSensitivity(formula.NutrientConstraints, formulaSolution.NutrientConstraintsSensitivities);
			BackupFormulaSensitivity(formula.ConcentrateRatioConstraints, formulaSolution.ConcentrateRatioConstraintsSensitivities);
		}

		/// <summary>
		/// A null constraint collection is skipped; otherwise each constraint's six cost values are
		/// stored, and a constraint present twice would make Add throw.
		/// </summary>
		private static void BackupFormulaSensitivity(IEnumerable<IHasRestrictionSensitivity>? constraints, Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> sensitivities)
		{
			if (constraints != null)
			{
				foreach (IHasRestrictionSensitivity constraint in constraints)
				{
					sensitivities.Add(constraint, (constraint.CostUnit, constraint.VisualCostUnit, constraint.CostFrom, constraint.VisualCostFrom, constraint.CostTill, constraint.VisualCostTill));
				}
			}
		}

		/// <summary>
		/// Needs the dictionary returned by BackupSolution for this main formula; a formula in the
		/// list without an entry makes the lookup in RestoreFormulaSolution throw.
		/// </summary>
		public void RestoreSolution(ICanOptimize mainFormula, Dictionary<ICanOptimize, FormulaSolution> solutionDic)
		{
			var formulaList = mainFormula.Includes.Append(mainFormula);
			foreach (var formula in formulaList)
			{
				RestoreFormulaSolution(formula, solutionDic);
			}
		}

		private static void RestoreFormulaSolution(ICanOptimize formula, Dictionary<ICanOptimize, FormulaSolution> solutionDic)
		{
			var formulaSolution = solutionDic[formula];

			// The generic backup is restored first, then the composition amounts and sensitivity
			// fields are set from the snapshot.
			formulaSolution.BackupData.Restore();
			foreach (CompositionValue materialComposition in formula.Composition)
			{
				var (AmountOnBase, AmountAbsolute) = formulaSolution.Composition.GetValueForKey(materialComposition);
				materialComposition.AmountOnBase = AmountOnBase;
				materialComposition.AmountAbsolute = AmountAbsolute;
			}

			// Puts back the sensitivity object that BackupFormulaSolution moved out and replaced.
			formula.SensitivityData = formulaSolution.SensitivityData;

			foreach (MaterialConstraint materialConstraint in formula.MaterialConstraints)
			{
				var (LowerPrice, VisualLowerPrice, UpperPrice, VisualUpperPrice, FromValue) = formulaSolution.MaterialAdditionalSensitivities.GetValueForKey(materialConstraint);
				materialConstraint.LowerPrice = LowerPrice;
				materialConstraint.VisualLowerPrice = VisualLowerPrice;
				materialConstraint.UpperPrice = UpperPrice;
				materialConstraint.VisualUpperPrice = VisualUpperPrice;
				materialConstraint.FromValue = FromValue;
			}


			RestoreFormulaSensitivity(formula.MaterialConstraints, formulaSolution.MaterialConstraintsSensitivities);
			RestoreFormulaSensitivity(formula.GeneralConstraints, formulaSolution.GeneralConstraintsSensitivities);
			RestoreFormulaSensitivity(formula.ConsolidatedMaterialConstraints, formulaSolution.ConsolidatedMaterialConstraintsSensitivities);
			RestoreFormulaSensitivity(formula.InternalMaterialConstraints, formulaSolution.InternalMaterialConstraintsSensitivities);
			RestoreFormulaSensitivity(formula.ExternalMaterialConstraints, formulaSolution.ExternalMaterialConstraintsSensitivities);
			RestoreFormulaSensitivity(formula.NutrientConstraints, formulaSolution.NutrientConstraintsSensitivities);
			RestoreFormulaSensitivity(formula.ConcentrateRatioConstraints, formulaSolution.ConcentrateRatioConstraintsSensitivities);
		}

		/// <summary>
		/// Mirror of BackupFormulaSensitivity: writes back all six cost values for each constraint
		/// in a non-null collection.
		/// </summary>
		private static void RestoreFormulaSensitivity(IEnumerable<IHasRestrictionSensitivity>? constraints, Dictionary<IHasRestrictionSensitivity, (double? CostUnit, double? VisualCostUnit, double? CostFrom, double? VisualCostFrom, double? CostTill, double? VisualCostTill)> sensitivities)
		{
			if (constraints != null)
			{
				foreach (IHasRestrictionSensitivity constraint in constraints)
				{
					var (CostUnit, VisualCostUnit, CostFrom, VisualCostFrom, CostTill, VisualCostTill) = sensitivities.GetValueForKey(constraint);

					constraint.CostUnit = CostUnit;
					constraint.VisualCostUnit = VisualCostUnit;
					constraint.CostFrom = CostFrom;
					constraint.VisualCostFrom = VisualCostFrom;
					constraint.CostTill = CostTill;
					constraint.VisualCostTill = VisualCostTill;
				}
			}
		}

		/// <summary>
		/// True only when the option is on and a valid reference nutrient and value exist;
		/// SolutionModel relies on this before dereferencing them.
		/// </summary>
		public bool OptimizeMinPricePerRefNutr(Formula mainEntity)
		{
			return mainEntity.OptimizeMinPricePerRefNutr && mainEntity.HasValidReferenceNutrientAndValue;
		}


	}
}
