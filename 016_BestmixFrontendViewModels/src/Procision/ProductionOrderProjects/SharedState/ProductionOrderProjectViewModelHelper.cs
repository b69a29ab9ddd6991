/*
 * Gives the production order project edit screen one access point to its shared state: most
 * members forward reads, writes and lifecycle calls to the shared state object, and function calls
 * to the shell view model. The constructor builds a report configuration from the shared state and
 * the shell's current entity and hands it to the item report wizard helper; OnAfterEntityOpened
 * later points that configuration at the entity then open. Shared functions run through the shell
 * with the shared state attached as pass-through object. AskReasonForChange uses the application
 * settings and the recorded changes to decide whether to request an audit-trail reason.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState
{
    public class ProductionOrderProjectViewModelHelper
    {
        private readonly ProductionOrderProjectEditViewModel _shellViewModel;
        private readonly ProductionOrderProjectSharedState _sharedState;
        private readonly SharedProcisionItemReportsConfiguration _sharedConfiguration;
        public ProductionOrderProjectViewModelHelper(ProductionOrderProjectEditViewModel shellViewModel, ProductionOrderProjectSharedState sharedState) 
        {
            _shellViewModel = shellViewModel;
            _sharedState = sharedState;
            // The configuration takes the entity held at construction time, so after the shell
            // opens another entity OnAfterEntityOpened must run, or item reports keep using the
            // old project.
            _sharedConfiguration = new SharedProcisionItemReportsConfiguration(_sharedState, _shellViewModel.Entity);
            this.ItemReportWizardHelper = new ReportWizardHelper<ProductionOrder, Domain.ListObjects.Procision.ListProductionOrder>(_shellViewModel, _sharedConfiguration, true, _shellViewModel);
        }

        public Bestmix.Domain.DomainObjects.ProductionOrderProjectTemplate ProjectTemplate
        {
            get => _sharedState.ProjectTemplate;
            set => _sharedState.ProjectTemplate = value;
        }

        public ProductionOrderProjectChangeManagement ChangeManagement { get => _sharedState.ChangeManagement; }

        public BestmixFormulaOptimizationStatus ProjectOptimizationStatus
        {
            get => _sharedState.ProjectOptimizationStatus;
            set => _sharedState.ProjectOptimizationStatus = value;
        }


        public IEnumerable<Domain.ListObjects.ListNutrient> ListNutrients => _sharedState.ListNutrientsById.Values;
        public IEnumerable<Domain.ListObjects.ListNutrientSelectionTable> NutrientSelectionTables => _sharedState.ListNutrientSelectionTablesById.Values;
        public ReportWizardHelper<ProductionOrder, Domain.ListObjects.Procision.ListProductionOrder> ItemReportWizardHelper { get; }

        public AuditTrailReasonForChange ReasonForChange => _sharedState.ReasonForChange;

        /// <summary>
        /// Passes the shell's current entity, so the shared state is updated against the project
        /// being edited.
        /// </summary>
        public void OnAfterProductionOrdersAdded() => _sharedState.OnAfterProductionOrdersAdded(_shellViewModel.Entity);

        public void OnAfterEntityOpened()
        {
            _sharedConfiguration.Project = _shellViewModel.Entity;
        }

        /// <summary>
        /// A refresh clears the shared state; callers await the returned task before reading cached
        /// values again.
        /// </summary>
        public Task OnAfterEntityRefresh() => _sharedState.Reset();

        public void EnsureVisualValueRecalculation() => _sharedState.EnsureVisualValueRecalculation();


        public void ResetMaterials()
        {
            _sharedState.MaterialsCache.ResetMaterials();
        }

        /// <summary>
        /// Looks up the production order by id in the shared cache and returns whatever its
        /// initialization phase reports when the given step is marked dirty.
        /// </summary>
        public bool MakeDirty(int productionOrderId, ProductionOrderInitializationPhase step) => _sharedState.ProductionOrdersById.GetValueForKey(productionOrderId).InitializationPhase.MakeDirty(step);

        public Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction, FunctionArgument? arg = null)
        {
            return ExecuteFunctionPassingSharedState(sharedFunction, null, arg);
        }
        /// <summary>
        /// A null argument gets a fresh FunctionArgument and a null entity falls back to the
        /// shell's entity; a caller-supplied argument has its PassThroughObject overwritten with
        /// the shared state.
        /// </summary>
        public async Task<FunctionResponse> ExecuteFunctionPassingSharedState(NorrorelSharedFunction sharedFunction, IDomainObject? entity, FunctionArgument? arg = null)
        {
            if (arg == null)
            {
                arg = new FunctionArgument();
            }
            if (entity == null)
            {
                entity = _shellViewModel.Entity;
            }
            arg.PassThroughObject = _sharedState;
            return await _shellViewModel.ExecuteSharedFunction(sharedFunction, entity, arg);
        }

        public Domain.DomainObjects.ExternalConstraint GetExternalConstraint(int id) {

            var ec = _sharedState.ExternalConstraintsById.GetValueForKey(id);
            // A null lookup result becomes a KeyNotFoundException, so callers never receive null
            // from this method.
            if (ec == null)
            {
                throw new KeyNotFoundException($"External constraint with id {id}");
            }
            return ec; 
        }

        public Domain.DomainObjects.NutrientSelectionTable GetNutrientSelectionTable(int id)
        {
            // Unlike GetExternalConstraint, no null check is made; a missing id is handled only by
            // the collection's own indexer.
            return _sharedState.NutrientSelectionTablesById[id];
        }

        public HashSet<int> ProductionOrderIdsWithIgnoredCombinationConstraints => _sharedState.ProductionOrderIdsWithIgnoredCombinationConstraints;

        public ConcurrentDictionary<int, ProductionOrder> ProductionOrdersById => _sharedState.ProductionOrdersById;

        public NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // Appends the current template id to the key name, e.g. name "Layout" with template id
            // 7 gives "Layout_7" under the ProductionOrderProject category, so each template keeps
            // its own settings; ProjectTemplate must be set.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrderProject, $"{userSettingKey.Name}_{_sharedState.ProjectTemplate.Id}");
        }


        public async Task<bool> ShowExportWizard(int[] productionOrderIds)
        {
            // Data needed for optimization is ensured before the export helper reads the shared
            // state; the returned response is not inspected.
            await ExecuteFunctionPassingSharedState(Domain.SharedFunctions.SharedFunction.ProductionOrderProjectEnsureDataForOptimize);

            var helper = new ImportExportProductionOrdersHelper(_shellViewModel, _sharedState);
            return  await helper.ShowExportWizard(productionOrderIds);
        }

        public Task ShowProjectItemReportWizard()
        {
            // The shell view model fills both constructor arguments.
            var helper = new ListReportsWizardHelper(_shellViewModel, _shellViewModel);
            return helper.ShowPOProjectItemReportWizard(_sharedState);
        }


        public Dictionary<int, bool?> OnlyExtraMaterialsChangedByProductionOrderId => _sharedState.OnlyExtraMaterialsChangedByProductionOrderId;

        public bool AskReasonForChange(ApplicationSettings applicationSettings)
        {
            // No reason is asked unless the audit trail and its ask-reason option are both
            // enabled.
            if (!applicationSettings.ProductionOrderAuditTrailActive || !applicationSettings.ProductionOrderAuditTrailAskReasonForChange)
            {
                return false;
            }
            // Counts only when material constraints are audited and at least one production order
            // has composition or material constraint changes.
            var materialConstraintsChanged = applicationSettings.ProductionOrderAuditTrailMaterialConstraints && ChangeManagement.ChangesByProductionOrderId
                .Any(x => x.Value.IsDirty(ProductionOrderChanges.Composition) || x.Value.IsDirty(ProductionOrderChanges.Composition) || x.Value.IsDirty(ProductionOrderChanges.MaterialConstraints));
            var nutrientConstraintsChanged = applicationSettings.ProductionOrderAuditTrailNutrientConstraints && ChangeManagement.ChangesByProductionOrderId
                .Any(x => x.Value.IsDirty(ProductionOrderChanges.NutrientConstraints));

            if (applicationSettings.ProductionOrderAuditTrailExcludeExtraMaterials)
            {
                // When extra materials are excluded and every entry is true, no reason is asked;
                // an empty dictionary also passes All, while {1: true, 2: null} does not and falls
                // through.
                if (OnlyExtraMaterialsChangedByProductionOrderId.All(x => x.Value == true))
                {
                    return false;
                }
            }


            // Either audited kind of change is enough to require a reason.
            return materialConstraintsChanged || nutrientConstraintsChanged;
        }

    }
}
