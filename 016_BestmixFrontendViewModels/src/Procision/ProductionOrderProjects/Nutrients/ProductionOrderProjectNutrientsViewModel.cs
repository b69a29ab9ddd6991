/*
 * Drives the nutrients part of a production order project editor: an overview grid with one row
 * per nutrient and constraint type, a detail grid for the selected row, and a selector for a
 * nutrient selection table that decides which nutrients show and in what order.
 * NutrientsController supplies the overview rows, a sequence derived from constraints, analysis
 * values and detail rows. ApplyNutrientSelectionSequence turns the chosen table into
 * NutrientSequence and a sequencer that the overview grid reads through a lambda. Outside events
 * (solution change, sync state, table choice, constraint edit) either refresh at once while the
 * part is active or set flags that OnActivated consumes later. A flag suppresses detail loading
 * while rows and sequences are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Nutrients
{
    /// <summary>
    /// Edit part for a ProductionOrderProject. The constructor hands this instance to its
    /// controller, so the controller can reach the public notification methods further down.
    /// </summary>
    public class ProductionOrderProjectNutrientsViewModel : EditViewModelPartBase<ProductionOrderProject>, IHasNutrientSelectionTable
    {
        /// <summary>
        /// Shared helper that supplies the nutrient list, full nutrient selection tables and
        /// per-template user setting keys, both here and in the controller.
        /// </summary>
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;

        // Settings
        private readonly NorrorelUserSettingKey _nutrientGridSettingKey;
        /// <summary>
        /// Both grid keys are mapped through GetOrCreateUserTemplateKey when the grids are built,
        /// so stored layouts are kept per template rather than globally.
        /// </summary>
        private readonly NorrorelUserSettingKey _detailGridSettingKey;

        // State
        private bool _disableRefreshDetail;
        /// <summary>
        /// Set by RefreshOnNextActivate; OnActivated runs RefreshNutrientDetails only when this is
        /// set and Synced is true, then clears it.
        /// </summary>
        private bool _refreshDetailsOnActivated;
        /// <summary>
        /// Set when a selection table is chosen while the part is inactive; OnActivated applies the
        /// table once the part is initialized, then clears it.
        /// </summary>
        private bool _applyNutrientSelectionTableOnActivate;
        /// <summary>
        /// Second result of BuildNutrientOverviewRows, fed into the sequence built from a selection
        /// table. It stays null before the first load, and OnActivated reloads the rows whenever it
        /// is null or empty, so with no constraint sequence every activation rebuilds the rows.
        /// </summary>
        private List<int> _nutrientSequenceFromConstraints;

        // Backing fields
        private bool m_Synced;
        private INorrorelGridContext m_NutrientsContext;
        private ProductionOrderProjectNutrientOverviewRowCollection m_Nutrients;
        private NorrorelSequencer<ProductionOrderProjectNutrientOverviewRow, int> m_NutrientContextSequencer;
        private List<int> m_NutrientSequence;
        private int m_SelectedNutrientSequenceId;
        private int m_SelectedNutrientId;
        private BestmixFormulaNutrientValueType m_SelectedNutrientConstraintType;
        private IControlUserSetting m_LayoutControlUserSetting;
        private NutrientSelectionTableSelectionValueCollection m_PossibleNutrientSelectionTables;
        private ListNutrientSelectionTable m_NutrientSelectionTable;
        private bool m_MandatoryNST;
        private INorrorelFormContext m_NutrientSelectionTableFormContext;
        private NorrorelMenuItemCollection m_NutrientButtons;
        private NorrorelMenuButton m_ActionsButton;
        private NorrorelTranslateToken m_NutrientDetailHeader;
        private ProductionOrderProjectNutrientDetailRowCollection m_NutrientDetailRows;
        private INorrorelGridContext m_NutrientsDetailContext;
        private bool m_IsAnyProductionOrderApprovedOrArchived;

        public ProductionOrderProjectNutrientsViewModel(ProductionOrderProjectViewModelHelper viewModelHelper)
        {
            // The helper is dereferenced throughout, so a null is rejected at construction rather
            // than on first use.
            _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));

            // The reference external constraint id from the application settings is read once here
            // and handed to the controller together with this instance and the helper.
            var appSettings = new ApplicationSettings(ClientContext);
            var referenceExternalConstraintId = appSettings.ReferenceExternalConstraintId;
            this.NutrientsController = new ProductionOrderProjectNutrientsController(this, viewModelHelper, referenceExternalConstraintId);

            LayoutControlUserSettingKey = UserSettingKey.ProductOrderProject_Nutrients_LayoutControl;
            _nutrientGridSettingKey = UserSettingKey.ProductOrderProject_Nutrients_NutrientsGrid;
            _detailGridSettingKey = UserSettingKey.ProductOrderProject_Nutrients_NutrientDetailGrid;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Nutrients;

        public IProductionOrderProjectNutrientsController NutrientsController { get; }

        /// <summary>
        /// Only SyncStateChanged sets this. While it is false, SelectedNutrientChanged loads no
        /// detail rows and OnActivated skips the pending detail refresh.
        /// </summary>
        public bool Synced
        {
            get => m_Synced;
            private set
            {
                if (m_Synced == value)
                {
                    return;
                }

                m_Synced = value;
                OnPropertyChanged(nameof(Synced));
            }
        }

        /// <summary>
        /// Read once while the detail grid is built, and decides whether the LowerLimit and
        /// UpperLimit columns accept edits at all; the grid built at initialization keeps that
        /// choice.
        /// </summary>
        private bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ManageLowerAndUpperLimits);

        public INorrorelGridContext NutrientsContext
        {
            get => m_NutrientsContext;
            private set
            {
                if (Equals(m_NutrientsContext, value))
                {
                    return;
                }

                m_NutrientsContext = value;
                OnPropertyChanged(nameof(NutrientsContext));
            }
        }

        public ProductionOrderProjectNutrientOverviewRowCollection Nutrients
        {
            get => m_Nutrients;
            private set
            {
                if (Equals(m_Nutrients, value))
                {
                    return;
                }

                m_Nutrients = value;
                OnPropertyChanged(nameof(Nutrients));
            }
        }

        public NorrorelSequencer<ProductionOrderProjectNutrientOverviewRow, int> NutrientContextSequencer
        {
            get => m_NutrientContextSequencer;
            private set
            {
                if (Equals(m_NutrientContextSequencer, value))
                {
                    return;
                }

                m_NutrientContextSequencer = value;
                OnPropertyChanged(nameof(NutrientContextSequencer));
            }
        }

        /// <summary>
        /// Sequence ids in display order. Equals compares list references here, so only assigning a
        /// new list raises the change notification; changing the current list in place does not.
        /// </summary>
        public List<int> NutrientSequence
        {
            get => m_NutrientSequence;
            set
            {
                if (Equals(m_NutrientSequence, value))
                {
                    return;
                }

                m_NutrientSequence = value;
                OnPropertyChanged(nameof(NutrientSequence));
            }
        }

        /// <summary>
        /// Zero means no nutrient is selected. ReselectSelectedItem uses this id to find the row
        /// again after Nutrients has been replaced by a new collection.
        /// </summary>
        public int SelectedNutrientSequenceId
        {
            get => m_SelectedNutrientSequenceId;
            private set
            {
                if (m_SelectedNutrientSequenceId == value)
                {
                    return;
                }

                m_SelectedNutrientSequenceId = value;
                OnPropertyChanged(nameof(SelectedNutrientSequenceId));
            }
        }

        /// <summary>
        /// Together with SelectedNutrientConstraintType, lets OnNutrientConstraintValueChanged tell
        /// whether an edited constraint belongs to the detail rows currently shown.
        /// </summary>
        public int SelectedNutrientId
        {
            get => m_SelectedNutrientId;
            private set
            {
                if (m_SelectedNutrientId == value)
                {
                    return;
                }

                m_SelectedNutrientId = value;
                OnPropertyChanged(nameof(SelectedNutrientId));
            }
        }

        public BestmixFormulaNutrientValueType SelectedNutrientConstraintType
        {
            get => m_SelectedNutrientConstraintType;
            private set
            {
                if (Equals(m_SelectedNutrientConstraintType, value))
                {
                    return;
                }

                m_SelectedNutrientConstraintType = value;
                OnPropertyChanged(nameof(SelectedNutrientConstraintType));
            }
        }

        public NorrorelUserSettingKey LayoutControlUserSettingKey { get; }

        public IControlUserSetting LayoutControlUserSetting
        {
            get => m_LayoutControlUserSetting;
            private set
            {
                if (Equals(m_LayoutControlUserSetting, value))
                {
                    return;
                }

                m_LayoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        public NutrientSelectionTableSelectionValueCollection PossibleNutrientSelectionTables
        {
            get => m_PossibleNutrientSelectionTables;
            private set
            {
                if (Equals(m_PossibleNutrientSelectionTables, value))
                {
                    return;
                }

                m_PossibleNutrientSelectionTables = value;
                OnPropertyChanged(nameof(PossibleNutrientSelectionTables));
            }
        }

        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => m_NutrientSelectionTable;
            set
            {
                if (Equals(m_NutrientSelectionTable, value))
                {
                    return;
                }

                m_NutrientSelectionTable = value;
                OnPropertyChanged(nameof(NutrientSelectionTable));
            }
        }

        /// <summary>
        /// Taken from the template by the controller during initialization.
        /// </summary>
        public bool MandatoryNST
        {
            get => m_MandatoryNST;
            set
            {
                if (m_MandatoryNST == value)
                {
                    return;
                }

                m_MandatoryNST = value;
                OnPropertyChanged(nameof(MandatoryNST));
            }
        }

        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get => m_NutrientSelectionTableFormContext;
            private set
            {
                if (Equals(m_NutrientSelectionTableFormContext, value))
                {
                    return;
                }

                m_NutrientSelectionTableFormContext = value;
                OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
            }
        }

        public NorrorelMenuItemCollection NutrientButtons
        {
            get => m_NutrientButtons;
            private set
            {
                if (Equals(m_NutrientButtons, value))
                {
                    return;
                }

                m_NutrientButtons = value;
                OnPropertyChanged(nameof(NutrientButtons));
            }
        }

        public NorrorelMenuButton ActionsButton
        {
            get => m_ActionsButton;
            private set
            {
                if (Equals(m_ActionsButton, value))
                {
                    return;
                }

                m_ActionsButton = value;
                OnPropertyChanged(nameof(ActionsButton));
            }
        }

        public NorrorelTranslateToken NutrientDetailHeader
        {
            get => m_NutrientDetailHeader;
            private set
            {
                if (Equals(m_NutrientDetailHeader, value))
                {
                    return;
                }

                m_NutrientDetailHeader = value;
                OnPropertyChanged(nameof(NutrientDetailHeader));
            }
        }

        public ProductionOrderProjectNutrientDetailRowCollection NutrientDetailRows
        {
            get => m_NutrientDetailRows;
            private set
            {
                if (Equals(m_NutrientDetailRows, value))
                {
                    return;
                }

                m_NutrientDetailRows = value;
                OnPropertyChanged(nameof(NutrientDetailRows));
            }
        }

        public INorrorelGridContext NutrientsDetailContext
        {
            get => m_NutrientsDetailContext;
            private set
            {
                if (Equals(m_NutrientsDetailContext, value))
                {
                    return;
                }

                m_NutrientsDetailContext = value;
                OnPropertyChanged(nameof(NutrientsDetailContext));
            }
        }

        /// <summary>
        /// Passed to BuildNutrientDetailRows and copied onto each detail row, where it makes the
        /// five limit columns read-only.
        /// </summary>
        public bool IsAnyProductionOrderApprovedOrArchived
        {
            get => m_IsAnyProductionOrderApprovedOrArchived;
            private set
            {
                if (m_IsAnyProductionOrderApprovedOrArchived == value)
                {
                    return;
                }

                m_IsAnyProductionOrderApprovedOrArchived = value;
                OnPropertyChanged(nameof(IsAnyProductionOrderApprovedOrArchived));
            }
        }

        /// <summary>
        /// The layout setting is loaded after base initialization so the template key can be
        /// resolved, and before the grids are built.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(LayoutControlUserSettingKey));

            await InitializeNutrients();
        }

        /// <summary>
        /// Steps run in this order: reload rows if no constraint sequence is held, apply a deferred
        /// table choice, then refresh details if one was requested. The two flags are cleared only
        /// after their call has finished, so a call that throws leaves its flag set for the next
        /// activation.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_nutrientSequenceFromConstraints.IsNullOrEmpty())
            {
                await RefreshNutrients();
            }

            if (IsInitialized && _applyNutrientSelectionTableOnActivate)
            {
                ApplyNutrientSelectionTable();
                _applyNutrientSelectionTableOnActivate = false;
            }

            if (Synced && _refreshDetailsOnActivated)
            {
                await RefreshNutrientDetails();
                _refreshDetailsOnActivated = false;
            }
        }

        /// <summary>
        /// Order matters. The detail context and collection exist before the overview grid, whose
        /// selection handler fills them. The overview grid exists before CreateFormContexts, which
        /// reads its context menu for the actions button. RefreshNutrients comes last because it
        /// needs the overview grid for the busy indicator and the selection.
        /// </summary>
        private async Task InitializeNutrients()
        {
            PossibleNutrientSelectionTables = NutrientsController.GetPossibleNutrientSelectionTables();
            MandatoryNST = NutrientsController.GetTemplateMandatoryNST();
            NutrientsDetailContext = CreateNutrientDetailsContext();
            NutrientDetailRows = new ProductionOrderProjectNutrientDetailRowCollection();
            NutrientsContext = CreateNutrientsContext();

            await CreateFormContexts();
            await RefreshNutrients();
        }

        /// <summary>
        /// Rows and the constraint sequence come back together from the controller, and analysis
        /// values are calculated on the new rows before the sequence is applied.
        /// _disableRefreshDetail stays set during this so that grid selection changes caused by
        /// swapping rows do not start detail builds. It is cleared before the final reselect, so a
        /// selection change raised by the grid can load details again.
        /// </summary>
        private async Task RefreshNutrients()
        {
            using (new BusyIndicator(this, NutrientsContext))
            {
                _disableRefreshDetail = true;

                (Nutrients, _nutrientSequenceFromConstraints) = await NutrientsController.BuildNutrientOverviewRows();

                await NutrientsController.CalculateAnalysisValues();

                ApplyNutrientSelectionSequence();
                _disableRefreshDetail = false;

                ReselectSelectedItem();
            }
        }

        /// <summary>
        /// If the grid lost its selection, the stored sequence id is used to pick the row again
        /// first. Analysis values are recalculated before the detail rows are rebuilt, and
        /// SelectedNutrientChanged still returns early when nothing is selected or the state is not
        /// synced.
        /// </summary>
        private async Task RefreshNutrientDetails()
        {
            if (NutrientsContext.SelectedItem == null)
            {
                ReselectSelectedItem();
            }

            using (new BusyIndicator(this, NutrientsContext, NutrientsDetailContext))
            {
                await NutrientsController.CalculateAnalysisValues();

                await SelectedNutrientChanged(NutrientsContext.SelectedItem as ProductionOrderProjectNutrientOverviewRow);
            }
        }

        /// <summary>
        /// The selector form gets the possible tables loaded in InitializeNutrients and reports
        /// choices through NotifyChangedNutrientSelectionTable.
        /// </summary>
        private async Task CreateFormContexts()
        {
            NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, PossibleNutrientSelectionTables, NotifyChangedNutrientSelectionTable);
            CreateAndSetNutrientButtons();
        }

        /// <summary>
        /// Compares ids with null propagation. Picking the table already set, or null while none is
        /// set, does nothing. Clearing a set table passes null to the controller.
        /// NutrientSelectionTable itself is not assigned here;
        /// OnAfterNutrientSelectionTableSelected does that.
        /// </summary>
        private async Task NotifyChangedNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            if (NutrientSelectionTable?.Id != nutrientSelectionTable?.Id)
            {
                await NutrientsController.OnNutrientSelectionTableSelected(nutrientSelectionTable);
            }
        }

        /// <summary>
        /// User sorting is cleared so that the order from the sequencer is what the grid shows. The
        /// invoke is null-conditional because the grid may not provide a clear action.
        /// </summary>
        private void ApplyNutrientSelectionTable()
        {
            //Implementation like Production Nutrients
            NutrientsContext.ClearUserSorting?.Invoke();

            // Reapply only with the new sequence if the rows have been mapped
            if (Nutrients.Any())
            {
                ApplyNutrientSelectionSequence();
            }
        }

        /// <summary>
        /// With no table chosen, the sequence covers every sequenced nutrient from the helper's
        /// list. With a table, the full table is fetched by id and its values are turned into a
        /// sequence for the project's animal type, combined with the sequence from constraints.
        /// </summary>
        private void ApplyNutrientSelectionSequence()
        {
            _disableRefreshDetail = true;

            if (NutrientSelectionTable == null)
            {
                var nutrients = _viewModelHelper.ListNutrients;
                NutrientSequence = NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds(nutrients);
            }
            else
            {
                var nutrientSelectionTable = _viewModelHelper.GetNutrientSelectionTable(NutrientSelectionTable.Id);
                NutrientSequence = nutrientSelectionTable.NutrientSelectionValues
                    .GetNutrientSequenceForAnimalTypeWithType(Entity.AnimalTypeId, _nutrientSequenceFromConstraints);
            }

            // The sequencer orders overview rows by their SequenceId according to
            // NutrientSequence; the grid picks it up through its DynamicSequencer lambda.
            NutrientContextSequencer = new NorrorelSequencer<ProductionOrderProjectNutrientOverviewRow, int>(x => x.SequenceId, NutrientSequence, null);

            // Example: sequence [12, 5, 9], rows exist for 5 and 9, and the selected id is 7.
            // Since 7 is not in the sequence, the first id that has a row is chosen, giving 5, and
            // the nutrient id and constraint type are cleared. When the selected id is zero, the
            // same fallback runs but those two values are left as they are.
            if (SelectedNutrientSequenceId == 0)
            {
                // Use default selected item when nutrient is not set (selected nutrient id = 0)
                EnsureSelectedItem();
            }
            else if (!NutrientSequence.Contains(SelectedNutrientSequenceId))
            {
                // Use default selected item when it has been excluded in nutrient selection table
                EnsureSelectedItem();
                SelectedNutrientId = 0;
                SelectedNutrientConstraintType = null;
            }

            _disableRefreshDetail = false;

            ReselectSelectedItem();
        }

        /// <summary>
        /// Walks the sequence in display order and takes the first id that has an overview row; the
        /// result is zero when the sequence is empty or no id has a row.
        /// </summary>
        private void EnsureSelectedItem()
        {
            SelectedNutrientSequenceId = NutrientSequence.FirstOrDefault(sequenceId => Nutrients.Any(x => x.SequenceId == sequenceId));
        }

        /// <summary>
        /// A zero id leaves the grid selection untouched. A non-zero id with no matching row sets
        /// the grid selection to null, because FirstOrDefault returns null.
        /// </summary>
        private void ReselectSelectedItem()
        {
            if (SelectedNutrientSequenceId != 0)
            {
                NutrientsContext.SelectedItem = Nutrients.FirstOrDefault(x => x.SequenceId == SelectedNutrientSequenceId);
            }
        }

        /// <summary>
        /// The actions button is created once and reused. Its items are replaced with the overview
        /// grid's context menu on each call, and a new collection is assigned so that
        /// NutrientButtons raises a change.
        /// </summary>
        private void CreateAndSetNutrientButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            if (ActionsButton == null)
            {
                ActionsButton = new NorrorelMenuButton(
                    NorrorelTranslateToken.Button_Actions,
                    NorrorelImage.Dots,
                    null,
                    () => true
                );
            }

            ActionsButton.Items = NutrientsContext?.ContextMenuItems;

            buttons.Add(ActionsButton);

            NutrientButtons = buttons;
        }

        /// <summary>
        /// The flag is stored for detail rows built later and pushed onto existing rows only after
        /// initialization, because the detail collection is created in InitializeNutrients. The
        /// work is synchronous and a completed task is returned.
        /// </summary>
        public Task ApprovedOrArchivedProductionOrdersChanged(bool isAnyProductionOrderApprovedOrArchived)
        {
            IsAnyProductionOrderApprovedOrArchived = isAnyProductionOrderApprovedOrArchived;

            if (IsInitialized)
            {
                NutrientDetailRows.ForEach(row => row.IsAnyProductionOrderApprovedOrArchived = isAnyProductionOrderApprovedOrArchived);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the chosen table. It is applied to the grid at once when the part is active;
        /// otherwise it is applied on the next activation.
        /// </summary>
        public void OnAfterNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;

            if (IsActive)
            {
                ApplyNutrientSelectionTable();
            }
            else
            {
                RefreshNutrientSelectionTableOnNextActivate();
            }
        }

        /// <summary>
        /// Reacts only when the edited constraint matches both the selected nutrient id and the
        /// name of the selected constraint type. Even while the part is active it only sets the
        /// flag, so the details are rebuilt on the next activation.
        /// </summary>
        public void OnNutrientConstraintValueChanged(int nutrientId, string constraintTypeName)
        {
            if (IsInitialized && SelectedNutrientId == nutrientId && SelectedNutrientConstraintType.Name == constraintTypeName)
            {
                RefreshOnNextActivate();
            }
        }

        public async Task OnAfterSolutionChanged()
        {
            await RefreshInstantlyOrDelayed();
        }

        /// <summary>
        /// Nothing happens when the state has not changed. Before initialization only the value is
        /// stored, since the grids do not exist yet.
        /// </summary>
        public async Task SyncStateChanged(bool synced)
        {
            if (Synced != synced)
            {
                Synced = synced;
                if (IsInitialized)
                {
                    await RefreshInstantlyOrDelayed();
                }
            }
        }

        /// <summary>
        /// While active, rows are reloaded and details are rebuilt for the current selection; the
        /// explicit call also covers the case where the selected row did not change. While
        /// inactive, only a detail refresh is flagged; the overview rows are reloaded on activation
        /// only when no constraint sequence is held.
        /// </summary>
        private async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await RefreshNutrients();
                await SelectedNutrientChanged(NutrientsContext.SelectedItem as ProductionOrderProjectNutrientOverviewRow);
            }
            else
            {
                RefreshOnNextActivate();
            }
        }

        /// <summary>
        ///     Flags that the next OnActivated should also invoke <see cref="RefreshNutrientDetails" />
        /// </summary>
        public void RefreshOnNextActivate()
        {
            _refreshDetailsOnActivated = true;
        }

        /// <summary>
        ///     Flags that the next OnActivated should also invoke <see cref="ApplyNutrientSelectionTable" />
        /// </summary>
        public void RefreshNutrientSelectionTableOnNextActivate()
        {
            _applyNutrientSelectionTableOnActivate = true;
        }

        /// <summary>
        /// Single-select overview grid. Its Refresh menu entry needs read access, and items and
        /// sequencer are given as lambdas, so the grid always reads the current Nutrients and
        /// sequencer after they are replaced.
        /// </summary>
        private NorrorelGridContext<ProductionOrderProjectNutrientOverviewRow> CreateNutrientsContext()
        {
            var context = new NorrorelGridContext<ProductionOrderProjectNutrientOverviewRow>();

            context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
            context.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.NutrientValueType.DisplayValue);
            context.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethod);

            context.IsMultiSelect = false;

            context.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(
                    BestmixToken.Button_RefreshNutrients,
                    NorrorelImage.Refresh,
                    CommandBuilder.CreateAsync(async o => await RefreshNutrients()),
                    () => HasAccessRead
                )
            };


            // Add nutrients overview rows
            context.DynamicItems = () => Nutrients;
            // Row change triggers details overview rows refresh
            context.SelectedItemChanged = SelectedNutrientChanged;

            context.DynamicSequencer = () => NutrientContextSequencer;

            // Load and Save user settings
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(_nutrientGridSettingKey));

            context.ShowAutoFilterRow = true;
            return context;
        }

        /// <summary>
        /// Does nothing for a null row, when not synced, or while rows and sequence are being
        /// rebuilt. Existing detail rows are cleared first. A row without read permission leaves
        /// the detail grid empty with a null header and keeps the stored selection ids unchanged.
        /// </summary>
        private async Task SelectedNutrientChanged(ProductionOrderProjectNutrientOverviewRow row)
        {
            //Implementation like Production Nutrients
            if (row == null || !Synced || _disableRefreshDetail)
            {
                return;
            }

            using (new BusyIndicator(this, NutrientsContext, NutrientsDetailContext))
            {
                NutrientDetailRows.Clear();

                if (row.HasReadPermission)
                {
                    SelectedNutrientId = row.NutrientId;
                    SelectedNutrientConstraintType = row.NutrientValueType;
                    SelectedNutrientSequenceId = row.SequenceId;
                    var newRows = await NutrientsController.BuildNutrientDetailRows(row.NutrientId, row.NutrientValueType, IsAnyProductionOrderApprovedOrArchived);
                    NutrientDetailHeader = row.DisplayValue.AsToken() ?? NorrorelTranslateToken.NullToken;
                    NutrientDetailRows.AddRange(newRows);
                }
                else
                {
                    NutrientDetailHeader = NorrorelTranslateToken.NullToken;
                }
            }
        }

        /// <summary>
        /// Detail grid for one nutrient and constraint type. Rows blocked by security are hidden,
        /// custom row colouring is on, and the auto filter row is off.
        /// </summary>
        private NorrorelGridContext<ProductionOrderProjectNutrientDetailRow> CreateNutrientDetailsContext()
        {
            var context = new NorrorelGridContext<ProductionOrderProjectNutrientDetailRow> { ShowAutoFilterRow = false };

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                 .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_ProductCode, x => x.ProductCode);
            context.AddFieldLabel(BestmixToken.Field_ProductSite, x => x.ProductSite);
            context.AddFieldLabel(BestmixToken.Field_ProductCustomer, x => x.ProductCustomer)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_ProductDescription, x => x.ProductDescription);
            context.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use);

            // Given with each restrictions decorator. The list holds every value
            // AnalysisRestrictionsDecorator reads, plus VisualTarget and DisplayValueOnType.
            var arRestrictionsDecoratorFieldNames = new Expression<Func<ProductionOrderProjectNutrientDetailRow, object>>[]
            {
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualTarget,
                x => x.DisplayValueOnType,
                x => x.CalculatedDisplayValueOnType,
                // for equation icons
                x => x.MinimumFromEquation,
                x => x.MaximumFromEquation,
                x => x.LowerLimitFromEquation,
                x => x.UpperLimitFromEquation,
                x => x.TargetFromEquation,
                x => x.SupplyFromEquation
            };

            // Both PO value columns are read-only. The starred column shows DisplayValueOnType,
            // while its decoration is still judged against the calculated value.
            context.AddFieldNumeric(BestmixToken.Field_POValueStar, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.DisplayValueOnType)), arRestrictionsDecoratorFieldNames);

            context.AddFieldNumeric(BestmixToken.Field_POValue, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.CalculatedDisplayValueOnType)), arRestrictionsDecoratorFieldNames);

            context.AddFieldNumeric(BestmixToken.Field_ProductValue, x => x.ProductDisplayValueOnType, false, x => x.NumberOfDecimals)
                .WithDecorator(ProductCalculatedDisplayValueDecorator);

            // Minimum, Maximum and Target are editable and send each edit through
            // SetFormulaNutrientConstraintValue with the property name. Rows become read-only when
            // any production order is approved or archived.
            context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, true, x => x.NumberOfDecimals,
                    (arg) => SetFormulaNutrientConstraintValue(nameof(ProductionOrderProjectNutrientDetailRow.VisualMinimum), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectNutrientDetailRow>(x => x.IsAnyProductionOrderApprovedOrArchived)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.VisualMinimum)), arRestrictionsDecoratorFieldNames);

            context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, true, x => x.NumberOfDecimals,
                    (arg) => SetFormulaNutrientConstraintValue(nameof(ProductionOrderProjectNutrientDetailRow.VisualMaximum), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectNutrientDetailRow>(x => x.IsAnyProductionOrderApprovedOrArchived)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.VisualMaximum)), arRestrictionsDecoratorFieldNames);

            // Lower and upper limits are editable only with the manage-limits permission, and are
            // also read-only on approved or archived rows.
            context.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, HasFunctionManageLowerAndUpperLimits, x => x.NumberOfDecimals,
                    (arg) => SetFormulaNutrientConstraintValue(nameof(ProductionOrderProjectNutrientDetailRow.VisualLowerLimit), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectNutrientDetailRow>(x => x.IsAnyProductionOrderApprovedOrArchived)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.VisualLowerLimit)), arRestrictionsDecoratorFieldNames);

            context.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, HasFunctionManageLowerAndUpperLimits, x => x.NumberOfDecimals,
                    (arg) => SetFormulaNutrientConstraintValue(nameof(ProductionOrderProjectNutrientDetailRow.VisualUpperLimit), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectNutrientDetailRow>(x => x.IsAnyProductionOrderApprovedOrArchived)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.VisualUpperLimit)), arRestrictionsDecoratorFieldNames);

            context.AddFieldNumeric(BestmixToken.Field_Target, x => x.VisualTarget, true, x => x.NumberOfDecimals,
                    (arg) => SetFormulaNutrientConstraintValue(nameof(ProductionOrderProjectNutrientDetailRow.VisualTarget), arg))
                .WithDynamicIsReadonly<ProductionOrderProjectNutrientDetailRow>(x => x.IsAnyProductionOrderApprovedOrArchived)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderProjectNutrientDetailRow.VisualTarget)), arRestrictionsDecoratorFieldNames);

            context.AddFieldNumeric(BestmixToken.Field_DifferenceAbs, x => x.VisualDifferenceAbsolute, false, x => x.NumberOfDecimals);
            // The percentage difference uses a fixed two decimals instead of the row's
            // NumberOfDecimals.
            context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualDifferencePercentage, false, 2);

            context.DynamicItems = () => NutrientDetailRows;
            context.HideEntitiesBlockedBySecurity = true;
            context.EnableCustomRowColoring = true;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(_detailGridSettingKey));
            return context;
        }

        /// <summary>
        /// Conditional formatting on the detail grid is turned off while the edit is processed. The
        /// argument carries the row's formula typed id, nutrient id, edited field name, value type
        /// name and new cell value. After the controller has handled it, the equation icon for that
        /// field is updated. Rows that are not detail rows are ignored.
        /// </summary>
        private async Task SetFormulaNutrientConstraintValue(string fieldName, RowCellValue arg)
        {
            using (new ConditionalFormattingDisabler(NutrientsDetailContext))
            {
                if (arg.CurrentRow is ProductionOrderProjectNutrientDetailRow row)
                {
                    var argument = new Bestmix.Domain.FunctionArguments.ProductionOrders.ProductionOrderSetNutrientValueArg(row.FormulaTypedId, row.NutrientId, fieldName, row.NutrientValueTypeName, arg.CellValue);
                    await NutrientsController.OnNutrientConstraintValueEdited(argument);
                    Bestmix.Frontend.ViewModels.Helpers.ProductionOrderHelper.UpdateEquationIcon(row, fieldName);
                }
            }
        }

        /// <summary>
        /// Casts without a check, so it is meant only for detail grid cells. The field name tells
        /// the shared restrictions decorator which cell it is styling, and the calculated value,
        /// not the starred one, is what gets compared with the limits.
        /// </summary>
        private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var row = (ProductionOrderProjectNutrientDetailRow)x.CurrentRow;

            var valueOnType = row.CalculatedDisplayValueOnType;
            var minimum = row.VisualMinimum;
            var maximum = row.VisualMaximum;
            var lowerLimit = row.VisualLowerLimit;
            var upperLimit = row.VisualUpperLimit;

            var restrictionArgs = new RestrictionsDecoratorArg(
                fieldName,
                minimum,
                maximum,
                lowerLimit,
                upperLimit,
                valueOnType,
                row,
                row.MinimumFromEquation,
                row.MaximumFromEquation,
                row.LowerLimitFromEquation,
                row.UpperLimitFromEquation,
                row.TargetFromEquation,
                row.SupplyFromEquation,
                row.CalculatedDisplayValueOnType
            );

            return CommonGridCellDecorators.RestrictionsDecorator(restrictionArgs);
        }

        /// <summary>
        /// A null flag counts as false. Cells whose product value was calculated by an equation get
        /// the equation icon and its message; all other cells get an empty decoration.
        /// </summary>
        private static NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
        {
            var decoration = new NorrorelGridCellDecoration();

            var row = (ProductionOrderProjectNutrientDetailRow)x.CurrentRow;

            if (row.ProductCalculatedDisplayValueOnType.GetValueOrDefault())
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }

            return decoration;
        }
    }
}
