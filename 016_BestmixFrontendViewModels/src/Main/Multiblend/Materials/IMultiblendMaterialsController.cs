/*
 * Defines the controller shared by the materials tabs. It extends the consumption per-recipe
 * detail controller and groups operations for consumption, market, stock, contract stock,
 * contracts, bin allocation, overview and position monitor. Tabs hand row collections to Build,
 * Update and Create methods, and pass user edits as typed argument objects to On...Edited methods.
 * The events at the end pair with those edit methods by name, and several of their args types are
 * the ones the tab view-model interfaces take in their On...Changed handlers.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.PositionMonitor;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.MaterialsDetailPerRecipe;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    /// <summary>
    /// The base is closed over the same three type arguments as the consumption per-recipe view
    /// model interface, so per-recipe consumption members come from there.
    /// </summary>
    public interface IMultiblendMaterialsController : IMaterialDetailPerRecipeController<RecipeMultiblendMaterialConsumptionDetailPerRecipeRow, RecipeMultiblendMaterialConsumptionDetailPerRecipeRowCollection, BestmixFormulaMaterialConstraintType>
    {
        /// <summary>
        /// Returns void, unlike the Task-returning OnAfterEntityRefresh of the tab view models, so
        /// a caller has nothing to await.
        /// </summary>
        void OnAfterEntityRefresh();

        TabUsages GetTabUsages(TabUsageOptions options);

        /// <summary>
        /// Global constraint edits take a typed Set...Arg plus the raising event source. Market and
        /// consumption each have a plain and a Transfer variant with distinct argument types.
        /// </summary>
        Task OnGlobalMaterialMarketConstraintValueEdited(RecipeMultiblendSetGlobalMaterialMarketConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        Task OnGlobalMaterialMarketTransferConstraintValueEdited(RecipeMultiblendSetGlobalMaterialMarketTransferConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        /// <summary>
        /// Price edits take only the argument object, with no event source.
        /// </summary>
        Task OnGlobalMaterialMarketPriceValueEdited(RecipeMultiblendSetGlobalMaterialMarketPriceValueArg setGlobalMaterialMarketPriceValueArg);
        /// <summary>
        /// Takes no argument and returns void, although the matching
        /// MaterialAvailabilityOverlayValueEdited event carries
        /// MaterialAvailabilityOverlayChangedEventArgs.
        /// </summary>
        void OnMaterialAvailabilityOverlayValueEdited();
        Task OnGlobalMaterialConsumptionConstraintValueEdited(RecipeMultiblendSetGlobalMaterialConsumptionConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        Task OnGlobalMaterialConsumptionTransferConstraintValueEdited( RecipeMultiblendSetGlobalMaterialConsumptionTransferConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        /// <summary>
        /// First of three ApplyMaterialPricesForSite overloads, chosen by row collection type
        /// (consumption, market or stock overview); each takes the site id first.
        /// </summary>
        Task ApplyMaterialPricesForSite(int siteId, RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows);
        Task UpdateLimitedBySwing(RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows);
        /// <summary>
        /// Receives the collection to build into and returns a bare Task. The isMarketConsumption
        /// flag is also taken by the overview-row UpdateRowWithGlobalConsumptionConstraint
        /// overload.
        /// </summary>
        Task BuildMaterialConsumptionOverviewRows(RecipeMultiblendMaterialConsumptionOverviewRowCollection consumptionRows, bool isMarketConsumption);
        /// <summary>
        /// UpdateRowWithGlobalConsumptionConstraint has three overloads picked by row type:
        /// overview here, then transfer and per-site detail rows. Each takes the global constraint
        /// domain key; only this one adds isMarketConsumption.
        /// </summary>
        void UpdateRowWithGlobalConsumptionConstraint(RecipeMultiblendMaterialConsumptionOverviewRow overviewRow, string globalConstraintDomainKey, bool isMarketConsumption);
        void UpdateRowWithGlobalConsumptionConstraint(RecipeMultiblendMaterialConsumptionDetailTransferRow detailRow, string globalConstraintDomainKey);

        Task OnMaterialConstraintTypeEdited(FormulaDataSetMaterialConstraintTypeArg setConstraintTypeArg);
        /// <summary>
        /// The only per-material edit returning a result
        /// (FormulaDataSetMaterialConstraintValueResult); the type and swing-active edits return a
        /// bare Task.
        /// </summary>
        Task<FormulaDataSetMaterialConstraintValueResult> OnMaterialConstraintValueEdited(FormulaDataSetMaterialConstraintValueArg setMaterialConstraintValueArg);
        Task OnMaterialSwingActiveValueEdited(FormulaDataSetMaterialSwingActiveValueArg setMaterialSwingActiveValueArg);

        /// <summary>
        /// Detail builders take one material's NorrorelTypedId and return their collection, unlike
        /// overview builders, which receive theirs from the caller.
        /// </summary>
        Task<RecipeMultiblendMaterialConsumptionDetailPerSiteRowCollection> BuildMaterialDetailPerSiteRows(NorrorelTypedId materialTypedIdbool);
        Task<RecipeMultiblendMaterialConsumptionDetailTransferRowCollection> BuildMaterialDetailTransferRows(NorrorelTypedId materialTypedId);
        void UpdateRowWithGlobalConsumptionConstraint(RecipeMultiblendMaterialConsumptionDetailPerSiteRow detailRow, string globalConstraintDomainKey);
        /// <summary>
        /// Each tab has its own focus setter taking its section enum and the grid context; the
        /// position-monitor setter takes only the grid context.
        /// </summary>
        void SetConsumptionGridFocus(MaterialsConsumptionTabFocusedScreenSection screenSection, INorrorelGridContext gridContext);

        /// <summary>
        /// The bool result tells whether the out parameter holds a valid wizard argument. The
        /// consumption and market variants need dimension and site ids; the stock and
        /// contract-stock variants take none.
        /// </summary>
        bool TryGetValidParametericsArgForConsumptionTab(int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg);

        Task ApplyMaterialPricesForSite(int siteId, RecipeMultiblendMaterialMarketOverviewRowCollection consumptionRows);
        Task UpdateMaterialMarketOverviewRows(RecipeMultiblendMaterialMarketOverviewRowCollection consumptionRows);
        /// <summary>
        /// Three overloads by row type (overview, transfer detail, per-site detail), each with the
        /// global constraint domain key.
        /// </summary>
        void UpdateRowWithGlobalMarketConstraint(RecipeMultiblendMaterialMarketOverviewRow overviewRow, string globalConstraintDomainKey);
        void UpdateRowWithGlobalMarketConstraint(RecipeMultiblendMaterialMarketDetailTransferRow detailRow, string globalConstraintDomainKey);
        Task<RecipeMultiblendMaterialMarketDetailPerSiteRowCollection> BuildMaterialMarketDetailPerSiteRows(NorrorelTypedId materialTypedId);
        Task<RecipeMultiblendMaterialMarketDetailTransferRowCollection> BuildMaterialMarketDetailTransferRows(NorrorelTypedId materialTypedId);
        void UpdateRowWithGlobalMarketConstraint(RecipeMultiblendMaterialMarketDetailPerSiteRow overviewRow, string globalConstraintDomainKey);
        void SetMarketGridFocus(MaterialsMarketTabFocusedScreenSection screenSection, INorrorelGridContext gridContext);
        bool TryGetValidParametericsArgForMarketTab(int dimensionId, int siteId, out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg);

        /// <summary>
        /// Stock members follow the market layout: constraint and transfer-constraint edits with
        /// event source, a price edit without one, site price application, row update, three
        /// row-constraint overloads and two detail builders.
        /// </summary>
        Task OnGlobalMaterialStockConstraintValueEdited(RecipeMultiblendSetGlobalMaterialStockConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        Task OnGlobalMaterialStockTransferConstraintValueEdited(RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        Task OnGlobalMaterialStockPriceValueEdited(RecipeMultiblendSetGlobalMaterialStockPriceValueArg setGlobalMaterialStockPriceValueArg);
        Task ApplyMaterialPricesForSite(int siteId, RecipeMultiblendMaterialStockOverviewRowCollection consumptionRows);
        Task UpdateMaterialStockRows(RecipeMultiblendMaterialStockOverviewRowCollection consumptionRows);
        void UpdateRowWithGlobalStockConstraint(RecipeMultiblendMaterialStockOverviewRow overviewRow, string globalConstraintDomainKey);
        void UpdateRowWithGlobalStockConstraint(RecipeMultiblendMaterialStockDetailTransferRow detailRow, string globalConstraintDomainKey);
        Task<RecipeMultiblendMaterialStockDetailPerSiteRowCollection> BuildMaterialStockDetailPerSiteRows(NorrorelTypedId materialTypedId);
        Task<RecipeMultiblendMaterialStockDetailTransferRowCollection> BuildMaterialStockDetailTransferRows(NorrorelTypedId materialTypedId);
        void UpdateRowWithGlobalStockConstraint(RecipeMultiblendMaterialStockDetailPerSiteRow detailRow, string globalConstraintDomainKey);
        void SetStockGridFocus(MaterialsStockTabFocusedScreenSection screenSection, INorrorelGridContext gridContext);
        bool TryGetValidParametericsArgForStockTab(out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg);
        Task OnGlobalMaterialContractStockConstraintValueEdited(RecipeMultiblendSetGlobalMaterialContractStockConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        /// <summary>
        /// Takes the same argument type as the stock transfer edit, so only the method called
        /// separates stock from contract-stock transfer edits.
        /// </summary>
        Task OnGlobalMaterialContractStockTransferConstraintValueEdited( RecipeMultiblendSetGlobalMaterialStockTransferConstraintValueArg setGlobalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        Task OnGlobalMaterialContractStockPriceValueEdited(RecipeMultiblendSetGlobalMaterialContractStockPriceValueArg setGlobalMaterialContractStockPriceValueArg);
        /// <summary>
        /// Takes the stock overview collection, exactly like the stock ApplyMaterialPricesForSite
        /// overload, so it needs its own name; an overload with an identical parameter list would
        /// not compile.
        /// </summary>
        Task ApplyMaterialContractStockPricesForSite(int siteId, RecipeMultiblendMaterialStockOverviewRowCollection consumptionRows);
        Task UpdateMaterialContractStockRows(RecipeMultiblendMaterialStockOverviewRowCollection StockRows);
        /// <summary>
        /// Keyed by a contract's typed id rather than a material's; its row type is the one the
        /// per-site UpdateRowWithGlobalContractConstraint overload takes.
        /// </summary>
        Task<RecipeMultiblendContractDetailPerSiteRowCollection> BuildContractDetailPerSiteRows(NorrorelTypedId contractTypedId);
        void UpdateRowWithGlobalContractConstraint(RecipeMultiblendContractDetailPerSiteRow detailRow, string globalConstraintDomainKey );
        /// <summary>
        /// Contract-stock detail builders return the stock per-site and transfer collections,
        /// matching the contract-stock detail view model interfaces.
        /// </summary>
        Task<RecipeMultiblendMaterialStockDetailPerSiteRowCollection> BuildMaterialContractStockDetailPerSiteRows(NorrorelTypedId materialTypedId);
        Task<RecipeMultiblendMaterialStockDetailTransferRowCollection> BuildMaterialContractStockDetailTransferRows(NorrorelTypedId materialTypedId);
        void SetContractStockGridFocus(MaterialsContractStockTabFocusedScreenSection screenSection, INorrorelGridContext gridContext);
        bool TryGetValidParametericsArgForContractStockTab(out RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg);
        /// <summary>
        /// Additions take a List, which may hold duplicate ids in any order; removals take a
        /// HashSet, so each id appears at most once.
        /// </summary>
        Task AddContracts(List<int> contractIds);
        Task RemoveContracts(HashSet<int> contractIds);
        Task UpdateMaterialContractRows(RecipeMultiblendMaterialContractRowCollection contracts);
        Task OnGlobalMaterialContractConstraintValueEdited(RecipeMultiblendSetGlobalMaterialContractConstraintValueArg setGlobalMaterialConstraintValueArg,RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        void UpdateRowWithGlobalContractConstraint(RecipeMultiblendMaterialContractRow overviewRow, string globalConstraintDomainKey);
        Task UpdateContractAfterEdit(Contract contract);

        Task<Dictionary<int, List<int>>> BuildMaterialBinAllocationRows(RecipeMultiblendMaterialBinAllocationRowCollection materials);
        /// <summary>
        /// Adding an allocation needs only site and dimension ids; removing one also needs the
        /// allocation's id.
        /// </summary>
        Task AddMaterialAllocation(int siteId, int dimensionId);
        Task RemoveMaterialAllocation(int id, int siteId, int dimensionId);
        /// <summary>
        /// The only global constraint edit that returns data, a Dictionary&lt;int, int&gt;; the
        /// summary edit below returns a bare Task.
        /// </summary>
        Task<Dictionary<int, int>> OnGlobalInternalMaterialConstraintValueEdited(RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg setGlobalInternalMaterialConstraintArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);
        Task OnGlobalInternalMaterialConstraintSummaryEdited(RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg setGlobalInternalMaterialConstraintValueArg, RecipeMultiblendGlobalMaterialConstraintChangedEventSource eventSource);

        /// <summary>
        /// Takes no input and returns its collection, whereas CreateMaterialPositionMonitorRows
        /// receives the collection to fill.
        /// </summary>
        Task<RecipeMultiblendMaterialOverviewRowCollection> CreateMaterialOverviewRows();

        void SetPositionMonitorGridFocus(INorrorelGridContext gridContext); 
        Task CreateMaterialPositionMonitorRows(RecipeMultiblendMaterialPositionMonitorRowCollection consumptionRows);
        Task ApplyMaterialPositionMonitorPricesForSite(int siteId, RecipeMultiblendMaterialPositionMonitorRowCollection consumptionRows);

        bool ShowCompositionSwingMinConstraintColumn { get; }
        bool ShowCompositionSwingMaxConstraintColumn { get; }


        /// <summary>
        /// One event per OnMaterial...Edited method. The first three args types are the ones the
        /// consumption view model's OnMaterialConstraintTypeChanged,
        /// OnMaterialConstraintValueChanged and OnMaterialSwingActiveValueChanged accept.
        /// </summary>
        event EventHandler<MaterialConstraintTypeChangedEventArgs> MaterialConstraintTypeEdited;
        event EventHandler<MaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;
        event EventHandler<MaterialSwingActiveValueChangedEventArgs> MaterialSwingActiveValueEdited;
        event EventHandler<MaterialAvailabilityOverlayChangedEventArgs> MaterialAvailabilityOverlayValueEdited;

        /// <summary>
        /// GlobalMaterialMarketPriceValueEditedEventArgs is also what the market and consumption
        /// view models' OnMaterialsMarketPriceValueChanged takes.
        /// </summary>
        event EventHandler<GlobalMaterialMarketConstraintValueChangedEventArgs> GlobalMaterialMarketConstraintValueEdited;
        event EventHandler<GlobalMaterialMarketTransferConstraintValueChangedEventArgs> GlobalMaterialMarketTransferConstraintValueEdited;
        event EventHandler<GlobalMaterialConsumptionConstraintValueChangedEventArgs> GlobalMaterialConsumptionConstraintValueEdited;
        event EventHandler<GlobalMaterialConsumptionTransferConstraintValueChangedEventArgs> GlobalMaterialConsumptionTransferConstraintValueEdited;
        event EventHandler<GlobalMaterialMarketPriceValueEditedEventArgs> GlobalMaterialMarketPriceValueEdited;
        event EventHandler<GlobalMaterialStockConstraintValueChangedEventArgs> GlobalMaterialStockConstraintValueEdited;
        event EventHandler<GlobalMaterialStockTransferConstraintValueChangedEventArgs> GlobalMaterialStockTransferConstraintValueEdited;
        event EventHandler<GlobalMaterialContractStockConstraintValueChangedEventArgs> GlobalMaterialContractStockConstraintValueEdited;
        /// <summary>
        /// These two use plain EventHandler, so subscribers receive bare EventArgs and no contract
        /// ids.
        /// </summary>
        event EventHandler GlobalMaterialContractAdded;
        event EventHandler GlobalMaterialContractRemoved;
        event EventHandler<GlobalMaterialContractConstraintValueChangedEventArgs> GlobalMaterialContractConstraintValueEdited;
        event EventHandler<GlobalMaterialContractStockTransferConstraintValueChangedEventArgs> GlobalMaterialContractStockTransferConstraintValueEdited;
        event EventHandler<GlobalInternalMaterialConstraintValueChangedEventArgs> GlobalInternalMaterialConstraintValueEdited;

        /// <summary>
        /// The stock and contract-stock price events carry the args types taken by the stock and
        /// contract-stock view models' price handlers.
        /// </summary>
        event EventHandler<GlobalMaterialStockPriceValueEditedEventArgs> GlobalMaterialStockPriceValueEdited;

        event EventHandler<GlobalMaterialContractStockPriceValueEditedEventArgs> GlobalMaterialContractStockPriceValueEdited;

    }
}
