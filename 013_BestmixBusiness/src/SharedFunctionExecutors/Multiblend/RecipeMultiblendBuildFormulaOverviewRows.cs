/*
 * Builds the Formulas tab overview rows for one dimension of the multiblend recipe. It works only
 * on the client, using the shared state passed through the argument and the dimension and site
 * arguments read from its JSON. It takes the recipe's project formulas for the dimension the
 * current one maps to and pairs each with its cached list recipe and its forecast. Each row also
 * gets its optimization type flags, composition state and swing-constraint setting. An empty
 * collection comes back when there are no project formulas.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    // EDIT-ONLY: Build formula overview rows for Formulas tab.
    [ExecutesSharedFunction("RecipeMultiblendBuildFormulaOverviewRows")]
    public sealed class RecipeMultiblendBuildFormulaOverviewRows : BestmixSharedFunctionExecutor<RecipeMultiblend>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(this.BusinessServices.Context is INorrorelClientContext, $"{nameof(RecipeMultiblendSharedState)} needs to remain client side and {nameof(args.PassThroughObject)} is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendBuildFormulaOverviewRows)} requires {nameof(RecipeMultiblendSharedState)}");
            // The pass-through object must be the shared state itself; any other type makes this
            // cast throw.
            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;
            var buildRowsArg = args.Json.FromJson<RecipeMultiblendBuildFormulaOverviewRowsArg>();
            Ensure.That(buildRowsArg != null, $"SharedFunction {nameof(RecipeMultiblendBuildFormulaOverviewRows)} requires {nameof(RecipeMultiblendBuildFormulaOverviewRowsArg)}");

            int dimensionId = buildRowsArg!.CurrentDimensionId;
            int? dataLanguageId = buildRowsArg.DataLanguageId;
            var overviewData = new RecipeMultiblendRecipeOverviewRowCollection();

            RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);

            var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
            // The mapped id can be null, and it is used both to select project formulas and to
            // filter the user-set optimization types.
            int? projectDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
            var projectFormulas = dimensionHelper.GetProjectFormulas(projectDimensionId).ToList();
            var recipeIds = new HashSet<int>();
            // The set's Add returns false for an Id already seen, so the dictionary keeps only the
            // first formula per Id and ToDictionary cannot throw on duplicates.
            var projectRecipesById = projectFormulas
                .Where(x => recipeIds.Add(x.Id))
                .ToDictionary(x => x.Id);
            // Formulas whose Id has no list recipe in the cache are dropped by the ContainsKey
            // filter below, so they produce no row.
            var listRecipesById = this.BusinessServices.ListObjectCache.Get<ListRecipe>(recipeIds).ToDictionary(x => x.Id);
            var forecastList = dimensionData.ForecastList;

            // With no forecast list the flag is false, and every row's forecast becomes read-only.
            bool forecastListIsEditable = forecastList != null && Permissions.HasDataPermission(forecastList, EntityPermission.Update, false, null, true);
            if (projectRecipesById.Any())
            {
                var optimizationTypes = Entity.UserSetOptimizationTypes.Where(x => x.DimensionId == projectDimensionId);
                var userSetOptimizationTypeFormulasHash = optimizationTypes
                    .Select(x => x.FormulaTypedId)
                    .ToHashSet();

                // A null InheritedFromRecipe counts as false, so only explicitly inherited entries
                // land in this subset of the user-set ones.
                var inheritedOptimizationTypeFormulasHash = optimizationTypes
                    .Where(x => x.InheritedFromRecipe.GetValueOrDefault())
                    .Select(x => x.FormulaTypedId)
                    .ToHashSet();

                // This is the optimization type used when a formula has none of its own:
                // Singleblend for batch projects, Multiblend otherwise.
                var defaultOptimizationType = Entity.IsBatchProject ?
                        BestmixMultiblendOptimizationType.Singleblend
                        : BestmixMultiblendOptimizationType.Multiblend;
                double minimumForecast = MultiblendForecastHelper.GetMinimumForecast(Entity, optimizationOnly: false);
                overviewData.AddRange(projectFormulas
                    .Where(x => listRecipesById.ContainsKey(x.Id))
                    .Select(x =>
                    {
                        var listRecipe = listRecipesById.GetValueForKey(x.Id);
                        // The forecast is looked up by recipe domain type name and recipe id, and
                        // it is null when there is no list or no matching value.
                        var forecast = forecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, x.Id);
                        // A missing forecast is checked as 0, so it passes only if 0 meets the
                        // minimum.
                        bool meetsMinimumForecast = MultiblendForecastHelper.ValidateMinimumForecast(forecast?.Value ?? 0, minimumForecast);
                        // The type comes from the dictionary entry, which is the first formula
                        // seen with this Id.
                        BestmixMultiblendOptimizationType myOptiType = projectRecipesById.GetValueForKey(x.Id).OptimizationType ?? defaultOptimizationType;
                        // Missing formula data leaves the composition state to fall back to the
                        // list recipe's, and it passes a null swing-constraint value to the
                        // setting check.
                        var listFormulaData = dimensionData.Formulas.GetValueForKey(listRecipe.GetTypedId());
                        return new RecipeMultiblendRecipeOverviewRow(listRecipe, forecast?.VisualValue, meetsMinimumForecast, dataLanguageId)
                            {
                                Use = x.Use,
                                DisplaySequence = x.DisplaySequence,
                                IsForecastReadonly = !forecastListIsEditable,
                                CompositionStateName = listFormulaData?.CompositionStateName ?? listRecipe.CompositionStateName,
                                UserSetOptimizationType = userSetOptimizationTypeFormulasHash.Contains(x.FormulaTypedId),
                                InheritedOptimizationType = inheritedOptimizationTypeFormulasHash.Contains(x.FormulaTypedId),
                                ApplySwingConstraints = BestmixApplySwingConstraintsSetting.ApplySwingConstraintsToFormula(
                                        Entity.ApplySwingConstraintsSettingName,
                                        listFormulaData?.Model.ApplySwingConstraints)
                            }
                            .SetOptimizationStatus(x.OptimizationStatus, myOptiType);
                    }));
            }
            // The collection may be empty when no formula passed the filters.
            return FunctionResponse.Ok(overviewData);
        }
    }
}
