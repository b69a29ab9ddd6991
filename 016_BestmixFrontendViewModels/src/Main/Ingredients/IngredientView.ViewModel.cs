/*
 * Base view model for one ingredient analysis overlay type, such as variety or segment, which
 * subclasses pick and for which they build the grid. Grid edits come in through ValuesEdited. They
 * go either to the overlay manager, when an overlay object is selected, or to a shared function on
 * the ingredient itself. Changed rows that the manager returns are always pushed back to the grid
 * through SyncRows. Many property changes are raised on the parent analysis view model, so that
 * bindings see them there. InitializeOverlay must run before the edit-related members are used,
 * because it sets the edit view model and the working data set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Caliburn.Micro;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Shared base class for ingredient analysis overlay control implementations.
    /// Concrete subclasses declare which <see cref="BestmixOverlayType"/> they serve via the
    /// <see cref="OverlayType"/> property, and must implement the abstract methods that vary
    /// between overlay types (grid context creation, row sync, folder-based filtering).
    /// </summary>
    public abstract class IngredientOverlayAnalysisViewModel : ViewModelBase
    {
        #region Constructor + Fields

        /// <summary>
        /// Parent analysis view model: it supplies the nutrient selection state and raises change
        /// notifications for several overlay properties.
        /// </summary>
        private readonly IIngredientAnalysisViewModel _ingredientAnalysisViewModel;

        /// <summary>
        /// Holds the overlay rows and cached overlays; every revert, reset, refresh and value edit
        /// goes through it and may return the rows to resync.
        /// </summary>
        private readonly Interfaces.IManageOverlaysData _overlayAnalysisManager;

        private NorrorelImage _overlayImage;
        private NorrorelTranslateToken _watermarkToken;

        private INorrorelFormContext? _overlayLookupContext;

        private bool _overlayEnabled;
        private bool _saveOverlayEnabled;
        private bool _resetOverlayEnabled;

        /// <summary>
        /// Set once in InitializeOverlay and kept for subclasses through the Wds property.
        /// </summary>
        private Bestmix.Domain.Helpers.WorkingDataSet _wds;
        private bool _visibleColumnOnProduct = true;
        private bool _visibleColumnOnDm = true;
        /// <summary>
        /// Null until InitializeOverlay runs, so Entity and ValuesEdited depend on that call having
        /// happened first.
        /// </summary>
        private IngredientEditViewModel _ingredientEditViewModel;
        private NorrorelUserSettingKey _listObjectFilterKey;
        private INorrorelSequencer? _analysisContextSequencer;
        /// <summary>
        /// Last task started by ValuesEdited on the non-overlay path, exposed so others can await a
        /// pending shared-function call.
        /// </summary>
        private Task _setAnalysisValueTask;

        public IngredientOverlayAnalysisViewModel(
            IIngredientAnalysisViewModel ingredientAnalysisViewModel,
            Interfaces.IManageOverlaysData overlayAnalysisManager)
        {
            _ingredientAnalysisViewModel = ingredientAnalysisViewModel;
            _overlayAnalysisManager = overlayAnalysisManager;
        }


        #endregion

        #region Abstract / Virtual – to be implemented or overridden by subclasses

        /// <summary>The overlay type this control serves (e.g. variety, segment).</summary>
        public abstract BestmixOverlayType OverlayType { get; }

        /// <summary>The currently active analysis grid context for this overlay control.</summary>
        public abstract INorrorelGridContext? AnalysisContext { get;  }

        public abstract IListObjectWithCodeDesc? OverlayListObject { get; protected set; }
        
        public  abstract void AnalysisLockChanged(bool value);

        public abstract void OnFoldersChanged(List<int> folderIds);

        public abstract void ApplyNutrientSequence(List<int> sequence);

        /// <summary>
        /// Creates the appropriate grid context (product or dry-matter) and stores it for binding.
        /// </summary>
        protected abstract void CreateGridContext();

        /// <summary>
        /// Project the list of <see cref="AnalysisOverlayRow"/> changes (from
        /// <see cref="Interfaces.IManageOverlaysData"/> ) onto the concrete INorrorelGridContext form.
        /// </summary>
        protected abstract void SyncRows(List<AnalysisOverlayRow> updatedRows);


        public abstract Task<INorrorelFormContext> BuildOverlayLookupContext();
        /// <summary>
        /// Working data set handed in by InitializeOverlay; the setter raises no notification when
        /// the same instance is assigned again.
        /// </summary>
        protected Bestmix.Domain.Helpers.WorkingDataSet Wds
        {
            get => _wds;
            set
            {
                if (Equals(_wds, value))
                {
                    return;
                }

                _wds = value;
                OnPropertyChanged(nameof(Wds));
            }
        }
        
        
        /// <summary>
        /// Returns the <see cref="IListObjectWithCodeDesc"/> entity to auto-select when the overlay
        /// is first initialised for an ingredient (e.g. variety for variety overlay).
        /// </summary>
        protected abstract IListObjectWithCodeDesc? GetInitialOverlayListObject(NorrorelUserSettingKey filterKey);

        #endregion

        #region Wpf Aware properties (MuteableObj)

        /// <summary>
        /// Change notification goes to the parent analysis view model rather than this instance, so
        /// bindings on the parent pick it up.
        /// </summary>
        public NorrorelImage OverlayImage
        {
            get => _overlayImage;
            protected set
            {
                if (Equals(_overlayImage, value))
                {
                    return;
                }

                _overlayImage = value;
                _ingredientAnalysisViewModel.NotifyOfPropertyChange(nameof(OverlayImage));
            }
        }

        public NorrorelTranslateToken WatermarkToken
        {
            get => _watermarkToken;
            protected set
            {
                if (Equals(_watermarkToken, value))
                {
                    return;
                }

                _watermarkToken = value;
                _ingredientAnalysisViewModel.NotifyOfPropertyChange(nameof(WatermarkToken));
            }
        }
        /// <summary>
        /// Lookup form context built by the subclass in InitializeOverlay; like the image and
        /// watermark, it notifies through the parent view model.
        /// </summary>
        public INorrorelFormContext? OverlayLookupContext
        {
            get => _overlayLookupContext;
            protected set
            {
                if (Equals(_overlayLookupContext, value))
                {
                    return;
                }

                _overlayLookupContext = value;
                _ingredientAnalysisViewModel.NotifyOfPropertyChange(nameof(OverlayLookupContext));
            }
        }
        /// <summary>
        /// Shows the on-product column; ApplyColumnVisibility and OnColumnVisibilityChanged keep it
        /// in line with the selected nutrient value types.
        /// </summary>
        public bool VisibleColumnOnProduct
        {
            get => _visibleColumnOnProduct;
            set
            {
                if (_visibleColumnOnProduct == value)
                {
                    return;
                }

                _visibleColumnOnProduct = value;
                OnPropertyChanged(nameof(VisibleColumnOnProduct));
            }
        }

        public bool VisibleColumnOnDm
        {
            get => _visibleColumnOnDm;
            set
            {
                if (_visibleColumnOnDm == value)
                {
                    return;
                }

                _visibleColumnOnDm = value;
                OnPropertyChanged(nameof(VisibleColumnOnDm));
            }
        }

        /// <summary>
        /// Private setter, assigned only in InitializeOverlay; it also raises Entity because Entity
        /// is read through this view model.
        /// </summary>
        public IngredientEditViewModel IngredientEditViewModel
        {
            get => _ingredientEditViewModel;
            private set
            {
                if (Equals(_ingredientEditViewModel, value))
                {
                    return;
                }

                _ingredientEditViewModel = value;
                OnPropertyChanged(nameof(Entity));
                OnPropertyChanged(nameof(IngredientEditViewModel));
            }
        }

        public NorrorelUserSettingKey ListObjectFilterKey
        {
            get => _listObjectFilterKey;
            protected set
            {
                if (Equals(_listObjectFilterKey, value))
                {
                    return;
                }

                _listObjectFilterKey = value;
                OnPropertyChanged(nameof(ListObjectFilterKey));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Throws a NullReferenceException if read before InitializeOverlay has assigned
        /// IngredientEditViewModel.
        /// </summary>
        public Ingredient Entity => IngredientEditViewModel.Entity;

        public IIngredientAnalysisViewModel IngredientAnalysisViewModel => _ingredientAnalysisViewModel;


        public Interfaces.IManageOverlaysData OverlayAnalysisManager => _overlayAnalysisManager;

        public string? NutrientViewName => _ingredientAnalysisViewModel.NutrientViewName;

        public ListNutrientSelectionTable NutrientSelectionTable => _ingredientAnalysisViewModel.NutrientSelectionTable;

        public INorrorelSequencer? AnalysisContextSequencer
        {
            get => _analysisContextSequencer;
            set
            {
                if (Equals(_analysisContextSequencer, value))
                {
                    return;
                }

                _analysisContextSequencer = value;
                OnPropertyChanged(nameof(AnalysisContextSequencer));
            }
        }

        /// <summary>
        /// Unlike the save and reset flags, this one notifies on this instance, with the property
        /// name filled in by the caller-member name.
        /// </summary>
        public bool OverlayEnabled
        {
            get => _overlayEnabled;
            protected set
            {
                if (_overlayEnabled == value)
                    return;
                _overlayEnabled = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Recomputed in UpdateOverlayButtons; it is true only when an overlay object is selected
        /// and the user may update the current overlay.
        /// </summary>
        public bool SaveOverlayEnabled
        {
            get => _saveOverlayEnabled;
            protected set
            {
                if (_saveOverlayEnabled == value)
                    return;
                _saveOverlayEnabled = value;
                _ingredientAnalysisViewModel.NotifyOfPropertyChange(nameof(SaveOverlayEnabled));
            }
        }

        public bool ResetOverlayEnabled
        {
            get => _resetOverlayEnabled;
            protected set
            {
                if (_resetOverlayEnabled == value) return;
                _resetOverlayEnabled = value;
                _ingredientAnalysisViewModel.NotifyOfPropertyChange(nameof(ResetOverlayEnabled));
            }
        }

        /// <summary>
        /// Evaluated on each read against whatever overlay the manager currently holds, so it can
        /// change without notification.
        /// </summary>
        public bool CanUpdateOverlay => Permissions.HasDataPermission(OverlayAnalysisManager.CurrentOverlay, EntityPermission.Update);

        public Task SetAnalysisValueTask
        {
            get => _setAnalysisValueTask;
            protected set
            {
                if (Equals(_setAnalysisValueTask, value))
                {
                    return;
                }

                _setAnalysisValueTask = value;
                OnPropertyChanged(nameof(SetAnalysisValueTask));
            }
        }

        #endregion

        #region  Event

        /// <summary>
        /// Handlers are kept in plain lists, so the events can be raised asynchronously and awaited
        /// as a group.
        /// </summary>
        private readonly List<AsyncEventHandler<EventArgs>> _onGeneralValueEditedListeners = [];
        private readonly List<AsyncEventHandler<EventArgs>> _onOnOverlayListObjectChangesSaved = [];

        public event AsyncEventHandler<EventArgs> OnGeneralValueEdited
        {
            // Adding the same handler twice stores it twice, so it runs twice; remove drops one
            // occurrence.
            add => _onGeneralValueEditedListeners.Add(value);
            remove => _onGeneralValueEditedListeners.Remove(value);
        }

        /// <summary>
        /// Starts all handlers at once and waits for all to finish; with Task.WhenAll, a failing
        /// handler makes the returned task fault once the rest are done.
        /// </summary>
        public async Task GeneralValueEdited()
        {
            if (_onGeneralValueEditedListeners.Any())
            {
                await Task.WhenAll(_onGeneralValueEditedListeners.Select(x => x(this, EventArgs.Empty)));
            }
        }

        public event AsyncEventHandler<EventArgs> OnOverlayListObjectChangesSaved
        {
            add => _onOnOverlayListObjectChangesSaved.Add(value);
            remove => _onOnOverlayListObjectChangesSaved.Remove(value);
        }

        /// <summary>
        /// Raised the same way as GeneralValueEdited: all saved-changes handlers run concurrently
        /// and are awaited together.
        /// </summary>
        public async Task OverlayListObjectChangesSaved()
        {
            if (_onOnOverlayListObjectChangesSaved.Any())
            {
                await Task.WhenAll(_onOnOverlayListObjectChangesSaved.Select(x => x(this, EventArgs.Empty)));
            }
        }

        #endregion

        #region General logic

        /// <summary>
        /// Async side effects that must run after the entity has been refreshed:
        /// re-hydrates the overlays and syncs the changed rows into the grid.
        /// </summary>
        public async Task OnAfterEntityRefresh()
        {
            // Re-hydrate overlays after entity refresh
            List<AnalysisOverlayRow>? overlayRows = await OverlayAnalysisManager.OnAfterEntityRefresh();

            // A null or empty result means nothing changed, so the grid is left as it is.
            if (overlayRows.IsNotNullOrEmpty())
            {
                SyncRows(overlayRows);
            }
        }

        /// <summary>
        /// Invoked when the nutrient selection table changes; a missing grid context or a missing
        /// clear delegate turns this into a no-op.
        /// </summary>
        public void OnNutrientSelectionTableChanged()
        {
            AnalysisContext?.ClearUserSorting?.Invoke();
        }

        /// <summary>
        /// Runs on the dispatcher of the calling thread. Being async void, callers cannot await it
        /// or catch its exceptions. Each flag ends up true only if its value type is among the
        /// selected types.
        /// </summary>
        public async void ApplyColumnVisibility()
        {
            await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                VisibleColumnOnProduct = !_ingredientAnalysisViewModel.SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
                VisibleColumnOnDm = !_ingredientAnalysisViewModel.SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
                VisibleColumnOnProduct = _ingredientAnalysisViewModel.SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
                VisibleColumnOnDm = _ingredientAnalysisViewModel.SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
            });
        }

        /// <summary>
        /// Synchronous version of the final two assignments in ApplyColumnVisibility, for callers
        /// already on the UI thread.
        /// </summary>
        public void OnColumnVisibilityChanged()
        {
            VisibleColumnOnProduct = _ingredientAnalysisViewModel.SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
            VisibleColumnOnDm = _ingredientAnalysisViewModel.SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
        }

        /// <summary>
        /// The grid context is created first so that the folder filtering in OnFoldersChanged
        /// applies to the new context.
        /// </summary>
        public void BuildAnalysisGridContext(List<int> folderIds)
        {
            CreateGridContext();

            OnFoldersChanged(folderIds);
        }

        /// <summary>
        /// Only clears the selection; the overlay buttons are not recomputed here.
        /// </summary>
        public void ClearSelectedOverlayObject()
        {
            OverlayListObject = null;
        }

        /// <summary>
        /// Picks the grid's empty-state message. The first matching rule wins: a held state is left
        /// alone, a missing read permission for nutrients gives Blocked, and active grid filters, a
        /// nutrient view other than All, or a selection table give NoResults. Anything else gives
        /// Empty.
        /// </summary>
        protected void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            var hasReadPermissionForStandardNutrient = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, EntityPermission.Read);

            if (ctx.EmptyStatesManager.HoldCurrentState)
                return;

            if (!hasReadPermissionForStandardNutrient)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }
            if (gridFiltersActive || NutrientViewName != BestmixEntityViewFilter.All.Name || NutrientSelectionTable != null)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }
            
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// Batch value edit entry-point.
        /// The grid fires this once per edit action (single cell or column fill),
        /// passing all non-virtual ingredient-row cells together.
        /// </summary>
        /// <param name="listRowCell">
        /// Non-virtual cells for <see cref="BestmixRowCategory.NutrientValue"/> and
        /// <see cref="BestmixRowCategory.NutrientConstraints"/> rows only.
        /// </param>
        /// <param name="onAnalysis">Which analysis column was edited (<see cref="BestmixAnalysisBase.OnProduct"/> or <see cref="BestmixAnalysisBase.OnDryMatter"/>).</param>
        /// <param name="entityId"></param>
        protected async Task ValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis, int entityId)
        {

            // Maps nutrient id to new value; e.g. cells for nutrients 5 and 7 holding 1.2 and 3.0
            // give {5: 1.2, 7: 3.0}. Two cells with the same nutrient id make ToDictionary throw,
            // and a row that is not IHasNutrient throws on the cast.
            var nutrientValues = listRowCell.ToDictionary(
                x => ((IHasNutrient)x.CurrentRow).NutrientId,
                x => (double?)x.CellValue);

            // The arguments are used only by the shared-function path below; the overlay path
            // takes the dictionary directly.
            var arguments = new FunctionArgument()
                .WithEnum(onAnalysis)
                .WithJsonObject(nutrientValues);


            // An entity id of -1 sends the edit to the ingredient even when an overlay object is
            // selected.
            bool isTemplate = entityId == -1;

            // With an overlay object selected on a real ingredient, the values go into the overlay
            // and only the returned rows are resynced; listeners of GeneralValueEdited are not
            // raised here.
            if (OverlayListObject != null && !isTemplate)
            {
                List<AnalysisOverlayRow>? rowsUpdated = OverlayAnalysisManager.SetNutrientValuesForIngredientOverlay(nutrientValues, onAnalysis.Name);
                // Update grid source – grid handles change detection
                if (rowsUpdated.IsNotNullOrEmpty())
                {
                    SyncRows(rowsUpdated);
                }
            }

            else
            {
                // The task is stored before it is awaited so other code can observe the running
                // call; the edit event fires only after the values are set.
                SetAnalysisValueTask = ExecuteSharedFunction<Ingredient>(SharedFunction.SetAnalysisValues, Entity, arguments);
                await SetAnalysisValueTask;
                await GeneralValueEdited();
            }

            // Both paths mark the analysis as having unsaved changes and require the equation to
            // run again.
            IngredientEditViewModel.HasPendingAnalysisChanges = true;
            IngredientEditViewModel.AlreadyExecutedEquation = false;
            
            
        }


        /// <summary>
        /// Order matters: the lookup context must be built before the subclass picks the initial
        /// overlay object. That object is then dropped if unreadable, the manager is initialised
        /// with the object or with null, and the buttons are recomputed last from the final
        /// selection.
        /// </summary>
        public virtual async Task InitializeOverlay(
            Bestmix.Domain.Helpers.WorkingDataSet wds,
            IngredientEditViewModel ingredientEditViewModel,
            NorrorelUserSettingKey listObjectFilterKey)
        {
            Wds = wds;
            IngredientEditViewModel = ingredientEditViewModel;
            ListObjectFilterKey = listObjectFilterKey;
            OverlayLookupContext = await BuildOverlayLookupContext();
            OverlayListObject = GetInitialOverlayListObject(listObjectFilterKey);
            
            if (OverlayListObject?.HasReadPermission == false)
            {
                OverlayListObject = null;
            }
            await OverlayAnalysisManager.InitializeIngredientOverlays(OverlayListObject);
            UpdateOverlayButtons();
        }

        public void RefreshOverlayAnalysis()
        {


            // Asks the manager to apply the changed ingredient analysis to its overlays, then
            // resyncs any rows it reports.
            List<AnalysisOverlayRow>? rowsUpdated = OverlayAnalysisManager.OnIngredientAnalysisChanged();

            if (rowsUpdated.IsNotNullOrEmpty())
            {
                SyncRows(rowsUpdated);
            }
        }


        /// <summary>
        /// Both cache calls only forward to the manager; no grid rows are synced afterwards.
        /// </summary>
        public async Task RefreshCachedIngredientOverlays()
        {
            await OverlayAnalysisManager.RefreshCachedIngredientOverlays();
        }

        public async Task UpdateCachedIngredientOverlays()
        {
            await OverlayAnalysisManager.UpdateCachedIngredientOverlays();
        }

        /// <summary>
        /// Discards overlay edits through the manager; unlike ResetOverlay, it leaves the
        /// pending-changes flag as it is.
        /// </summary>
        public void RevertOverlayChanges()
        {
            List<AnalysisOverlayRow>? rowsUpdated = OverlayAnalysisManager.RevertChanges();

            if (rowsUpdated.IsNotNullOrEmpty())
            {
                SyncRows(rowsUpdated);
            }
        }

        /// <summary>
        /// Passes the inverse of reasonForChangeAsked, so the default false sends true, together
        /// with the edit view model's current reason for change and this view model.
        /// </summary>
        public async Task<bool> SaveCurrentOverlay(bool reasonForChangeAsked = false)
        {
            return await OverlayAnalysisManager.SaveChanges(this, IngredientEditViewModel.ReasonForChange, !reasonForChangeAsked);
        }

        /// <summary>
        /// Resets overlay values through the manager, resyncs the returned rows and then clears the
        /// pending-changes flag.
        /// </summary>
        public void ResetOverlay()
        {


            List<AnalysisOverlayRow>? rowsUpdated = OverlayAnalysisManager.ResetOverlayValues();

            if (rowsUpdated.IsNotNullOrEmpty())
            {
                SyncRows(rowsUpdated);
            }

            IngredientEditViewModel.HasPendingAnalysisChanges = false;

        }


        /// <summary>
        /// Colours a cell by its overlay mode for the given analysis base. Cases are tried in
        /// order, so a calculator-changed overlay turns yellow before the plain overlay check can
        /// make it dark orange. With no match, a decoration with no background set is returned.
        /// </summary>
        protected static NorrorelGridCellDecoration ValueDecorating(AnalysisOverlayValue displayValue, BestmixAnalysisBase analysisBase)
        {
            var decoration = new NorrorelGridCellDecoration();

            switch (analysisBase.Name)
            {
                case nameof(BestmixAnalysisBase.OnProduct) when displayValue.OverlayModeOnProduct.HasFlag(AnalysisOverlayMode.OverlayAndChangedByCalculator):
                    decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
                    break;
                case nameof(BestmixAnalysisBase.OnProduct) when displayValue.OverlayModeOnProduct.HasFlag(AnalysisOverlayMode.Overlay):
                    decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
                    break;
                case nameof(BestmixAnalysisBase.OnDryMatter) when displayValue.OverlayModeOnDryMatter.HasFlag(AnalysisOverlayMode.OverlayAndChangedByCalculator):
                    decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
                    break;
                case nameof(BestmixAnalysisBase.OnDryMatter) when displayValue.OverlayModeOnDryMatter.HasFlag(AnalysisOverlayMode.Overlay):
                    decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
                    break;
            }

            return decoration;
        }

        /// <summary>
        /// Save and reset share one rule: an overlay object must be selected and the user must have
        /// update permission on the current overlay.
        /// </summary>
        protected void UpdateOverlayButtons()
        {
            SaveOverlayEnabled = OverlayListObject != null && CanUpdateOverlay;
            ResetOverlayEnabled = OverlayListObject != null && CanUpdateOverlay;
        }

        #endregion
    }
}
