/*
 * Contract between the production order composition grid and the code behind it. Grid actions
 * arrive as methods: editing lot or material constraints, selecting a material, moving lots,
 * adding or removing ingredients, and toggling per-lot flags. Outcomes are published through the
 * events declared here. Lot edits name the main order and a parent order id separately.
 */
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public interface IProductionOrderCompositionController
    {
        /// <summary>
        /// This is read-only through this interface.
        /// </summary>
        bool InProject { get; }
        event EventHandler<MaterialConstraintValueChangedEventArgs> LotConstraintValueEdited;
        event EventHandler<ProductionOrderSelectedMaterialChangedEventArgs> SelectedMaterialChanged;
        event EventHandler<MaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;
        event EventHandler<ProductionOrderAddedIngredientsChangedEventArgs> IngredientAdded;
        event EventHandler<ProductionOrderAddedIngredientsChangedEventArgs> IngredientRemoved;
        event EventHandler<ProductionOrderGridChangedEventArgs> CompositionGridSet;
        event EventHandler<IncludedProductionOrderEditedEventArgs> IncludedProductionOrderEdited;
        /// <summary>
        /// A synchronous check for one order id and one EntityPermission, unlike the async edit
        /// methods.
        /// </summary>
        bool HasDataPermissionOnProductionOrder(
            int productionOrderId,
            EntityPermission permission);

        Task<IncludeProductionOrderEditDialogViewModel> InitializeIncludeProductionOrderEditDialog(
            int productionOrderId);

        /// <summary>
        /// Both per-lot flags are set by lot id on a given order rather than through a row object.
        /// </summary>
        Task SetIgnoreCompletePackaging(
            ProductionOrder productionOrder,
            int lotId,
            bool ignoreCompletePackaging);

        Task SetIgnoreLotAnalysis(
            ProductionOrder productionOrder,
            int lotId,
            bool ignoreLotAnalysis);

        /// <summary>
        /// gridFieldName identifies which grid column was edited.
        /// </summary>
        Task OnLotConstraintValueEdited(
            ProductionOrder mainProductionOrder,
            int parentProductionOrderId,
            ProductionOrderLotCompositionRow row,
            string gridFieldName);

        /// <summary>
        /// insertionSequence is the target position, and movedLotIds can hold several lots moved
        /// under the same parent order.
        /// </summary>
        Task MoveLotsInComposition(
            ProductionOrder parentProductionOrder,
            int insertionSequence,
            List<int> movedLotIds);

        void OnMaterialSelected(ProductionOrderMaterialCompositionRow selectedMaterial);

        Task OnMaterialConstraintValueEdited(
            ProductionOrder mainProductionOrder,
            ProductionOrderMaterialCompositionRow row,
            string gridFieldName);

        /// <summary>
        /// Unlike the manager's AddIngredients, these take the main order instead of a default
        /// constraint type name.
        /// </summary>
        Task AddIngredients(List<int> ingredientIds, ProductionOrder mainProductionOrder);
        Task RemoveIngredients(List<int> ingredientIds, ProductionOrder mainProductionOrder);
        void OnCompositionGridSet(EFocusedScreenSection lastFocusedSection);
        /// <summary>
        /// Receives the whole material row collection rather than a single row.
        /// </summary>
        void OnIncludedProductionOrderEdited(
            ProductionOrderMaterialCompositionRowCollection materialCompositionRows);
    }
}
