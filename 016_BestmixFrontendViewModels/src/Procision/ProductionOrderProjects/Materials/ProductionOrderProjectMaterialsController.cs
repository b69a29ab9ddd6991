/*
 * Forwards material and lot constraint edits and row-building requests from a materials view model
 * to shared functions, handing JSON results back as typed row collections. Both edit handlers run
 * the same shared function on the view model's entity, and only raise their own event when it
 * succeeds. Row building runs the optimize-data step first whenever the caller passes synced as
 * false, then runs a row-building function with the shared state and deserializes its JSON. If
 * that optimize-data step returns any results, they are turned into message rows and shown in a
 * dialog before row building goes on.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials
{
    public class ProductionOrderProjectMaterialsController : IProductionOrderProjectMaterialsController
    {
        private readonly ProductionOrderProjectMaterialsViewModel _materialsViewModel;
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        /// <summary>
        /// Null means the project has no reference external constraint, so
        /// HasReferenceExternalConstraint is false and GetExternalConstraint returns null without
        /// calling the helper.
        /// </summary>
        private readonly int? _referenceExternalConstraintId;

        public ProductionOrderProjectMaterialsController(ProductionOrderProjectMaterialsViewModel materialsViewModel,
            ProductionOrderProjectViewModelHelper viewModelHelper,
            int? referenceExternalConstraintId)
        {
            _materialsViewModel = materialsViewModel;
            _viewModelHelper = viewModelHelper;
            _referenceExternalConstraintId = referenceExternalConstraintId;
        }

        public event EventHandler<GlobalMaterialConstraintValueChangedEventArgs> GlobalMaterialConstraintValueEdited;

        /// <summary>
        /// Runs the same shared function as OnGlobalLotConstraintValueEdited; the two handlers
        /// differ only in which event they raise afterwards.
        /// </summary>
        public async Task OnGlobalMaterialConstraintValueEdited(ProductionOrderProjectSetGlobalMaterialConstraintValueArg setGlobalMaterialConstraintValueArg)
        {
            var result = await _materialsViewModel.ExecuteSharedFunction<ProductionOrderProject>(SharedFunction.ProductionOrderProjectSetGlobalMaterialConstraint, _materialsViewModel.Entity, setGlobalMaterialConstraintValueArg);

            // On failure no event is raised, so listeners never see a value the shared function
            // rejected.
            if (result.Success)
            {
                // Listeners get the material id, field name and new value from the argument; the
                // second and third constructor arguments are fixed at false and 0 here.
                GlobalMaterialConstraintValueEdited?.Invoke(this, new GlobalMaterialConstraintValueChangedEventArgs(setGlobalMaterialConstraintValueArg.MaterialTypedId, false, 0, setGlobalMaterialConstraintValueArg.FieldName, setGlobalMaterialConstraintValueArg.NewValue));
            }
        }

        public bool HasReferenceExternalConstraint
        {
            get
            {
                return _referenceExternalConstraintId.HasValue;
            }
        }

        public ExternalConstraint GetExternalConstraint()
        {
            if (!_referenceExternalConstraintId.HasValue)
            {
                return null;
            }

            // The id is only looked up through the helper once it is known to have a value, so
            // Value cannot throw here.
            return _viewModelHelper.GetExternalConstraint(_referenceExternalConstraintId.Value);
        }

        /// <summary>
        /// With synced false, EnsureDataForOptimize runs and may show a dialog before any rows are
        /// built; with synced true that step is skipped entirely.
        /// </summary>
        public async Task<ProductionOrderProjectMaterialConsumptionMaterialRowCollection> BuildMaterialRows(bool synced)
        {
            if (!synced)
            {
                await EnsureDataForOptimize();
            }

            // The synced flag is also passed on inside the argument, so the shared function gets
            // the same flag the caller gave.
            var arg = new ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg(synced);
            var jsonResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildMaterialConsumptionMaterialRows, arg);

            return jsonResult.Result.Json.FromJson<ProductionOrderProjectMaterialConsumptionMaterialRowCollection>();
        }

        public event EventHandler<GlobalMaterialConstraintValueChangedEventArgs> GlobalLotConstraintValueEdited;

        /// <summary>
        /// Mirrors OnGlobalMaterialConstraintValueEdited, including the shared function used, but
        /// raises GlobalLotConstraintValueEdited on success.
        /// </summary>
        public async Task OnGlobalLotConstraintValueEdited(ProductionOrderProjectSetGlobalMaterialConstraintValueArg setGlobalLotConstraintValueArg)
        {
            var result = await _materialsViewModel.ExecuteSharedFunction<ProductionOrderProject>(SharedFunction.ProductionOrderProjectSetGlobalMaterialConstraint, _materialsViewModel.Entity, setGlobalLotConstraintValueArg);

            if (result.Success)
            {
                GlobalLotConstraintValueEdited?.Invoke(this, new GlobalMaterialConstraintValueChangedEventArgs(setGlobalLotConstraintValueArg.MaterialTypedId, false, 0, setGlobalLotConstraintValueArg.FieldName, setGlobalLotConstraintValueArg.NewValue));
            }
        }

        /// <summary>
        /// Same flow as BuildMaterialRows, but it calls the lot-row shared function and
        /// deserializes a lot row collection.
        /// </summary>
        public async Task<ProductionOrderProjectMaterialConsumptionLotRowCollection> BuildLotRows(bool synced)
        {
            if (!synced)
            {
                await EnsureDataForOptimize();
            }

            var arg = new ProductionOrderProjectBuildMaterialConsumptionLotRowsArg(synced);
            var jsonResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildMaterialConsumptionLotRows, arg);

            return jsonResult.Result.Json.FromJson<ProductionOrderProjectMaterialConsumptionLotRowCollection>();
        }

        private async Task EnsureDataForOptimize()
        {
            // The timer is disposed when the using block ends, so the tracked loading time covers
            // the shared function call and any dialog shown by
            // ReportUnsupportedConstraintsFromProducts.
            using (new StopWatchTimer($"{nameof(ProductionOrderProjectMaterialsControlViewModel)}.{nameof(ProductionOrderProject)}EnsureDataForOptimize", NorrorelTrackCategory.LoadingTime))
            {
                var jsonResult = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectEnsureDataForOptimize);

                var applyConstraintsFromProductResults = jsonResult.Result.Json.FromJson<List<ProductionOrderApplyConstraintsFromProductResult>>();
                // An empty list skips the second shared function call and the dialog; for example,
                // one returned result leads to one message-rows call and one dialog.
                if (applyConstraintsFromProductResults.Count > 0)
                {
                    await ReportUnsupportedConstraintsFromProducts(applyConstraintsFromProductResults);
                }
            }
        }

        private async Task ReportUnsupportedConstraintsFromProducts(List<ProductionOrderApplyConstraintsFromProductResult> applyConstraintsFromProductResults)
        {
            // The results are sent back through another shared function that builds the message
            // rows, so no rows are built in this class.
            var unSupportedConstraintsResults = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderProjectBuildUnsupportedConstraintsMessageRows, new ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg(applyConstraintsFromProductResults));
            // The dialog is given the message rows, a title token, a user-setting key for its grid
            // and an image.
            var formulaMessagesViewModel = new ProductionOrderFormulaMessagesDialogViewModel(
                unSupportedConstraintsResults.Result.Json.FromJson<ProductionOrderFormulaMessageRowCollection>(),
                BestmixToken.LoadResults_Messages,
                NorrorelEnums.UserSettingKey.Multiblend_OptimizeResult_GridControl,
                NorrorelEnums.BestmixImage.Procision);

            // The materials view model is passed as owner, and row building resumes only after the
            // awaited ShowDialog task completes.
            await _materialsViewModel.DialogProvider.ShowDialog(formulaMessagesViewModel, _materialsViewModel);
        }
    }
}
