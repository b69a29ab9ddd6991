/*
 * Turns user actions in the consolidated composition grid into shared-function calls and events.
 * Selecting a row raises SelectedMaterialChanged. Editing a constraint cell maps the grid column
 * to a field and, for minimum or maximum columns, first syncs related values through one shared
 * function. It then sends the new value through another and raises MaterialConstraintValueEdited
 * only when that call succeeds. Both calls go through the state helper together with the
 * production order.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Procision.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    // Controller for the composition materials

    public class ProductionOrderConsolidatedCompositionController : IProductionOrderConsolidatedCompositionController
    {
        private readonly IProductionOrderStateHelper _stateHelper;
        private readonly ProductionOrderEditViewModel _shellViewModel;

        public ProductionOrderConsolidatedCompositionController(IProductionOrderStateHelper stateHelper, ProductionOrderEditViewModel shellViewModel)
        {
            _stateHelper = stateHelper;
            _shellViewModel = shellViewModel;
            // InProject is get-only, so it can only be set here and stays false for the
            // controller's life.
            this.InProject = false; // changing too later moment causes binding to produce dirty state
        }


        // Enabling and disabling

        public bool InProject //Moet false zijn als ik binding gebruik en calculateduring constructie
        {
            get;
        }

        /// <summary>
        /// Sends the row as a dto with the edited field name, then copies the returned dto back
        /// into the row. On failure the row is left as it was and nothing is thrown here.
        /// </summary>
        private async Task SyncVisualMinMaxBatchQuantityValues(ProductionOrder productionOrder, IHasVisualMinMaxBatchQuantity row, string fieldName)
        {
            var functionArg = new ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg(
                row.ToDto(),
                fieldName,
                parentNodeId: 0,
                revertEvaporation: false);

            var response = await _stateHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.ProductionOrderSyncVisualMinMaxBatchQuantityValues,
                productionOrder,
                functionArg);
            if (response.Success)
            {
                // The result arrives as json and is parsed into the dto that the row reads its
                // values from.
                var dto = response.Result.Json.FromJson<VisualMinMaxBatchQuantityDto>();
                row.FromDto(dto);
            }
        }

        #region Represents

        /// <summary>
        /// Raised synchronously on each selection call, even when the same material is selected
        /// again.
        /// </summary>
        public event EventHandler<ProductionOrderSelectedConsolidatedMaterialChangedEventArgs> SelectedMaterialChanged;

        // Execute

        public void OnMaterialSelected(ProductionOrderConsolidatedMaterialCompositionRow selectedRow)
        {
            // A cleared selection is reported as NorrorelTypedId.None rather than null, so
            // listeners always receive a typed id.
            NorrorelTypedId newSelectedMaterialTypedId = selectedRow == null ? NorrorelTypedId.None : selectedRow.MaterialTypedId;
            SelectedMaterialChanged?.Invoke(this, new ProductionOrderSelectedConsolidatedMaterialChangedEventArgs(newSelectedMaterialTypedId));
        }


        public event EventHandler<ConsolidatedMaterialConstraintValueChangedEventArgs> MaterialConstraintValueEdited;

        /// <summary>
        /// The column picks the field: the three minimum columns map to VisualMinimum, the three
        /// maximum columns to VisualMaximum, and the limit columns to themselves. Any other column
        /// throws NotImplementedException before any call is made.
        /// </summary>
        public async Task OnMaterialConstraintValueEdited(ProductionOrder productionOrder, ProductionOrderConsolidatedMaterialCompositionRow row, string gridFieldName)
        {
            string fieldName;
            object newValue;

            switch (gridFieldName)
            {
                case "VisualMinimum":
                case "VisualMinimumQuantity":
                case "VisualMinimumBatch":
                    // Visual N/B/G value update

                    await SyncVisualMinMaxBatchQuantityValues(productionOrder, row, gridFieldName);

                    fieldName = "VisualMinimum";
                    newValue = row.VisualMinimum;
                    break;

                case "VisualMaximum":
                case "VisualMaximumQuantity":
                case "VisualMaximumBatch":
                    // Visual N/B/G value update

                    await SyncVisualMinMaxBatchQuantityValues(productionOrder, row, gridFieldName);

                    fieldName = "VisualMaximum";
                    newValue = row.VisualMaximum;
                    break;

                case "VisualLowerLimit":
                    // Visual value update

                    fieldName = "VisualLowerLimit";
                    newValue = row.VisualLowerLimit;
                    break;

                case "VisualUpperLimit":
                    // Visual value update

                    fieldName = "VisualUpperLimit";
                    newValue = row.VisualUpperLimit;
                    break;

                default:
                    throw new NotImplementedException($"gridFieldName {gridFieldName}");
            }

            // The material id and constraint type name identify the constraint being set. The
            // event below reuses this arg's values, so listeners get exactly what was sent.
            var setMaterialConstraintValueArg = new ProductionOrderSetConsolidatedMaterialValueArg(
                row.MaterialTypedId,
                row.ConstraintTypeName,
                fieldName,
                newValue);

            var response = await _stateHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.ProductionOrderSetConsolidatedMaterialValue,
                productionOrder,
                setMaterialConstraintValueArg);
            // On failure no event is raised, and the row is not reverted here.
            if (response.Success)
            {
                MaterialConstraintValueEdited?.Invoke(this, new ConsolidatedMaterialConstraintValueChangedEventArgs(
                    setMaterialConstraintValueArg.MaterialTypedId, setMaterialConstraintValueArg.FieldName, setMaterialConstraintValueArg.NewValue));

            }
        }
        #endregion
    }
}
