/*
 * Validates one equation's script and builds a script runtime to test it in. PreValidateScript
 * collects the script editor's own findings. PostValidateScript then checks the subscriptions and
 * models of the equations the script uses, and finally its keywords, each stage running only while
 * no error has been logged. CreateNewScriptRuntime fetches list objects through the API client,
 * maps their codes to ids for the runtime's indexed collections, and adds the script objects,
 * function executors and reference lists that fit the equation's domain type and equation type.
 * The nested executor classes are what that setup adds as script functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Scripting.Converters;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Equations;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Equations.Keywords;
using Bestmix.Domain.Equations.TableParameters;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Domain.Scripting.RationEquation.CNCPS;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels;
using Jaldatia.EquationKeywordParser.KeywordParser;
using ScriptIngredient = Bestmix.Domain.Scripting.IngredientEquation.Ingredient;
using ScriptProductionOrder = Bestmix.Domain.Scripting.ProductionOrderEquation.ProductionOrder;
using ScriptRationProject = Bestmix.Domain.Scripting.RationProjectEquation.RationProject;
using ScriptRecipeProject = Bestmix.Domain.Scripting.RecipeProjectEquation.RecipeProject;
using ScriptRation = Bestmix.Domain.Scripting.RationEquation.Ration;
using ScriptProduct = Bestmix.Domain.Scripting.LabelEquation.Product;
using ScriptRecipe = Bestmix.Domain.Scripting.RecipeEquation.Recipe;
using MultiblendRecipe = Bestmix.Domain.Scripting.RecipeInMultiblend.Recipe;
using PriceCalculationRecipe = Bestmix.Domain.Scripting.RecipePriceCalculation.PriceCalculationRecipe;
using ScriptRecipePricelist = Bestmix.Domain.Scripting.RecipePriceCalculation.RecipePricelist;
using ReadOnlyRecipePricelist = Bestmix.Domain.Scripting.RecipePriceCalculation.ReadOnlyRecipePricelist;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
///     Helper class for validating Equation Scripts
/// </summary>
public class EquationModelViewValidateScriptHelper {
	/// <summary>
	/// Collects every message from both validation passes in order; it is exposed as OutputLog and
	/// is never cleared, so reusing one instance for another run keeps the earlier lines.
	/// </summary>
	private readonly List<NorrorelScriptLogLine> _outputLog = [];
	/// <summary>
	/// Sticky error flag: AppendToOutputLog ORs each entry's error flag into it and nothing resets
	/// it. So once PreValidateScript logs an error, PostValidateScript skips all of its checks, and
	/// both methods return true.
	/// </summary>
	private bool _errors;
	private readonly Equation _equation;
	/// <summary>
	/// Copied from the equation once in the constructor; every domain-type branch and
	/// reference-list filter below compares against this copy.
	/// </summary>
	private readonly NorrorelDomainType _forDomainType;
	private readonly INorrorelClientContext _clientContext;
	private readonly INorrorelApiClient _apiClient;
	private readonly INorrorelScriptEditor _scriptEditor;
	private readonly ISharedBusinessServices _sharedBusinessServices;

	/// <summary>
	///     Constructor
	/// </summary>
	/// <param name="equation"></param>
	/// <param name="clientContext"></param>
	/// <param name="apiClient"></param>
	/// <param name="scriptEditor"></param>
	public EquationModelViewValidateScriptHelper(
				Equation equation,
		INorrorelClientContext clientContext,
		INorrorelApiClient apiClient,
		INorrorelScriptEditor scriptEditor,
		ISharedBusinessServices sharedBusinessServices) {
		_equation = equation;
		_forDomainType = _equation.ForDomainType;
		_clientContext = clientContext;
		_apiClient = apiClient;
		_scriptEditor = scriptEditor;
		_sharedBusinessServices = sharedBusinessServices;
	}

	/// <summary>
	/// Every log line carries the equation code and column 0. Entries count as errors by default;
	/// the only call that passes error: false is the closing success message in PostValidateScript.
	/// </summary>
	private void AppendToOutputLog(string text, int? line = null, bool error = true) {
		_errors |= error;
		_outputLog.Add(new NorrorelScriptLogLine(_equation.Code, line, 0, text));
	}

	/// <summary>
	///     Returns the output log from the script validation
	/// </summary>
	public List<NorrorelScriptLogLine> OutputLog => _outputLog;

	/// <summary>
	///     Is Equation Recipe Price Calculation
	/// </summary>
	public bool IsEquationRecipePriceCalculation =>
		_equation.EquationType == BestmixEquationType.RecipePriceCalculation;

	/// <summary>
	///     Is Equation Recipe used in Multiblend Project
	/// </summary>
	public bool IsEquationRecipeMultiblendProject =>
		_equation.EquationType == BestmixEquationType.RecipeInMultiblend;

	/// <summary>
	///     PreValidate the Equation Script by using the INorrorelScriptEditor
	/// </summary>
	/// <returns></returns>
	public bool PreValidateScript() {
		// Every finding from the script editor is logged with its line number and counted as an
		// error, whatever kind of finding it is.
		var list = _scriptEditor.ValidateScript().ToList();
		if (list.IsNotNullOrEmpty())
			list.ForEach(x => AppendToOutputLog(x.Description, x.LineNumber));
		// True means at least one error has been logged so far, which also covers errors from any
		// earlier call on this instance.
		return _errors;
	}

	/// <summary>
	///     PostValidate the Equation Script by checking the used equations and the keywords
	/// </summary>
	/// <param name="showMessage">Should a feedback message be shown</param>
	/// <returns></returns>
	public async Task<bool> PostValidateScript(ValidateMessages showMessage) {
		// The subscription and model checks run only when no error has been logged yet, so a
		// script that already failed in the editor is not checked further.
		if (!_errors) {
			// Only used entities whose list object is a ListEquation take part. A script with no
			// EquationScript yields an empty list, so both checks find nothing.
			var list = _equation.EquationScript?.UsedEntities
				.Select(x => x.ListObject)
				.OfType<ListEquation>()
				.ToList() ?? new List<ListEquation>();

			// Subscription checks
			list
				.Where(x => !_clientContext.Permissions.IsPermittedBySubscription(x))
				.ToList()
				.Select(x => x.Model)
				.Distinct()
				.ForEach(m => AppendToOutputLog(BestmixToken.UILabel_Equation_NoValidSubscription.WithParams(m.TranslateToken.TokenTranslatedValue).TokenTranslatedValue));
			// The model check only runs if every used equation passed the subscription check. It
			// flags a used equation only when both model names are set and differ, so an equation
			// with no model is never flagged. Each flagged equation gets its own message naming
			// its code, while the subscription check above logs one message per distinct model.
			if (_errors == false) {
				// Model checks
				list.Where(x => _equation.ModelName is not null && x.ModelName is not null && _equation.ModelName != x.ModelName)
					.ToList()
					.ForEach(x => AppendToOutputLog(BestmixToken.UILabel_Equation_InvalidModel.WithParams(x.Code).TokenTranslatedValue));
			}
		}

		// Keyword validation is the last stage and is skipped once any earlier stage has logged an
		// error.
		if (_errors == false) {
			// The first argument is the equation's domain type name. The second is the Recipe
			// domain type name only for label equations and null for every other equation type.
			var parser = new Jaldatia.EquationKeywordParser.KeywordParser.KeywordParser(
				_forDomainType.Name,
				_equation.EquationType == BestmixEquationType.LabelEquation ? BestmixDomainType.Recipe.Name : null,
				true);
			// Passed to ValidateKeywords as the mapping between equation ids and codes. Each
			// keyword error it returns is logged as a translated message at the line where that
			// keyword occurs.
			var map = new EquationIdCodeMapping(_sharedBusinessServices);
			(await parser.ValidateKeywords(_equation.EquationScript?.EquationScriptText, map)).ForEach(x => AppendToOutputLog(new DomainEquationKeywordError(x).CreateTokenWithParameters().ToTranslateToken().TokenTranslatedValue, x.Occurrence.LineNumber));
		}

		// The success message is added only when no error was logged and the caller asked for
		// messages Always. It is logged with error: false, so the return value stays false.
		if (!_errors && showMessage == ValidateMessages.Always) AppendToOutputLog(BestmixToken.ErrMsg_Equation_NoValidation_Errors.TokenTranslatedValue, null, false);
		// Returns true when validation failed, the inverse of a typical IsValid flag.
		return _errors;
	}

	/// <summary>
	///     Create a new Runtime and fill inn the necessary variables for testing the script
	/// </summary>
	/// <returns></returns>
	public async Task<NorrorelScriptRuntime> CreateNewScriptRuntime() {
		// The runtime is built for the equation's domain type and sub type, in the client's
		// current data language and time zone, with a passthrough value converter factory and a
		// fresh runtime cache. The two true flags are framework options whose effect is not shown
		// here.
		var scriptRuntime = new NorrorelScriptRuntime(_forDomainType, _equation.DomainSubTypeName, true, new PassthroughValueConverterFactory(), true, _clientContext.CurrentDataLanguageId, _clientContext.CurrentTimeZoneId, new NorrorelScriptRuntimeCache());
		// The general, equation and date function sets are added first for every equation, before
		// any domain-specific setup.
		scriptRuntime.AddFunctions(new NorrorelScriptFunctions());
		scriptRuntime.AddFunctions(new EquationFunctions(true));
		scriptRuntime.AddFunctions(new EquationDateFunctions());
		// Add EquationNestedExecutor (Needs IEquationNestedExecutor to run, else some error messages every time)
		scriptRuntime.AddFunctions(new EquationNestedExecutor(_equation, eqId => null));
		// EquationLookupTable test...(Also shouldn't create messages/errors)
		scriptRuntime.AddFunctions(new EquationLookupTableExecutor());

		// Get the indexmap for the special collections
		var allNutrients = await _apiClient.GetListObjects<ListNutrient>();
		// Each GetListObjects call is a separate awaited request, and all eight are made before
		// any index map is built.
		var allCoefficients = await _apiClient.GetListObjects<ListCoefficient>();
		var allParameters = await _apiClient.GetListObjects<ListParameter>();
		var allOrigins = await _apiClient.GetListObjects<ListOrigin>();
		var allRecipePrices = await _apiClient.GetListObjects<ListRecipePricelist>();
		var allIngredientPrices = await _apiClient.GetListObjects<ListIngredientPricelist>();
		var allClaims = await _apiClient.GetListObjects<ListClaim>();
		var allAllergens = await _apiClient.GetListObjects<ListAllergen>();
		// Mapping for Nutrients
		var nutrientIds = allNutrients.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
		// ToDictionary throws if two nutrients share an EquationCode. For example, a nutrient with
		// EquationCode "CP" and Id 12 becomes the entry "CP" → "12". The same map indexes both
		// analysis values and formula-ingredient overlays, and it is passed on to the
		// domain-specific setup.
		scriptRuntime.SetIndexMapForCollectionType<AnalysisValueCollection>(nutrientIds);
		scriptRuntime.SetIndexMapForCollectionType<ScriptFormulaIngredientOverlayCollection>(nutrientIds);
		// Mapping for Coefficients
		var coefficientIds = allCoefficients.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
		scriptRuntime.SetIndexMapForCollectionType<CoefficientValueCollection>(coefficientIds);
		// Mapping for Parameters
		var parameterIds = allParameters.AsQueryable().Where(ParameterFilterHelper.ParameterFilterNoReport().ToDynamicLinqString()).ToDictionary(x => x.EquationCode, x => x.Id.ToString());
		// Only parameters that match the Dynamic LINQ predicate string from ParameterFilterHelper
		// get an index entry. The unfiltered allParameters list is still passed to the
		// domain-specific setup below.
		scriptRuntime.SetIndexMapForCollectionType<ParameterValueCollection>(parameterIds);
		scriptRuntime.SetIndexMapForCollectionType<ParameterValueCollection>(parameterIds);

		// Mapping for Origins
		var originIds = allOrigins.ToDictionary(o => o.Code, y => y.Id.ToString());
		// Origins, recipe pricelists, claims and allergens are keyed by Code, whereas nutrients,
		// coefficients, parameters and ingredient pricelists are keyed by EquationCode.
		scriptRuntime.SetIndexMapForCollectionType<OriginValueCollection>(originIds);

		// Mapping for Recipe/Product Pricelists
		var productPriceIds = allRecipePrices.ToDictionary(x => x.Code, x => x.Id.ToString());
		scriptRuntime.SetIndexMapForCollectionType<ProductMasterPriceValueCollection>(productPriceIds);
		// Mapping for Ingredient Pricelists
		var ingredientPriceIds = allIngredientPrices.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
		scriptRuntime.SetIndexMapForCollectionType<IngredientPriceValueCollection>(ingredientPriceIds);
		// Mapping for Claims
		var claimPriceIds = allClaims.ToDictionary(x => x.Code, x => x.Id.ToString());
		scriptRuntime.SetIndexMapForCollectionType<ClaimsCollection>(claimPriceIds);
		// Mapping for Allergens
		var allergenPriceIds = allAllergens.ToDictionary(x => x.Code, x => x.Id.ToString());
		scriptRuntime.SetIndexMapForCollectionType<AllergensCollection>(allergenPriceIds);

		// Runs after the shared index maps are set, so the domain-specific setup can add its own
		// maps alongside them. It receives the full parameter list and the nutrient map.
		await CreateDomainTypeScriptRuntime(scriptRuntime, allParameters, nutrientIds);

		// Get All Other Folders
		if (_equation.DomainSubTypeName == BestmixEquationType.LabelEquation.Name) {
			// For a label equation, the folder list is exposed as "RecipeFolders" and holds only
			// folders of the Recipe domain type. A multiblend recipe equation gets no folder list
			// here, because CreateRecipeMultiblendProjectScriptRuntime has already added "Folders"
			// filtered to Recipe folders.
			await AddReferenceList<Folders, ListFolder>(scriptRuntime, "RecipeFolders", x => x.DomainTypeName == BestmixDomainType.Recipe.Name);
		} else if (IsEquationRecipeMultiblendProject == false) {
			await AddReferenceList<Folders, ListFolder>(scriptRuntime, "Folders", x => x.DomainTypeName == _forDomainType.Name);
		}

		// Every equation type receives the equations that belong to the same domain type as the
		// one being validated.
		await AddReferenceList<Equations, ListEquation>(scriptRuntime, "Equations", x => x.ForDomainType.Name == _forDomainType.Name);

		// Fill Parameter Constant Fields
		var parameters = allParameters.AsQueryable().Where(ParameterFilterHelper.ParameterFilterFieldListNoReport().ToDynamicLinqString());
		// This uses a second parameter filter for field lists, separate from the index-map filter
		// above, and exposes the matching parameters as "ParameterFieldListItems".
		scriptRuntime.AddFieldListItemsReferenceList<ParameterFieldLists, ListParameter>("ParameterFieldListItems", parameters?.ToList());
		return scriptRuntime;
	}

	/// <summary>
	/// Only the first matching domain object type runs. If none matches, the runtime keeps only the
	/// shared functions, index maps and reference lists.
	/// </summary>
	private async Task CreateDomainTypeScriptRuntime(NorrorelScriptRuntime scriptRuntime, IList<ListParameter> allParameters, Dictionary<string, string> nutrientIdsByCode) {
		var type = _forDomainType?.DomainObjectType;
		if (type.Is<Ingredient>()) {
			await CreateIngredientScriptRuntime(scriptRuntime);
		} else if (type.Is<Formula>()) {
			await CreateFormulaScriptRuntime(scriptRuntime, allParameters, nutrientIdsByCode);
		} else if (type.Is<FormulaProject>()) {
			await CreateFormulaProjectScriptRuntime(scriptRuntime, allParameters, nutrientIdsByCode);
		} else if (type.Is<ProductionOrder>()) {
			await CreateProductionOrderScriptRuntime(scriptRuntime, allParameters, nutrientIdsByCode);
		}
	}

	/// <summary>
	/// Wraps all parameters, unfiltered, in a table-parameter cache registered on the runtime. It
	/// also indexes nutrient constraints and production-order lot overlays by the nutrient code
	/// map.
	/// </summary>
	private async Task CreateProductionOrderScriptRuntime(NorrorelScriptRuntime scriptRuntime, IList<ListParameter> allParameters, Dictionary<string, string> nutrientIdsByCode) {
		// allParameters
		var tableParameters = new TableParameterWrapperCache(allParameters);

		// Add the NutrientConstraintCollection index map
		scriptRuntime.SetIndexMapForCollectionType<NutrientConstraintForSameTypeCollection>(nutrientIdsByCode);
		scriptRuntime.SetIndexMapForCollectionType<ScriptProductionOrderLotOverlayCollection>(nutrientIdsByCode);

		// Use for querying tables for static/dynamic constraints
		scriptRuntime.RegisterCacheObject(tableParameters);
		// The script object's name comes from nameof, so the script refers to it as
		// "ProductionOrder".
		scriptRuntime.AddObject<ScriptProductionOrder>(nameof(ProductionOrder), new ProductionOrder());
		await AddReferenceList<Sites, ListSite>(scriptRuntime, "Sites");
		await AddReferenceList<ProductionOrderTemplates, ListProductionOrderTemplate>(scriptRuntime, "ProductionOrderTemplates");
		await AddReferenceList<ProductionLines, ListProductionLine>(scriptRuntime, "ProductionLines");
	}


	/// <summary>
	/// A RationProject or RecipeProject gets its own script object and template lists. Any other
	/// project type gets only the shared lists and functions added after the branch.
	/// </summary>
	private async Task CreateFormulaProjectScriptRuntime(NorrorelScriptRuntime scriptRuntime, IList<ListParameter> allParameters, Dictionary<string, string> nutrientIdsByCode) {
		// allParameters
		var tableParameters = new TableParameterWrapperCache(allParameters);

		// Add the NutrientConstraintCollection index map
		scriptRuntime.SetIndexMapForCollectionType<NutrientConstraintForSameTypeCollection>(nutrientIdsByCode);

		// Use for querying tables for static/dynamic constraints
		scriptRuntime.RegisterCacheObject(tableParameters);

		if (_forDomainType == BestmixDomainType.RationProject) {
			scriptRuntime.AddObject<ScriptRationProject>(nameof(RationProject), new RationProject());
			await AddReferenceList<RationTemplates, ListRationTemplate>(scriptRuntime, "RationTemplates");
			await AddReferenceList<RationProjectTemplates, ListRationProjectTemplate>(scriptRuntime, "RationProjectTemplates");
		} else if (_forDomainType == BestmixDomainType.RecipeProject) {
			scriptRuntime.AddObject<ScriptRecipeProject>(nameof(RecipeProject), new RecipeProject());
			await AddReferenceList<RecipeTemplates, ListRecipeTemplate>(scriptRuntime, "RecipeTemplates");
			await AddReferenceList<RecipeProjectTemplates, ListRecipeProjectTemplate>(scriptRuntime, "RecipeProjectTemplates");
		}

		// These five reference lists and the executor are added for every project type, after the
		// type-specific branch.
		await AddReferenceList<Sites, ListSite>(scriptRuntime, "Sites");
		await AddReferenceList<AnimalTypes, ListAnimalType>(scriptRuntime, "AnimalTypes");
		await AddReferenceList<Nutrients, ListNutrient>(scriptRuntime, "Nutrients");
		await AddReferenceList<Customers, ListCustomer>(scriptRuntime, "Customers");
		await AddReferenceList<LookupTables, ListLookupTable>(scriptRuntime, "LookupTables");
		scriptRuntime.AddFunctions(new EquationCalveTixExecutor());
	}

	/// <summary>
	/// Handles Recipe, Ration and label equations. Price-calculation and multiblend recipe
	/// equations return early, so they get none of the executors or shared lists that follow the
	/// Recipe block. A plain recipe equation runs CreateRecipeScriptRuntime and then continues; the
	/// else branch below adds its Recipe object.
	/// </summary>
	private async Task CreateFormulaScriptRuntime(NorrorelScriptRuntime scriptRuntime, IList<ListParameter> allParameters, Dictionary<string, string> nutrientIdsByCode) {
		var isLabelEquation = _equation.DomainSubTypeName == BestmixEquationType.LabelEquation.Name;
		// allParameters
		var tableParameters = new TableParameterWrapperCache(allParameters);

		// Add the NutrientConstraintCollection index map
		scriptRuntime.SetIndexMapForCollectionType<NutrientConstraintForSameTypeCollection>(nutrientIdsByCode);

		// Use for querying tables for static/dynamic constraints
		scriptRuntime.RegisterCacheObject(tableParameters);

		// Handle Recipe Equation Newly
		if (_forDomainType == BestmixDomainType.Recipe) {
			// Price calculation is checked before multiblend. An equation that is neither falls
			// through to CreateRecipeScriptRuntime.
			if (IsEquationRecipePriceCalculation) {
				await CreateRecipePriceCalculationScriptRuntime(scriptRuntime);
				return;
			} else if (IsEquationRecipeMultiblendProject) {
				await CreateRecipeMultiblendProjectScriptRuntime(scriptRuntime);
				return;
			} else {
				await CreateRecipeScriptRuntime(scriptRuntime);
			}
		}
		// Every equation that reaches this point gets these four executors, whether Ration, label
		// or plain recipe.
		scriptRuntime.AddFunctions(new EquationOptimizeExecutor());
		scriptRuntime.AddFunctions(new EquationSustellExecutor());
		scriptRuntime.AddFunctions(new EquationUpHExecutor());
		scriptRuntime.AddFunctions(new EquationCalveTixLciAfeedOnlyExecutor());

		// A ration equation gets the Ration object. With the CNCPS model, the same ration instance
		// is also exposed as "AMTS" through CNCPSWrapper; with DairySim, the DairySim executor is
		// added instead.
		if (_forDomainType == BestmixDomainType.Ration) {
			// Add the individual ration class
			var ration = new Ration();
			// Setup static links to helper classes
			scriptRuntime.AddObject<ScriptRation>(nameof(Ration), ration);
			if (_equation?.Model == NorrorelModel.CNCPS) {
				scriptRuntime.AddObject<CNCPSWrapper>("AMTS", ration);
			} else if (_equation?.Model == NorrorelModel.DairySim) {
				scriptRuntime.AddFunctions(new EquationDairySimAPIExecutor());
			}

			//Always start attached to formulating: 
			scriptRuntime.AddFunctions(new EquationFeedingSheetExecutor());
			// The equation context starts as Undefined here and in CreateRecipeScriptRuntime.
			scriptRuntime.AddFunctions(new EquationContext(BestmixEquationContext.Undefined));
			await AddReferenceList<RationTemplates, ListRationTemplate>(scriptRuntime, "RationTemplates");
		} else if (isLabelEquation) {
			// EquationTypes that attaches to a recipe should have this method:
			var allListIngredients = await _apiClient.GetListObjects<ListIngredient>();

			// Each ingredient's EquationCode maps to one pipe-joined string of its Id, the
			// Ingredient domain type and the boolean false. For Id 7 that is "7|" followed by the
			// domain type's string form, then "|False". ToDictionary throws if two ingredients
			// share an EquationCode.
			var unitsMap = allListIngredients
				.ToDictionary(x => x.EquationCode, y => string.Join("|", y.Id, BestmixDomainType.Ingredient, false));
			scriptRuntime.SetIndexMapForCollectionType<CompositionValueCollection>(unitsMap);

			// Label equations get a Product object, not a Recipe, and no template list.
			scriptRuntime.AddObject<ScriptProduct>(nameof(Product), new Product());
		} else {
			// Add the class
			scriptRuntime.AddObject<ScriptRecipe>(nameof(Recipe), new Recipe());
			await AddReferenceList<RecipeTemplates, ListRecipeTemplate>(scriptRuntime, "RecipeTemplates");
		}

		await AddReferenceList<Sites, ListSite>(scriptRuntime, "Sites");
		await AddReferenceList<AnimalTypes, ListAnimalType>(scriptRuntime, "AnimalTypes");
		await AddReferenceList<Nutrients, ListNutrient>(scriptRuntime, "Nutrients");
		await AddReferenceList<Customers, ListCustomer>(scriptRuntime, "Customers");
		// Label equations are the only ones in this method that get no "LookupTables" list.
		if (!isLabelEquation) {
			// Not using on label
			await AddReferenceList<LookupTables, ListLookupTable>(scriptRuntime, "LookupTables");
		}
	}

	/// <summary>
	/// The recipe is registered as the price-calculation recipe type under "Recipe", with a
	/// writable "RecipePricelist". All four price executors and both pricelist reference lists are
	/// added. No Sites, Nutrients or other shared lists are added, because the caller returns right
	/// after this call.
	/// </summary>
	private async Task CreateRecipePriceCalculationScriptRuntime(NorrorelScriptRuntime scriptRuntime) {
		// Add the class
		scriptRuntime.AddObject<PriceCalculationRecipe>("Recipe", new Recipe());
		scriptRuntime.AddObject<ScriptRecipePricelist>("RecipePricelist", new RecipePricelist());
		scriptRuntime.AddFunctions(new EquationCalculateRecipePriceExecutor());
		scriptRuntime.AddFunctions(new EquationCalculateRecipePriceCompleteExecutor());
		scriptRuntime.AddFunctions(new EquationCalculateProductPriceExecutor());
		scriptRuntime.AddFunctions(new EquationCalculateProductPriceCompleteExecutor());
		// Add extra reflists
		await AddReferenceList<IngredientPricelists, ListIngredientPricelist>(scriptRuntime, "IngredientPricelists");
		await AddReferenceList<RecipePricelists, ListRecipePricelist>(scriptRuntime, "RecipePricelists");
	}

	/// <summary>
	/// The script name "Recipe" is bound to a FormulaData instance exposed as the multiblend recipe
	/// type. This method adds its own Folders and Equations lists, both scoped to the Recipe
	/// domain.
	/// </summary>
	private async Task CreateRecipeMultiblendProjectScriptRuntime(NorrorelScriptRuntime scriptRuntime) {
		scriptRuntime.AddObject<MultiblendRecipe>(nameof(Recipe), new FormulaData());
		await AddReferenceList<Sites, ListSite>(scriptRuntime, "Sites");
		await AddReferenceList<Customers, ListCustomer>(scriptRuntime, "Customers");
		await AddReferenceList<Folders, ListFolder>(scriptRuntime, "Folders", x => x.DomainTypeName == BestmixDomainType.Recipe.Name);
		await AddReferenceList<Equations, ListEquation>(scriptRuntime, "Equations", x => x.ForDomainType.Name == _forDomainType.Name);
		await AddReferenceList<AnimalTypes, ListAnimalType>(scriptRuntime, "AnimalTypes");
		await AddReferenceList<Nutrients, ListNutrient>(scriptRuntime, "Nutrients");
	}

	/// <summary>
	/// A plain recipe equation sees the pricelist only through the read-only script type and gets
	/// only the recipe-price executor. Its Recipe object is added afterwards by
	/// CreateFormulaScriptRuntime.
	/// </summary>
	private async Task CreateRecipeScriptRuntime(NorrorelScriptRuntime scriptRuntime) {
		// Add the class
		scriptRuntime.AddObject<ReadOnlyRecipePricelist>("RecipePricelist", new RecipePricelist());
		// Add extra reflists
		await AddReferenceList<IngredientPricelists, ListIngredientPricelist>(scriptRuntime, "IngredientPricelists");
		scriptRuntime.AddFunctions(new EquationCalculateRecipePriceExecutor());
		scriptRuntime.AddFunctions(new EquationContext(BestmixEquationContext.Undefined));
	}

	/// <summary>
	/// The three web-service executors are each added only when application settings or feature
	/// permissions allow them, so scripts that call them can only resolve those functions for
	/// clients with the matching configuration.
	/// </summary>
	private async Task CreateIngredientScriptRuntime(NorrorelScriptRuntime scriptRuntime) {
		var settings = new ApplicationSettings(_clientContext);
		var permissions = _clientContext.Permissions;
		scriptRuntime.AddObject<ScriptIngredient>(nameof(Ingredient), new Ingredient());
		await AddReferenceList<CoefficientSets, ListCoefficientSet>(scriptRuntime, "CoefficientSets");
		await AddReferenceList<Sites, ListSite>(scriptRuntime, "Sites");
		// This function should not execute if there are no valid connections...
		if (settings.MySfrConnectorConfigured) {
			scriptRuntime.AddFunctions(new EquationSfrWebserviceExecutor());
		}

		// This function should not execute if there are no valid connections...
		if (permissions.HasFeature(BestmixFeature.MyAFZ) || permissions.HasFeature(BestmixFeature.MyCVB)) {
			// Added if either the MyAFZ or the MyCVB feature is present.
			scriptRuntime.AddFunctions(new MyPublicApiCalculateIngredientExecutor());
		}

		// This function should not execute if there are no valid connections...
		if (settings.IsMyFeedPrintConfigured) {
			scriptRuntime.AddFunctions(new EquationMyFeedPrintExecutor());
		}

		await AddReferenceList<Customers, ListCustomer>(scriptRuntime, "Customers");
		await AddReferenceList<LookupTables, ListLookupTable>(scriptRuntime, "LookupTables");
	}

	/// <summary>
	/// Every call makes its own API request for all objects of type T. The optional filter is
	/// passed to the runtime along with the full list instead of being applied here.
	/// </summary>
	private async Task AddReferenceList<TS, T>(NorrorelScriptRuntime dr, string scriptPropName, Func<T, bool>? filter = null)
		where TS : INorrorelScriptRefList, new() where T : class, IListObject, IHasCode {
		var allAnimalTypes = await _apiClient.GetListObjects<T>();
		dr.AddReferenceList<TS, T>(scriptPropName, allAnimalTypes, filter);
	}

	/// <summary>
	/// Added to every runtime by CreateNewScriptRuntime, next to the nested executor.
	/// </summary>
	public class EquationLookupTableExecutor : NorrorelScriptFunctionExecutor, IEquationLookupTableExecutor
	{
		public bool ExecuteLookupTable(int id) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added by CreateFormulaScriptRuntime for ration, label and plain recipe equations.
	/// </summary>
	public class EquationOptimizeExecutor : NorrorelScriptFunctionExecutor, IEquationOptimizeExecutor
	{
		public BestmixFormulaOptimizationStatus Optimize() {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added by CreateIngredientScriptRuntime only when the SFR connector is configured.
	/// </summary>
	public class EquationSfrWebserviceExecutor : NorrorelScriptFunctionExecutor, IEquationSfrWebserviceExecutor
	{
		public bool ExecuteSFRWebservice(bool removeZeroValues = false) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added by CreateIngredientScriptRuntime only with the MyAFZ or MyCVB feature.
	/// </summary>
	public class MyPublicApiCalculateIngredientExecutor : NorrorelScriptFunctionExecutor, IMyPublicApiCalculateIngredientExecutor
	{
		public bool ExecuteMyPublicApiCalculateIngredient(string method) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added by CreateFormulaProjectScriptRuntime for all formula project types.
	/// </summary>
	public class EquationCalveTixExecutor : NorrorelScriptFunctionExecutor, IEquationCalveTixApiExecutor {
		public bool ExecuteOpteinicsAPI(string method) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added by CreateFormulaScriptRuntime with the other three executors after the Recipe block.
	/// </summary>
	public class EquationCalveTixLciAfeedOnlyExecutor :  NorrorelScriptFunctionExecutor, IEquationCalveTixLCIAfeedonlyExecutor
	{
		public bool ExecuteOpteinicsLCIAfeedonly() {
			throw new NotImplementedException();
		}
	}

	public class EquationSustellExecutor : NorrorelScriptFunctionExecutor, IEquationSustellExecutor {
		public bool ExecuteSustellAPI() {
			throw new NotImplementedException();
		}
	}

	public class EquationUpHExecutor : NorrorelScriptFunctionExecutor, IEquationUpHExecutor {
		public bool ExecuteUpHAPI() {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added by CreateIngredientScriptRuntime only when MyFeedPrint is configured.
	/// </summary>
	public class EquationMyFeedPrintExecutor : NorrorelScriptFunctionExecutor, IEquationMyFeedPrintExecutor {
		public bool ExecuteMyFeedPrintAPI(string siteCodeForDebug) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added only for ration equations, together with the Undefined equation context.
	/// </summary>
	public class EquationFeedingSheetExecutor : NorrorelScriptFunctionExecutor, IEquationFeedingSheetExecutor {
		public void FeedingSheetInitialize() {
			throw new NotImplementedException();
		}

		public bool FeedingSheetNextStep() {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added for plain recipe equations and for price-calculation equations. It is the only price
	/// executor a plain recipe equation gets.
	/// </summary>
	public class EquationCalculateRecipePriceExecutor : NorrorelScriptFunctionExecutor, IEquationCalculateRecipePriceExecutor {
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime) {
			// Registers this executor type together with a callback, so the runtime can populate
			// editor IntelliSense for it.
			runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor) {
				// Offers the IngredientPricelist reference-list values as IntelliSense for
				// CalculateRecipePrice, the method whose argument is an ingredient pricelist id.
				editor.AddMethodIntellisense(typeof(EquationCalculateRecipePriceExecutor),
				nameof(CalculateRecipePrice),
				runtime.GetIntellisenseValuesForRefList(typeof(IngredientPricelist)));
		}

		public double? CalculateRecipePrice(int ingredientPricelistId) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added only for price-calculation equations. It registers and populates IntelliSense the same
	/// way as the recipe-price executor, for CalculateProductPrice.
	/// </summary>
	public class EquationCalculateProductPriceExecutor : NorrorelScriptFunctionExecutor, IEquationCalculateProductPriceExecutor {
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime) {
			runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor) {
				editor.AddMethodIntellisense(typeof(EquationCalculateProductPriceExecutor),
				nameof(CalculateProductPrice),
				runtime.GetIntellisenseValuesForRefList(typeof(IngredientPricelist)));
		}

		public double? CalculateProductPrice(int ingredientPricelistId) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added only for price-calculation equations, with the same IntelliSense registration for
	/// CalculateRecipePriceComplete.
	/// </summary>
	public class EquationCalculateRecipePriceCompleteExecutor : NorrorelScriptFunctionExecutor, IEquationCalculateRecipePriceCompleteExecutor {
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime) {
			runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor) {
				editor.AddMethodIntellisense(typeof(EquationCalculateRecipePriceCompleteExecutor),
				nameof(CalculateRecipePriceComplete),
				runtime.GetIntellisenseValuesForRefList(typeof(IngredientPricelist)));
		}

		public double? CalculateRecipePriceComplete(int ingredientPricelistId) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added only for price-calculation equations, with the same IntelliSense registration for
	/// CalculateProductPriceComplete.
	/// </summary>
	public class EquationCalculateProductPriceCompleteExecutor : NorrorelScriptFunctionExecutor, IEquationCalculateProductPriceCompleteExecutor {
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime) {
			runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor) {
				editor.AddMethodIntellisense(typeof(EquationCalculateProductPriceCompleteExecutor),
				nameof(CalculateProductPriceComplete),
				runtime.GetIntellisenseValuesForRefList(typeof(IngredientPricelist)));
		}

		public double? CalculateProductPriceComplete(int ingredientPricelistId) {
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Added only for ration equations whose model is DairySim.
	/// </summary>
	public class EquationDairySimAPIExecutor : NorrorelScriptFunctionExecutor, IEquationDairySimAPIExecutor {
		public bool ExecuteDairySimAPI() {
			throw new NotImplementedException();
		}
	}
}
