/*
 * Hosts the consolidated composition material grid for a production order and keeps the selected
 * material as bindable state. The constructor checks its dependencies and builds a controller from
 * the state helper and shell. InitializeConsolidatedComposition creates the materials grid view
 * model on its first call, places it in an all-active conductor set as ActiveItem, and loads it
 * with the order and rows on every call. OnSelectedMaterialChanged stores the chosen material id
 * so bindings can see it.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Procision.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    // Controller for the composition materials

    public sealed class ProductionOrderConsolidatedCompositionControlViewModel :
        ViewModelBase,
        IProductionOrderConsolidatedCompositionControl
    {
        /// <summary>
        /// Supplies the template id that is combined with the setting keys for the grid and the
        /// material view.
        /// </summary>
        private readonly ProductionOrderTemplate _template;
        private bool _initialized;
        private NorrorelTypedId _selectedMaterialTypedId;
        private ProductionOrderConsolidatedCompositionMaterialsControlViewModel _consolidatedCompositionMaterialsControl;

        public ProductionOrderConsolidatedCompositionControlViewModel(
            IProductionOrderStateHelper stateHelper,
            ITabManager tabManager, ProductionOrderEditViewModel shellViewModel, bool isSingleLevel, bool isViewMode)
        {
            // A missing template or a null argument fails at construction, so later methods use
            // these without checks.
            _template = stateHelper.Template ?? throw new ArgumentNullException("Template");
            TabManager = tabManager ?? throw new ArgumentNullException("tabManager");
            Shell = shellViewModel ?? throw new ArgumentNullException("shellViewModel");

            IsSingleLevel = isSingleLevel;
            IsViewMode = isViewMode;

            // Created once per instance, and the materials grid view model built later receives
            // this same controller.
            ProductionOrderConsolidatedCompositionController = new ProductionOrderConsolidatedCompositionController(stateHelper, shellViewModel);
        }

        public bool IsSingleLevel { get; }

        public bool IsViewMode { get; }

        public IProductionOrderConsolidatedCompositionController ProductionOrderConsolidatedCompositionController { get; }

        // Methods

        public Task InitializeConsolidatedComposition(ProductionOrder productionOrder, ProductionOrderConsolidatedMaterialCompositionRowCollection compositionMaterialRows)
        {
            using (var stopWatch = new Norrorel.Framework.Helpers.StopWatchTimer("ProductionOrderCompositionControlViewModel InitializeConsolidatedComposition Finished", Norrorel.Framework.Tracking.NorrorelTrackCategory.Startup))
            {
                stopWatch.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeConsolidatedComposition Starting");

                // The grid view model and conductor are built only on the first call. Later calls
                // reuse them and only reload the data below.
                if (!Initialized)
                {
                    // Each key is built from a setting key and the template id, and the grid and
                    // material-view keys are passed separately.
                    ConsolidatedCompositionMaterialsControl = new ProductionOrderConsolidatedCompositionMaterialsControlViewModel(
                        ProductionOrderConsolidatedCompositionController,
                        ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_ConsolidatedComposition_Materials_Grid, _template.Id),
                        ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsProductionOrder_ConsolidatedCompositionMaterialView, _template.Id),
                        IsViewMode);

                    // Create ActiveItems

                    var allActive = new Conductor<IScreen>.Collection.AllActive();
                    // An AllActive conductor keeps every item in it active together rather than
                    // one at a time.
                    allActive.Items.Add(ConsolidatedCompositionMaterialsControl);

                    ActiveItem = allActive;
                }

                stopWatch.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeConsolidatedComposition ActiveItems created");

                // Runs on every call, including repeat calls, so the grid is reloaded with the
                // given order and rows each time.
                ConsolidatedCompositionMaterialsControl.InitializeMaterialsConsolidatedComposition(productionOrder, compositionMaterialRows);

                stopWatch.IntermediateResult("ProductionOrderCompositionControlViewModel InitializeConsolidatedComposition Materials initialized");

                // Set only after the materials are loaded, so observers see true once data is in
                // place. Because the setter skips equal values, only the first call raises a
                // change.
                Initialized = true;
            }
            // All work here is synchronous, and the completed task only satisfies the
            // Task-returning signature.
            return Task.CompletedTask;
        }

        public bool Initialized
        {
            get
            {
                return _initialized;
            }
            private set
            {
                // Equal values return early, so no event is raised for them.
                if (_initialized == value)
                {
                    return;
                }
                _initialized = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Initialized)));
            }
        }

        // Properties

        public IProductionOrderShellViewModel Shell { get; }

        public NorrorelTypedId SelectedMaterialTypedId
        {
            get
            {
                return _selectedMaterialTypedId;
            }

            private set
            {
                // Compares with the typed id's == operator, so reselecting the same material
                // raises no change.
                if (_selectedMaterialTypedId == value)
                {
                    return;
                }
                _selectedMaterialTypedId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedMaterialTypedId)));
            }
        }

        /// <summary>
        /// Only stores the id and notifies bindings; it loads nothing.
        /// </summary>
        public Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId)
        {
            SelectedMaterialTypedId = materialTypedId;
            return Task.CompletedTask;
        }

        public ProductionOrderConsolidatedCompositionMaterialsControlViewModel ConsolidatedCompositionMaterialsControl
        {
            get
            {
                return _consolidatedCompositionMaterialsControl;
            }

            private set
            {
                // Assigning the same instance again raises no notification.
                if (Equals(_consolidatedCompositionMaterialsControl, value))
                {
                    return;
                }
                _consolidatedCompositionMaterialsControl = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConsolidatedCompositionMaterialsControl)));
            }
        }
    }
}
