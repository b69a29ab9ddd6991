// FillReportData of another generation of GetReportFormulaDataHelper, moved here from GetReportFormulaDataHelper.GetReportFormulaData.cs:
// built on report arguments and helpers that exist nowhere in the tree (BusinessServicesReportArguments, IBestmixWorkingDataSet,
// UnitStateRebuilder.BuildUnitValueState, FormulaHelper.GetProductLanguageNamesUsed, ConstraintValueType, NutrientPropertyLabelValueType,
// AllergenHelper.CalculateIngredientAllergenStatus ...). The version that builds is GetReportFormulaData in GetReportFormulaDataHelper.GetReportFormulaData.cs,
// which the callers call; it lacks this version's feeding-sheet terminology and unit-state rebuild. This file is left out of the build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.SharedFunctions;
using Bestmix.Business.ApiFunctions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.FormulaSetReportNutrientPropertyLabels;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.Helpers.Reports
{
	public partial class GetReportFormulaDataHelper : IGetReportEntityDataHelper
    {
		/// <summary>
		/// Builds the report data for one formula in place: it resets the report lists, works out
		/// percentage and batch factors, and gets the report data result, either the one passed in
		/// or a freshly fetched one. It then fills the composition and analysis, and adds further
		/// data by formula kind: loading and moisture sheets for non-products, production
		/// properties, material allergens and claims, and ration feeding sheets.
		/// </summary>
		private async Task FillReportData(BusinessServicesReportArguments getReportDataArg, Formula formula, FormulaGetReportDataResult? formulaReportData)
		{
			string formulaAnalysisBaseName = getReportDataArg.Settings.AnalysisBaseName;
			// Taken before any step changes the formula; the check further down uses this name to
			// keep products out of the loading and moisture sheet steps.
			string? reportDataDomainObjectTypeName = formula?.GetMappedDomainType().Name;
			Recipe? periodRecipe = formula as Recipe;

			// A new ReportFormulaData starts empty, while an existing one only has its lists
			// reset; the main list is kept as it is.
			if (formula.ReportData == null)
			{
				formula.ReportData = new ReportFormulaData();
			}
			else
			{
				formula.ReportData.InitializeListsAllExceptMain();
			}

			// A formula without a template skips the cache call; otherwise that single template id
			// is loaded into the list-object cache under its domain object type.
			NorrorelTypedId? templateTypedId = formula.GetTemplateTypedId();
			if (templateTypedId != null)
			{
				await _businessServices.ListObjectCache.CacheListObjects(templateTypedId.DomainType.DomainObjectType, new List<int>() { templateTypedId.Id });
			}

			FormulaHelper formulaHelper = new FormulaHelper(_businessServices);
			bool toBatchWeight = formulaHelper.IsOnBatchWeight(formula);
			// A missing VisualBatchWeight counts as 0 for both factors, and each factor depends on
			// whether the formula is reported on batch weight.
			double percentageFactor = DomainReportHelper.GetPercentageFactor(formula.VisualBatchWeight ?? 0, toBatchWeight);
			double batchFactor = DomainReportHelper.GetBatchFactor(formula.VisualBatchWeight ?? 0, toBatchWeight);
			// Both factors are also stored on the formula, and the ration step near the end reads
			// them back from there for its general constraints.
			formula.ReportPercentageFactor = percentageFactor;
			formula.ReportBatchFactor = batchFactor;

			ApplyLoadingSheetPrintAndBatchWeightOptions(formula, getReportDataArg.Settings);

			if (formula is Product)
			{
				SetReportPricelists(formula, getReportDataArg.Settings);
			}

			FormulaGetReportDataResult? formulaGetReportDataResult = null;
			// A result supplied by the caller saves the function call below; only a null argument
			// makes this method fetch the data itself.
			if (formulaReportData != null)
			{
				formulaGetReportDataResult = formulaReportData;
			}
			else
			{
				// Only composition rows flagged IsIngredient send their ids, and the animal type
				// from the settings wins over the formula's own when both are set.
				FunctionResponse result = await _businessServices.ExecuteFunction(
					ApiFunction.FormulaGetReportData,
					new Recipe(),
					new FormulaGetReportDataArg(
						getReportDataArg.ReportDefinitionIds.ToList(),
						getReportDataArg.ExcludedDataSourceCategories,
						formula.CustomerId,
						formula.SiteId,
						formula.Composition.Where(x => x.IsIngredient).Select(x => x.Id).ToList(),
						periodRecipe?.Id,
						(formula as Product)?.Id,
						getReportDataArg.Settings.NutrientSelectionTableForFormulaId,
						getReportDataArg.Settings.NutrientSelectionTableForIngredientId,
						getReportDataArg.Settings.AnimalTypeId ?? formula.AnimalTypeId,
						getReportDataArg.Settings.AllergenSelectionTableForRecipeId,
						getReportDataArg.Settings.AllergenSelectionTableId,
						getReportDataArg.Settings.MaterialClaimSelectionTableId
					));
				// The function answers with JSON, which is read back into a
				// FormulaGetReportDataResult; every later step uses this one object for its
				// selections and parameters.
				formulaGetReportDataResult = result.Result.Json.FromJson<FormulaGetReportDataResult>();
			}

			// Nutrient selections, property label ids and the factors worked out above all go into
			// this call, so the factors have to be ready before it runs.
			await FillFormulaCompositionAndAnalysis(
				formula,
				formulaGetReportDataResult.NutrientSelection,
				formulaGetReportDataResult.NutrientIngredientSelection,
				getReportDataArg.Settings,
				formulaGetReportDataResult.NutrientPropertyLabelNutrientIds,
				percentageFactor,
				batchFactor,
				toBatchWeight,
				formulaHelper,
				true,
				getReportDataArg.ExcludedDataSourceCategories,
				getReportDataArg.IsOverviewReport);

			if (reportDataDomainObjectTypeName != BestmixDomainType.Product.Name)
			{
				// The loading sheet composition is calculated first, because the report loading
				// sheet and the concentrate renaming just below both read it.
				await new FormulaCalculateLoadingSheetCompositionHelper(_businessServices).CalculateLoadingSheetComposition(formula, true);
				await new FormulaSetReportLoadingSheetHelper(_businessServices).SetReportLoadingSheet(
					formula,
					formulaGetReportDataResult.CustomerProductionParameters,
					formulaGetReportDataResult.SiteRoundingFactors);

				if (formula.ConcentrateRecipeId != null)
				{
					// Each concentrate row gets the ingredient info analysis name appended after a
					// colon, so a row named "Mix" with info name "Base" becomes "Mix: Base".
					formula.LoadingSheetComposition.Where(x => x.IsConcentrate).ForEach(x => x.AnalysisName += ": " + x.IngredientInfoAnalysisName);
				}

				await new FormulaSetReportMoistureSheetHelper(_businessServices).SetReportMoistureSheet(
					formula,
					formulaGetReportDataResult.CustomerProductionParameters,
					formulaGetReportDataResult.SiteRoundingFactors);
			}

			// Looks up the value type whose name matches the analysis base name from the settings;
			// when no name matches, the display value is null.
			formula.ReportAnalysisBaseDisplayValue = BestmixFormulaNutrientValueType.GetByName(formulaAnalysisBaseName)?.DisplayValue;

			if (periodRecipe != null)
			{
				var recipeProducionProperties = formulaGetReportDataResult.RecipeProducionProperties;
				// Visual values are set on the recipe production properties before the same list
				// is stored on the report data.
				await new ProductionPropertiesHelper(_businessServices).SetProductionPropertyVisualValues(recipeProducionProperties.OfType<IHasProductionProperties>());
				((Formula)periodRecipe).ReportData!.ReportRecipeProductionProperties = recipeProducionProperties;
			}

			if (formula is RecipeBase recipe)
			{
				if (formula is Product product)
				{
					IBestmixSharedBusinessServices businessServices = _businessServices;
					int? unitConversionAgentId = null;
					// Converts 0.01 from the unit system into the base unit, with no unit
					// conversion agent given, and passes the result on as the ash percentage
					// factor.
					double? ashPercentageUnitFactor = (await UnitConverterFactory.BuildUnitCompositionConverter(businessServices, unitConversionAgentId)).ConvertValueFromUnitSystemToBase(0.01);
					// When the product is not a Recipe, or its ForecastValue is null, the forecast
					// value used here is 1.
					SetMaterialConsumption(product, product, (formula as Recipe)?.ForecastValue ?? 1d, ashPercentageUnitFactor);
				}

				List<ListAllergen> allergens = _businessServices.ListObjectCache.Get<ListAllergen>();
				List<ListClaim> claims = _businessServices.ListObjectCache.Get<ListClaim>();
				// Each flag needs two things: a non-empty cached list and a selection from the
				// report result that is not empty. A null selection makes the `?.Any() == true`
				// test false.
				bool includeMaterialAllergens = allergens.Any() && formulaGetReportDataResult.AllergenSelection?.Any() == true;
				bool includeMaterialClaims = claims.Any() && formulaGetReportDataResult.ClaimSelection?.Any() == true;

				if (includeMaterialAllergens || includeMaterialClaims)
				{
					// The helper first builds the composition and then loads the ingredients for
					// it; both calls pass false.
					RecipeBaseAllergenAndClaimHelper allergenAndClaimHelper = new RecipeBaseAllergenAndClaimHelper(recipe, new BestmixSharedBusinessServices(_businessServices));
					List<CompositionValueWithCustomerSite> composition = allergenAndClaimHelper.GetComposition(false);
					List<Ingredient> ingredients = await allergenAndClaimHelper.GetIngredients(composition, false);

					AllergenHelper allergenHelper = new AllergenHelper(allergens);
					ClaimHelper claimHelper = new ClaimHelper(claims);

					// Every ingredient gets both its allergen status and its claim status, even
					// when only one of the two sections will be built.
					ingredients.ForEach(x =>
					{
						allergenHelper.CalculateIngredientAllergenStatus(x);
						claimHelper.CalculateIngredientClaimStatus(x);
					});

					// Material allergens, and the recipe allergens below them, are built only for
					// Recipe instances, while claims are built for any RecipeBase.
					if (includeMaterialAllergens && recipe is Recipe recipeWithAllergens)
					{
						ReportRecipeBaseMaterialAllergens materialAllergens = new ReportRecipeBaseMaterialAllergens();

						foreach (Ingredient ingredient in ingredients)
						{
							ReportRecipeBaseMaterialAllergenValue materialAllergenValue = new ReportRecipeBaseMaterialAllergenValue()
							{
								Id = ingredient.Id,
								MaterialTypeName = ingredient.MaterialTypeName,
								Allergens = new AllergensCollection()
							};
							// The dictionary is keyed by AllergenId, so an ingredient holding two
							// values for the same allergen makes ToDictionary throw.
							Dictionary<int, AllergenValue> valuesDictionary = ingredient.AllergenValues.ToDictionary(x => x.AllergenId, x => x);
							// Values follow the order of the selection, and selected ids that an
							// ingredient lacks are skipped. An ingredient with no matches still
							// gets an entry, with an empty Allergens collection.
							foreach (int allergenId in formulaGetReportDataResult.AllergenSelection!)
							{
								if (valuesDictionary.TryGetValue(allergenId, out AllergenValue? allergenValue))
								{
									// Each value is changed in place by the present/CC-to-status
									// step before it is added.
									AllergenHelper.TransformPresentAndCCToStatus(allergenValue);
									materialAllergenValue.Allergens.Add(allergenValue);
								}
							}
							materialAllergens.Add(materialAllergenValue);
						}

						// The customer's ingredient overlay descriptions are applied to the
						// collection before it is stored on the report data.
						OverlaysHelper overlaysHelper = new OverlaysHelper(_businessServices);
						await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(recipeWithAllergens.CustomerId, materialAllergens);

						recipeWithAllergens.ReportData.MaterialAllergens = materialAllergens;

						ReportFormulaAllergens formulaAllergens = new ReportFormulaAllergens();
						// The recipe's own allergen values are matched against
						// AllergenForRecipeSelection, which is a separate selection from the
						// per-ingredient AllergenSelection.
						Dictionary<int, AllergenValue> dicFormulaAllergens = recipeWithAllergens.AllergenValues.ToDictionary(x => x.AllergenId, x => x);
						foreach (int allergenId in formulaGetReportDataResult.AllergenForRecipeSelection)
						{
							if (dicFormulaAllergens.TryGetValue(allergenId, out AllergenValue? allergenValue))
							{
								// DeclarationStatus falls back to the calculated status name when
								// no declaration status name is set.
								ReportFormulaAllergensValue reportFormulaAllergensValue = new ReportFormulaAllergensValue()
								{
									AllergenId = allergenValue.AllergenId,
									AllergenMaxCCValue = allergenValue.DisplayMaxCcValue,
									AllergenValue = allergenValue.DisplayConcentrationValue,
									CalculatedStatus = allergenValue.DisplayCalculatedStatusName,
									DeclarationStatus = allergenValue.DeclarationStatusName ?? allergenValue.DisplayCalculatedStatusName,
									AllergenParticulateValue = allergenValue.DisplayParticulateValue,
									AllergenTotalCcValue = allergenValue.DisplayTotalCcValue
								};
								formulaAllergens.Add(reportFormulaAllergensValue);
							}
						}
						recipeWithAllergens.ReportData.Allergens = formulaAllergens;
					}

					if (includeMaterialClaims)
					{
						ReportRecipeBaseMaterialClaims materialClaims = new ReportRecipeBaseMaterialClaims();

						foreach (Ingredient ingredient in ingredients)
						{
							ReportRecipeBaseMaterialClaimValue materialClaimValue = new ReportRecipeBaseMaterialClaimValue()
							{
								Id = ingredient.Id,
								MaterialTypeName = ingredient.MaterialTypeName,
								Claims = new ClaimsCollection()
							};
							// Keyed by ClaimId, so duplicate claim ids on one ingredient make
							// ToDictionary throw; selected ids that are not present are skipped.
							Dictionary<int, ClaimValue> valuesDictionary = ingredient.ClaimValues.ToDictionary(x => x.ClaimId, x => x);
							foreach (int claimId in formulaGetReportDataResult.ClaimSelection!)
							{
								if (valuesDictionary.TryGetValue(claimId, out ClaimValue? claimValue))
								{
									// This static call works on the single claim value, apart from
									// the per-ingredient claim status call made earlier.
									ClaimHelper.CalculateIngredientClaimStatus(claimValue);
									materialClaimValue.Claims.Add(claimValue);
								}
							}
							materialClaims.Add(materialClaimValue);
						}
						OverlaysHelper overlaysHelper = new OverlaysHelper(_businessServices);
						await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(((Formula)recipe).CustomerId, materialClaims);

						((Formula)recipe).ReportData.MaterialClaims = materialClaims;
					}
				}
			}

			if (formula is Product productFormula)
			{
				// A null list of product production properties becomes an empty one. Visual values
				// are set on the originals, then the report gets new objects with only the listed
				// fields copied.
				List<ProductProductionProperty> productProperties = formulaGetReportDataResult.ProductProductionProperties ?? new List<ProductProductionProperty>();
				await new ProductionPropertiesHelper(_businessServices).SetProductionPropertyVisualValues(productProperties.OfType<IHasProductionProperties>());
				((Formula)productFormula).ReportData.ReportProductProductionProperties = productProperties.Select(x => new ProductProductionProperty()
				{
					SiteId = x.SiteId,
					OriginalSiteId = x.OriginalSiteId,
					IsAvailable = x.IsAvailable,
					Threshold = x.Threshold,
					VisualThreshold = x.VisualThreshold,
					Capacity = x.Capacity,
					VisualCapacity = x.VisualCapacity,
					RoundingFactor = x.RoundingFactor,
					VisualRoundingFactor = x.VisualRoundingFactor,
					Scale = x.Scale,
					DosingOrder = x.DosingOrder,
					Bin = x.Bin,
					ReasonForChange = x.ReasonForChange
				}).ToList();
			}

			if (formula is Ration ration)
			{
				// Reads the factors stored on the formula near the top of the method.
				await FillRationGeneralConstraints(ration, ration.ReportPercentageFactor, ration.ReportBatchFactor);
				// Feeding sheet data is built only when the ration has a composition, a non-zero
				// TemplateId and a FeedingSheetEquationId.
				if (ration.Composition != null && ration.TemplateId != 0 && ration.FeedingSheetEquationId != null)
				{
					// The feeding sheet result is set on the ration before the feeding sheet
					// composition is created from that same ration.
					await _businessServices.ExecuteSharedFunction(
						SharedFunction.RationSetFeedingSheetResult,
						ration);

					ReportFormulaData reportData = ration.ReportData!;
					FunctionResponse response = await _businessServices.ExecuteSharedFunction(
						SharedFunction.FormulaCreateFeedingSheetComposition,
						ration);
					// The composition comes back as JSON and is read into a
					// FeedingSheetRowCollection on the report data.
					reportData.ReportFeedingSheetComposition = response.Result.Json.FromJson<FeedingSheetRowCollection>();

					ration.ReportData!.ReportFeedingSheetComposition.ForEach(row =>
					{
						// TerminologyType is set as a delegate for each row, so the name is looked
						// up only when it is called. It ignores its context and gives the first
						// product language name, or an empty string.
						row.TerminologyType = context => FormulaHelper.GetProductLanguageNamesUsed(row).FirstOrDefault() ?? string.Empty;
					});

					// The reference mark name is worked out once per ration and shared by every
					// constraint that becomes a reference below.
					string referenceExternalConstraintName = await GetReferenceExternalConstraintName(getReportDataArg.Settings, ration);
					IBestmixWorkingDataSet workingDataSet = _businessServices.WorkingDataSet;
					// A missing unit system id on the working data set is passed on as 0.
					int unitSystemId = workingDataSet.UnitSystemId ?? 0;
					ration.ReportData!.ReportFeedingSheetComposition.ForEach(feedingRow =>
					{
						// The rebuild keeps the base value, decimal count and both flags, and a
						// missing label decimal separator becomes ".".
						feedingRow.ProductConstraints.ForEach(productConstraint =>
						{
							// The unit value is rebuilt in composition percent units and replaces
							// the constraint's old one.
							productConstraint.UnitValue = UnitStateRebuilder.BuildUnitValueState(
								productConstraint.UnitValue.BaseValue,
								Bestmix.Domain.NorrorelEnums.BestmixUnitType.UnitCompositionPercent,
								productConstraint.UnitValue.DecimalCount,
								productConstraint.UnitValue.IsLimit,
								productConstraint.UnitValue.IsReference,
								unitSystemId,
								productConstraint.UnitValue.LabelDecimalSeperator ?? ".");

							// Only constraints that are in or inside the definition, or are of
							// Kcal or Kj type, and that are already flagged as reference or limit,
							// are changed.
							if ((productConstraint.IsInDefinition == true
								|| productConstraint.IsInsideDefinition == true
								|| productConstraint.ConstraintValueType?.Type == NutrientPropertyLabelValueType.Kcal.Type
								|| productConstraint.ConstraintValueType?.Type == NutrientPropertyLabelValueType.Kj.Type)
								&& (productConstraint.UnitValue.IsReference == true
									|| productConstraint.UnitValue.IsLimit == true))
							{
								// Example: an inside-definition constraint with IsReference true
								// and IsLimit false stays a reference and gets the mark symbol. An
								// in-definition limit that is not Kcal or Kj is left as it is.
								if ((productConstraint.IsInDefinition == true
									|| productConstraint.IsInsideDefinition == true)
									&& productConstraint.UnitValue.IsLimit != true)
								{
									productConstraint.UnitValue.IsReference = true;
									productConstraint.UnitValue.ReferenceMarkSymbol = referenceExternalConstraintName;
								}
								else if (productConstraint.ConstraintValueType?.Type == NutrientPropertyLabelValueType.Kcal.Type
									|| productConstraint.ConstraintValueType?.Type == NutrientPropertyLabelValueType.Kj.Type)
								{
									// Reached only by Kcal or Kj constraints not handled above,
									// for example a Kcal limit that is not in the definition. Both
									// flags are cleared, so it shows as a plain value.
									productConstraint.UnitValue.IsReference = false;
									productConstraint.UnitValue.IsLimit = false;
								}
							}
						});
					});
				}
			}
		}
    }
}
