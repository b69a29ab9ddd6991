/*
 * Runs the swing reference and swing constraint calculations for one recipe in the background and
 * hands out the results as awaited tasks. CalculateReferences or
 * RecalculateReferencesAndConstraints starts an API call on the thread pool and stores its task.
 * CalculateConstraints stores a second task that awaits those references, gathers deviations from
 * the cached animal type or from the recipe itself, and computes the constraints.
 * GetSwingReferences and GetSwingConstraints await the stored tasks, so the matching start method
 * must run first. The start and get methods return early, the getters with null, when swing is
 * disabled or the formula was opened as a multiblend sub-recipe or from a project.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Swing;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Caliburn.Micro;
using Norrorel.Framework.ApiInterfaces;

#endregion

namespace Bestmix.Frontend.ViewModels.Helpers;

public class RecipeSwingHelper
{
    private readonly int _recipeId;
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    private readonly ISharedDomainObjectCache _domainObjectCache;
    private readonly ICanExecuteApiFunction _canExecuteApiFunction;
    private readonly WorkingDataSet _workingDataSet;
    private readonly IEventAggregator _eventAggregator;
    private readonly FormulaHelper _formulaHelper;
    /// <summary>
    /// Passed unchanged, together with the flag below, into every reference calculation argument.
    /// </summary>
    private readonly int? _referenceRecipeId;
    private readonly bool _useProductFromReferenceRecipe;

    public RecipeSwingHelper(int recipeId, int? referenceRecipeId, bool useProductFromReferenceRecipe, FormulaOpenedFrom formulaOpenedFrom,
        ISharedDomainObjectCache domainObjectCache, ICanExecuteApiFunction canExecuteApiFunction, WorkingDataSet workingDataSet,
        IEventAggregator eventAggregator)
    {
        _recipeId = recipeId;
        _referenceRecipeId = referenceRecipeId;
        _useProductFromReferenceRecipe = useProductFromReferenceRecipe;
        _formulaOpenedFrom = formulaOpenedFrom;
        _domainObjectCache = domainObjectCache;
        _canExecuteApiFunction = canExecuteApiFunction;
        _workingDataSet = workingDataSet;
        _eventAggregator = eventAggregator;
        // Used here only to mark the recipe's optimization invalid once new constraints are ready.
        _formulaHelper = new FormulaHelper(null);
    }

    /// <summary>
    /// Gates every start and get method below; GetSwingDeviations is not gated by it.
    /// </summary>
    public bool CalculateSwingConstraintsEnabled => _workingDataSet.SwingEnabled() &&
                                                    FormulaOpenedFromExtensions.IsNoneOf(_formulaOpenedFrom, FormulaOpenedFrom.Multiblend_SubRecipe, FormulaOpenedFrom.Project);

    public FormulaOpenedFrom FormulaOpenFrom => _formulaOpenedFrom;
    public void CalculateReferences()
    {
        if (!CalculateSwingConstraintsEnabled) return;

        // The task is not awaited here, so a failure only surfaces later, wrapped, from
        // GetSwingReferences. Passing true with no product master id asks the API to look the
        // active product master id up itself.
        _swingReferencesTask = Task.Run(() => CalculateReferencesAsync(true, null));
    }

    public void RecalculateReferencesAndConstraints(int? activeProductProductMasterId, Recipe recipe)
    {
        if (!CalculateSwingConstraintsEnabled) return;

        // The references task is replaced before the constraints start, so the constraints task
        // awaits these new references rather than the old ones.
        _swingReferencesTask = Task.Run(() => CalculateReferencesAsync(false, activeProductProductMasterId));
        CalculateConstraints(recipe);
    }

    public void SetSwingPeriod(Recipe recipe)
    {
        // Stored even when swing is disabled; CalculateReferencesAsync prefers this value over the
        // working data set's period.
        _swingPeriod = recipe.SwingPeriod;
        RecalculateReferencesAndConstraints(recipe.ActiveProductProductMasterId, recipe);
    }

    public void CalculateConstraints(Recipe recipe)
    {
        if (!CalculateSwingConstraintsEnabled) return;

        // Deviations are cleaned against the constraints first, so the deviations read later match
        // the current constraint list.
        SwingDeviations.CleanSwingDeviations(recipe.SwingMaterialDeviations, recipe.MaterialConstraints);
        Ensure.That(recipe.MaterialConstraints.All(x => x.MaterialTypeName != BestmixDomainType.ProductMaster.Name),
            "Cannot calculate swing constraints when the material constraints contain product master ids. They should be replaced by product ids.");
        // Constraint materials that are not ListProduct are skipped here.
        var materials = recipe.MaterialConstraints.Select(x => x.Material).OfType<ListProduct>();
        // Built synchronously from the constraints as they are at call time. Two products with the
        // same ProductMasterId make ToDictionary throw before any task starts.
        var productIdByProductMasterId = materials.ToDictionary(x => x.ProductMasterId, x => x.Id);
        // Called directly, not via Task.Run, so it runs on the caller's thread until its first
        // incomplete await.
        _swingConstraintsTask = CalculateConstraintsAsync();
        return;

        async Task<SwingConstraints> CalculateConstraintsAsync()
        {
            var swingReferences = await GetSwingReferences();
            var swingDeviations = await GetSwingDeviations(recipe);
            var swingConstraints = SwingConstraintsCalculations.CalculateConstraints(swingDeviations, swingReferences, productIdByProductMasterId,
                _workingDataSet.SwingBasedOnTypeName, SwingFromAnimalType,
                recipe.MaterialConstraints, true);

            // Runs only after the constraints are computed, and the event below is published after
            // that, so subscribers see the invalid optimization state.
            _formulaHelper.SetOptimizationInvalid(recipe);
            PublishSwingConstraintsChanged();
            return swingConstraints;
        }
    }

    public void Refresh()
    {
        // Clears the animal type held by this helper, so the next GetSwingDeviations reads it from
        // the cache again.
        _animalType = null;
    }

    public async Task<SwingDeviations> GetSwingDeviations(Recipe recipe)
    {
        SwingDeviations swingDeviations;
        if (SwingFromAnimalType)
        {
            // Loaded once per helper and kept until Refresh, even if a later recipe carries a
            // different AnimalTypeId.
            _animalType ??= await _domainObjectCache.Cache<AnimalType>(recipe.AnimalTypeId);
            swingDeviations = _animalType.SwingDeviations;
            // The animal type's own deviations are returned as they are unless, in at least one
            // category where both sides have entries, the recipe marks some deviation inactive. In
            // that case a clone is edited, so the cached animal type is left unchanged.
            if (swingDeviations != null)
                if (swingDeviations.MaterialDeviations.IsNotNullOrEmpty() && recipe.SwingMaterialDeviations.IsNotNullOrEmpty() &&
                    recipe.SwingMaterialDeviations.Any(x => x.SwingDeviation?.Active == false) ||
                    swingDeviations.NutrientDeviations.IsNotNullOrEmpty() && recipe.SwingNutrientDeviations.IsNotNullOrEmpty() &&
                    recipe.SwingNutrientDeviations.Any(x => x.SwingDeviation?.Active == false) ||
                    swingDeviations.ExternalMaterialDeviations.IsNotNullOrEmpty() && recipe.SwingExternalMaterialDeviations.IsNotNullOrEmpty() &&
                    recipe.SwingExternalMaterialDeviations.Any(x => x.SwingDeviation?.Active == false))
                {
                    swingDeviations = swingDeviations.Clone();
                    SetActiveAnimalTypeSwingDeviations(swingDeviations.MaterialDeviations, recipe.SwingMaterialDeviations);
                    SetActiveAnimalTypeSwingDeviations(swingDeviations.NutrientDeviations, recipe.SwingNutrientDeviations);
                    SetActiveAnimalTypeSwingDeviations(swingDeviations.ExternalMaterialDeviations, recipe.SwingExternalMaterialDeviations);
                }
        }
        else
        {
            // Fills missing type names in place, so the recipe's own collections are changed by
            // this read.
            FixSwingDeviationType(recipe.SwingMaterialDeviations);
            FixSwingDeviationType(recipe.SwingNutrientDeviations);
            FixSwingDeviationType(recipe.SwingExternalMaterialDeviations);
            // Wraps the recipe's collections by reference rather than copying them.
            swingDeviations = new SwingDeviations
            {
                MaterialDeviations = recipe.SwingMaterialDeviations,
                NutrientDeviations = recipe.SwingNutrientDeviations,
                ExternalMaterialDeviations = recipe.SwingExternalMaterialDeviations
            };
        }

        return swingDeviations;
    }

    private static void SetActiveAnimalTypeSwingDeviations<T>(BlobValueCollection<T> animalTypeSwingDeviations, BlobValueCollection<T> recipeSwingDeviations) where T : BlobValue, IHasSwingDeviation, new()
    {
        if (animalTypeSwingDeviations.IsNotNullOrEmpty() && recipeSwingDeviations.IsNotNullOrEmpty())
        {
            // Left-joins each inactive recipe deviation to the animal type deviation with the same
            // DomainKey, or to null when there is none.
            var missingAnimalTypeSwingDeviations = from recipeSwingDeviation in recipeSwingDeviations.Where(x => x.SwingDeviation?.Active == false)
                join animalTypeSwingDeviation in animalTypeSwingDeviations on recipeSwingDeviation.DomainKey equals animalTypeSwingDeviation.DomainKey into leftJoined
                from animalTypeSwingDeviation in leftJoined.DefaultIfEmpty()
                select (recipeSwingDeviation, animalTypeSwingDeviation);
            // ToList materializes the join before the loop adds to animalTypeSwingDeviations,
            // which the join enumerates.
            foreach (var (recipeSwingDeviation, animalTypeSwingDeviation) in missingAnimalTypeSwingDeviations.ToList())
            {
                if (animalTypeSwingDeviation == null)
                {
                    // A recipe deviation that has no animal type counterpart is added as a copy
                    // with both bounds cleared. For example, an inactive recipe entry with bounds
                    // 2 and 5 arrives carrying only its inactive flag and a type name. A matched
                    // entry only takes over the recipe's Active value.
                    var newAnimalTypeSwingDeviation = recipeSwingDeviation.Clone();
                    var swingDeviation = newAnimalTypeSwingDeviation.SwingDeviation;
                    swingDeviation.SwingDeviationTypeName ??= SwingDeviation.SwingDeviationTypeNameDefault;
                    newAnimalTypeSwingDeviation.SwingDeviation.Lower = null;
                    newAnimalTypeSwingDeviation.SwingDeviation.Upper = null;
                    animalTypeSwingDeviations.Add(newAnimalTypeSwingDeviation);
                }
                else
                    animalTypeSwingDeviation.SwingDeviation.Active = recipeSwingDeviation.SwingDeviation.Active;
            }
        }
    }

    private static void FixSwingDeviationType(IEnumerable<IHasSwingDeviation> recipeSwingDeviations)
    {
        // Only entries whose type name is null are changed; set names are kept.
        if (recipeSwingDeviations.IsNotNullOrEmpty()) 
            recipeSwingDeviations.Where(x => x.SwingDeviation.SwingDeviationTypeName == null).ForEach(x => x.SwingDeviation.SwingDeviationTypeName = SwingDeviation.SwingDeviationTypeNameDefault);
    }

    public async Task<SwingReferences> GetSwingReferences()
    {
        if (!CalculateSwingConstraintsEnabled) return null;

        // Throws when no reference calculation was ever started for this helper.
        Ensure.NotNull(_swingReferencesTask, "CalculateReferences must be called first.");
        try
        {
            return await _swingReferencesTask;
        }
        catch (Exception exception)
        {
            // Any fault or cancellation of the stored task is rethrown with the original as its
            // inner exception.
            throw new Exception("Swing references task failed", exception);
        }
    }

    private Task<SwingReferences> _swingReferencesTask;
    private Task<SwingConstraints> _swingConstraintsTask;

    public async Task<SwingConstraints> GetSwingConstraints()
    {
        if (!CalculateSwingConstraintsEnabled) return null;

        Ensure.NotNull(_swingConstraintsTask, "CalculateConstraints must be called first.");
        try
        {
            return await _swingConstraintsTask;
        }
        catch (Exception exception)
        {
            throw new Exception("Swing constraints task failed", exception);
        }
    }

    /// <summary>
    /// Published after each constraint calculation completes, carrying only this helper's recipe
    /// id.
    /// </summary>
    public class SwingConstraintsChanged(int recipeId)
    {
        public int RecipeId { get; } = recipeId;
    }

    /// <summary>
    /// Fire-and-forget and a no-op without an aggregator; callers cannot await the publish.
    /// </summary>
    public async void PublishSwingUseConstraintsChanged()
    {
        if (_eventAggregator != null) await _eventAggregator.PublishOnUIThreadAsync(new SwingUseConstraintsChanged(_recipeId));
    }

    public class SwingUseConstraintsChanged(int recipeId)
    {
        public int RecipeId { get; set; } = recipeId;
    }

    private Task<SwingReferences> CalculateReferencesAsync(bool fetchActiveProductProductMasterIdFromDb, int? activeProductProductMasterId)
    {
        var arg = new SwingCalculateReferencesArg
        {
            RecipeId = _recipeId,
            ReferenceRecipeId = _referenceRecipeId,
            UseProductFromReferenceRecipe = _useProductFromReferenceRecipe,
            FetchActiveProductProductMasterIdFromDb = fetchActiveProductProductMasterIdFromDb,
            ActiveProductProductMasterId = activeProductProductMasterId,
            SwingBasedOnTypeName = _workingDataSet.SwingBasedOnTypeName
        };
        // Only these three based-on types get a date window. Every other type leaves PeriodStart
        // and PeriodEnd unset.
        if (_workingDataSet.SwingBasedOnTypeName == BestmixSwingBasedOnType.AverageProduct.Name ||
            _workingDataSet.SwingBasedOnTypeName == BestmixSwingBasedOnType.WeightedAverageProduct.Name ||
            _workingDataSet.SwingBasedOnTypeName == BestmixSwingBasedOnType.ToughestConstraint.Name)
        {
            // Checked even when a period was set on this helper through SetSwingPeriod.
            Ensure.NotNull(_workingDataSet.SwingPeriod, "SwingPeriod is required for current SwingBasedOnType");
            var swingPeriod = _swingPeriod ?? _workingDataSet.SwingPeriod.Value;
            var today = DateTime.Now.ToUniversalTime().Date;
            // The window is inclusive: a period of 7 starts six days before today's UTC date, and
            // a period of 1 gives the same start and end.
            var periodFrom = today.AddDays(-(swingPeriod - 1));
            arg.PeriodStart = periodFrom;
            arg.PeriodEnd = today;
        }

        return _canExecuteApiFunction.ExecuteFunction<SwingReferences>(ApiFunction.SwingCalculateReferences, arg);
    }

    private AnimalType _animalType;
    private int? _swingPeriod;

    /// <summary>
    /// Selects the animal type path in GetSwingDeviations; otherwise deviations come from the
    /// recipe itself.
    /// </summary>
    public bool SwingFromAnimalType => _workingDataSet.SwingEnabled() && _workingDataSet.SwingTypeName == BestmixSwingType.AnimalType.Name;

    private async void PublishSwingConstraintsChanged()
    {
        if (_eventAggregator != null) await _eventAggregator.PublishOnUIThreadAsync(new SwingConstraintsChanged(_recipeId));
    }

    /// <summary>
    /// Reuses the target instance where possible, so anything holding the target sees the new
    /// contents.
    /// </summary>
    public static TCollection CopySwingCollection<TItem, TCollection>(IEnumerable<TItem> source, TCollection target, Func<TCollection> factory)
        where TCollection : class, ICollection<TItem>
    {
        // A null source leaves the target untouched, even when the target is null, and the factory
        // is not called.
        if (source == null)
        {
            return target;
        }

        target ??= factory();

        // Clears the target before adding, so the result holds exactly the source items in source
        // order.
        target.Clear();
        target.AddRange(source);
        return target;
    }
}
