/*
 * Runs the composition tab of a production order editor: it hosts three child view models in an
 * all-active conductor, builds lot, material and analysis rows through the production order
 * manager, and hands those rows to the child controls. Refreshing is lazy: a stale flag, set at
 * construction and by external triggers while the tab is inactive, is checked on activation, and
 * calls that arrive while the tab is initialized and active refresh at once. Layout state comes
 * from user settings: the stored toggle picks the current view, and the layout setting for that
 * view is loaded under a key tied to the current template.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Procision.Rows;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    /// <summary>
    /// Implements ICanHaveMultipleViews so the view layer can choose a layout through CurrentView
    /// and the Views dictionary taken from the base class.
    /// </summary>
    public sealed class ProductionOrderCompositionViewModel : EditViewModelPartBase<ProductionOrder>, Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews
    {
        #region Fields

        /// <summary>
        /// Shared production order state: supplies Product, MainProductionOrder and Template, and
        /// receives the last focused tab section on activation.
        /// </summary>
        private readonly ProductionOrderStateHelper _viewModelStateHelper;
        /// <summary>
        /// Builds composition and analysis rows, calculates prices and fills missing lot prices;
        /// every refresh path in this class goes through it.
        /// </summary>
        private readonly IProductionOrderManager _businessManager;
        /// <summary>
        /// Told to invalidate its nutrient control after each full rebuild of the rows.
        /// </summary>
        private readonly IProductionOrderNutrientControlManager _nutrientControlManager;

        /// <summary>
        /// The concrete child instances are kept here so OnInitialized can add them to the
        /// conductor; the public properties below are set to these same instances.
        /// </summary>
        private readonly ProductionOrderExtraInformationViewModel _extraInformationViewModel;
        private readonly ProductionOrderAnalysisControlViewModel _productionOrderAnalysisControl;
        private readonly ProductionOrderCompositionControlViewModel _productionOrderCompositionControl;

        /// <summary>
        /// Stale marker, true from construction so the first activation builds the rows. It is
        /// cleared only as the last step of RefreshCompositionTab, so if any step throws it stays
        /// true and the next activation tries again.
        /// </summary>
        private bool _refreshCompositionTab;

        #endregion

        #region Properties

        /// <summary>
        /// Separate backing field for the bindable property; the constructor points it at the same
        /// instance as _extraInformationViewModel.
        /// </summary>
        private ProductionOrderExtraInformationViewModel _extraInformationViewModel2;

        public ProductionOrderExtraInformationViewModel ExtraInformationViewModel
        {
            get { return _extraInformationViewModel2; }
            private set
            {
                if (object.Equals(_extraInformationViewModel2, value))
                {
                    return;
                }
                _extraInformationViewModel2 = value;
                OnPropertyChanged(nameof(ExtraInformationViewModel));
            }
        }
        /// <summary>
        /// Parent node for which multilevel lot rows were last rebuilt. It is reset to 0 on entity
        /// open, so a first selection with parent node 0 does not rebuild, while one with node 5
        /// does.
        /// </summary>
        private int _previousParentNodeId;

        public int PreviousParentNodeId
        {
            get { return _previousParentNodeId; }
            private set
            {
                if (_previousParentNodeId == value)
                {
                    return;
                }
                _previousParentNodeId = value;
                OnPropertyChanged(nameof(PreviousParentNodeId));
            }
        }

        private IProductionOrderCompositionControl _productionOrderCompositionControl2;

        public IProductionOrderCompositionControl ProductionOrderCompositionControl
        {
            get { return _productionOrderCompositionControl2; }
            private set
            {
                if (object.Equals(_productionOrderCompositionControl2, value))
                {
                    return;
                }
                _productionOrderCompositionControl2 = value;
                OnPropertyChanged(nameof(ProductionOrderCompositionControl));
            }
        }

        /// <summary>
        /// Replaced wholesale rather than edited in place; because the setter compares references,
        /// only a new collection instance raises PropertyChanged.
        /// </summary>
        private ProductionOrderLotCompositionRowCollection _compositionLotRows;

        public ProductionOrderLotCompositionRowCollection CompositionLotRows
        {
            get { return _compositionLotRows; }
            private set
            {
                if (object.Equals(_compositionLotRows, value))
                {
                    return;
                }
                _compositionLotRows = value;
                OnPropertyChanged(nameof(CompositionLotRows));
            }
        }

        private ProductionOrderMaterialCompositionRowCollection _compositionMaterialRows;

        public ProductionOrderMaterialCompositionRowCollection CompositionMaterialRows
        {
            get { return _compositionMaterialRows; }
            private set
            {
                if (object.Equals(_compositionMaterialRows, value))
                {
                    return;
                }
                _compositionMaterialRows = value;
                OnPropertyChanged(nameof(CompositionMaterialRows));
            }
        }


        private IProductionOrderAnalysisControl _productionOrderAnalysisControl2;

        public IProductionOrderAnalysisControl ProductionOrderAnalysisControl
        {
            get { return _productionOrderAnalysisControl2; }
            private set
            {
                if (object.Equals(_productionOrderAnalysisControl2, value))
                {
                    return;
                }
                _productionOrderAnalysisControl2 = value;
                OnPropertyChanged(nameof(ProductionOrderAnalysisControl));
            }
        }

        private ProductionOrderAnalysisRowCollection _analysisRows;

        public ProductionOrderAnalysisRowCollection AnalysisRows
        {
            get { return _analysisRows; }
            private set
            {
                if (object.Equals(_analysisRows, value))
                {
                    return;
                }
                _analysisRows = value;
                OnPropertyChanged(nameof(AnalysisRows));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only the first three dependencies are null-checked; the child view models are stored as
        /// given.
        /// </summary>
        public ProductionOrderCompositionViewModel(
        ProductionOrderStateHelper viewModelStateHelper,
        IProductionOrderManager productionOrderManager,
        IProductionOrderNutrientControlManager nutrientControlManager,
        ProductionOrderExtraInformationViewModel productionOrderExtraInformationViewModel,
        ProductionOrderAnalysisControlViewModel productionOrderAnalysisControlViewModel,
        ProductionOrderCompositionControlViewModel productionOrderCompositionControlViewModel)

        {
            _viewModelStateHelper = viewModelStateHelper ?? throw new ArgumentNullException(nameof(viewModelStateHelper));
            _businessManager = productionOrderManager ?? throw new ArgumentNullException(nameof(productionOrderManager));
            _nutrientControlManager = nutrientControlManager ?? throw new ArgumentNullException(nameof(nutrientControlManager));

            _extraInformationViewModel = productionOrderExtraInformationViewModel;
            _productionOrderAnalysisControl = productionOrderAnalysisControlViewModel;
            _productionOrderCompositionControl = productionOrderCompositionControlViewModel;

            // Assigned through the properties so PropertyChanged fires for each binding.
            ExtraInformationViewModel = _extraInformationViewModel;
            ProductionOrderAnalysisControl = _productionOrderAnalysisControl;
            ProductionOrderCompositionControl = _productionOrderCompositionControl;
            _refreshCompositionTab = true;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// The current view and its layout setting are resolved before the conductor is built. The
        /// all-active conductor activates all three children together, so they share this tab's
        /// lifetime.
        /// </summary>
        public override Task OnInitialized()
        {
            SetCurrentView();

            base.ActiveItem = new Conductor<IScreen>.Collection.AllActive
            {
                Items =
    {
        _extraInformationViewModel,
        _productionOrderAnalysisControl,
        _productionOrderCompositionControl
    }
            };

            return Task.CompletedTask;
        }

        /// <summary>
        /// Base activation runs first, and the rows are rebuilt only if the tab is stale.
        /// Composition is recorded as the last focused section on every activation, whether or not
        /// a refresh ran.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_refreshCompositionTab)
            {
                await RefreshCompositionTab();
            }

            _viewModelStateHelper.LastFocusedTabSection = EFocusedTabSection.Composition;
        }

        /// <summary>
        /// Resetting PreviousParentNodeId makes the first multilevel material selection on a newly
        /// opened order rebuild its lot rows.
        /// </summary>
        protected override async Task OnAfterEntityOpen()
        {
            await base.OnAfterEntityOpen();

            PreviousParentNodeId = 0;
        }

        /// <summary>
        /// The order matters: RebuildCompositionRows must finish before the two controls are
        /// initialized, because both read the row properties it assigns. The timer is disposed when
        /// the block ends, including when a step throws.
        /// </summary>
        private async Task RefreshCompositionTab()
        {
            using (var sw = new Norrorel.Framework.Helpers.StopWatchTimer(nameof(ProductionOrderCompositionViewModel) + " " + nameof(RefreshCompositionTab) + " Finished", Norrorel.Framework.Tracking.NorrorelTrackCategory.Ui))
            {
                sw.IntermediateResult(nameof(ProductionOrderCompositionViewModel) + " " + nameof(RefreshCompositionTab) + " Starting");
                _extraInformationViewModel.InitializeValues(Entity);
                sw.IntermediateResult(nameof(ProductionOrderCompositionViewModel) + " " + nameof(RefreshCompositionTab) + " Initialized InfoOnTop");

                await RebuildCompositionRows();
                sw.IntermediateResult(nameof(ProductionOrderCompositionViewModel) + " " + nameof(RefreshCompositionTab) + " Built Collections");

                await ProductionOrderCompositionControl.InitializeComposition(Entity, CompositionMaterialRows, CompositionLotRows);
                sw.IntermediateResult(nameof(ProductionOrderCompositionViewModel) + " " + nameof(RefreshCompositionTab) + " Initialized Composition");

                await ProductionOrderAnalysisControl.InitializeAnalysis(Entity, _viewModelStateHelper.Product, AnalysisRows);
                sw.IntermediateResult(nameof(ProductionOrderCompositionViewModel) + " " + nameof(RefreshCompositionTab) + " Initialized Analysis");

                _refreshCompositionTab = false;
            }
        }

        /// <summary>
        /// The composition state is synced first so the rows are built from current data. Prices
        /// are calculated after the rows are built and before missing lot prices are filled in, and
        /// the priced lot rows replace the unpriced ones inside the build result.
        /// </summary>
        public async Task RebuildCompositionRows()
        {
            await _businessManager.EnsureSyncedCompositionState(Entity.Id);

            var compositionRows = await _businessManager.BuildCompositionRows(Entity);
            var analysisRows = await _businessManager.BuildAnalysisRows(Entity);

            await _businessManager.CalculatePrices(Entity);

            var compositionLotRowsWithPrice = await _businessManager.UpdateLotRowsWithMissingPrices(compositionRows.CompositionLotRows);
            compositionRows.CompositionLotRows = compositionLotRowsWithPrice;

            // The properties are assigned one by one, so a null lot or material collection throws
            // after AnalysisRows has already been replaced.
            AnalysisRows = analysisRows ?? throw new ArgumentNullException(nameof(analysisRows));
            CompositionLotRows = compositionRows.CompositionLotRows ?? throw new ArgumentNullException(nameof(compositionRows.CompositionLotRows));
            CompositionMaterialRows = compositionRows.CompositionMaterialRows ?? throw new ArgumentNullException(nameof(compositionRows.CompositionMaterialRows));

            // Runs last so the nutrient control sees the newly assigned lot rows.
            await _nutrientControlManager.InvalidateNutrientControl(Entity, CompositionLotRows, true);
        }

        #endregion

        #region External Calls

        /// <summary>
        /// Only marks the tab stale while it is inactive; on an active tab the call does nothing.
        /// </summary>
        public void RefreshOnNextActivate()
        {
            if (!IsActive)
            {
                _refreshCompositionTab = true;
            }
        }

        /// <summary>
        /// When the tab is active but not yet initialized, neither branch refreshes:
        /// RefreshOnNextActivate skips active tabs, so the request is dropped.
        /// </summary>
        private async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await RefreshCompositionTab();
            }
            else
            {
                RefreshOnNextActivate();
            }
        }

        /// <summary>
        /// Entry point for composition sync notifications; it refreshes now or on the next
        /// activation.
        /// </summary>
        public Task OnSyncComposition()
        {
            return RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// The composition control always gets the selection first. Lot rows are rebuilt only for
        /// multilevel orders, a real material and a parent node different from the previous one.
        /// For example, two materials picked in a row under node 5 rebuild only once. These rows go
        /// straight to the lots control and do not replace CompositionLotRows.
        /// </summary>
        public async Task OnSelectedMaterialChanged(NorrorelTypedId materialTypedId, int parentProductionOrderId, int parentNodeId, int productMasterId)
        {
            await ProductionOrderCompositionControl.OnSelectedMaterialChanged(materialTypedId, parentProductionOrderId, parentNodeId, productMasterId);

            if (Entity.AllowMultilevel && materialTypedId != NorrorelTypedId.None && parentNodeId != PreviousParentNodeId)
            {
                PreviousParentNodeId = parentNodeId;

                var buildResult = await _businessManager.BuildLotRowsForParentProductionOrder(parentProductionOrderId, parentNodeId);
                var compositionLotRowsWithPrice = await _businessManager.UpdateLotRowsWithMissingPrices(buildResult.CompositionLotRows);

                ProductionOrderCompositionControl.CompositionLotsControl.InitializeLotsComposition(_viewModelStateHelper.MainProductionOrder, buildResult.ParentProductionOrder, compositionLotRowsWithPrice);
            }
        }

        /// <summary>
        /// Recalculates prices and refills missing lot prices on the current lot rows, then
        /// reinitializes the composition control. Material and analysis rows are not rebuilt, and
        /// the analysis control is not touched.
        /// </summary>
        public async Task OnPricelistEdited()
        {
            await _businessManager.CalculatePrices(Entity);
            var compositionLotRowsWithPrice = await _businessManager.UpdateLotRowsWithMissingPrices(CompositionLotRows);

            // A null result throws before anything is assigned, so the previous lot rows stay in
            // place.
            CompositionLotRows = compositionLotRowsWithPrice ?? throw new ArgumentNullException("compositionLotRows");

            await ProductionOrderCompositionControl.InitializeComposition(Entity, CompositionMaterialRows, CompositionLotRows);
        }

        #endregion

        #region ICanHaveMultipleViews

        /// <summary>
        /// Holds the name of a HasCompositionToggleView member, compared ordinally, so a
        /// differently cased name counts as a change.
        /// </summary>
        private string _currentView;
        public string CurrentView
        {
            get { return _currentView; }
            set
            {
                if (string.Equals(_currentView, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// Explicit interface member that passes the base class Views dictionary through unchanged.
        /// </summary>
        IDictionary<object, object> Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews.Views => base.Views;

        /// <summary>
        /// One layout setting per view. SetCurrentView loads only the one for the current view, so
        /// the others stay null unless the view layer sets them.
        /// </summary>
        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _layoutControlUserSetting;
        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting LayoutControlUserSettingViewOne
        {
            get { return _layoutControlUserSetting; }
            set
            {
                if (object.Equals(_layoutControlUserSetting, value))
                {
                    return;
                }
                _layoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSettingViewOne));
            }
        }

        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _layoutControlUserSetting2;
        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting LayoutControlUserSettingViewTwo
        {
            get { return _layoutControlUserSetting2; }
            set
            {
                if (object.Equals(_layoutControlUserSetting2, value))
                {
                    return;
                }
                _layoutControlUserSetting2 = value;
                OnPropertyChanged(nameof(LayoutControlUserSettingViewTwo));
            }
        }

        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _layoutControlUserSetting3;
        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting LayoutControlUserSettingViewThree
        {
            get { return _layoutControlUserSetting3; }
            set
            {
                if (object.Equals(_layoutControlUserSetting3, value))
                {
                    return;
                }
                _layoutControlUserSetting3 = value;
                OnPropertyChanged(nameof(LayoutControlUserSettingViewThree));
            }
        }

        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _layoutControlUserSetting4;
        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting LayoutControlUserSettingViewFour
        {
            get { return _layoutControlUserSetting4; }
            set
            {
                if (object.Equals(_layoutControlUserSetting4, value))
                {
                    return;
                }
                _layoutControlUserSetting4 = value;
                OnPropertyChanged(nameof(LayoutControlUserSettingViewFour));
            }
        }

        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _layoutControlUserSetting5;
        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting LayoutControlUserSettingViewFive
        {
            get { return _layoutControlUserSetting5; }
            set
            {
                if (object.Equals(_layoutControlUserSetting5, value))
                {
                    return;
                }
                _layoutControlUserSetting5 = value;
                OnPropertyChanged(nameof(LayoutControlUserSettingViewFive));
            }
        }

        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting _layoutControlUserSetting6;
        public Norrorel.Framework.UserSettings.Controls.IControlUserSetting LayoutControlUserSettingViewSix
        {
            get { return _layoutControlUserSetting6; }
            set
            {
                if (object.Equals(_layoutControlUserSetting6, value))
                {
                    return;
                }
                _layoutControlUserSetting6 = value;
                OnPropertyChanged(nameof(LayoutControlUserSettingViewSix));
            }
        }

        /// <summary>
        /// Makes the key from the setting name, an underscore and the template Id under the
        /// ProductionOrder category, so each template keeps its own layout. For example, template
        /// Id 12 gives "&lt;Name&gt;_12". The setting is created if it does not exist yet.
        /// </summary>
        private Norrorel.Framework.UserSettings.Controls.IControlUserSetting GetControlUserSetting(Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey settingKey)
        {
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey key = Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder, $"{settingKey.Name}_{_viewModelStateHelper.Template.Id}");
            Norrorel.Framework.UserSettings.Controls.IControlUserSetting result = base.UserSettingsService.Controls.GetOrCreateUserSetting(key);

            return result;
        }

        /// <summary>
        /// Reads the stored toggle value as a JSON nullable int, and a null result falls back to
        /// ViewTwo. The enum name becomes CurrentView.
        /// </summary>
        private void SetCurrentView()
        {
            var key = UserSettingKey.UserSettingsProductionOrder_CompositionToggleView;
            var value = base.UserSettingsService.Data.GetValueForKey(key.Name);
            HasCompositionToggleView currentView = (HasCompositionToggleView)Norrorel.Framework.Extensions.JsonExtensions.FromJson<int?>(value).GetValueOrDefault((int)HasCompositionToggleView.ViewTwo);

            CurrentView = currentView.ToString();

            switch (currentView)
            {
                case HasCompositionToggleView.ViewOne: LayoutControlUserSettingViewOne = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_ViewOne_LayoutControl); break;
                case HasCompositionToggleView.ViewTwo: LayoutControlUserSettingViewTwo = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_ViewTwo_LayoutControl); break;
                case HasCompositionToggleView.ViewThree: LayoutControlUserSettingViewThree = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_ViewThree_LayoutControl); break;
                case HasCompositionToggleView.ViewFour: LayoutControlUserSettingViewFour = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_ViewFour_LayoutControl); break;
                case HasCompositionToggleView.ViewFive: LayoutControlUserSettingViewFive = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_ViewFive_LayoutControl); break;
                case HasCompositionToggleView.ViewSix: LayoutControlUserSettingViewSix = GetControlUserSetting(UserSettingKey.ProductionOrder_Composition_ViewSix_LayoutControl); break;
                // ViewSeven has no layout setting, so none is loaded.
                case HasCompositionToggleView.ViewSeven: break;
                // Any stored number outside the listed members ends here and throws, which makes
                // OnInitialized fail.
                default:
                    throw new NotImplementedException(nameof(HasCompositionToggleView) + " " + currentView);
            }
        }

        #endregion
        #region PageHeaderBase

        /// <summary>
        /// Translated title of this tab in page headers and navigation.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;


        #endregion
    }
}
