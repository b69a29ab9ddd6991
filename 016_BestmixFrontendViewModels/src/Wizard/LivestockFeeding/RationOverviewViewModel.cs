/*
 * Lets the user pick one ration per livestock stage of the customer configured for feeding, and
 * edit the visual minimum and maximum boundaries per stage. The page and the other wizard pages
 * share their data through SharedState: when another page sets HasPendingChanges or
 * CustomerChanged, activation reloads the customer, the possible rations and the selection rows.
 * Edits in either grid call InvalidateData, which marks the overview as stale. EvaluatePage then
 * locks the chosen rations and, only if something is stale, pushes the overview to the server
 * through SyncOverviewData. OnBeforeTryFinishFast runs the same reload and sync when the wizard
 * finishes without visiting this page.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Dtos.LivestockFeeding;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding;

public class RationOverviewViewModel : WizardExPageViewModelBase
{
    /// <summary>
    /// Set by OnLeave only for forward navigation with a lock helper present, handed to the lock
    /// call in EvaluatePage, and cleared once the locks succeed.
    /// </summary>
    private bool _showMultiUserDataControl;

    private readonly EntityLockHelper _entityLockHelper;

    /// <summary>
    /// Holds the customer, the selection rows, the change flags and the sync results that the
    /// wizard pages read and write.
    /// </summary>
    private ISharedLivestockFeeding _sharedState;
    /// <summary>
    /// Guards grid creation so both grid contexts are built once, on first activation.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// True while selections or boundaries have changed since the last SyncOverviewData;
    /// EvaluatePage consumes it and resets it only after the sync has run.
    /// </summary>
    private bool _reSyncOverviewData;

    public ISharedLivestockFeeding SharedState
    {
        get => _sharedState;
        set
        {
            if (Equals(_sharedState, value)) return;

            _sharedState = value;
            OnPropertyChanged(nameof(SharedState));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_RationOverview;

    private NorrorelTranslateToken _livestockStagesToken;
    public NorrorelTranslateToken LivestockStagesToken
    {
        get => _livestockStagesToken;
        set
        {
            if (Equals(_livestockStagesToken, value)) return;
            _livestockStagesToken = value;
            OnPropertyChanged(nameof(LivestockStagesToken));
        }
    }

    private NorrorelTranslateToken _boundariesToken;
    public NorrorelTranslateToken BoundariesToken
    {
        get => _boundariesToken;
        set
        {
            if (Equals(_boundariesToken, value)) return;
            _boundariesToken = value;
            OnPropertyChanged(nameof(BoundariesToken));
        }
    }

    private NorrorelGridContext<LivestockRationSelectionRow> _livestockRationSelectionContext;
    public NorrorelGridContext<LivestockRationSelectionRow> LivestockRationSelectionContext
    {
        get => _livestockRationSelectionContext;
        set
        {
            if (Equals(_livestockRationSelectionContext, value)) return;
            _livestockRationSelectionContext = value;
            OnPropertyChanged(nameof(LivestockRationSelectionContext));
        }
    }

    /// <summary>
    /// One grid row per livestock stage the user may read, pairing the stage id with the ration
    /// chosen for it.
    /// </summary>
    public class LivestockRationSelectionRow : OverwritableObjectWithListObjects
    {
        private int _livestockStageId;
        public int LivestockStageId
        {
            get => _livestockStageId;
            set
            {
                if (_livestockStageId == value)
                    return;
                _livestockStageId = value;
                // LivestockStage is derived from the id, so both properties are notified.
                NotifyOfPropertyChange(nameof(LivestockStage));
                NotifyOfPropertyChange(nameof(LivestockStageId));
            }
        }

        /// <summary>
        /// Resolved on every read from the id through GetListObject.
        /// </summary>
        public ListLivestockStage LivestockStage => GetListObject<ListLivestockStage>(LivestockStageId);

        private ListRation _selectedRation;

        public ListRation SelectedRation
        {
            get { return _selectedRation; }
            set
            {
                if (Equals(_selectedRation, value))
                    return;

                _selectedRation = value;
                NotifyOfPropertyChange(nameof(SelectedRation));
            }
        }
    }

    private NorrorelGridContext<LivestockBoundaryParameterValue> _boundariesContext;
    public NorrorelGridContext<LivestockBoundaryParameterValue> BoundariesContext
    {
        get => _boundariesContext;
        set
        {
            if (Equals(_boundariesContext, value)) return;
            _boundariesContext = value;
            OnPropertyChanged(nameof(BoundariesContext));
        }
    }

    /// <summary>
    /// Starts with an empty id list, the same filter SelectedLivestockChanged builds when no row is
    /// selected.
    /// </summary>
    private NorrorelFilter<LivestockBoundaryParameterValue> _boundaryValuesFilter = new(x => x.LivestockStageId, new List<int>(), true);
    public NorrorelFilter<LivestockBoundaryParameterValue> BoundaryValuesFilter
    {
        get => _boundaryValuesFilter;
        set
        {
            if (Equals(_boundaryValuesFilter, value)) return;
            _boundaryValuesFilter = value;
            OnPropertyChanged(nameof(BoundaryValuesFilter));
        }
    }

    private List<ListRation> _possibleRations;
    public List<ListRation> PossibleRations
    {
        get => _possibleRations;
        set
        {
            if (Equals(_possibleRations, value)) return;
            _possibleRations = value;
            OnPropertyChanged(nameof(PossibleRations));
        }
    }

    private IControlUserSetting _navigationUserSetting;
    public IControlUserSetting NavigationUserSetting
    {
        get => _navigationUserSetting;
        set
        {
            if (Equals(_navigationUserSetting, value)) return;
            _navigationUserSetting = value;
            OnPropertyChanged(nameof(NavigationUserSetting));
        }
    }

    public RationOverviewViewModel(ISharedLivestockFeeding sharedState, EntityLockHelper entityLockHelper)
    {
        SharedState = sharedState;
        _entityLockHelper = entityLockHelper;

        // Read once here, so every activation reuses the same navigation setting.
        NavigationUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_Ration_Navigation);
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Runs before the grids are created, so on first activation the selection rows already
        // exist when the first row is selected below.
        await UpdateData();

        if (!_initialized)
        {
            CreateRationSelectionContext();
            CreateBoundaryValuesContext();

            // FirstOrDefault gives null when no stage is readable or no customer is configured.
            LivestockRationSelectionContext.SelectedItem = SharedState.LivestockRationSelection.FirstOrDefault();

            _initialized = true;
        }

        // The title is left as it is when no customer is loaded.
        if (SharedState.Customer != null)
            LivestockStagesToken = BestmixToken.UiLabel_LivestockStageCustomer.WithParams($"{SharedState.Customer.Code} - {SharedState.Customer.DescriptionOrNoDescription}");
    }

    private async Task UpdateData()
    {
        // The flags are cleared before the reload, so a later activation without new changes skips
        // the reload.
        if (SharedState.HasPendingChanges || SharedState.CustomerChanged)
        {
            SharedState.HasPendingChanges = SharedState.CustomerChanged = false;
            await InitializeRationOverviewData();

            // On first activation the grid does not exist yet, and OnActivated selects the first
            // row itself after creating it.
            if (_initialized)
                LivestockRationSelectionContext.SelectedItem = SharedState.LivestockRationSelection.FirstOrDefault();
        }
    }

    private async Task InitializeRationOverviewData()
    {
        // With no configured customer id, the method returns before touching the customer, the
        // rations or the selection, so earlier values stay in place.
        if (SharedState.Configuration.Settings.FeedingLivestockCustomerId == null)
            return;

        var customer = await ApiClient.Get<Customer>(SharedState.Configuration.Settings.FeedingLivestockCustomerId.Value);
        SharedState.Customer = customer;

        // Cleared before rebuilding so that repeated reloads do not duplicate rows.
        SharedState.LivestockRationSelection.Clear();

        // Candidate rations are this customer's absolute rations that are not formulated as
        // concentrates.
        var possibleRationsFilter = new ApiFilter
            {
                { "CustomerId", SharedState.Customer.Id.ToString() },
                { "DomainSubTypeName", BestmixRationSubType.AbsoluteRation.Name },
                { "FormulateAsConcentrate", "False" } // Don't allow concentrates as livestock rations because these contain different boundary parameters
            };

        var rations = await ApiClient.GetListObjects<ListRation>(possibleRationsFilter);
        PossibleRations = rations.ToList();

        // Stages without read permission get no row, so the selection can be shorter than the
        // customer's stage list.
        foreach (var livestockStageData in SharedState.Customer.LivestockData.LivestockStageSelection)
        {
            if (livestockStageData.LivestockStage.HasReadPermission)
            {
                var viewModel = new LivestockRationSelectionRow
                {
                    LivestockStageId = livestockStageData.LivestockStageId,
                    SelectedRation = PossibleRations.FirstOrDefault(r => r.LivestockStageId == livestockStageData.LivestockStageId)
                };
                SharedState.LivestockRationSelection.Add(viewModel);
            }
        }

        // Only a complete preselection marks the overview for syncing. All is true on an empty
        // list, so a customer whose stages are all unreadable also sets both flags.
        if (SharedState.Customer.LivestockData.LivestockStageSelection.Any() && SharedState.LivestockRationSelection.All(s => s.SelectedRation != null))
        {
            SharedState.RationOverviewDataChanged = true;
            _reSyncOverviewData = true;
        }
    }

    public override Task<bool> OnLeave(WizardExPageDirection direction)
    {
        // Going backwards sets the flag to false. Leaving the page is allowed in both directions.
        _showMultiUserDataControl = direction == WizardExPageDirection.Forwards && _entityLockHelper != null; // show MDC for LockItems when we actually navigate to the result

        return Task.FromResult(true);
    }

    public override async Task<bool> OnBeforeTryFinishFast()
    {
        if (SharedState.HasPendingChanges || SharedState.CustomerChanged)
        {
            SharedState.HasPendingChanges = SharedState.CustomerChanged = false;
            await InitializeRationOverviewData();

            // Syncs right away, because a fast finish does not wait for EvaluatePage; the same
            // completeness test as in InitializeRationOverviewData guards SyncOverviewData, which
            // dereferences every selected ration.
            if (SharedState.Customer != null && !SharedState.Customer.LivestockData.LivestockStageSelection.IsNullOrEmpty() && SharedState.LivestockRationSelection.All(s => s.SelectedRation != null))
                await SyncOverviewData();
        }

        // The same three conditions that EvaluatePage reports as errors.
        if (SharedState.Customer == null || SharedState.Customer.LivestockData.LivestockStageSelection.IsNullOrEmpty() || SharedState.LivestockRationSelection.Any(s => s.SelectedRation == null))
            return false; // try finish will run again and then do the error report

        return true;
    }

    public override async Task<bool> EvaluatePage()
    {
        // Cleared first so that messages from an earlier evaluation do not linger.
        Errors.Clear();

        // No customer gives a failure without an error message.
        if (SharedState.Customer == null)
            return false;

        if (SharedState.LivestockRationSelection.IsNullOrEmpty())
        {
            Errors.Add(BestmixToken.UiLabel_NoLivestockStagesForCustomer);
            return false;
        }

        if (SharedState.LivestockRationSelection.Any(s => s.SelectedRation == null))
        {
            Errors.Add(BestmixToken.UiLabel_NoRationForLivestockStage);
            return false;
        }

        // The ration already opened is left out of locking, and Distinct removes repeats when
        // several stages share a ration. For example, stages A and B both on ration 7 with opened
        // ration 9 give ids [7].
        var ids = SharedState.LivestockRationSelection
            .Where(s => s.SelectedRation.Id != SharedState.OpenedRation?.Id)
            .Select(r => r.SelectedRation.GetTypedId())
            .Distinct()
            .ToList();

        // Locking comes before syncing, so a cancelled lock leaves the server data untouched.
        var lockResult = await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SelectingItems, ids, this, _showMultiUserDataControl);
        if (lockResult == LockResult.CancelCurrentAction)
        {
            Errors.Add(BestmixToken.UILabel_ASelectedItemIsLocked);
            return false;
        }
        // Reached only when the lock was not cancelled; a cancel keeps the flag for the next
        // attempt.
        _showMultiUserDataControl = false;

        if (_reSyncOverviewData)
        {
            await SyncOverviewData();
            _reSyncOverviewData = false; // after actually syncing
        }

        return true;
    }

    /// <summary>
    /// Requires a loaded customer and a non-null SelectedRation on every row, because both are
    /// dereferenced here.
    /// </summary>
    private async Task SyncOverviewData()
    {
        var overviewData = new LivestockFeedingRationOverviewData();

        // Only boundaries that have a visual minimum or maximum set are sent.
        overviewData.BoundaryParameterValues = SharedState.Customer.LivestockData.BoundaryParameterValues.Where(v => v.VisualMinimum.HasValue || v.VisualMaximum.HasValue).ToList();

        foreach (var selection in SharedState.LivestockRationSelection)
        {
            // Fills both the request map and the shared map keyed by stage id; a repeated stage id
            // would overwrite the earlier entry.
            overviewData.LivestockStageWithRation[selection.LivestockStageId] = selection.SelectedRation.Id;
            SharedState.LivestockStageWithRation[selection.LivestockStageId] = selection.SelectedRation.Id;
        }

        // The response of this call is not used; it runs before the rations are initialized.
        await ExecuteFunction(ApiFunction.SyncLivestockRationOverviewData, SharedState.Configuration, new FunctionArgument().WithJsonObject(overviewData));

        // Passes the opened ration's id, or null when no ration is open.
        var functionResponse = await ExecuteFunction(ApiFunction.LivestockInitializeRations, SharedState.Configuration, new FunctionArgument().WithInt(SharedState.OpenedRation?.Id));

        // Replaces the shared list with the server's rations, then appends the opened ration
        // locally.
        SharedState.InitializedRations = functionResponse.Result.Json.FromJson<List<Ration>>();
        if (SharedState.OpenedRation != null)
        {
            SharedState.InitializedRations.Add(SharedState.OpenedRation);
        }
    }

    private void CreateRationSelectionContext()
    {
        var gridContext = new NorrorelGridContext<LivestockRationSelectionRow>();

        gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.LivestockStage.Code, isEditable: true);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.LivestockStage.DescriptionText, isEditable: true);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.LivestockStage.ExtendedDescriptionText, isEditable: true).WithIsVisible(false);

        // The lambda reads PossibleRations each time the lookup opens, so a reload's new list is
        // picked up.
        var rationLookupContext = GridContextBuilder.CreateLookupEditContext<ListRation>(() => PossibleRations);
        gridContext.AddFieldLookup(BestmixToken.Field_Ration, x => x.SelectedRation, rationLookupContext, true, value =>
        {
            // Choosing another ration marks the overview stale and clears the animal parameter
            // values.
            InvalidateData();
            return Task.CompletedTask;
        });

        // Reads the shared list on each refresh, so rebuilding it in InitializeRationOverviewData
        // needs no new context.
        gridContext.DynamicItems = () => SharedState.LivestockRationSelection;

        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_Ration_LivestockStage_Grid);
        gridContext.SelectedItemChanged = SelectedLivestockChanged;

        gridContext.EmptyStatesManager = NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
            (context, b) =>
            {
                // The flag passed is true when no customer is loaded or when no stage was hidden
                // for lack of read permission.
                NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(context, b, SharedState.Customer == null || SharedState.Customer.LivestockData.LivestockStageSelection.All(s => s.LivestockStage.HasReadPermission));
            },
            EEmptyStatesViewSize.Small)
            .WithPropertiesForState(NorrorelViewEmptyState.Empty.Name, BestmixToken.UiLabel_NoLivestockStagesForCustomerGridState, NorrorelTranslateToken.Empty);

        LivestockRationSelectionContext = gridContext;
    }

    private Task SelectedLivestockChanged(LivestockRationSelectionRow arg)
    {
        // With no row selected, the boundary grid gets an empty-id filter and the title gets an
        // empty parameter.
        if (arg == null)
        {
            BoundaryValuesFilter = new NorrorelFilter<LivestockBoundaryParameterValue>(x => x.LivestockStageId, new List<int>(), true);
            BoundariesToken = BestmixToken.UiLabel_LivestockStageBoundary.WithParams(string.Empty);
        }
        else
        {
            // Limits the boundary grid to rows of the selected stage; DynamicFixedFilter reads
            // this property on demand.
            BoundaryValuesFilter = new NorrorelFilter<LivestockBoundaryParameterValue>(x => x.LivestockStageId, NorrorelFilterOperator.Equals, arg.LivestockStageId);
            BoundariesToken = BestmixToken.UiLabel_LivestockStageBoundary.WithParams(arg.LivestockStage.Code + " - " + arg.LivestockStage.DescriptionOrNoDescription);
        }

        return Task.CompletedTask;
    }

    private void CreateBoundaryValuesContext()
    {
        var gridContext = new NorrorelGridContext<LivestockBoundaryParameterValue>();

        gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Parameter.Code, isEditable: true);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Parameter.DescriptionText, isEditable: true);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Parameter.ExtendedDescriptionText, isEditable: true).WithIsVisible(false);
        gridContext.AddFieldText(BestmixToken.Field_Unit, x => x.Parameter.Unit.DescriptionOrNoDescription, isEditable: true);

        // Both decorators depend on Minimum and Maximum, so a change to either one re-evaluates
        // the icons and colors in both columns.
        Expression<Func<LivestockBoundaryParameterValue, object>>[] minimumMaximumDependencies = 
        [             
            x => x.Minimum,
            x => x.Maximum
        ];

        // Any edit of a visual bound invalidates the overview just like a ration change.
        gridContext.AddFieldNumeric(BestmixToken.Field_LivestockMin, x => x.VisualMinimum, true, x => x.Parameter.NumberOfDecimals, (RowCellValue value) =>
            {
                InvalidateData();
                return Task.CompletedTask;
            })
            .WithDecorator<LivestockBoundaryParameterValue>(x => MinimumMaximumDecorator(x, nameof(LivestockBoundaryParameterValue.VisualMinimum)), minimumMaximumDependencies);

        gridContext.AddFieldNumeric(BestmixToken.Field_LivestockMax, x => x.VisualMaximum, true, x => x.Parameter.NumberOfDecimals, (RowCellValue value) =>
            {
                InvalidateData();
                return Task.CompletedTask;
            })
            .WithDecorator<LivestockBoundaryParameterValue>(x => MinimumMaximumDecorator(x, nameof(LivestockBoundaryParameterValue.VisualMaximum)), minimumMaximumDependencies);

        // Shows all of the customer's boundary values, narrowed to one stage by the fixed filter
        // below.
        gridContext.DynamicItems = () => SharedState.Customer.LivestockData.BoundaryParameterValues;
        gridContext.DynamicFixedFilter = () => BoundaryValuesFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_Ration_Boundaries_Grid);

        // Enables the RowColor and AlternateRowColor values that MinimumMaximumDecorator sets.
        gridContext.EnableCustomRowColoring = true;

        BoundariesContext = gridContext;
    }

    private void InvalidateData()
    {
        SharedState.RationOverviewDataChanged = true;
        _reSyncOverviewData = true;
        // Clears the animal parameter values together with the two sync flags.
        SharedState.LivestockAnimalParameterValues.Clear();
    }

    /// <summary>
    /// Decorates one min or max cell of a boundary row and sets that row's colors as a side effect.
    /// </summary>
    private NorrorelGridCellDecoration MinimumMaximumDecorator(RowCellValue x, string fieldName)
    {
        var selected = (LivestockBoundaryParameterValue)x.CurrentRow;
        var minimum = selected.VisualMinimum;
        var maximum = selected.VisualMaximum;

        var result = new NorrorelGridCellDecoration();

        // A row counts as invalid only when both bounds exist and the minimum exceeds the maximum
        // by more than 0.000001. A minimum of 5.0000005 against a maximum of 5 passes, while 5.1
        // against 5 is flagged.
        if (minimum != null && maximum != null && minimum - 0.000001d > maximum)
        {
            // The icon goes only on the cell being decorated, with a message worded for that side.
            if (fieldName == nameof(LivestockBoundaryParameterValue.VisualMinimum))
            {
                result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MinimumGreaterThanMaximum));
            }
            if (fieldName == nameof(LivestockBoundaryParameterValue.VisualMaximum))
            {
                result.Icons.Add(new NorrorelGridIcon(NorrorelImage.Cancel, BestmixToken.ErrMsg_MaximumLessThanMinimum));
            }

            selected.RowColor = BestmixColor.GridCellColorDarkRed;
            selected.AlternateRowColor = BestmixColor.GridCellColorLightRed;
        }
        else
        {
            // Resetting here clears the red colors once the bounds are valid again.
            selected.RowColor = null;
            selected.AlternateRowColor = null;
        }
        return result;
    }
}
