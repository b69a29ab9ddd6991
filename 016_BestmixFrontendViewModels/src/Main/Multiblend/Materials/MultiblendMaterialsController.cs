/*
 * Serves as the materials-screen controller of a multiblend recipe project. Its members are
 * grouped by tab: consumption, market, stock, contract stock, contract, internal materials and
 * position monitor. Most operations pack an argument object and run a named SharedFunction, either
 * through the view model against its Entity or through the helper with shared state, then
 * deserialize the JSON result into a row collection or result object. Collections handed in by
 * callers are refilled in place with ReplaceAll, and edits raise a matching event only when the
 * response reports success. Grid focus and parametrics lookups are passed to a focussed-grid
 * manager, which is rebuilt after each entity refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;

/// <summary>
/// Keeps no row data of its own. Rows live in collections the caller owns, global constraints are
/// read from the view model's Entity when asked for, and everything else is fetched by running
/// shared functions, so results reflect the state at the time of the call.
/// </summary>
public class MultiblendMaterialsController : IMultiblendMaterialsController
{
    /// <summary>
    /// Supplies three things. It holds the Entity whose constraint collections the UpdateRowWith...
    /// methods read. Its SolutionAvailable flag decides whether materials are refreshed before
    /// overview rows are built. Its ExecuteSharedFunction runs the global constraint edits and the
    /// contract removal against that Entity.
    /// </summary>
    private readonly RecipeMultiblendMaterialsViewModel _materialsViewModel;
    /// <summary>
    /// Runs the shared functions that pass shared state, and exposes the project template flags
    /// (ApplyStock, ApplyContractStock, ApplyContract, ApplyTransfer, ApplyBinAllocation), which
    /// several builders forward as arguments after turning null into false.
    /// </summary>
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    /// <summary>
    /// Optional. When null, HasReferenceExternalConstraint is false and GetExternalConstraint
    /// returns a completed task holding null without calling the helper.
    /// </summary>
    private readonly int? _referenceExternalConstraintId;
    /// <summary>
    /// Working data set handed to every new focussed-grid manager. The two swing column properties
    /// also ask it whether swing is enabled before they look at the template settings.
    /// </summary>
    private WorkingDataSet _wds;
    /// <summary>
    /// Replaced, not reset, in OnAfterEntityRefresh. Every Set...GridFocus and
    /// TryGetValidParametericsArg... call goes to whichever instance is current at the time of the
    /// call.
    /// </summary>
    private MultiblendMaterialsFocussedGridManager _focussedGridManager;

    /// <summary>
    /// Stores the collaborators and builds the first focussed-grid manager straight away, so focus
    /// and parametrics calls work before any entity refresh has happened.
    /// </summary>
    public MultiblendMaterialsController(RecipeMultiblendMaterialsViewModel materialsViewModel, RecipeMultiblendViewModelHelper viewModelHelper, int? referenceExternalConstraintId, WorkingDataSet wds)
    {
        _materialsViewModel = materialsViewModel;
        _viewModelHelper = viewModelHelper;
        _referenceExternalConstraintId = referenceExternalConstraintId;
        _wds = wds;
        _focussedGridManager = new MultiblendMaterialsFocussedGridManager(_wds);
    }

    /// <summary>
    /// Builds a fresh manager from the same working data set. Any focus registered with the
    /// previous instance is no longer reachable through this controller, so grids that want
    /// parametrics after a refresh have to register their focus again through the Set...GridFocus
    /// methods.
    /// </summary>
    public void OnAfterEntityRefresh()
    {
        _focussedGridManager = new MultiblendMaterialsFocussedGridManager(_wds);
    }

    /// <summary>
    /// Static helper call that reads no controller state, so the result depends only on the options
    /// passed in.
    /// </summary>
    public TabUsages GetTabUsages(TabUsageOptions options)
    {
        return RecipeMultiblendMaterialsHelper.GetTabUsages(options);
    }

    /// <summary>
    /// Returns the detail header of the project material that matches the typed id and concentrate
    /// flag. In a multi-dimension project the grid's dimension id is first mapped through the
    /// dimension helper; otherwise the mapped id stays null. Example: in a single-dimension
    /// project, dimension 3 gives a mapped id of null, and the lookup becomes Find(id, flag, null).
    /// </summary>
    public NorrorelTranslateToken GetProjectMaterialHeader(NorrorelTypedId materialTypedId, bool isConcentrate, int dimensionId)
    {
         var mappedDimensionId = _materialsViewModel.IsMultiDimension ? new RecipeMultiblendDimensionHelper(_materialsViewModel.Entity).GetMappedDimensionId(dimensionId) : null;

        // The pattern "is -1" never matches null. A mapped id of -1 ignores the dimension, and the
        // first material with the same id and flag is taken. Any other value, null included, goes
        // to Find together with that dimension, so single-dimension projects always use Find.
        var projectMaterial = mappedDimensionId is -1 
            ? _materialsViewModel.Entity.Materials.FirstOrDefault(x => x.MaterialTypedId == materialTypedId && x.IsConcentrate == isConcentrate) 
            : _materialsViewModel.Entity.Materials.Find(materialTypedId, isConcentrate, mappedDimensionId);
        // When neither lookup finds a material, a new FormulaProjectMaterial built from the typed
        // id and the mapped dimension provides the header. A header is therefore produced even for
        // a material the project does not contain.
        projectMaterial ??= new FormulaProjectMaterial(materialTypedId, false, mappedDimensionId);

        return projectMaterial.MaterialDetailHeader;
    }

    /// <summary>
    /// Raised only after the market constraint shared function succeeds. The arguments echo the
    /// request's material, concentrate flag, site, dimension, field name and new value, plus the
    /// name of the event source, so listeners can tell which grid made the edit.
    /// </summary>
    public event EventHandler<GlobalMaterialMarketConstraintValueChangedEventArgs>? GlobalMaterialMarketConstraintValueEdited;

    /// <summary>
    /// Runs the set-value shared function against the view model's Entity, not through the helper's
    /// shared-state path. If the response is not successful, no event is raised and nothing else
    /// happens here.
    /// </summary>
    public async Task OnGlobalMaterialMarketConstraintValueEdited(RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialMarketConstraintValue, _materialsViewModel.Entity, setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialMarketConstraintValueEdited?.Invoke(this, new GlobalMaterialMarketConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId, setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId, 
                setGlobalMaterialConstraintValueArg.DimensionId, setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Transfer counterpart of the market constraint event. It carries a from dimension and a to
    /// dimension instead of a single dimension id.
    /// </summary>
    public event EventHandler<GlobalMaterialMarketTransferConstraintValueChangedEventArgs>? GlobalMaterialMarketTransferConstraintValueEdited;
    
    /// <summary>
    /// Same flow as the market constraint edit: the shared function runs against the Entity, and
    /// the event is raised only on success. The from and to dimensions are copied from the request
    /// into the event.
    /// </summary>
    public async Task OnGlobalMaterialMarketTransferConstraintValueEdited(RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValue, _materialsViewModel.Entity, setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialMarketTransferConstraintValueEdited?.Invoke(this, new GlobalMaterialMarketTransferConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId, setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId, 
            setGlobalMaterialConstraintValueArg.FromDimensionId, setGlobalMaterialConstraintValueArg.ToDimensionId, setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Carries the request's keys together with the price data the back end returned. The value the
    /// user typed is not forwarded, so listeners show the settled visual price and its source
    /// flags.
    /// </summary>
    public event EventHandler<GlobalMaterialMarketPriceValueEditedEventArgs>? GlobalMaterialMarketPriceValueEdited;

    /// <summary>
    /// Unlike the constraint edits, a price edit goes through the helper with shared state and
    /// returns a result object. On success, the result supplies the mapped dimension, visual price,
    /// default and overlay flags, and the customer and site price sources. Those are combined with
    /// the request's material, concentrate flag, site and dimension to build the event.
    /// </summary>
    public async Task OnGlobalMaterialMarketPriceValueEdited(RecipeMultiblendSetGlobalMaterialMarketPriceValueArg setGlobalMaterialMarketPriceValueArg)
    {
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetGlobalMaterialMarketPriceValue, setGlobalMaterialMarketPriceValueArg);

        if (response.Success)
        {
            var result = response.Result.Json.FromJson<RecipeMultiblendSetGlobalMaterialMarketPriceValueResult>();
            GlobalMaterialMarketPriceValueEdited?.Invoke(this, new GlobalMaterialMarketPriceValueEditedEventArgs(setGlobalMaterialMarketPriceValueArg.MaterialTypedId, setGlobalMaterialMarketPriceValueArg.IsConcentrate, setGlobalMaterialMarketPriceValueArg.SiteId, setGlobalMaterialMarketPriceValueArg.DimensionId,
                result.MappedDimensionId, result.VisualPrice, result.IsPriceDefault, result.IsPriceOverlay, result.PriceCustomerId, result.IngredientPriceCustomer, result.PriceSiteId, result.IngredientPriceSite));
        }
    }

    /// <summary>
    /// Runs the refresh shared function with no argument. Its response is not inspected, so each
    /// caller goes on to build its rows whatever the refresh reported.
    /// </summary>
    private async Task RefreshMaterials()
    {
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRefreshMaterials, null);
    }

    /// <summary>
    /// Event arguments carry no data. Listeners only learn that an availability overlay changed,
    /// and must reread whatever they need.
    /// </summary>
    public event EventHandler<MaterialAvailabilityOverlayChangedEventArgs>? MaterialAvailabilityOverlayValueEdited;

    /// <summary>
    /// Raises the event directly, without running any shared function or checking any state.
    /// </summary>
    public void OnMaterialAvailabilityOverlayValueEdited()
    {
        MaterialAvailabilityOverlayValueEdited?.Invoke(this, new MaterialAvailabilityOverlayChangedEventArgs());
    }

    /// <summary>
    /// Pure delegation to the helper. Nothing is cached here, so each call reflects the helper's
    /// current solver model.
    /// </summary>
    public OptimizationType GetSolverModelOptimizationType()
    {
        return _viewModelHelper.GetSoverModelOptimizationType();
    }

    /// <summary>
    /// Raised after a successful consumption constraint edit. The arguments mirror the market
    /// constraint event, with the material, flag, site, dimension, field, value and event source
    /// name.
    /// </summary>
    public event EventHandler<GlobalMaterialConsumptionConstraintValueChangedEventArgs>? GlobalMaterialConsumptionConstraintValueEdited;

    /// <summary>
    /// Runs against the Entity like the other global constraint edits. A failed response leaves
    /// listeners unaware of the edit.
    /// </summary>
    public async Task OnGlobalMaterialConsumptionConstraintValueEdited(RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialConsumptionConstraintValue, _materialsViewModel.Entity, setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialConsumptionConstraintValueEdited?.Invoke(this, new GlobalMaterialConsumptionConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId, setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.DimensionId,
           setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Unlike the market and stock transfer events, this one also carries the transfer type name.
    /// With it, listeners can tell market transfers from stock transfers, which is the same
    /// distinction the transfer-row constraint lookup below relies on.
    /// </summary>
    public event EventHandler<GlobalMaterialConsumptionTransferConstraintValueChangedEventArgs>? GlobalMaterialConsumptionTransferConstraintValueEdited;

    /// <summary>
    /// The request supplies the transfer type name, the site, and the from and to dimensions. All
    /// of them are echoed into the event only when the shared function succeeds.
    /// </summary>
    public async Task OnGlobalMaterialConsumptionTransferConstraintValueEdited(RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValue, _materialsViewModel.Entity, setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialConsumptionTransferConstraintValueEdited?.Invoke(this, new GlobalMaterialConsumptionTransferConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId, setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.TransferTypeName, setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.FromDimensionId, setGlobalMaterialConstraintValueArg.ToDimensionId,
            setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Reads the four template flags, turning null into false through "== true", and sends them
    /// with the current rows and the site to the price update function. Example: ApplyStock null
    /// and ApplyContract true give sourceStock false and contract true. The returned collection
    /// then replaces the caller's rows in place.
    /// </summary>
    public async Task ApplyMaterialPricesForSite(int siteId, RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows)
    {
        var sourceStock = _viewModelHelper.ProjectTemplate.ApplyStock == true;
        var contractStock = _viewModelHelper.ProjectTemplate.ApplyContractStock == true;
        var contract = _viewModelHelper.ProjectTemplate.ApplyContract == true;
        var transfer = _viewModelHelper.ProjectTemplate.ApplyTransfer == true;

        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUpdateMaterialConsumptionPrices,
                new RecipeMultiblendUpdateMaterialConsumptionPricesArg(consumptionRows, siteId, sourceStock, contractStock, contract, transfer))).Result.Json
            .FromJson<RecipeMultiblendMaterialConsumptionOverviewRowCollection>();

        consumptionRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Sends the whole current row collection and receives a recalculated one. The caller's
    /// collection object is kept, and only its contents are swapped.
    /// </summary>
    public async Task UpdateLimitedBySwing(RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows)
    {
        var arg = new RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRowsArg(consumptionRows);
        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUpdateLimitedBySwingForMaterialConsumptionOverviewRows, arg)).Result.Json
                .FromJson<RecipeMultiblendMaterialConsumptionOverviewRowCollection>();
        consumptionRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Builds the consumption overview. When a solution is available, materials are refreshed first
    /// so the rows are built from refreshed data; without a solution the refresh is skipped. The
    /// timer covers only the refresh and the build, because ReplaceAll runs after the using block
    /// has disposed it.
    /// </summary>
    public async Task BuildMaterialConsumptionOverviewRows(RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows, bool isMarketConsumption)
    {
        RecipeMultiblendMaterialConsumptionOverviewRowCollection rows;
        using (var timer = new StopWatchTimer("CreateMaterialConsumptionRows"))
        {
            if (_materialsViewModel.SolutionAvailable)
            {
                // Intermediate timer marks around the refresh separate its cost from the row build
                // in the timing output.
                timer.IntermediateResult("Before RefreshMaterials");
                await RefreshMaterials();
                timer.IntermediateResult("After RefreshMaterials");
            }
            rows = await BuildMaterialConsumptionOverviewRows(isMarketConsumption);
        }

        consumptionRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Private overload, told apart from the public one only by its parameter list. It returns a
    /// new collection, and the public method copies that into the caller's collection.
    /// </summary>
    private async Task<RecipeMultiblendMaterialConsumptionOverviewRowCollection> BuildMaterialConsumptionOverviewRows(bool isMarketConsumption)
    {
        return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialConsumptionOverviewRows, new RecipeMultiblendBuildMaterialConsumptionOverviewRowsArg(isMarketConsumption))).Result.Json
            .FromJson<RecipeMultiblendMaterialConsumptionOverviewRowCollection>();
    }

    /// <summary>
    /// Picks the constraint collection from the flag. With market consumption, the key is looked up
    /// in MaterialMarketConstraints; otherwise it is looked up in MaterialConstraints. The key
    /// therefore has to come from the collection that matches the flag.
    /// </summary>
    public void UpdateRowWithGlobalConsumptionConstraint(RecipeMultiblendMaterialConsumptionOverviewRow overviewRow, string globalConstraintDomainKey, bool isMarketConsumption)
    {
        if (isMarketConsumption)
        {
            var marketGlobalConstraint = _materialsViewModel.Entity.MaterialMarketConstraints.GetByDomainKey(globalConstraintDomainKey);
            overviewRow.UpdateGlobalMaterialConstraint(marketGlobalConstraint);
        }
        else
        {
            var sourceGlobalConstraint = _materialsViewModel.Entity.MaterialConstraints.GetByDomainKey(globalConstraintDomainKey);
            overviewRow.UpdateGlobalMaterialConstraint(sourceGlobalConstraint);
        }
    }

    /// <summary>
    /// Transfer-row variant. The row's own TransferTypeName, not a parameter, decides the
    /// collection. A value equal to the market transfer type name reads the market transfer
    /// constraints, and any other value reads the stock transfer constraints.
    /// </summary>
    public void UpdateRowWithGlobalConsumptionConstraint(RecipeMultiblendMaterialConsumptionDetailTransferRow detailRow, string globalConstraintDomainKey)
    {
        // The cast to IHasTransfer gives both branches of the conditional operator a common type,
        // so one variable can hold either kind of transfer constraint.
        var globalConstraint = detailRow.TransferTypeName == MultiblendTransferType.Market.Name ?
            (IHasTransfer)_materialsViewModel.Entity.MaterialMarketTransferConstraints.GetByDomainKey(globalConstraintDomainKey) :
            _materialsViewModel.Entity.MaterialStockTransferConstraints.GetByDomainKey(globalConstraintDomainKey);
        
        detailRow.UpdateGlobalMaterialConstraint(globalConstraint);
    }

    /// <summary>
    /// Like the other detail builders in this class, it passes the material id followed by a fixed
    /// false. The timer wraps the whole call, and the deserialized collection is returned to the
    /// caller rather than copied into one.
    /// </summary>
    public async Task<RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection> BuildMaterialDetailPerRecipeRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialDetailPerRecipeRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRows, new RecipeMultiblendBuildMaterialConsumptionDetailPerRecipeRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection>();
        }
    }

    /// <summary>
    /// Only checks whether an id was supplied at construction; it does not look the constraint up.
    /// </summary>
    public bool HasReferenceExternalConstraint => _referenceExternalConstraintId.HasValue;
    /// <summary>
    /// When no id is set, returns an already completed task holding null, so callers can await both
    /// cases the same way.
    /// </summary>
    public Task<ExternalConstraint?> GetExternalConstraint()
    {
        return _referenceExternalConstraintId.HasValue ? _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value) : Task.FromResult<ExternalConstraint?>(null);
    }

    /// <summary>
    /// One event is raised for each result the type change returns, not once for each edit.
    /// </summary>
    public event EventHandler<MaterialConstraintTypeChangedEventArgs>? MaterialConstraintTypeEdited;
    
    /// <summary>
    /// Guarded so that only materials whose parent formula is a recipe get through. A single type
    /// change can affect several main formulas. Each returned result raises one event carrying that
    /// result's main formula id, alongside the request's constraint type, material, concentrate
    /// flag and parent formula. An empty result list raises nothing.
    /// </summary>
    public async Task OnMaterialConstraintTypeEdited(FormulaDataSetMaterialConstraintTypeArg setConstraintTypeArg)
    {
        // Runs before any shared function, so a non-recipe parent is rejected without touching
        // shared state.
        Ensure.That(setConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");

        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetMaterialConstraintType, setConstraintTypeArg);
        if (response.Success)
        {
            var typeResults = response.Result.Json.FromJson<List<FormulaDataSetMaterialConstraintTypeResult>>();
            foreach (var typeResult in typeResults)
            {
                MaterialConstraintTypeEdited?.Invoke(this, new MaterialConstraintTypeChangedEventArgs(setConstraintTypeArg.ConstraintTypeName, setConstraintTypeArg.FormulaMaterialArg.MaterialTypedId, setConstraintTypeArg.FormulaMaterialArg.IsConcentrate,
                    setConstraintTypeArg.FormulaMaterialArg.MaterialParentFormulaTypedId, typeResult.MainFormulaTypedId, typeResult));
            }
        }
    }
    

    /// <summary>
    /// Raised once for every main recipe that the value edit affects.
    /// </summary>
    public event EventHandler<MaterialConstraintValueChangedEventArgs>? MaterialConstraintValueEdited;

    /// <summary>
    /// Same recipe guard as the type edit. On success, one event is raised for each main recipe id
    /// in the result. A local optimisation is then run for the edited material and field. The set
    /// result is returned so the caller can use it directly.
    /// </summary>
    public async Task<FormulaDataSetMaterialConstraintValueResult?> OnMaterialConstraintValueEdited(FormulaDataSetMaterialConstraintValueArg setMaterialConstraintValueArg)
    {
        Ensure.That(setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId.IsRecipe(), "Constraints can only be edited for recipes.");

        // Stays null when the set call fails, which is how callers can tell that nothing was
        // applied.
        FormulaDataSetMaterialConstraintValueResult? setConstraintResult = null;
        
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetMaterialConstraintValue, setMaterialConstraintValueArg);
        if (response.Success)
        {
            setConstraintResult = response.Result.Json.FromJson<FormulaDataSetMaterialConstraintValueResult>();
            // Example: if the result lists two main recipe ids, listeners receive two events. They
            // share the parent formula, material, field and value, and differ only in the recipe
            // id.
            foreach (var recipeTypedId in setConstraintResult.MainRecipeTypedIds)
            {
                MaterialConstraintValueEdited?.Invoke(this, new MaterialConstraintValueChangedEventArgs(recipeTypedId, setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId, setMaterialConstraintValueArg.FormulaMaterialArg.MaterialTypedId,
                    setMaterialConstraintValueArg.FormulaMaterialArg.IsConcentrate, setMaterialConstraintValueArg.FieldName, setMaterialConstraintValueArg.NewValue));
            }

            // The scheduled free model is aborted before the local optimisation runs and scheduled
            // again only after the optimisation call has returned. If that call throws,
            // ScheduleFreeModel is not reached.
            _viewModelHelper.AbortScheduleFreeModel();
            // The optimisation's response is assigned over the set response, but the method's
            // return value comes only from the earlier set result.
            response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizeChangeLocalMaterialConstraint,
                    new RecipeMultiblendOptimizeChangeLocalMaterialConstraintArg(setMaterialConstraintValueArg.FormulaMaterialArg.MaterialParentFormulaTypedId, setMaterialConstraintValueArg.FormulaMaterialArg.MaterialTypedId, 
                    setMaterialConstraintValueArg.FormulaMaterialArg.IsConcentrate, setMaterialConstraintValueArg.FieldName));
            _viewModelHelper.ScheduleFreeModel();
        }

        // Null when the set call failed; otherwise the deserialized set result, whatever the
        // optimisation response reported.
        return setConstraintResult;
    }

    /// <summary>
    /// Carries only the main formula and the material, not the new active value, so listeners must
    /// reread the flag.
    /// </summary>
    public event EventHandler<MaterialSwingActiveValueChangedEventArgs>? MaterialSwingActiveValueEdited;
    
    /// <summary>
    /// The guard checks MainFormulaTypedId directly, since this argument has no nested
    /// FormulaMaterialArg. As with the other edits, the event fires only on a successful response.
    /// </summary>
    public async Task OnMaterialSwingActiveValueEdited(FormulaDataSetMaterialSwingActiveValueArg setMaterialSwingActiveValueArg)
    {
        Ensure.That(setMaterialSwingActiveValueArg.MainFormulaTypedId.IsRecipe(), "Swing active can only be edited for recipes.");

        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetMaterialSwingActiveValue, setMaterialSwingActiveValueArg);
        if (response.Success)
        {
            MaterialSwingActiveValueEdited?.Invoke(this, new MaterialSwingActiveValueChangedEventArgs(setMaterialSwingActiveValueArg.MainFormulaTypedId, setMaterialSwingActiveValueArg.MaterialTypedId));
        }
    }

    /// <summary>
    /// Asks the back end where the value of the given field comes from, then writes the value and
    /// its source flags onto the row. fieldName chooses which group of row properties is updated. A
    /// name other than the three handled leaves the row unchanged, even though the shared function
    /// has already run.
    /// </summary>
    public async Task UpdateSourceForProductionMinimumAndStepValue(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow row, string fieldName)
    {
        var sourceResult = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetSourceForProductionMinimumOrStepValue,
            new RecipeMultiblendGetSourceForProductionMinimumOrStepValueArg(row.FormulaTypedId, row.MaterialTypedId, false, fieldName))).Result.Json.FromJson<RecipeMultiblendGetSourceForProductionMinimumOrStepValueResult>();

        // Minimum and capacity each take a value and two source flags. The step value also records
        // whether it came from the loading sheet.
        if (fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualProductionMinimum))
        {
            row.VisualProductionMinimum = sourceResult.VisualValue;
            row.ProductionMinimumFromMaterialInfo = sourceResult.FromMaterialInfo;
            row.ProductionMinimumFromProductionParameters = sourceResult.FromProductionParameters;
        }
        else if (fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualCapacity))
        {
            row.VisualCapacity = sourceResult.VisualValue;
            row.CapacityFromMaterialInfo = sourceResult.FromMaterialInfo;
            row.CapacityFromProductionParameters = sourceResult.FromProductionParameters;
        }
        else if (fieldName == nameof(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.VisualStepValue))
        {
            row.VisualStepValue = sourceResult.VisualValue;
            row.StepValueFromMaterialInfo = sourceResult.FromMaterialInfo;
            row.StepValueFromProductionParameters = sourceResult.FromProductionParameters;
            row.StepValueFromLoadingSheet = sourceResult.FromLoadingSheet;
        }
    }

    /// <summary>
    /// Fetches the local constraint bounds for the row's formula and material, and overwrites all
    /// four visual bounds on the row. The minimum, maximum and both root bounds are replaced
    /// together, so they stay consistent with one response.
    /// </summary>
    public async Task UpdateBoundsForEnzyme(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow row)
    {
        var boundsResult = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendGetLocalMaterialConstraintBounds,
            new RecipeMultiblendGetLocalMaterialConstraintBoundsArg(row.FormulaTypedId, row.MaterialTypedId, false))).Result.Json.FromJson<RecipeMultiblendGetLocalMaterialConstraintBoundsResult>();

        row.VisualMinimum = boundsResult.VisualMinimum;
        row.VisualMaximum = boundsResult.VisualMaximum;
        row.VisualRootMinimum = boundsResult.VisualRootMinimum;
        row.VisualRootMaximum = boundsResult.VisualRootMaximum;
    }

    /// <summary>
    /// Unlike the other detail builders, it also sends the market-consumption state and the stock
    /// and contract-stock template flags. Each flag turns null into false through "== true".
    /// </summary>
    public async Task<RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection> BuildMaterialDetailPerSiteRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialDetailPerSiteRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRows,
                        new RecipeMultiblendBuildMaterialConsumptionDetailPerSiteRowsArg(materialTypedId, false, _viewModelHelper.IsMarketConsumption(), 
                        _viewModelHelper.ProjectTemplate.ApplyStock == true, _viewModelHelper.ProjectTemplate.ApplyContractStock == true))).Result.Json
                .FromJson<RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection>();
        }
    }

    /// <summary>
    /// Same shape as the per-recipe builder: material id and fixed false, timed, and returned as a
    /// new collection.
    /// </summary>
    public async Task<RecipeMultiblendMaterialConsumptionDetailTransferRowCollection> BuildMaterialDetailTransferRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialDetailTransferRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialConsumptionDetailTransferRows, new RecipeMultiblendBuildMaterialConsumptionDetailTransferRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialConsumptionDetailTransferRowCollection>();
        }
    }

    /// <summary>
    /// Per-site consumption detail rows always read the source constraints. Unlike the overview
    /// overload above, there is no market branch.
    /// </summary>
    public void UpdateRowWithGlobalConsumptionConstraint(RecipeMultiblendMaterialConsumptionDetailPerSiteRow detailRow, string globalConstraintDomainKey)
    {
        var sourceGlobalConstraint = _materialsViewModel.Entity.MaterialConstraints.GetByDomainKey(globalConstraintDomainKey);
        detailRow.UpdateGlobalMaterialConstraint(sourceGlobalConstraint);
    }

    /// <summary>
    /// Records which consumption section and grid have focus in the current manager. A refresh that
    /// replaces the manager drops this state.
    /// </summary>
    public void SetConsumptionGridFocus(MaterialsConsumptionTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
    {
        _focussedGridManager.SetConsumptionGridFocus(screenSection, gridContext);
    }

    /// <summary>
    /// Passes the Entity along with the dimension and site, so the manager can check them against
    /// the project. The out argument comes straight from the manager.
    /// </summary>
    public bool TryGetValidParametericsArgForConsumptionTab(int dimensionId, int siteId,
        out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
    {
        return _focussedGridManager.TryGetValidParametericsArgForConsumptionTab(_materialsViewModel.Entity, dimensionId, siteId, out parametricsArg);
    }

    /// <summary>
    /// Market overload of the price apply. It sends only the rows and the site, with no template
    /// flags, and then replaces the caller's rows with the returned ones.
    /// </summary>
    public async Task ApplyMaterialPricesForSite(int siteId, RecipeMultiblendMaterialMarketOverviewRowCollection marketRows)
    {
        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUpdateMaterialMarketPrices,
                new RecipeMultiblendUpdateMaterialMarketPricesArg(marketRows, siteId))).Result.Json
            .FromJson<RecipeMultiblendMaterialMarketOverviewRowCollection>();
        marketRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Market counterpart of the consumption overview build. It refreshes materials first only when
    /// a solution is available, times the refresh and the build, and replaces the rows after the
    /// timer is disposed.
    /// </summary>
    public async Task UpdateMaterialMarketOverviewRows(RecipeMultiblendMaterialMarketOverviewRowCollection marketRows)
    {
        RecipeMultiblendMaterialMarketOverviewRowCollection rows;
        using (var timer = new StopWatchTimer("CreateMaterialMarketRows"))
        {
            if (_materialsViewModel.SolutionAvailable)
            {
                timer.IntermediateResult("Before RefreshMaterials");
                await RefreshMaterials();
                timer.IntermediateResult("After RefreshMaterials");
            }
            rows = await BuildMaterialMarketOverviewRows();
        }

        marketRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Sends an empty argument object. All input comes from the shared state the helper passes.
    /// </summary>
    private async Task<RecipeMultiblendMaterialMarketOverviewRowCollection> BuildMaterialMarketOverviewRows()
    {
        return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialMarketOverviewRows,
            new RecipeMultiblendBuildMaterialMarketOverviewRowsArg())).Result.Json
            .FromJson<RecipeMultiblendMaterialMarketOverviewRowCollection>();
    }

    /// <summary>
    /// Market overview rows always read MaterialMarketConstraints. There is no flag here, unlike
    /// the consumption overview overload.
    /// </summary>
    public void UpdateRowWithGlobalMarketConstraint(RecipeMultiblendMaterialMarketOverviewRow overviewRow, string globalConstraintDomainKey)
    {
       var marketGlobalConstraint = _materialsViewModel.Entity.MaterialMarketConstraints.GetByDomainKey(globalConstraintDomainKey);
        overviewRow.UpdateMaterialMarketConstraint(marketGlobalConstraint);
    }

    /// <summary>
    /// Market transfer rows read only the market transfer constraints. The row's transfer type is
    /// not checked, unlike the consumption transfer overload.
    /// </summary>
    public void UpdateRowWithGlobalMarketConstraint(RecipeMultiblendMaterialMarketDetailTransferRow detailRow, string globalConstraintDomainKey)
    {
        var globalConstraint = _materialsViewModel.Entity.MaterialMarketTransferConstraints.GetByDomainKey(globalConstraintDomainKey);
        detailRow.UpdateMaterialMarketConstraint(globalConstraint);
    }

    /// <summary>
    /// Timed market per-site build. The material id and fixed false are passed unchanged, and the
    /// collection is returned to the caller.
    /// </summary>
    public async Task<RecipeMultiblendMaterialMarketDetailPerSiteRowCollection> BuildMaterialMarketDetailPerSiteRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialMarketDetailPerSiteRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialMarketDetailPerSiteRows,
                    new RecipeMultiblendBuildMaterialMarketDetailPerSiteRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialMarketDetailPerSiteRowCollection>();
        }
    }

    /// <summary>
    /// Timed market transfer build with the same argument shape as the per-site one.
    /// </summary>
    public async Task<RecipeMultiblendMaterialMarketDetailTransferRowCollection> BuildMaterialMarketDetailTransferRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialMarketDetailTransferRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialMarketDetailTransferRows,
                    new RecipeMultiblendBuildMaterialMarketDetailTransferRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialMarketDetailTransferRowCollection>();
        }
    }

    /// <summary>
    /// Per-site market detail rows read the same market constraint collection as the market
    /// overview rows.
    /// </summary>
    public void UpdateRowWithGlobalMarketConstraint(RecipeMultiblendMaterialMarketDetailPerSiteRow detailRow, string globalConstraintDomainKey)
    {
        var marketGlobalConstraint = _materialsViewModel.Entity.MaterialMarketConstraints.GetByDomainKey(globalConstraintDomainKey);
        detailRow.UpdateMaterialMarketConstraint(marketGlobalConstraint);
    }

    /// <summary>
    /// Stores market-tab focus in the current manager, which is separate from the consumption-tab
    /// focus set above.
    /// </summary>
    public void SetMarketGridFocus(MaterialsMarketTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
    {
        _focussedGridManager.SetMarketGridFocus(screenSection, gridContext);
    }

    /// <summary>
    /// Same shape as the consumption variant: the Entity, dimension and site go to the manager for
    /// the market tab.
    /// </summary>
    public bool TryGetValidParametericsArgForMarketTab(int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
    {
        return _focussedGridManager.TryGetValidParametericsArgForMarketTab(_materialsViewModel.Entity, dimensionId, siteId, out parametricsArg);
    }

    #region Stock tab

    /// <summary>
    /// Stock-tab constraint event, with the same argument layout as the market and consumption
    /// constraint events.
    /// </summary>
    public event EventHandler<GlobalMaterialStockConstraintValueChangedEventArgs>? GlobalMaterialStockConstraintValueEdited;

    /// <summary>
    /// Runs against the Entity. Only a successful response raises the stock constraint event with
    /// the request's keys and the event source name.
    /// </summary>
    public async Task OnGlobalMaterialStockConstraintValueEdited(RecipeMultiblendSetGlobalMaterialStockConstraintValueArg setGlobalMaterialConstraintValueArg,
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialStockConstraintValue, _materialsViewModel.Entity,
            setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialStockConstraintValueEdited?.Invoke(this, new GlobalMaterialStockConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId,
                setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.DimensionId,
                setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Stock transfer event, keyed by from and to dimensions like the market transfer event.
    /// </summary>
    public event EventHandler<GlobalMaterialStockTransferConstraintValueChangedEventArgs>? GlobalMaterialStockTransferConstraintValueEdited;

    /// <summary>
    /// Same success-gated flow as the other transfer edits. The from and to dimensions come from
    /// the request.
    /// </summary>
    public async Task OnGlobalMaterialStockTransferConstraintValueEdited(RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg setGlobalMaterialConstraintValueArg,
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialStockTransferConstraintValue, _materialsViewModel.Entity,
            setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialStockTransferConstraintValueEdited?.Invoke(this, new GlobalMaterialStockTransferConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId,
                setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId,
                setGlobalMaterialConstraintValueArg.FromDimensionId, setGlobalMaterialConstraintValueArg.ToDimensionId, setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue,
                eventSource.Name));
        }
    }

    /// <summary>
    /// Stock price event built from the request keys and the back-end result, like the market price
    /// event.
    /// </summary>
    public event EventHandler<GlobalMaterialStockPriceValueEditedEventArgs>? GlobalMaterialStockPriceValueEdited;

    /// <summary>
    /// Goes through the helper with shared state. On success, the result's mapped dimension, visual
    /// price, flags and price sources are forwarded in the event.
    /// </summary>
    public async Task OnGlobalMaterialStockPriceValueEdited(RecipeMultiblendSetGlobalMaterialStockPriceValueArg setGlobalMaterialStockPriceValueArg)
    {
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetGlobalMaterialStockPriceValue, setGlobalMaterialStockPriceValueArg);

        if (response.Success)
        {
            var result = response.Result.Json.FromJson<RecipeMultiblendSetGlobalMaterialStockPriceValueResult>();
            GlobalMaterialStockPriceValueEdited?.Invoke(this, new GlobalMaterialStockPriceValueEditedEventArgs(setGlobalMaterialStockPriceValueArg.MaterialTypedId, setGlobalMaterialStockPriceValueArg.IsConcentrate, setGlobalMaterialStockPriceValueArg.SiteId, setGlobalMaterialStockPriceValueArg.DimensionId,
                result.MappedDimensionId, result.VisualPrice, result.IsPriceDefault, result.IsPriceOverlay, result.PriceCustomerId, result.IngredientPriceCustomer, result.PriceSiteId, result.IngredientPriceSite));
        }
    }

    /// <summary>
    /// Sends the rows with the Stock sub-type name and the site. The contract-stock apply below
    /// uses the same argument type with the Contract sub-type name, so the sub-type name is what
    /// separates the two requests.
    /// </summary>
    public async Task ApplyMaterialPricesForSite(int siteId, RecipeMultiblendMaterialStockOverviewRowCollection StockRows)
    {
        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUpdateMaterialStockPrices,
                new RecipeMultiblendUpdateMaterialStockPricesArg(StockRows, BestmixStockSubType.Stock.Name, siteId))).Result.Json
            .FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
        StockRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Same refresh-then-build sequence as the other overviews, timed under its own label, with the
    /// rows swapped into the caller's collection afterwards.
    /// </summary>
    public async Task UpdateMaterialStockRows(RecipeMultiblendMaterialStockOverviewRowCollection StockRows)
    {
        RecipeMultiblendMaterialStockOverviewRowCollection rows;
        using (var timer = new StopWatchTimer("CreateMaterialStockRows"))
        {
            if (_materialsViewModel.SolutionAvailable)
            {
                timer.IntermediateResult("Before RefreshMaterials");
                await RefreshMaterials();
                timer.IntermediateResult("After RefreshMaterials");
            }
            rows = await BuildMaterialStockOverviewRows();
        }

        StockRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Uses the same empty argument type as the contract-stock overview build. The two differ only
    /// in the shared function they run.
    /// </summary>
    private async Task<RecipeMultiblendMaterialStockOverviewRowCollection> BuildMaterialStockOverviewRows()
    {
        return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialStockOverviewRows,
            new RecipeMultiblendBuildMaterialStockRowsArg())).Result.Json
            .FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
    }

    /// <summary>
    /// Stock overview rows read MaterialStockConstraints by domain key.
    /// </summary>
    public void UpdateRowWithGlobalStockConstraint(RecipeMultiblendMaterialStockOverviewRow overviewRow, string globalConstraintDomainKey)
    {
        var stockGlobalConstraint = _materialsViewModel.Entity.MaterialStockConstraints.GetByDomainKey(globalConstraintDomainKey);
        overviewRow.UpdateMaterialStockConstraint(stockGlobalConstraint);
    }

    /// <summary>
    /// Stock transfer detail rows read MaterialStockTransferConstraints, which is also the
    /// collection the consumption transfer overload uses for non-market transfer types.
    /// </summary>
    public void UpdateRowWithGlobalStockConstraint(RecipeMultiblendMaterialStockDetailTransferRow detailRow, string globalConstraintDomainKey)
    {
        var globalConstraint = _materialsViewModel.Entity.MaterialStockTransferConstraints.GetByDomainKey(globalConstraintDomainKey);
        detailRow.UpdateMaterialStockConstraint(globalConstraint);
    }

    /// <summary>
    /// Timed under the same label as the consumption per-site build, so the two builds log under
    /// one name.
    /// </summary>
    public async Task<RecipeMultiblendMaterialStockDetailPerSiteRowCollection> BuildMaterialStockDetailPerSiteRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialDetailPerSiteRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialStockDetailPerSiteRows,
                    new RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialStockDetailPerSiteRowCollection>();
        }
    }

    /// <summary>
    /// Timed stock transfer build: material id and fixed false, returned to the caller.
    /// </summary>
    public async Task<RecipeMultiblendMaterialStockDetailTransferRowCollection> BuildMaterialStockDetailTransferRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialStockDetailTransferRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialStockDetailTransferRows,
                    new RecipeMultiblendBuildMaterialStockDetailTransferRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialStockDetailTransferRowCollection>();
        }
    }

    /// <summary>
    /// Per-site stock rows read the same stock constraint collection as the overview rows.
    /// </summary>
    public void UpdateRowWithGlobalStockConstraint(RecipeMultiblendMaterialStockDetailPerSiteRow detailRow, string globalConstraintDomainKey)
    {
        var stockGlobalConstraint = _materialsViewModel.Entity.MaterialStockConstraints.GetByDomainKey(globalConstraintDomainKey);
        detailRow.UpdateMaterialStockConstraint(stockGlobalConstraint);
    }

    /// <summary>
    /// Stores stock-tab focus in the current manager.
    /// </summary>
    public void SetStockGridFocus(MaterialsStockTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
    {
        _focussedGridManager.SetStockGridFocus(screenSection, gridContext);
    }

    /// <summary>
    /// Unlike the consumption and market variants, it passes no Entity, dimension or site, so the
    /// result comes entirely from the manager's own state.
    /// </summary>
    public bool TryGetValidParametericsArgForStockTab(out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
    {
        return _focussedGridManager.TryGetValidParametericsArgForStockTab(out parametricsArg);
    }

    #endregion

    #region Contract stock tab

    /// <summary>
    /// Contract-stock constraint event, laid out like the stock constraint event.
    /// </summary>
    public event EventHandler<GlobalMaterialContractStockConstraintValueChangedEventArgs>? GlobalMaterialContractStockConstraintValueEdited;
    
    /// <summary>
    /// Success-gated edit against the Entity, running the contract-stock shared function.
    /// </summary>
    public async Task OnGlobalMaterialContractStockConstraintValueEdited(RecipeMultiblendSetGlobalMaterialContractStockConstraintValueArg setGlobalMaterialConstraintValueArg,
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockConstraintValue, _materialsViewModel.Entity,
            setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialContractStockConstraintValueEdited?.Invoke(this, new GlobalMaterialContractStockConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId,
                setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.DimensionId,
                setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Contract-stock transfer event, with from and to dimensions.
    /// </summary>
    public event EventHandler<GlobalMaterialContractStockTransferConstraintValueChangedEventArgs>? GlobalMaterialContractStockTransferConstraintValueEdited;

    /// <summary>
    /// Takes the same argument type as the stock transfer edit. Only the shared function it runs
    /// differs, and so does the event it raises on success.
    /// </summary>
    public async Task OnGlobalMaterialContractStockTransferConstraintValueEdited(RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg
            setGlobalMaterialConstraintValueArg,
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockTransferConstraintValue, _materialsViewModel.Entity,
            setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialContractStockTransferConstraintValueEdited?.Invoke(this, new GlobalMaterialContractStockTransferConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId,
                setGlobalMaterialConstraintValueArg.IsConcentrate, setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.FromDimensionId,
                setGlobalMaterialConstraintValueArg.ToDimensionId, setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, eventSource.Name));
        }
    }

    /// <summary>
    /// Contract-stock price event, combining request keys with the back-end price result.
    /// </summary>
    public event EventHandler<GlobalMaterialContractStockPriceValueEditedEventArgs>? GlobalMaterialContractStockPriceValueEdited;

    /// <summary>
    /// Same flow as the stock price edit. The helper runs the shared function, and on success the
    /// result fields are forwarded in the event.
    /// </summary>
    public async Task OnGlobalMaterialContractStockPriceValueEdited(RecipeMultiblendSetGlobalMaterialContractStockPriceValueArg setGlobalMaterialContractStockPriceValueArg)
    {
       var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSetGlobalMaterialContractStockPriceValue, setGlobalMaterialContractStockPriceValueArg);

       if (response.Success)
       {
           var result = response.Result.Json.FromJson<RecipeMultiblendSetGlobalMaterialContractStockPriceValueResult>();
           GlobalMaterialContractStockPriceValueEdited?.Invoke(this, new GlobalMaterialContractStockPriceValueEditedEventArgs(setGlobalMaterialContractStockPriceValueArg.MaterialTypedId, setGlobalMaterialContractStockPriceValueArg.IsConcentrate, setGlobalMaterialContractStockPriceValueArg.SiteId, setGlobalMaterialContractStockPriceValueArg.DimensionId,
                result.MappedDimensionId, result.VisualPrice, result.IsPriceDefault, result.IsPriceOverlay, result.PriceCustomerId, result.IngredientPriceCustomer, result.PriceSiteId, result.IngredientPriceSite));
       }
    }

    /// <summary>
    /// Uses the stock price argument with the Contract sub-type name, and returns rows of the same
    /// stock overview collection type.
    /// </summary>
    public async Task ApplyMaterialContractStockPricesForSite(int siteId, RecipeMultiblendMaterialStockOverviewRowCollection contractStockRows)
    {
       var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUpdateMaterialContractStockPrices,
               new RecipeMultiblendUpdateMaterialStockPricesArg(contractStockRows, BestmixStockSubType.Contract.Name, siteId))).Result.Json
           .FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();

       contractStockRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Fills a stock overview collection with contract-stock rows, after refreshing materials when
    /// a solution is available.
    /// </summary>
    public async Task UpdateMaterialContractStockRows(RecipeMultiblendMaterialStockOverviewRowCollection StockRows)
    {
        RecipeMultiblendMaterialStockOverviewRowCollection rows;
        using (var timer = new StopWatchTimer("CreateMaterialStockOverviewRows"))
        {
            if (_materialsViewModel.SolutionAvailable)
            {
                timer.IntermediateResult("Before RefreshMaterials");
                await RefreshMaterials();
                timer.IntermediateResult("After RefreshMaterials");
            }
            rows = await BuildMaterialContractStockRows();
        }

        StockRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Sends the empty stock-rows argument to the contract-stock build function.
    /// </summary>
    private async Task<RecipeMultiblendMaterialStockOverviewRowCollection> BuildMaterialContractStockRows()
    {
        return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialContractStockOverviewRows,
            new RecipeMultiblendBuildMaterialStockRowsArg())).Result.Json.FromJson<RecipeMultiblendMaterialStockOverviewRowCollection>();
    }

    /// <summary>
    /// Returns contract-stock per-site rows in the stock per-site collection type, timed under the
    /// shared per-site label.
    /// </summary>
    public async Task<RecipeMultiblendMaterialStockDetailPerSiteRowCollection> BuildMaterialContractStockDetailPerSiteRows(NorrorelTypedId materialTypedId)
    {
       using (new StopWatchTimer("BuildMaterialDetailPerSiteRows"))
       {
           return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialContractStockDetailPerSiteRows,
                   new RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg(materialTypedId, false))).Result.Json
               .FromJson<RecipeMultiblendMaterialStockDetailPerSiteRowCollection>();
       }
    }

    /// <summary>
    /// Sends the per-site stock argument type to the transfer build function, and deserializes the
    /// reply as a stock transfer collection.
    /// </summary>
    public async Task<RecipeMultiblendMaterialStockDetailTransferRowCollection> BuildMaterialContractStockDetailTransferRows(NorrorelTypedId materialTypedId)
    {
        using (new StopWatchTimer("BuildMaterialContractStockDetailTransferRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialContractStockDetailTransferRows,
                    new RecipeMultiblendBuildMaterialStockDetailPerSiteRowsArg(materialTypedId, false))).Result.Json
                .FromJson<RecipeMultiblendMaterialStockDetailTransferRowCollection>();
        }
    }

    /// <summary>
    /// Stores contract-stock tab focus in the current manager.
    /// </summary>
    public void SetContractStockGridFocus(MaterialsContractStockTabFocusedScreenSection screenSection, INorrorelGridContext gridContext)
    {
        _focussedGridManager.SetContractStockGridFocus(screenSection, gridContext);
    }

    /// <summary>
    /// Like the stock variant, it passes no Entity, dimension or site.
    /// </summary>
    public bool TryGetValidParametericsArgForContractStockTab(out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg)
    {
        return _focussedGridManager.TryGetValidParametericsArgForContractStockTab(out parametricsArg);
    }

    #endregion

    #region Contract tab

    /// <summary>
    /// Carries no data; listeners learn only that adding contracts succeeded.
    /// </summary>
    public event EventHandler? GlobalMaterialContractAdded;

    /// <summary>
    /// Adds through the helper with shared state, whereas removal below runs against the view
    /// model's Entity. The event fires only on a successful response.
    /// </summary>
    public async Task AddContracts(List<int> contractIds)
    {
        var arg = new RecipeMultiblendAddContractsArg(contractIds);
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendAddContracts, arg);
        if (response.Success)
        {
            GlobalMaterialContractAdded?.Invoke(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Carries no data; raised only after a successful removal.
    /// </summary>
    public event EventHandler? GlobalMaterialContractRemoved;

    /// <summary>
    /// A HashSet means each contract id is sent at most once, whereas AddContracts takes a List
    /// that may repeat ids.
    /// </summary>
    public async Task RemoveContracts(HashSet<int> contractIds)
    {
        var arg = new RecipeMultiblendRemoveContractsArg(contractIds);

        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendRemoveContracts, _materialsViewModel.Entity, arg);
        if (response.Success)
        {
            GlobalMaterialContractRemoved?.Invoke(this, System.EventArgs.Empty);
        }
    }

    /// <summary>
    /// Unlike the stock and market overviews, there is no solution check or material refresh before
    /// the contract rows are built.
    /// </summary>
    public async Task UpdateMaterialContractRows(RecipeMultiblendMaterialContractRowCollection contracts)
    {
        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialContractRows,
            new RecipeMultiblendBuildMaterialContractRowsArg())).Result.Json.FromJson<RecipeMultiblendMaterialContractRowCollection>();
        contracts.ReplaceAll(rows);
    }

    /// <summary>
    /// Keyed by contract rather than material, and also carries the contract constraint type name.
    /// </summary>
    public event EventHandler<GlobalMaterialContractConstraintValueChangedEventArgs>? GlobalMaterialContractConstraintValueEdited;

    /// <summary>
    /// Runs against the Entity. The event echoes the contract id, site, dimension, field, value,
    /// constraint type name and event source name.
    /// </summary>
    public async Task OnGlobalMaterialContractConstraintValueEdited(RecipeMultiblendSetGlobalMaterialContractConstraintValueArg setGlobalMaterialConstraintValueArg,
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalMaterialContractConstraintValue, _materialsViewModel.Entity,
            setGlobalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalMaterialContractConstraintValueEdited?.Invoke(this, new GlobalMaterialContractConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.ContractTypedId,
                setGlobalMaterialConstraintValueArg.SiteId, setGlobalMaterialConstraintValueArg.DimensionId,
                setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue, setGlobalMaterialConstraintValueArg.ContractConstraintTypeName, eventSource.Name));
        }
    }

    /// <summary>
    /// Reads ContractMaterialConstraints by domain key and applies the constraint to the contract
    /// row.
    /// </summary>
    public void UpdateRowWithGlobalContractConstraint(RecipeMultiblendMaterialContractRow overviewRow, string globalConstraintDomainKey)
    {
        var stockGlobalConstraint = _materialsViewModel.Entity.ContractMaterialConstraints.GetByDomainKey(globalConstraintDomainKey);
        overviewRow.UpdateMaterialContractConstraint(stockGlobalConstraint);
    }

    /// <summary>
    /// Pure delegation; the returned task is handed back without being awaited here.
    /// </summary>
    public Task UpdateContractAfterEdit(Contract contract)
    {
        return _viewModelHelper.UpdateContractAfterEdit(contract);
    }

    /// <summary>
    /// Timed build of per-site rows for one contract, keyed by the contract's typed id and returned
    /// to the caller.
    /// </summary>
    public async Task<RecipeMultiblendContractDetailPerSiteRowCollection> BuildContractDetailPerSiteRows(NorrorelTypedId contractTypedId)
    {
        using (new StopWatchTimer("BuildContractDetailPerSiteRows"))
        {
            return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildContractDetailPerSiteRows,
                    new RecipeMultiblendBuildContractDetailPerSiteRowsArg(contractTypedId))).Result.Json.FromJson<RecipeMultiblendContractDetailPerSiteRowCollection>();
        }
    }

    /// <summary>
    /// Per-site contract rows read the same contract constraint collection as the contract rows.
    /// </summary>
    public void UpdateRowWithGlobalContractConstraint(RecipeMultiblendContractDetailPerSiteRow detailRow, string globalConstraintDomainKey)
    {
        var contractGlobalConstraint = _materialsViewModel.Entity.ContractMaterialConstraints.GetByDomainKey(globalConstraintDomainKey);
        detailRow.UpdateContractConstraint(contractGlobalConstraint);
    }
    
    #endregion


    #region Internal materials tab

    /// <summary>
    /// Shared by value edits, summary edits, and bin allocation adds and removals, which all raise
    /// it with an id, a domain sub-type name, a site, a dimension and a source name.
    /// </summary>
    public event EventHandler<GlobalInternalMaterialConstraintValueChangedEventArgs>? GlobalInternalMaterialConstraintValueEdited;

    /// <summary>
    /// Returns an empty dictionary when the response fails. On success, the event is raised first,
    /// and then the dictionary is read from the response JSON. Nothing here interprets the keys or
    /// values.
    /// </summary>
    public async Task<Dictionary<int, int>> OnGlobalInternalMaterialConstraintValueEdited(RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg setGlobalInternalMaterialConstraintArg, 
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var usedCount = new Dictionary<int, int>();
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalInternalMaterialConstraintValue, _materialsViewModel.Entity,
            setGlobalInternalMaterialConstraintArg);

        if (response.Success)
        {
            GlobalInternalMaterialConstraintValueEdited?.Invoke(this,
                new GlobalInternalMaterialConstraintValueChangedEventArgs(setGlobalInternalMaterialConstraintArg.Id, setGlobalInternalMaterialConstraintArg.DomainSubTypeName,
                    setGlobalInternalMaterialConstraintArg.SiteId, setGlobalInternalMaterialConstraintArg.DimensionId, eventSource.Name));

            usedCount = response.Result.Json.FromJson<Dictionary<int, int>>();
        }

        return usedCount;
    }

    /// <summary>
    /// Summary edit. Same event as the value edit, but it returns nothing and reads nothing from
    /// the response.
    /// </summary>
    public async Task OnGlobalInternalMaterialConstraintSummaryEdited(RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg setGlobalInternalMaterialConstraintValueArg,
        RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource)
    {
        var response = await _materialsViewModel.ExecuteSharedFunction(SharedFunction.RecipeMultiblendSetGlobalInternalMaterialConstraintSummary, _materialsViewModel.Entity,
            setGlobalInternalMaterialConstraintValueArg);

        if (response.Success)
        {
            GlobalInternalMaterialConstraintValueEdited?.Invoke(this,
                new GlobalInternalMaterialConstraintValueChangedEventArgs(setGlobalInternalMaterialConstraintValueArg.Id, 
                    setGlobalInternalMaterialConstraintValueArg.DomainSubTypeName, setGlobalInternalMaterialConstraintValueArg.SiteId, setGlobalInternalMaterialConstraintValueArg.DimensionId, eventSource.Name));
        }
    }

    /// <summary>
    /// Sends the solution-availability flag and the stock flag, with null turned into false, then
    /// fills the caller's rows from the result. The second part of the result, constraint ids
    /// grouped by site id, is returned to the caller.
    /// </summary>
    public async Task<Dictionary<int, List<int>>> BuildMaterialBinAllocationRows(RecipeMultiblendMaterialBinAllocationRowCollection binAllocationRows)
    {
        var isAvailable = _materialsViewModel.SolutionAvailable;
        var sourceStock = _viewModelHelper.ProjectTemplate.ApplyStock == true;


        var result = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialBinAllocationRows,
            new RecipeMultiblendBuildMaterialBinAllocationRowsArg(isAvailable, sourceStock))).Result.Json.FromJson<RecipeMultiblendBuildMaterialBinAllocationRowsResult>();
        binAllocationRows.ReplaceAll(result.MaterialRows);
        return result.InternalMaterialConstraintIdsBySiteId;
    }

    /// <summary>
    /// The new id comes back in the response. It is put into the shared internal-material event
    /// with the MainComb type name and the BinAllocation source name, so listeners handle it like
    /// any other internal constraint change.
    /// </summary>
    public async Task AddMaterialAllocation(int siteId, int dimensionId)
    {
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendAddBinAllocation,
            new RecipeMultiblendAddMaterialAllocationArg(siteId, dimensionId, _materialsViewModel.SolutionAvailable));

        if (response.Success)
        {
            var id = response.Result.Json.FromJson<int>();
            GlobalInternalMaterialConstraintValueEdited?.Invoke(this,
                new GlobalInternalMaterialConstraintValueChangedEventArgs(id, BestmixInternalMaterialConstraintType.MainComb.Name,
                    siteId, dimensionId, MultiblendGlobalConstraintType.BinAllocation.Name));
        }
    }

    /// <summary>
    /// Mirrors the add. The caller supplies the id, and on success the same MainComb and
    /// BinAllocation names are sent in the event.
    /// </summary>
    public async Task RemoveMaterialAllocation(int id, int siteId, int dimensionId)
    {
        var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendRemoveBinAllocation,
            new RecipeMultiblendRemoveMaterialAllocationArg(id, siteId, dimensionId));

        if (response.Success)
        {
            GlobalInternalMaterialConstraintValueEdited?.Invoke(this,
                new GlobalInternalMaterialConstraintValueChangedEventArgs(id, BestmixInternalMaterialConstraintType.MainComb.Name, 
                    siteId, dimensionId, MultiblendGlobalConstraintType.BinAllocation.Name));
        }
    }

    /// <summary>
    /// Collects market consumption and four template flags, each null turned into false, then
    /// returns a new collection instead of filling one passed in. Example: ApplyBinAllocation null
    /// gives binAllocation false.
    /// </summary>
    public async Task<RecipeMultiblendMaterialOverviewRowCollection> CreateMaterialOverviewRows()
    {
        var isMarketConsumption = _viewModelHelper.IsMarketConsumption();
        var sourceStock = _viewModelHelper.ProjectTemplate.ApplyStock == true;
        var contractStock = _viewModelHelper.ProjectTemplate.ApplyContractStock == true;
        var contract = _viewModelHelper.ProjectTemplate.ApplyContract == true;
        var binAllocation = _viewModelHelper.ProjectTemplate.ApplyBinAllocation == true;

        return (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialOverviewRows,
            new RecipeMultiblendBuildMaterialOverviewRowsArg(isMarketConsumption, sourceStock, contractStock, contract, binAllocation))).Result.Json
            .FromJson<RecipeMultiblendMaterialOverviewRowCollection>();
    }

    #endregion


    #region Material Position Monitor tab

    /// <summary>
    /// Position monitor focus takes no section, only the grid context.
    /// </summary>
    public void SetPositionMonitorGridFocus(INorrorelGridContext gridContext)
    {
        _focussedGridManager.SetPositionMonitorGridFocus(gridContext);
    }

    /// <summary>
    /// Builds position monitor rows for the Stock sub-type and replaces the caller's rows in place.
    /// </summary>
    public async Task CreateMaterialPositionMonitorRows(RecipeMultiblendMaterialPositionMonitorRowCollection materialRows)
    {
        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildMaterialPositionMonitorRows,
                new RecipeMultiblendBuildMaterialPositionMonitorRowsArg(BestmixStockSubType.Stock.Name))).Result.Json
                .FromJson<RecipeMultiblendMaterialPositionMonitorRowCollection>();
        materialRows.ReplaceAll(rows);
    }

    /// <summary>
    /// Sends the current rows and the site to the position monitor price update, then replaces the
    /// rows with the returned collection.
    /// </summary>
    public async Task ApplyMaterialPositionMonitorPricesForSite(int siteId, RecipeMultiblendMaterialPositionMonitorRowCollection materialRows)
    {
        var rows = (await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendUpdateMaterialPositionMonitorPrices,
                new RecipeMultiblendUpdateMaterialPositionMonitorPricesArg(materialRows, siteId))).Result.Json
            .FromJson<RecipeMultiblendMaterialPositionMonitorRowCollection>();
        materialRows.ReplaceAll(rows);
    }


    #endregion
    
    
    /// <summary>
    /// False whenever swing is disabled in the working data set. Otherwise it looks up the SwingMin
    /// column in the template's composition grid settings; a missing setting gives null through
    /// "?.", and "== true" turns that into false. Example: swing enabled with no SwingMin entry
    /// gives false.
    /// </summary>
    public bool ShowCompositionSwingMinConstraintColumn
    {
        get
        {
            if (_wds.SwingEnabled())
            {
               return _viewModelHelper.ProjectTemplate.TemplateSettings.FormulaCompositionGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectCompositionGridFieldKey.SwingMin.Name)?.IsVisible == true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Same rule as the minimum column, checked against the SwingMax column name.
    /// </summary>
    public bool ShowCompositionSwingMaxConstraintColumn
    {
        get
        {
            if (_wds.SwingEnabled())
            {
               return _viewModelHelper.ProjectTemplate.TemplateSettings.FormulaCompositionGridSettings.FirstOrDefault(x => x.ColumnName == FormulaProjectCompositionGridFieldKey.SwingMax.Name)?.IsVisible == true;
            }

            return false;
        }
    }

    /// <summary>
    /// Read from the helper's entity rather than the view model's, on every access.
    /// </summary>
    public NorrorelDomainType ForFormulaType => _viewModelHelper.Entity.ForFormulaType;
    
    /// <summary>
    /// Forwarded on every read, so it follows the view model's current access state.
    /// </summary>
    public bool HasAccessRead => _materialsViewModel.HasAccessRead;

   /// <summary>
   /// Raised after EditMainFormula returns, with empty arguments.
   /// </summary>
   public event EventHandler<System.EventArgs>? MainFormulaEdited;

    /// <summary>
    /// Pure delegation to the helper for the given row.
    /// </summary>
    public bool CanEditMainFormula(RecipeMultiblendMaterialConsumptionDetailPerRecipeRow row)
    {
        return _viewModelHelper.CanEditMainFormula(row);
    }

    /// <summary>
    /// The event fires only after the helper's edit has been awaited. If that edit throws, the
    /// event is not raised, and nothing here checks whether anything was changed.
    /// </summary>
    public async Task EditMainFormula(ViewModelBase owner, INorrorelGridContext ownerGrid, IMultiblendRecipeRow row)
    {
        await _viewModelHelper.EditMainFormula(owner, ownerGrid, row);
        MainFormulaEdited?.Invoke(this, System.EventArgs.Empty);
    }
}
