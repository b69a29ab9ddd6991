/*
 * Loads the chosen ingredients from the API, caches them, and builds analysis grid rows with the
 * row builder, both grouped by nutrient and grouped by ingredient. GetIngredientAnalysisRows must
 * run first, because it fills the ingredient cache, the selected ingredient and nutrient lists and
 * the per-nutrient formatters that every other method reads. Batch value edits change the cached
 * ingredients in place and record their ids. EquationPreview runs equations in parallel and
 * records the ids of ingredients whose equation ran without failure. SaveChanges can re-run the
 * equations, then sends every cached ingredient whose id appears in either record to the
 * batch-save API function.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.BatchProcessing.IngredientAnalysis;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

using LR = Bestmix.Business.Helpers.BatchProcessing.IngredientAnalysis.IngredientAnalysisRowBuilder;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

public class BatchProcessingIngredientAnalysisHelper : IHasEquationPreview.ICanExecuteEquationPreview
{
    /// <summary>
    /// All nutrients from the list object cache, keyed by id. ProcessEquationResults uses them to
    /// build preview descriptions for any nutrient, not only the selected ones.
    /// </summary>
    private readonly Dictionary<int, ListNutrient> _allNutrients;
    private readonly ApplicationSettings _applicationSettings;

    private readonly IngredientCalculator _ingredientCalculator;
    private readonly ListUnitSystem _unitSystem;

    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

    /// <summary>
    /// Holds the ingredients loaded by the last GetIngredientAnalysisRows call, keyed by id. Edits
    /// and equation runs act on these same instances, and SaveChanges sends them as they stand.
    /// </summary>
    private Dictionary<int, Ingredient> _ingredientsLocalCache;

    /// <summary>
    /// Ids changed by a user edit, or by an equation executed in SaveChanges. Only sequential code
    /// touches it.
    /// </summary>
    private HashSet<int> _changedIngredients;
    /// <summary>
    /// Ids recorded by the parallel preview tasks, so it must accept concurrent writes. It is used
    /// as a set; the byte value is ignored.
    /// </summary>
    private ConcurrentDictionary<int, byte> _modifiedIngredients;

    /// <summary>
    /// These three fields stay null until GetIngredientAnalysisRows assigns them.
    /// </summary>
    private List<ListNutrient> _selectedNutrients;
    private List<ListIngredient> _selectedIngredients;
    private Dictionary<int, NutrientDisplayFormatter> _nutrientFormatters;
    /// <summary>
    /// Only user edits and equation runs during saving count here, so a preview alone does not
    /// report pending changes.
    /// </summary>
    public bool HasPendingChanges => _changedIngredients.Any();

    public BatchProcessingIngredientAnalysisHelper(ISharedBusinessServices sharedBusinessServices)
    {
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _ingredientCalculator = new IngredientCalculator(_bestmixSharedBusinessServices);

        _ingredientsLocalCache = [];
        _changedIngredients = [];
        _modifiedIngredients = new ConcurrentDictionary<int, byte>();

        _unitSystem = new WorkingDataSet(_bestmixSharedBusinessServices.Context).UnitSystem;
        _applicationSettings = new ApplicationSettings(_bestmixSharedBusinessServices.Context);

        _allNutrients = _bestmixSharedBusinessServices.ListObjectCache.Get<ListNutrient>().ToDictionary(n => n.Id);
    }
    /// <summary>
    /// Fetches the ingredients, initialises them through the calculator, replaces the local cache
    /// and returns the two row lists. On an API failure it shows the first failure message and
    /// returns two empty lists.
    /// </summary>
    public async Task<(List<IngredientAnalysisByNutrientRow>, List<IngredientAnalysisRow>)> GetIngredientAnalysisRows(ViewModelBase origin,
        List<ListIngredient> listIngredients,
        List<ListNutrient> listNutrients)
    {
        _selectedNutrients = listNutrients.ToList();
        _selectedIngredients = listIngredients.ToList();

        List<int> longAllIngredientIds = listIngredients.Select(i => i.Id).ToList();

        // To maximize the peformance of creating the Ingredient object, we split the query in half if there are more than 100 ingredients.
        // This will result in 2 API calls being executed in parallel.

        int chunkSize = longAllIngredientIds.Count > 100 ? longAllIngredientIds.Count / 2 : longAllIngredientIds.Count;
        // For example, 250 ids give a chunk size of 125 and two parts of 125, and 251 ids give
        // parts of 125 and 126. With 100 ids or fewer, everything goes into one part.
        List<int> firstPart = longAllIngredientIds.Take(chunkSize).ToList();

        List<List<int>> parts = new()
        {
            firstPart
        };

        // A second part exists only when the list was split.
        if (chunkSize != longAllIngredientIds.Count)
        {
            parts.Add(longAllIngredientIds.Skip(chunkSize).ToList());
        }

        // Responses are flattened and keyed by ingredient id afterwards, so the order of the tasks
        // in the bag does not matter.
        ConcurrentBag<Task<FunctionResponse>> parallelTasks = new();

        // Each call is started here and awaited together below, so the calls for both parts can be
        // in flight at once.
        foreach (List<int> ingredientIdsPart in parts.AsParallel())
        {
            parallelTasks.Add(_bestmixSharedBusinessServices.ExecuteFunction(
                    NorrorelApiFunction.BatchGetByIds,
                    new Ingredient(),
                    new FunctionArgument().WithIntList(ingredientIdsPart),
                    null
                )
            );
        }

        FunctionResponse[] functionResponses = await Task.WhenAll(parallelTasks);

        // A single failed part discards the whole load, and the existing cache is left as it was.
        FunctionResponse? failedResponse = functionResponses.FirstOrDefault(r => !r.Success);
        if (failedResponse != null)
        {
            origin.DialogProvider.ShowMessageBox(origin, failedResponse.ReasonFailure!, failedResponse.ReasonFailureTitle!);
            return (new List<IngredientAnalysisByNutrientRow>(), new List<IngredientAnalysisRow>());
        }

        List<Ingredient> ingredients = functionResponses.SelectMany(r => r.Result.Json.FromJson<List<Ingredient>>())
        .ToList();

        // The ingredients are initialised through the calculator before they enter the cache that
        // later edits and equations use.
        await _ingredientCalculator.InitializeIngredients(ingredients);
        _ingredientsLocalCache = ingredients.ToDictionary(i => i.Id);

        Dictionary<int, AnalysisValueCollection> analysisOnProduct = ingredients.ToDictionary(i => i.Id, i => i.Analysis);

        // One formatter per selected nutrient, from the working unit system. ToDictionary throws
        // if the nutrient list contains the same id twice.
        _nutrientFormatters = listNutrients.Select(n => new
        {
            NutrientId = n.Id,
            Formatter = _unitSystem.GetFormatter(n.Id)
        }
        ).ToDictionary(v => v.NutrientId, v => v.Formatter);

        // Transpose this to nutrients down, ingredients across
        (List<IngredientAnalysisByNutrientRow> analysisByNutrient, List<IngredientAnalysisRow> analysisPerIngredient) = LR.BuildRows(listIngredients, listNutrients, analysisOnProduct, _nutrientFormatters);

        return (analysisByNutrient, analysisPerIngredient);
    }

    /// <summary>
    /// Applies each ingredient's new nutrient values to its cached instance, marks those
    /// ingredients as changed, and returns rows only for the edited ingredients and the nutrients
    /// that were touched. Each ingredient id must already be in the cache.
    /// </summary>
    public (List<IngredientAnalysisByNutrientRow>, List<IngredientAnalysisRow>) SetBatchNutrientValueForIngredient(
        SetIngredientAnalysisValuesBatchProcessingArg arg)
    {
        BestmixAnalysisBase analysisBase = BestmixAnalysisBase.GetByName(arg.AnalysisBaseName);

        List<Ingredient> newCalculatedIngredients = [];

        foreach (SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg pair in arg.IngredientIdValueArgs)
        {
            Ingredient calculatedIngredientAnalysis = _ingredientsLocalCache.GetValueForKey(pair.IngredientId);

            // The cached instance itself is changed, so a later SaveChanges sends the edited
            // values.
            _ingredientCalculator.SetBatchNutrientValueForIngredient(calculatedIngredientAnalysis, pair.ValueArgs, analysisBase);

            newCalculatedIngredients.Add(calculatedIngredientAnalysis);
        }

        List<int> ingredientIds = arg.IngredientIdValueArgs.Select(a => a.IngredientId).ToList();

        _changedIngredients.AddRange(ingredientIds);

        // For example, editing nutrients 5 and 7 on one ingredient and nutrient 7 on another gives
        // nutrient ids 5 and 7.
        List<int> nutrientIds = arg.IngredientIdValueArgs.SelectMany(a => a.ValueArgs.Select(y => y.NutrientId)).Distinct().ToList();

        // ToDictionary throws if the same ingredient id appears twice in the argument.
        Dictionary<int, AnalysisValueCollection> newAnalysisOnProduct = newCalculatedIngredients.ToDictionary(i => i.Id, i => i.Analysis);

        // The filtered lists keep the order of the original selection, so the partial rows line up
        // with the full grid.
        return LR.BuildRows(
             _selectedIngredients.Where(i => ingredientIds.Contains(i.Id)).ToList(),
             _selectedNutrients.Where(n => nutrientIds.Contains(n.Id)).ToList(),
             newAnalysisOnProduct,
             _nutrientFormatters
         );
    }
    /// <summary>
    /// Runs the chosen equation for every cached ingredient and returns, per value base, the
    /// nutrient values the equation would change. Without the equations feature it returns two
    /// empty lists.
    /// </summary>
    public async Task<(List<EquationPreviewDto>, List<EquationPreviewDto>)> EquationPreview(ViewModelBase origin, Configuration configuration)
    {
        List<EquationPreviewDto> valuesOnProduct = new();
        List<EquationPreviewDto> valuesOnDryMatter = new();

        if (!_bestmixSharedBusinessServices.Context.Permissions.HasFeature(BestmixFeature.UseEquations))
        {
            return (valuesOnProduct, valuesOnDryMatter);
        }

        // The alternative equation id is read from the user settings as a nullable id.
        int? alternativeEquationId = origin.UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name)
            .FromJson<int?>();

        IEnumerable<Ingredient> ingredients = _ingredientsLocalCache.Values;

        // Coefficient sets referenced by the ingredients are cached before any equation runs.
        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>(
            ingredients.Where(x => x.CoefficientSetId.HasValue)
            .Select(x => x.CoefficientSetId!.Value), true);

        // Cache default equation and alternative equation

        HashSet<int> allEquationIds = ingredients.Where(x => x.EquationId.HasValue)
            .Select(x => x.EquationId!.Value)
            .ToHashSet();

        if (configuration.Settings.IngredientEquationId.HasValue)
        {
            allEquationIds.Add(configuration.Settings.IngredientEquationId.Value);
        }

        if (alternativeEquationId.HasValue)
        {
            allEquationIds.Add(alternativeEquationId.Value);
        }

        List<Equation> equations = await _bestmixSharedBusinessServices.DomainObjectCache
            .Cache<Equation>(allEquationIds, true);

        Dictionary<int, Equation> equationsById = equations.ToDictionary(e => e.Id);

        ConcurrentBag<EquationPreviewDto> productBag = new();
        ConcurrentBag<EquationPreviewDto> dryMatterBag = new();

        await Parallel.ForEachAsync(ingredients, async (ingredient, cancellationToken) =>
        {
            // The configured equation comes first, then the user's alternative, then the
            // ingredient's own. For example, with no configured id, an alternative of 12 and an
            // ingredient equation of 4, equation 12 runs.
            int? equationId = configuration.Settings.IngredientEquationId
                              ?? alternativeEquationId
                              ?? ingredient.EquationId;

            // Ingredients without any equation produce no preview rows and are not recorded.
            if (equationId is null)
                return;

            Equation equation = equationsById.GetValueForKey(equationId.Value);

            // A new helper is created for each parallel iteration. The cast throws if the result
            // is not an IngredientEquationResultWrapper.
            IngredientEquationResultWrapper result = (IngredientEquationResultWrapper)await new ExecuteIngredientEquationHelper(_bestmixSharedBusinessServices)
                .Execute(ingredient, equation, false, true);

            // A failed equation is skipped without a message, and the ingredient is not recorded
            // for saving.
            if (result.IsFailed)
                return;

            // Recording the id here makes SaveChanges include this ingredient even when no user
            // edit was made.
            _modifiedIngredients.TryAdd(ingredient.Id, 0);
            ProcessEquationResults(result.AnalysisOnProduct, ingredient, productBag);
            ProcessEquationResults(result.AnalysisOnDryMatter, ingredient, dryMatterBag);
        });

        // Items come out of the bags in no fixed order, so the preview lists are not sorted.
        valuesOnProduct.AddRange(productBag);
        valuesOnDryMatter.AddRange(dryMatterBag);

        return (valuesOnProduct, valuesOnDryMatter);
    }

    /// <summary>
    /// Adds a preview row for each nutrient whose value the equation would change, looking up the
    /// nutrient description and the selected ingredient entry.
    /// </summary>
    private void ProcessEquationResults(
        IEnumerable<EquationResultAnalysis> analysisResults,
        Ingredient ingredient,
        ConcurrentBag<EquationPreviewDto> equationPreviewBag)
    {
        foreach (EquationResultAnalysis r in analysisResults)
        {
            // A value counts as changed when it appears or disappears, or when the reported
            // absolute difference exceeds 0.00001. For example, old null and new 3.2 count as
            // changed, a difference of 0.000005 does not, and both null do not.
            bool isDifferent = (r.ValueOld.HasValue != r.ValueNew.HasValue) ||
                               (r.ValueOld.HasValue && r.ValueNew.HasValue &&
                                Math.Abs(r.DifferenceAbsolute!.Value) > 0.00001);

            if (!isDifferent)
                continue;

            ListNutrient nutrient = _allNutrients.GetValueForKey(r.NutrientId);

            EquationPreviewDto equationResult = new()
            {
                Ingredient = _selectedIngredients.First(i => i.Id == ingredient.Id),
                NutrientId = r.NutrientId,
                NutrientDescription = $"{nutrient.Code} - {nutrient.DescriptionOrNoDescription}",
                NumberOfDecimals = r.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                Unit = r.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription,
                UnitSystemId = r.UnitSystemId,
                NewValue = r.ValueNew,
                OldValue = r.ValueOld,
                Difference = r.DifferenceAbsolute,
                DiffPercent = r.DifferencePercent,
            };

            // This method is called from the parallel preview tasks, so results go into a
            // concurrent bag.
            equationPreviewBag.Add(equationResult);
        }
    }

    /// <summary>
    /// Saves every changed or previewed ingredient, in batches. Returns false when the reason
    /// dialog is cancelled, when an equation fails or when any batch fails.
    /// </summary>
    public async Task<bool> SaveChanges(ViewModelBase origin, Configuration configuration)
    {
        // In case the users wants to save the changes by executing the equation, the equation should be executed again on all ingredients

        int? alternativeEquationId = origin.UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsIngredient_EquationId.Name)
            .FromJson<int?>();

        AuditTrailReasonForChange reasonForChange = new();

        // The reason dialog appears only when both audit trail settings are on. Otherwise the
        // reason object is passed unchanged.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            ReasonForChangeViewModel reasonForChangeViewModel = new(reasonForChange, null);

            if (!await origin.DialogProvider.ShowDialog(reasonForChangeViewModel, origin))
            {
                return false;
            }
        }

        using IDisposable _ = origin.WaitCursor.CreateWaitCursor();

        using BusyIndicator operationCoordinator = new(origin);

        // Equations are re-run on the cached ingredients only when the configuration asks for it
        // and the equations feature is available.
        if (configuration.Settings.ExecuteIngredientEquation && _bestmixSharedBusinessServices.Context.Permissions.HasFeature(BestmixFeature.UseEquations))
        {
            IEnumerable<Ingredient> ingredients = _ingredientsLocalCache.Values;

            await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>(
                ingredients.Where(x => x.CoefficientSetId.HasValue)
                .Select(x => x.CoefficientSetId!.Value), true);

            // Cache default equation and alternative equation

            HashSet<int> allEquationIds = ingredients.Where(x => x.EquationId.HasValue)
                .Select(x => x.EquationId!.Value)
                .ToHashSet();

            if (configuration.Settings.IngredientEquationId.HasValue)
            {
                allEquationIds.Add(configuration.Settings.IngredientEquationId.Value);
            }

            if (alternativeEquationId.HasValue)
            {
                allEquationIds.Add(alternativeEquationId.Value);
            }

            List<Equation> equations = await _bestmixSharedBusinessServices.DomainObjectCache
                .Cache<Equation>(allEquationIds, true);

            Dictionary<int, Equation> equationsById = equations.ToDictionary(e => e.Id);

            ExecuteIngredientEquationHelper equationHelper = new(_bestmixSharedBusinessServices);

            // Unlike the preview, this loop runs one ingredient at a time.
            foreach (Ingredient ingredient in ingredients)
            {
                int? equationId = configuration.Settings.IngredientEquationId
                                                        ?? alternativeEquationId
                                                        ?? ingredient.EquationId;

                if (equationId is not null)
                {
                    Equation equation = equationsById.GetValueForKey(equationId.Value);

                    // Execute the equation, we change the values
                    EquationResultWrapper re = await equationHelper.Execute(ingredient, equation, false, false);

                    // The first failure stops the method before any save call. Ingredients already
                    // processed keep their changed values in the cache.
                    if (re.IsFailed)
                        return (bool)FunctionResponse.Fail(re.FailureReason);

                    // Every ingredient whose equation ran is marked as changed, even if its values
                    // stayed the same.
                    _changedIngredients.Add(ingredient.Id);
                }
            }
        }

        // The changed ingredients can be changed by the user or by the equation
        HashSet<int> changedIngredientsIds = _changedIngredients.Union(_modifiedIngredients.Keys).ToHashSet();

        // Only cached ingredients are sent, grouped by ChunkList(100) into lists that each go to
        // one save call.
        List<List<Ingredient>> batches = _ingredientsLocalCache.Where(x => changedIngredientsIds.Contains(x.Key))
            .Select(x => x.Value)
            .ToList()
            .ChunkList(100)
            .ToList();

        List<FunctionResponse> responses = [];

        // Batches are saved one after another, and a failed batch does not stop later ones.
        // Batches already saved stay saved.
        foreach (List<Ingredient> batch in batches)
        {
            FunctionResponse functionResponse = await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.BatchSaveIngredients,
                    new Ingredient(),
                    new FunctionArgument()
                        .WithJsonObject(batch)
                        .WithString(reasonForChange.ReasonForChange),
                    null);

            responses.Add(functionResponse);
        }

        // The messages of all failed batches are joined, one per line.
        string? failureReason = responses.Any(r => !r.Success)
            ? String.Join(Environment.NewLine, responses.Where(r => !r.Success).Select(r => r.ReasonFailure))
            : null;

        // All() is true for an empty list, so with nothing to save no API call is made and the
        // result is success.
        return (bool)(responses.All(r => r.Success)
           ? FunctionResponse.Ok()
           : FunctionResponse.Fail(failureReason.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle));
    }

}
