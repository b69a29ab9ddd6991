/*
 * Drives the nutrients tab of a formula project editor. A master grid lists the project's
 * nutrients in the order given by a nutrient selection table, and a detail grid shows one row per
 * formula for the selected nutrient, with its calculated value and editable constraint limits.
 * OnInitialized chooses the selection table from a stored user setting, builds the nutrient order
 * through ApplyNutrientSelection, and then creates the nutrients grid, its buttons and the detail
 * grid. Choosing a nutrient loads its detail rows from the server through SelectedNutrientChanged.
 * Change notifications from the parent editor either refresh at once while the tab is active or
 * set RefreshNutrientDetail, so that OnActivated refreshes later.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    /// <summary>
    /// The five type parameters are passed unchanged to the parent FormulaProjectEditViewModel
    /// cast, so a host editor must use exactly the same type arguments or the parent lookup yields
    /// null.
    /// </summary>
    public abstract class FormulaProjectNutrientsViewModel<
        TFormulaProject,
        TFormulaProjectTemplate,
        TFormula,
        TFormulaTemplate,
        TListFormula> : EditViewModelPartBase<TFormulaProject>, IFormulaProjectNutrientsViewModel,
        IHasNutrientSelectionTable,
        IHasBlockedViewModel
        where TFormulaProject : FormulaProject, new()
        where TFormulaProjectTemplate : FormulaProjectTemplate, new()
        where TFormula : Formula, new()
        where TFormulaTemplate : Norrorel.Framework.DomainObjects.DomainObject, Domain.DomainObjectInterfaces.IHasParameterSelectionValues,
            Domain.DomainObjectInterfaces.IHasExtraInformationValues, Domain.DomainObjectInterfaces.IHasNutrientSelectionTableSelection, new()
        where TListFormula : class, IListFormula, new()
    {
        /// <summary>
        /// Decides whether the lower and upper limit columns in the detail grid are editable.
        /// </summary>
        public abstract bool HasFunctionManageLowerAndUpperLimits { get; }

        /// <summary>
        /// Decides whether the target column is editable, and is also passed to the restrictions
        /// decorator as errorOnRow.
        /// </summary>
        public abstract bool HasFunctionManageNutrientTargets { get; }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Nutrients;

        /// <summary>
        /// The cast uses "as", so this is null when the parent is of another type or generic shape.
        /// ProjectTemplate and the user setting keys dereference it directly, so the part must be
        /// hosted inside a matching editor.
        /// </summary>
        [AllowNull]
        public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>
            FormulaProjectEditViewModel => ParentViewModel as
                FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>;

        protected TFormulaProjectTemplate ProjectTemplate => FormulaProjectEditViewModel.ProjectTemplate;

        /// <summary>
        /// Layout of the nutrients view, loaded in OnInitialized from the
        /// FP_Nutrients_LayoutControl key of the parent's user template.
        /// </summary>
        private IControlUserSetting? _layoutControlUserSetting;

        [AllowNull]
        public IControlUserSetting LayoutControlUserSetting
        {
            get => _layoutControlUserSetting;

            set
            {
                if (Equals(_layoutControlUserSetting, value))
                    return;

                _layoutControlUserSetting = value;
                OnPropertyChanged(nameof(LayoutControlUserSetting));
            }
        }

        /// <summary>
        /// Deferred refresh flag. RefreshOnNextActivate sets it, and OnActivated reloads the detail
        /// rows and the sequence and then clears it.
        /// </summary>
        private bool _refreshNutrientDetail;

        protected bool RefreshNutrientDetail
        {
            get => _refreshNutrientDetail;

            set
            {
                if (_refreshNutrientDetail == value)
                    return;

                _refreshNutrientDetail = value;
                OnPropertyChanged(nameof(RefreshNutrientDetail));
            }
        }

        /// <summary>
        /// Key under which the chosen selection table id is stored as a string.
        /// SelectNutrientSelectionTable writes it, and OnActivated parses it to detect a table
        /// changed elsewhere.
        /// </summary>
        public NorrorelUserSettingKey FormulaAnalysisNstKey =>
            FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisNst);

        private NorrorelMenuItemCollection? _nutrientsButtons;

        [AllowNull]
        public NorrorelMenuItemCollection NutrientsButtons
        {
            get => _nutrientsButtons;

            set
            {
                if (Equals(_nutrientsButtons, value))
                    return;

                _nutrientsButtons = value;
                OnPropertyChanged(nameof(NutrientsButtons));
            }
        }

        /// <summary>
        /// Created only once by CreateNutrientsButtons; later calls reuse it and replace only its
        /// items.
        /// </summary>
        private NorrorelMenuButton? _actionsButton;

        [AllowNull]
        protected NorrorelMenuButton ActionsButton
        {
            get => _actionsButton;

            set
            {
                if (Equals(_actionsButton, value))
                    return;

                _actionsButton = value;
                OnPropertyChanged(nameof(ActionsButton));
            }
        }

        /// <summary>
        /// Form for picking the nutrient selection table; picking a table calls
        /// SelectNutrientSelectionTable.
        /// </summary>
        private INorrorelFormContext? _nutrientSelectionTableFormContext;

        [AllowNull]
        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get => _nutrientSelectionTableFormContext;

            set
            {
                if (Equals(_nutrientSelectionTableFormContext, value))
                    return;

                _nutrientSelectionTableFormContext = value;
                OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
            }
        }

        /// <summary>
        /// The table currently chosen by the user. When null, ApplyNutrientSelection falls back to
        /// the template's default table.
        /// </summary>
        private ListNutrientSelectionTable? _nutrientSelectionTable;

        [AllowNull]
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => _nutrientSelectionTable;

            set
            {
                if (Equals(_nutrientSelectionTable, value))
                    return;

                _nutrientSelectionTable = value;
                OnPropertyChanged(nameof(NutrientSelectionTable));
            }
        }

        /// <summary>
        /// Copied from the project template during OnInitialized.
        /// </summary>
        private bool _mandatoryNST;

        public bool MandatoryNST
        {
            get => _mandatoryNST;

            set
            {
                if (_mandatoryNST == value)
                    return;

                _mandatoryNST = value;
                OnPropertyChanged(nameof(MandatoryNST));
            }
        }

        /// <summary>
        /// Cache of the values of the table whose id is in NutrientSelectionTableId.
        /// ApplyNutrientSelection reuses it when the resolved id has not changed, so the table is
        /// not fetched again.
        /// </summary>
        private NutrientSelectionValueCollection? _nutrientSelectionValueCollection;

        [AllowNull]
        protected NutrientSelectionValueCollection? NutrientSelectionValueCollection
        {
            get => _nutrientSelectionValueCollection;

            set
            {
                if (Equals(_nutrientSelectionValueCollection, value))
                    return;

                _nutrientSelectionValueCollection = value;
                OnPropertyChanged(nameof(NutrientSelectionValueCollection));
            }
        }

        /// <summary>
        /// Id of the table whose values are cached, which is not always the user's choice. It can
        /// hold the template's default id when no table is chosen.
        /// </summary>
        private int? _nutrientSelectionTableId;

        protected int? NutrientSelectionTableId
        {
            get => _nutrientSelectionTableId;

            set
            {
                if (_nutrientSelectionTableId == value)
                    return;

                _nutrientSelectionTableId = value;
                OnPropertyChanged(nameof(NutrientSelectionTableId));
            }
        }

        private INorrorelGridContext? _nutrientsContext;

        [AllowNull]
        public INorrorelGridContext NutrientsContext
        {
            get => _nutrientsContext;

            set
            {
                if (Equals(_nutrientsContext, value))
                    return;

                _nutrientsContext = value;
                OnPropertyChanged(nameof(NutrientsContext));
            }
        }

        private FormulaProjectNutrient? _selectedNutrient;

        /// <summary>
        /// The setter also raises NutrientDetailHeader because that header is derived from this
        /// value.
        /// </summary>
        [AllowNull]
        public FormulaProjectNutrient SelectedNutrient
        {
            get => _selectedNutrient;

            set
            {
                if (Equals(_selectedNutrient, value))
                    return;

                _selectedNutrient = value;
                OnPropertyChanged(nameof(NutrientDetailHeader));
                OnPropertyChanged(nameof(SelectedNutrient));
            }
        }

        public NorrorelTranslateToken NutrientDetailHeader => SelectedNutrient?.DisplayToken ?? NorrorelTranslateToken.Empty;

        /// <summary>
        /// Constraint type captured when the nutrient was selected. FormulaAnalysisChanged compares
        /// both it and the nutrient id before it schedules a refresh.
        /// </summary>
        private BestmixFormulaNutrientValueType _selectedNutrientConstraintType;

        protected BestmixFormulaNutrientValueType SelectedNutrientConstraintType
        {
            get => _selectedNutrientConstraintType;

            set
            {
                if (Equals(_selectedNutrientConstraintType, value))
                    return;

                _selectedNutrientConstraintType = value;
                OnPropertyChanged(nameof(SelectedNutrientConstraintType));
            }
        }

        /// <summary>
        /// Orders grid rows by SequenceId following Sequence. A new one is created on each
        /// ApplyNutrientSelection, and the grid reads it through the DynamicSequencer lambda, so it
        /// always gets the current instance.
        /// </summary>
        private NorrorelSequencer<FormulaProjectNutrient, int>? _nutrientContextSequencer;

        [AllowNull]
        public NorrorelSequencer<FormulaProjectNutrient, int> NutrientContextSequencer
        {
            get => _nutrientContextSequencer;

            set
            {
                if (Equals(_nutrientContextSequencer, value))
                    return;

                _nutrientContextSequencer = value;
                OnPropertyChanged(nameof(NutrientContextSequencer));
            }
        }

        /// <summary>
        /// Ordered sequence ids of the nutrients to show. It is null until ApplyNutrientSelection
        /// first runs, and SelectFirstItem does nothing while it is null.
        /// </summary>
        private List<int>? _sequence;

        [AllowNull]
        public List<int> Sequence
        {
            get => _sequence;

            set
            {
                if (Equals(_sequence, value))
                    return;

                _sequence = value;
                OnPropertyChanged(nameof(Sequence));
            }
        }

        /// <summary>
        /// Detail grid that lists, per formula, the values and constraints for SelectedNutrient.
        /// </summary>
        private INorrorelGridContext? _formulaProjectNutrientsDetailContext;

        [AllowNull]
        public INorrorelGridContext FormulaProjectNutrientsDetailContext
        {
            get => _formulaProjectNutrientsDetailContext;

            set
            {
                if (Equals(_formulaProjectNutrientsDetailContext, value))
                    return;

                _formulaProjectNutrientsDetailContext = value;
                OnPropertyChanged(nameof(FormulaProjectNutrientsDetailContext));
            }
        }

        private FormulaProjectNutrientsDetailRowCollection? _formulaProjectNutrientsDetailRowCollection;

        [AllowNull]
        public FormulaProjectNutrientsDetailRowCollection FormulaProjectNutrientsDetailRowCollection
        {
            get => _formulaProjectNutrientsDetailRowCollection;

            set
            {
                if (Equals(_formulaProjectNutrientsDetailRowCollection, value))
                    return;

                _formulaProjectNutrientsDetailRowCollection = value;
                OnPropertyChanged(nameof(FormulaProjectNutrientsDetailRowCollection));
            }
        }

        /// <summary>
        /// Fixed filter applied to the detail grid through DynamicFixedFilter. A filter without
        /// fields, as built for site -1, shows every site.
        /// </summary>
        private NorrorelFilter<FormulaProjectNutrientsDetailRow>? _formulaSiteFilter;

        [AllowNull]
        public NorrorelFilter<FormulaProjectNutrientsDetailRow>? FormulaSiteFilter
        {
            get => _formulaSiteFilter;

            set
            {
                if (Equals(_formulaSiteFilter, value))
                    return;

                _formulaSiteFilter = value;
                OnPropertyChanged(nameof(FormulaSiteFilter));
            }
        }

        /// <summary>
        /// Default message built from the generic project and formula types. OnInitialized replaces
        /// it for recipe and ration projects.
        /// </summary>
        private BlockedViewModel _blockedViewModel = new(BestmixToken.UILabel_BlockedNutrients.WithParamsToLower(
            NorrorelDomainType.GetByType<TFormulaProject>().TranslateToken,
            NorrorelDomainType.GetByType<TFormula>().TranslateTokenPlural));

        [AllowNull]
        public BlockedViewModel BlockedViewModel
        {
            get => _blockedViewModel;

            set
            {
                if (Equals(_blockedViewModel, value))
                    return;

                _blockedViewModel = value;
                OnPropertyChanged(nameof(BlockedViewModel));
            }
        }

        /// <summary>
        /// Evaluated on each access. It is true when at least one formula of the project lacks read
        /// permission. Entity must already be loaded.
        /// </summary>
        public bool IsBlockingState => Entity!.Formulas.Any(x => !x.Formula.HasReadPermission);

        /// <summary>
        /// The steps run in a fixed order. The table must be selected before ApplyNutrientSelection
        /// builds Sequence, and the nutrients grid must exist before CreateNutrientsButtons reads
        /// its context menu items.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // Recipe and ration projects get their own wording. Any other project type keeps the
            // message built by the field initializer.
            BlockedViewModel = Entity switch
            {
                RecipeProject => new BlockedViewModel(BestmixToken.UILabel_BlockedNutrients.WithParamsToLower(
                    BestmixDomainType.RecipeProject.TranslateToken,
                    BestmixDomainType.Recipe.TranslateTokenPlural)),

                RationProject => new(BestmixToken.UILabel_BlockedNutrients.WithParamsToLower(
                    BestmixDomainType.RationProject.TranslateToken,
                    BestmixDomainType.Ration.TranslateTokenPlural)),

                _ => BlockedViewModel
            };

            // Candidate tables allowed by the project template; the same list feeds both the
            // selection step and the picker form.
            var possibleNstTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ProjectTemplate);

            LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Nutrients_LayoutControl));

            // Hands this view model, the candidate tables and the stored key to the helper before
            // ApplyNutrientSelection, which reads NutrientSelectionTable.
            await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNstTables, FormulaAnalysisNstKey);

            // The false argument and the callback configure the picker. Picking a table later runs
            // SelectNutrientSelectionTable, not this initialization.
            NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(
                this, possibleNstTables,
                SelectNutrientSelectionTable,
                false);

            MandatoryNST = ProjectTemplate.MandatoryNST;

            await ApplyNutrientSelection();

            // The buttons are built after the grid because the Actions button takes its items from
            // NutrientsContext.ContextMenuItems.
            CreateAndSetNutrientsContext();
            CreateNutrientsButtons();
            CreateAndSetNutrientDetailsContext();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Raised on each activation because formula permissions can change while the tab is
            // hidden, and the property has no field of its own.
            NotifyOfPropertyChange(() => IsBlockingState);
            
            // While blocked, nothing is refreshed. The flag makes the next unblocked activation
            // run a full RefreshNutrients instead of the lighter detail refresh.
            if (IsBlockingState)
            {
                _invokeFullRefresh = true;
                return;
            }

            // The Nutrient Selection Table may have changed when the parent formula project was being recalculated
            // by the Optimizer.
            // The same goes for when the allowed "BestmixSetting:NutrientDosing_Max_BlockCount" count is exceeded in which
            // case the nutrient selection table was "silently reset" to a valid value.

            var resultIsInteger = int.TryParse(UserSettingsService.Data.GetValueForKey(FormulaAnalysisNstKey.Name), out var settingValue);
            // A missing or non-numeric setting skips the check. For example, a stored "12" while
            // the current table id is 7, or while no table is set, reloads the selection and the
            // sequence.
            if (resultIsInteger)
            {               
                if (!Equals(settingValue, NutrientSelectionTable?.Id))
                {
                    var possibleNstTables = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(ProjectTemplate);
                    await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNstTables, FormulaAnalysisNstKey);

                    await ApplyNutrientSelection();
                }
            }

            // A pending full refresh takes precedence. RefreshNutrients asks the server to refresh
            // the nutrients and reapplies the sequence, and a pending RefreshNutrientDetail flag
            // stays set for a later activation.
            if (_invokeFullRefresh)
            {
                await RefreshNutrients();
                _invokeFullRefresh = false;
            }
            else if (RefreshNutrientDetail)
            {
                // Reloads the detail rows for the nutrient still selected in the grid before
                // reapplying the sequence.
                await SelectedNutrientChanged(NutrientsContext.SelectedItem as FormulaProjectNutrient);
                await ApplyNutrientSelection();
                RefreshNutrientDetail = false;
            }

            // Makes sure a nutrient is shown after any of the paths above, for example after a
            // table change removed the previous selection.
            if (NutrientsContext.SelectedItem == null)
                await SelectFirstItem();
        }

        /// <summary>
        /// Picks the first id in Sequence that matches a nutrient of the project. For example, with
        /// Sequence [5, 3, 9] and nutrients whose sequence ids are 3 and 9, id 5 is skipped and the
        /// nutrient with SequenceId 3 is selected.
        /// </summary>
        private async Task SelectFirstItem()
        {
            if (Sequence != null)
            {
                FormulaProjectNutrient? firstItem = null;

                // With an empty Sequence, firstItem stays null, so the grid selection is cleared
                // and SelectedNutrientChanged empties the detail rows.
                if (Sequence.Count > 0)
                {
                    var selectedNutrientSequenceId = Sequence.FirstOrDefault(
                        sequenceId => Entity!.Nutrients.Any(x => x.SequenceId == sequenceId));

                    firstItem = Entity!.Nutrients.FirstOrDefault(x => x.SequenceId == selectedNutrientSequenceId);
                }

                NutrientsContext.CurrentItem = firstItem;
                NutrientsContext.SelectedItem = firstItem;

                await SelectedNutrientChanged(firstItem);
            }
        }

        /// <summary>
        /// Points the old grid at an empty collection before replacing it, so it no longer lists
        /// the refreshed entity's nutrients. The grid and buttons are then rebuilt and the first
        /// nutrient is selected again.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();

            if (NutrientsContext != null)
                NutrientsContext.DynamicItems = () => new FormulaProjectNutrientCollection();

            CreateAndSetNutrientsContext();
            // Rebuilt because the Actions button must point at the new context's menu items.
            CreateNutrientsButtons();
            await SelectFirstItem();

        }

        /// <summary>
        /// Set when activation happens in a blocking state; OnActivated consumes and clears it.
        /// </summary>
        private bool _invokeFullRefresh;

        /// <summary>
        /// Called when pricelist has changed and formula materials have become enabled, resets NutrientsView
        /// </summary>
        /// <param name="formulaTypedId">TypedId of changed FormulaMaterial</param>
        public void OnAfterPricelistChanged(NorrorelTypedId formulaTypedId)
        {
            // Only the rows of the changed formula are affected, because the typed id is passed on
            // as the filter.
            if (IsInitialized)
                ClearNutrientSensitivity(formulaTypedId);
        }

        public void OnAfterSetFormulaMaterialValue(NorrorelTypedId formulaTypedId)
        {
            if (IsInitialized)
                ClearNutrientSensitivity(formulaTypedId);
        }

        /// <summary>
        /// Same handling as a pricelist or value change: only rows of the given formula are passed
        /// to ClearSensitivity.
        /// </summary>
        public void OnAfterConstraintTypeChanged(NorrorelTypedId formulaTypedId)
        {
            if (IsInitialized)
                ClearNutrientSensitivity(formulaTypedId);
        }

        /// <summary>
        /// Reacts only when the change concerns the nutrient and constraint type currently shown,
        /// and it always defers the reload to the next activation.
        /// </summary>
        public void FormulaAnalysisChanged(int nutrientId, BestmixFormulaNutrientValueType constraintType)
        {
            if (IsInitialized && SelectedNutrient?.Id == nutrientId && SelectedNutrientConstraintType == constraintType)
                RefreshOnNextActivate();
        }

        public async Task OnAfterExecuteEquation() =>
            await RefreshInstantlyOrDelayed();

        public async Task OnAfterOptimize() =>
            await RefreshInstantlyOrDelayed();

        /// <summary>
        /// Takes the value of IsInitialized, so before initialization the flag stays false;
        /// OnInitialized then builds the state from scratch anyway.
        /// </summary>
        public void RefreshOnNextActivate() =>
            RefreshNutrientDetail = IsInitialized;

        /// <summary>
        /// While the tab is visible and initialized, the detail rows and sequence are reloaded at
        /// once. Otherwise the work waits for OnActivated.
        /// </summary>
        protected async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await SelectedNutrientChanged(NutrientsContext.SelectedItem as FormulaProjectNutrient);
                await ApplyNutrientSelection();
            }
            else
                RefreshOnNextActivate();
        }

        /// <summary>
        /// Triggered when filter in the select box changes. Triggers grid event
        /// </summary>
        /// <param name="siteId">Site id to filter</param>
        public void OnAfterSiteFilterSelected(int siteId)
        {
            // A new filter is built on each call; a filter without fields does not restrict by
            // site.
            NorrorelFilter<FormulaProjectNutrientsDetailRow> filter = new();

            // -1 stands for all sites. For example, siteId 4 adds the condition Formula.SiteId
            // equals 4, and -1 leaves the filter empty.
            if (siteId != -1)
            {
                filter.AddFilterField(
                    NorrorelBooleanOperator.And,
                    x => x.Formula.SiteId,
                    NorrorelFilterOperator.Equals,
                    siteId,
                    NorrorelFilterFieldParenthesisMode.None);
            }

            FormulaSiteFilter = filter;
        }

        /// <summary>
        /// Persists the choice first so that OnActivated's comparison with the stored setting
        /// matches. It then rebuilds the order, reselects the first nutrient and asks the parent to
        /// refresh its formulas on next activation.
        /// </summary>
        private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;

            // A null table writes a null value. OnActivated then fails to parse it and skips its
            // table check.
            UserSettingsService.Data.SetValueForKey(FormulaAnalysisNstKey.Name, NutrientSelectionTable?.Id.ToString());
            await ApplyNutrientSelection();

            await SelectFirstItem();

            FormulaProjectEditViewModel.RefreshFormulasOnNextActivate();
        }

        /// <summary>
        /// Resolves the table id from the user's choice or else the template default, and fetches
        /// its values only when that id differs from the cached one. For example, staying on table
        /// 7 reuses the cache, and switching to 9 calls Get for 9.
        /// </summary>
        private async Task ApplyNutrientSelection()
        {
            NutrientSelectionValueCollection? nutrientSelectionValueCollection = null;

            if (ProjectTemplate != null)
            {
                var nutrientSelectionTableId = NutrientSelectionTable?.Id ?? ProjectTemplate?.DefaultNutrientSelectionTableId;

                if (null != nutrientSelectionTableId)
                {
                    if (nutrientSelectionTableId != NutrientSelectionTableId)
                    {
                        NutrientSelectionTableId = nutrientSelectionTableId;

                        var nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>((int)nutrientSelectionTableId);
                        // Assigns both the cache property and the local used below.
                        NutrientSelectionValueCollection = nutrientSelectionValueCollection = nutrientSelectionTable.NutrientSelectionValues;
                    }
                    else
                        nutrientSelectionValueCollection = NutrientSelectionValueCollection;
                }
            }

            // With a table, the order comes from the table's values for the project's animal type,
            // combined with the entity's NutrientSequenceFromConstraints. Without a template or
            // resolvable id, the helper supplies all sequenced nutrient ids.
            if (nutrientSelectionValueCollection != null)
                Sequence = nutrientSelectionValueCollection.GetNutrientSequenceForAnimalTypeWithType(
                    Entity!.AnimalTypeId,
                    Entity.NutrientSequenceFromConstraints);
            else
                Sequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientSequenceIds();

            // Rebuilt on every call so the grid's DynamicSequencer lambda returns an instance for
            // the new Sequence.
            NutrientContextSequencer = new NorrorelSequencer<FormulaProjectNutrient, int>(x => x.SequenceId, Sequence!);
        }

        /// <summary>
        /// Builds the master grid. Columns are read from each FormulaProjectNutrient, and the
        /// analysis method column is added only for recipe projects.
        /// </summary>
        private void CreateAndSetNutrientsContext()
        {
            NorrorelGridContext<FormulaProjectNutrient> ctx = new();

            ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientUnit.DescriptionText);
            ctx.AddFieldLabel(BestmixToken.Field_ConstraintType, x => x.ConstraintType.DisplayValue);
            if (Entity is RecipeProject)
                ctx.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

            // Single selection, because the detail grid shows one nutrient at a time.
            ctx.IsMultiSelect = false;

            // This menu also becomes the item list of the Actions toolbar button.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(
                new NorrorelMenuButton(BestmixToken.Button_RefreshNutrients, NorrorelImage.Refresh,
                    CommandBuilder.CreateAsync(async _ => await RefreshNutrients()), () => HasAccessRead));

            // A lambda rather than a fixed list, so the grid reads whatever Entity holds when it
            // renders.
            ctx.DynamicItems = () => Entity.Nutrients;

            ctx.SelectedItemChanged = SelectedNutrientChanged;

            ctx.DynamicSequencer = () => NutrientContextSequencer;

            ctx.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey
                    .FP_Nutrients_NutrientsGrid));

            ctx.ShowAutoFilterRow = true;

            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

            NutrientsContext = ctx;
        }

        /// <summary>
        /// Chooses the grid's empty state by priority: a held state is kept, missing read
        /// permission on nutrients gives Blocked, active filters or a chosen selection table give
        /// NoResults, and otherwise Empty.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            var hasElementsPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, Norrorel.Framework.Enums.EntityPermission.Read);

            if (ctx.EmptyStatesManager.HoldCurrentState)
                return;

            if (!hasElementsPermission)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            // With a selection table chosen, an empty grid means the table excluded the nutrients,
            // so NoResults is shown rather than Empty.
            if (gridFiltersActive || NutrientSelectionTable != null)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// The busy indicator covers both the server refresh and the sequence rebuild, and the
        /// using block ends it even if either step throws.
        /// </summary>
        private async Task RefreshNutrients()
        {
            using (new BusyIndicator(this, NutrientsContext))
            {
                await ExecuteFunction(ApiFunction.ProjectRefreshNutrients, Entity!);

                await ApplyNutrientSelection();
            }
        }

        private async Task SelectedNutrientChanged(FormulaProjectNutrient? arg)
        {
            // Cleared first, so the detail grid is empty while loading and stays empty when no
            // nutrient or entity is available.
            FormulaProjectNutrientsDetailRowCollection = new FormulaProjectNutrientsDetailRowCollection();

            if (Entity != null && arg != null)
            {
                using (new BusyIndicator(this, FormulaProjectNutrientsDetailContext))
                {
                    SelectedNutrient = arg;
                    SelectedNutrientConstraintType = arg.ConstraintType;

                    // The server receives the nutrient id and constraint type, and the JSON result
                    // is deserialized into the new row collection.
                    FormulaProjectNutrientsDetailRowCollection =
                        (await ExecuteFunction(ApiFunction.ProjectNutrientDetail, Entity,
                            new FunctionArgument().WithInt(SelectedNutrient.Id).WithEnum(SelectedNutrientConstraintType))).Result.Json!.FromJson<FormulaProjectNutrientsDetailRowCollection>()!;
                }
            }
        }

        /// <summary>
        /// Builds the toolbar for the nutrients grid. It holds a single Actions button whose items
        /// mirror the grid's context menu.
        /// </summary>
        private void CreateNutrientsButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            ActionsButton ??= new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true);
            ActionsButton.Items = NutrientsContext?.ContextMenuItems;

            buttons.Add(ActionsButton);

            NutrientsButtons = buttons;
        }

        private void CreateAndSetNutrientDetailsContext()
        {
            // Read once when the context is built, so the version column follows the setting at
            // that moment.
            ApplicationSettings applicationSettings = new(ApplicationServices.ClientContext);

            NorrorelGridContext<FormulaProjectNutrientsDetailRow> visualOverlayDetailCtx = new();

            visualOverlayDetailCtx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Formula.Code,
                x => x.Image);
            visualOverlayDetailCtx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText);
            visualOverlayDetailCtx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText).WithIsVisible(false);
            visualOverlayDetailCtx.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription);
            visualOverlayDetailCtx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription);

            if (applicationSettings.UseRecipeVersions)
                visualOverlayDetailCtx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version, false);

            // Expressions passed to each WithDecorator call below as its exclusion list.
            Expression<Func<FormulaProjectNutrientsDetailRow, object?>>[] toExclude =
            {
                x => x.NutrientConstraint.VisualMinimum,
                x => x.NutrientConstraint.VisualMaximum,
                x => x.NutrientConstraint.VisualLowerLimit,
                x => x.NutrientConstraint.VisualUpperLimit,
                x => x.NutrientConstraint.VisualTarget,
                x => x.DisplayValueOnType,
                x => x.CalculatedDisplayValueOnType,
                x => x.NutrientConstraint.MinimumFromEquation,
                x => x.NutrientConstraint.MaximumFromEquation,
                x => x.NutrientConstraint.LowerLimitFromEquation,
                x => x.NutrientConstraint.UpperLimitFromEquation,
                x => x.NutrientConstraint.TargetFromEquation,
                x => x.DisplaySupplyValueOnType
            };

            // Read-only display of the calculated value, decorated against the row's limits.
            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.DisplayValueOnType.Value, false,
                    x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(FormulaProjectNutrientsDetailRow.DisplayValueOnType)), toExclude);

            visualOverlayDetailCtx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.CalculatedDisplayValueOnType, false,
                    x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(FormulaProjectNutrientsDetailRow.CalculatedDisplayValueOnType)),
                    toExclude);

            // Each editable column sends its property name as the field name to
            // SetFormulaNutrientValue, and each row can still force read-only through IsReadonly.
            visualOverlayDetailCtx.AddFieldCheckBox(BestmixToken.Field_Use, x => x.NutrientConstraint.Use, true,
                    arg => SetFormulaNutrientValue(nameof(NutrientConstraint.Use), arg))
                .WithDynamicIsReadonly<FormulaProjectNutrientsDetailRow>(x => x.IsReadonly);

            visualOverlayDetailCtx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.NutrientConstraint.VisualMinimum, true,
                    x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(nameof(NutrientConstraint.VisualMinimum), arg))
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(NutrientConstraint.VisualMinimum)), toExclude)
                .WithDynamicIsReadonly<FormulaProjectNutrientsDetailRow>(x => x.IsReadonly);

            visualOverlayDetailCtx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.NutrientConstraint.VisualMaximum, true,
                    x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(nameof(NutrientConstraint.VisualMaximum), arg))
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(NutrientConstraint.VisualMaximum)), toExclude)
                .WithDynamicIsReadonly<FormulaProjectNutrientsDetailRow>(x => x.IsReadonly);

            // Editable only when the concrete class grants the target function.
            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_Target, x => x.NutrientConstraint.VisualTarget, HasFunctionManageNutrientTargets,
                    x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(nameof(NutrientConstraint.VisualTarget), arg))
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(NutrientConstraint.VisualTarget)), toExclude)
                .WithDynamicIsReadonly<FormulaProjectNutrientsDetailRow>(x => x.IsReadonly);

            // Lower and upper limits share the same function flag.
            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.NutrientConstraint.VisualLowerLimit, HasFunctionManageLowerAndUpperLimits,
                    x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(nameof(NutrientConstraint.VisualLowerLimit), arg))
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(NutrientConstraint.VisualLowerLimit)), toExclude)
                .WithDynamicIsReadonly<FormulaProjectNutrientsDetailRow>(x => x.IsReadonly);

            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.NutrientConstraint.VisualUpperLimit, HasFunctionManageLowerAndUpperLimits,
                    x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(nameof(NutrientConstraint.VisualUpperLimit), arg))
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(NutrientConstraint.VisualUpperLimit)), toExclude)
                .WithDynamicIsReadonly<FormulaProjectNutrientsDetailRow>(x => x.IsReadonly);

            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_DifferenceAbs, x => x.VisualDifferenceAbsolute, false,
                x => x.NumberOfDecimals);

            // The percentage and cost unit columns use fixed decimals of 2 and 5 instead of the
            // row's NumberOfDecimals.
            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualDifferencePercentage, false, 2);

            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.NutrientConstraint.VisualCostUnit, false, 5);
            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_From, x => x.NutrientConstraint.VisualCostFrom, false,
                x => x.NumberOfDecimals);
            visualOverlayDetailCtx.AddFieldNumeric(BestmixToken.Field_Till, x => x.NutrientConstraint.VisualCostTill, false,
                x => x.NumberOfDecimals);

            // Both lambdas read the current properties, so replacing the row collection or the
            // site filter is picked up without rebuilding the grid.
            visualOverlayDetailCtx.DynamicItems = () => FormulaProjectNutrientsDetailRowCollection;
            visualOverlayDetailCtx.DynamicFixedFilter = () => FormulaSiteFilter;
            visualOverlayDetailCtx.EnableCustomRowColoring = true;

            visualOverlayDetailCtx.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey
                    .FP_Nutrients_NutrientDetailGrid));

            visualOverlayDetailCtx.ShowAutoFilterRow = true;

            // Starts in the Empty state until a nutrient's rows are loaded.
            visualOverlayDetailCtx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);

            FormulaProjectNutrientsDetailContext = visualOverlayDetailCtx;
        }

        /// <summary>
        /// Collects the row's limits, the values derived from equations and the value to judge, and
        /// hands them to the shared restrictions decorator. A row without NutrientConstraint passes
        /// null limits.
        /// </summary>
        private NorrorelGridCellDecoration? AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var current = (FormulaProjectNutrientsDetailRow)x.CurrentRow;

            var min = current.NutrientConstraint?.VisualMinimum;
            var max = current.NutrientConstraint?.VisualMaximum;
            var lowerLimit = current.NutrientConstraint?.VisualLowerLimit;
            var upperLimit = current.NutrientConstraint?.VisualUpperLimit;
            var target = current.NutrientConstraint?.VisualTarget;
            // The calculated value column is judged by its own value. Every other column, such as
            // Min or Target, is judged against DisplayValueOnType.Value.
            var visualValue =
                fieldName == (nameof(FormulaProjectNutrientsDetailRow.CalculatedDisplayValueOnType)) ? current.CalculatedDisplayValueOnType
                : current.DisplayValueOnType?.Value;

            var param = new RestrictionsDecoratorArg(
                fieldName,
                min, max, lowerLimit, upperLimit, visualValue,
                current,
                current.NutrientConstraint?.MinimumFromEquation, current.NutrientConstraint?.MaximumFromEquation,
                current.NutrientConstraint?.LowerLimitFromEquation, current.NutrientConstraint?.UpperLimitFromEquation,
                current.NutrientConstraint?.TargetFromEquation, current.SupplyFromEquation,
                current.CalculatedDisplayValueOnType,
                errorOnRow: HasFunctionManageNutrientTargets,
                target: target
            );

            return CommonGridCellDecorators.RestrictionsDecorator(param);
        }

        /// <summary>
        /// Sends one edited cell to the server on a working copy of the row's formula, then marks
        /// that formula's constraints dirty, passes the row's constraint to ClearSensitivity and
        /// tells the parent the formula changed.
        /// </summary>
        private async Task SetFormulaNutrientValue(string fieldName, RowCellValue arg)
        {
            var formulaProjectNutrientsDetailRow = (FormulaProjectNutrientsDetailRow)arg.CurrentRow;

            var formulaTypedId = formulaProjectNutrientsDetailRow.FormulaTypedId;
            var formulaProjectNutrient = NutrientsContext.SelectedItem as FormulaProjectNutrient;

            // Always targets the Total analysis set. It uses the nutrient selected in the master
            // grid with its constraint type name, and the new cell value.
            var functionArg = new FormulaSetNutrientValueArg(BestmixAnalysisSet.Total.Name!, formulaProjectNutrient.Id, fieldName, formulaProjectNutrient.ConstraintTypeName, arg.CellValue, null);

            await FormulaProjectEditViewModel.CreateWorkingCopyAndExecuteFunction(
                functionArg,
                formulaTypedId.Id,
                ApiFunction.FormulaSetNutrientValue);

            Entity!.MarkConstraintsAsDirty(formulaTypedId.Id);

            ClearSensitivity(formulaProjectNutrientsDetailRow.NutrientConstraint!);

            FormulaProjectEditViewModel.SetSelectedFormulaChanged(formulaTypedId);
        }

        /// <summary>
        /// With no id, every detail row's constraint is passed to ClearSensitivity. With an id,
        /// only rows of that formula are. Nothing happens before any rows exist.
        /// </summary>
        private void ClearNutrientSensitivity(NorrorelTypedId? formulaTypedId = null)
        {
            if (FormulaProjectNutrientsDetailRowCollection == null)
                return;

            FormulaProjectNutrientsDetailRowCollection
                .Where(x => formulaTypedId == null || x.FormulaTypedId == formulaTypedId)
                .ForEach(x => ClearSensitivity(x.NutrientConstraint));
        }

        private void ClearSensitivity(IHasRestrictionSensitivity? hasRestrictionSensitivity)
        {
        }
    }
}
