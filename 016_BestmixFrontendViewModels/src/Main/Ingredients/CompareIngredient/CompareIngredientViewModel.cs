/*
 * Drives a modal dialog that compares the nutrient analysis of the ingredient being edited (the
 * source) with a second ingredient the user picks (the target), side by side in one grid. Each
 * side has its own selections object and its own controller, and either side can optionally use a
 * customer or site overlay. The grid is configured in the constructor, but its rows, forms, filter
 * buttons and nutrient sequence are built in OnInitialized, so that method must run before the
 * filter and copy handlers are used. Compare opens both analyses through the controllers and
 * writes their values into the existing rows. CopyAndSave copies selected values from one side to
 * the other, saves them and compares again; filter edits rebuild NutrientFilter, and nutrient
 * selection table changes rebuild the row sequencer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients.CompareIngredient
{
    public class CompareIngredientViewModel : DialogViewModelBase, IHasNutrientSelectionTable, ICanConfirm
    {
        /// <summary>
        /// Taken from the parent at construction. It supplies the nutrient selection tables that
        /// can be offered and forms part of the user setting key under which the chosen table is
        /// stored.
        /// </summary>
        private readonly IngredientTemplate _template;
        /// <summary>
        /// One instance is created in the constructor and passed to every CopyAndSave call, so all
        /// saves made from this dialog share it.
        /// </summary>
        private readonly AuditTrailReasonForChange _reasonForChange;

        #region SourceIngredient

        /// <summary>
        /// Starts with the parent's ingredient id. Both the source overlay option form and the
        /// overlay selection form bind to this same object, so edits in either form change what
        /// Compare and CopyAndSave read.
        /// </summary>
        private readonly CompareIngredientSelections _sourceSelections;
        /// <summary>
        /// Each side has its own controller so that both analyses can be open at once.
        /// OnDeactivated closes both controllers when the dialog closes.
        /// </summary>
        private readonly CompareIngredientController _sourceEntityController;
        private string _sourceIngredientText;
        private NorrorelFormContext<CompareIngredientSelections> _sourceOverlayOptionFormContext;
        private NorrorelFormContext<CompareIngredientSelections> _sourceOverlaySelectionFormContext;

        #endregion

        #region TargetIngredient

        private readonly CompareIngredientSelections _targetSelections;
        private readonly CompareIngredientController _targetEntityController;
        private NorrorelFormContext<CompareIngredientSelections> _targetIngredientFormContext;
        private NorrorelFormContext<CompareIngredientSelections> _targetOverlayOptionFormContext;
        private NorrorelFormContext<CompareIngredientSelections> _targetOverlaySelectionFormContext;

        #endregion

        /// <summary>
        /// Starts as the All view. It changes only when the view filter is edited, and
        /// SetViewAndFilterNutrient compares it by name.
        /// </summary>
        private string _nutrientViewName = BestmixIngredientViewFilter.All.Name;
        /// <summary>
        /// Starts empty even though CreateFilterContext marks every type as selected, so no type
        /// clause is added to the filter until the user edits the type filter.
        /// </summary>
        private List<BestmixFormulaNutrientValueType> _selectedNutrientTypeValues = [];
        private NorrorelEnum _nutrientViewToken;
        private NorrorelEnum _nutrientTypeToken;
        private NorrorelTranslateToken _sourceValueFieldToken;
        private NorrorelTranslateToken _targetValueFieldToken;
        /// <summary>
        /// The grid reads this through DynamicSequencer, so giving it a new sequencer in
        /// ApplyNutrientSelectionTable changes row order and membership without rebuilding the
        /// grid.
        /// </summary>
        private NorrorelSequencer<CompareIngredientRow, int> _compareIngredientContextSequencer;
        /// <summary>
        /// Stays null until one of the filter edit handlers calls SetViewAndFilterNutrient. The
        /// grid reads it through DynamicFixedFilter.
        /// </summary>
        private NorrorelFilter<CompareIngredientRow> _nutrientFilter;
        private NorrorelFilterDropdownContext _filterDropdownContext;
        private ICommand _compareCommand;
        private NorrorelMenuItemCollection _filterButtons;
        private INorrorelFormContext _nutrientSelectionTableFormContext;
        private ListNutrientSelectionTable _nutrientSelectionTable;
        private bool _mandatoryNST;
        private bool _showTargetOverlayOptions;
        private bool _isCompareGridVisible;
        /// <summary>
        /// Set only while the compare grid is visible, whenever a selection changes after a
        /// compare. Compare resets it to false.
        /// </summary>
        private bool _hasChangesAfterCompare;
        /// <summary>
        /// Set to true by CopyAndSave when the save touched the source ingredient. Nothing in this
        /// class sets it back to false.
        /// </summary>
        private bool _refreshSourceIngredient;

        public override NorrorelImage Image => BestmixImage.CompareReport;

        /// <summary>
        /// Expression-bodied, so every access builds a new filter that keeps only entries whose Id
        /// is greater than -1. The same holds for SiteFilter.
        /// </summary>
        private NorrorelFilter<ListCustomer> CustomerFilter => new(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
        private NorrorelFilter<ListSite> SiteFilter => new(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);

        public string SourceIngredientText
        {
            get => _sourceIngredientText;
            private set
            {
                if (string.Equals(_sourceIngredientText, value, StringComparison.Ordinal))
                    return;

                _sourceIngredientText = value;
                OnPropertyChanged(nameof(SourceIngredientText));
            }
        }

        /// <summary>
        /// Fixed at construction, true only when the parent entity's CustomerId equals -1.
        /// </summary>
        public bool ShowSourceOverlayOptions { get; }

        public NorrorelFormContext<CompareIngredientSelections> SourceOverlayOptionFormContext
        {
            get => _sourceOverlayOptionFormContext;
            private set
            {
                if (Equals(_sourceOverlayOptionFormContext, value))
                {
                    return;
                }

                _sourceOverlayOptionFormContext = value;
                OnPropertyChanged(nameof(SourceOverlayOptionFormContext));
            }
        }

        public NorrorelFormContext<CompareIngredientSelections> SourceOverlaySelectionFormContext
        {
            get => _sourceOverlaySelectionFormContext;
            private set
            {
                if (Equals(_sourceOverlaySelectionFormContext, value))
                {
                    return;
                }

                _sourceOverlaySelectionFormContext = value;
                OnPropertyChanged(nameof(SourceOverlaySelectionFormContext));
            }
        }

        public NorrorelFormContext<CompareIngredientSelections> TargetIngredientFormContext
        {
            get => _targetIngredientFormContext;
            private set
            {
                if (Equals(_targetIngredientFormContext, value))
                {
                    return;
                }
                _targetIngredientFormContext = value;
                OnPropertyChanged(nameof(TargetIngredientFormContext));
            }
        }

        public NorrorelFormContext<CompareIngredientSelections> TargetOverlayOptionFormContext
        {
            get => _targetOverlayOptionFormContext;
            private set
            {
                if (Equals(_targetOverlayOptionFormContext, value))
                {
                    return;
                }
                _targetOverlayOptionFormContext = value;
                OnPropertyChanged(nameof(TargetOverlayOptionFormContext));
            }
        }

        public NorrorelFormContext<CompareIngredientSelections> TargetOverlaySelectionFormContext
        {
            get => _targetOverlaySelectionFormContext;
            private set
            {
                if (Equals(_targetOverlaySelectionFormContext, value))
                {
                    return;
                }
                _targetOverlaySelectionFormContext = value;
                OnPropertyChanged(nameof(TargetOverlaySelectionFormContext));
            }
        }

        public bool ShowTargetOverlayOptions
        {
            get => _showTargetOverlayOptions;
            private set
            {
                if (_showTargetOverlayOptions == value)
                {
                    return;
                }

                _showTargetOverlayOptions = value;
                OnPropertyChanged(nameof(ShowTargetOverlayOptions));
            }
        }

        public string NutrientViewName
        {
            get => _nutrientViewName;
            set
            {
                if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nutrientViewName = value;
                OnPropertyChanged(nameof(NutrientViewName));
            }
        }

        public List<BestmixFormulaNutrientValueType> SelectedNutrientTypeValues
        {
            get => _selectedNutrientTypeValues;
            private set
            {
                if (Equals(_selectedNutrientTypeValues, value))
                {
                    return;
                }

                _selectedNutrientTypeValues = value;
                OnPropertyChanged(nameof(SelectedNutrientTypeValues));
            }
        }

        public NorrorelEnum NutrientViewToken
        {
            get => _nutrientViewToken;
            private set
            {
                if (Equals(_nutrientViewToken, value))
                {
                    return;
                }

                _nutrientViewToken = value;
                OnPropertyChanged(nameof(NutrientViewToken));
            }
        }

        public NorrorelEnum NutrientTypeToken
        {
            get => _nutrientTypeToken;
            private set
            {
                if (Equals(_nutrientTypeToken, value))
                {
                    return;
                }

                _nutrientTypeToken = value;
                OnPropertyChanged(nameof(NutrientTypeToken));
            }
        }

        /// <summary>
        /// Becomes the header of the source value column through the grid's DynamicToken. Compare
        /// sets it to the ingredient's code and description. TargetValueFieldToken works the same
        /// way for the target column.
        /// </summary>
        public NorrorelTranslateToken SourceValueFieldToken
        {
            get => _sourceValueFieldToken;
            set
            {
                if (Equals(_sourceValueFieldToken, value))
                {
                    return;
                }

                _sourceValueFieldToken = value;
                OnPropertyChanged(nameof(SourceValueFieldToken));
            }
        }

        public NorrorelTranslateToken TargetValueFieldToken
        {
            get => _targetValueFieldToken;
            set
            {
                if (Equals(_targetValueFieldToken, value))
                {
                    return;
                }

                _targetValueFieldToken = value;
                OnPropertyChanged(nameof(TargetValueFieldToken));
            }
        }


        public NorrorelSequencer<CompareIngredientRow, int> CompareIngredientContextSequencer
        {
            get => _compareIngredientContextSequencer;
            set
            {
                if (Equals(_compareIngredientContextSequencer, value))
                {
                    return;
                }

                _compareIngredientContextSequencer = value;
                OnPropertyChanged(nameof(CompareIngredientContextSequencer));
            }
        }

        public NorrorelFilter<CompareIngredientRow> NutrientFilter
        {
            get => _nutrientFilter;
            private set
            {
                if (Equals(_nutrientFilter, value))
                {
                    return;
                }

                _nutrientFilter = value;
                OnPropertyChanged(nameof(NutrientFilter));
            }
        }

        public NorrorelFilterDropdownContext FilterDropdownContext
        {
            get => _filterDropdownContext;
            private set
            {
                if (Equals(_filterDropdownContext, value))
                {
                    return;
                }

                _filterDropdownContext = value;
                OnPropertyChanged(nameof(FilterDropdownContext));
            }
        }

        /// <summary>
        /// Created once in the constructor. Its Items list is filled in OnInitialized, and Compare
        /// then updates those rows in place rather than replacing them.
        /// </summary>
        public NorrorelGridContext<CompareIngredientRow> CompareIngredientGridContext { get; }

        public ICommand CompareCommand
        {
            get => _compareCommand;
            set
            {
                if (Equals(_compareCommand, value))
                {
                    return;
                }

                _compareCommand = value;
                OnPropertyChanged(nameof(CompareCommand));
            }
        }

        public NorrorelMenuItemCollection FilterButtons
        {
            get => _filterButtons;
            set
            {
                if (Equals(_filterButtons, value))
                {
                    return;
                }

                _filterButtons = value;
                OnPropertyChanged(nameof(FilterButtons));
            }
        }

        public INorrorelFormContext NutrientSelectionTableFormContext
        {
            get => _nutrientSelectionTableFormContext;
            private set
            {
                if (Equals(_nutrientSelectionTableFormContext, value))
                {
                    return;
                }
                _nutrientSelectionTableFormContext = value;
                OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
            }
        }
        public ListNutrientSelectionTable NutrientSelectionTable
        {
            get => _nutrientSelectionTable;
            set
            {
                if (Equals(_nutrientSelectionTable, value))
                {
                    return;
                }

                _nutrientSelectionTable = value;
                OnPropertyChanged(nameof(NutrientSelectionTable));
            }
        }

        public bool MandatoryNST
        {
            get => _mandatoryNST;
            set
            {
                if (_mandatoryNST == value)
                {
                    return;
                }

                _mandatoryNST = value;
                OnPropertyChanged(nameof(MandatoryNST));
            }
        }

        public bool IsCompareGridVisible
        {
            get => _isCompareGridVisible;
            private set
            {
                if (_isCompareGridVisible == value)
                {
                    return;
                }

                _isCompareGridVisible = value;
                OnPropertyChanged(nameof(IsCompareGridVisible));
            }
        }


        /// <summary>
        /// Lets the view show that the grid no longer matches the current selections. It is raised
        /// only after a compare has made the grid visible.
        /// </summary>
        public bool HasChangesAfterCompare
        {
            get => _hasChangesAfterCompare;
            private set
            {
                if (_hasChangesAfterCompare == value)
                {
                    return;
                }

                _hasChangesAfterCompare = value;
                OnPropertyChanged(nameof(HasChangesAfterCompare));
            }
        }

        public bool RefreshSourceIngredient
        {
            get => _refreshSourceIngredient;
            private set
            {
                if (_refreshSourceIngredient == value)
                {
                    return;
                }

                _refreshSourceIngredient = value;
                OnPropertyChanged(nameof(RefreshSourceIngredient));
            }
        }

        /// <summary>
        /// Builds both controllers from the same services and settings, seeds the source selections
        /// from the parent entity, and configures the grid and the compare command. No data is
        /// loaded here; the asynchronous work happens in OnInitialized.
        /// </summary>
        public CompareIngredientViewModel(IngredientEditViewModel parentViewModel)
        {
            var appSettings = new ApplicationSettings(ClientContext.ApplicationSettings);
            _sourceEntityController = new CompareIngredientController(ApiClient, Permissions, UserSettingsService,
                appSettings, DialogProvider, this);
            _targetEntityController = new CompareIngredientController(ApiClient, Permissions,
                UserSettingsService, appSettings, DialogProvider, this);

            DialogTitle = BestmixToken.UiLabel_CompareIngredientModalHeader.WithParams(parentViewModel.Entity
                .DisplayValue);
            UseModernStyle = false;

            _sourceSelections = new CompareIngredientSelections
            {
                IngredientId = parentViewModel.Entity.Id,
                OverlayOptionName = CompareIngredientOverlayOption.General.Name
            };

            // The source overlay choice is offered only for an entity whose CustomerId is -1. For
            // any other entity the source stays on the General option set just above.
            ShowSourceOverlayOptions = parentViewModel.Entity.CustomerId == -1;

            // When the parent's analysis view already shows a site overlay, the dialog starts on
            // that same site. Any other overlay object, or none, leaves the source on General.
            var listObjectForBasedOnSelection =
                parentViewModel.AnalysisViewModel?.OverlayListObject;
            if (ShowSourceOverlayOptions && listObjectForBasedOnSelection != null)
            {
                if (listObjectForBasedOnSelection is ListSite listSite)
                {
                    _sourceSelections.OverlayOptionName = CompareIngredientOverlayOption.SiteOverlay.Name;
                    _sourceSelections.Site = listSite;
                }
            }

            // The target starts with no ingredient, so CanCompare rejects it until the user
            // chooses one.
            _targetSelections = new CompareIngredientSelections();

            _template = parentViewModel.IngredientTemplate;
            SourceIngredientText = parentViewModel.Entity.DisplayValue;

            // Only the columns, sequencer and filter hooks are set up here. The rows need an API
            // call and are added in OnInitialized.
            CompareIngredientGridContext = CreateCompareIngredientGridContext();
            // The command has no can-execute check. Compare validates both sides itself and shows
            // a message box on failure.
            CompareCommand = new RelayCommand(_ => Compare());

            _reasonForChange = new AuditTrailReasonForChange();
        }

        #region public methods

        /// <summary>
        /// The order of these steps matters. The source overlay selection form is built only if the
        /// constructor preselected a site. BuildFilterButtons must finish before any filter edit
        /// handler runs, because those handlers look up the filter button in FilterButtons. The
        /// stored nutrient selection table is restored before ApplyNutrientSelectionTable, so the
        /// first sequencer reflects it. If no table is stored, the sequencer covers all sequenced
        /// nutrients.
        /// </summary>
        public override async Task OnInitialized()
        {
            CompareIngredientGridContext.Items = await CreateCompareIngredientRows();
            // The target form is created after the rows are loaded, and it is the only form here
            // that needs an await, because its lookup grid context is built asynchronously.
            TargetIngredientFormContext = await CreateTargetIngredientFormContext();
            SourceOverlayOptionFormContext = CreateSourceOverlayOptionFormContext();
            TargetOverlayOptionFormContext = CreateTargetOverlayOptionFormContext();

            if (_sourceSelections.OverlayOptionName == CompareIngredientOverlayOption.SiteOverlay.Name)
            {
                SourceOverlaySelectionFormContext =
                    await CreateOverlaySelectionFormContext(_sourceSelections.OverlayOptionName, _sourceSelections);
            }

            await BuildFilterButtons();
            
            await GetNutrientSelectionTableFromUserSettings();
            await ApplyNutrientSelectionTable();
        }

        /// <summary>
        /// Only a real close releases the controllers; deactivating without closing leaves both
        /// analyses open. The two Close calls run concurrently, and the wait cursor stays up until
        /// both have finished.
        /// </summary>
        public override async Task OnDeactivated(bool close)
        {
            if (close)
            {
                using (WaitCursor.CreateWaitCursor(false))
                {
                    await Task.WhenAll(_sourceEntityController.Close(), _targetEntityController.Close());
                }
            }
        }

        #endregion
        #region private methods

        #region selected ingredient

        /// <summary>
        /// Builds a label-less form with a lookup bound to the target ingredient. Choosing in the
        /// dropdown goes through OnTargetIngredientChanged, and the list button goes through
        /// SelectTargetIngredientFromList. Both paths end in SetTargetIngredient.
        /// </summary>
        private async Task<NorrorelFormContext<CompareIngredientSelections>> CreateTargetIngredientFormContext()
        {
            var formContext = new NorrorelFormContext<CompareIngredientSelections>
            {
                Entity = _targetSelections,
                ShowLabels = false,
            };

            var gridContext = await CommonGridContexts.CreateGridContextForLookupEdit<ListIngredient>(OnTargetIngredientChanged);
            
            formContext.AddFieldLookupedit(BestmixToken.Field_User, (CompareIngredientSelections x) => x.Ingredient,
                gridContext, DisplayWidth._300);

            // The select-from-list command is assigned after the field is added, on the same grid
            // context object the lookup uses.
            gridContext.SelectFromListCommand = CommandBuilder.CreateAsync(SelectTargetIngredientFromList);
            
            return formContext;
        }

        private Task OnTargetIngredientChanged(ListIngredient ingredient)
        {
            SetTargetIngredient(ingredient);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens a single-selection dialog with an empty ingredient filter. Whatever it returns,
        /// including null, is passed to SetTargetIngredient, so a null result clears the target.
        /// </summary>
        private async Task SelectTargetIngredientFromList()
        {
            var filter = new NorrorelFilter<ListIngredient>();
            var ingredient = await CommonDialogs.SelectFromListSingle(this, filter);
            SetTargetIngredient(ingredient);
        }

        /// <summary>
        /// Picking an ingredient always resets the target overlay to General and clears the
        /// customer and site, so an overlay from an earlier ingredient is never carried over. A
        /// null ingredient clears every field.
        /// </summary>
        private void SetTargetIngredient(ListIngredient? ingredient)
        {
            if (ingredient != null)
            {
                _targetSelections.IngredientId = ingredient.Id;
                _targetSelections.OverlayOptionName = CompareIngredientOverlayOption.General.Name;
                _targetSelections.Customer = null;
                _targetSelections.Site = null;
            }
            else
            {
                _targetSelections.IngredientId = null;
                _targetSelections.OverlayOptionName = null;
                _targetSelections.Customer = null;
                _targetSelections.Site = null;
            }
            // The && stops Ingredient from being read when there is no IngredientId. Overlay
            // options are offered only for an ingredient whose CustomerId is -1.
            ShowTargetOverlayOptions = _targetSelections.IngredientId.HasValue &&
                                       _targetSelections.Ingredient.CustomerId == -1;
            
            // Flags the result as stale only if a compare has already been shown. Before the first
            // compare the flag stays false.
            if(IsCompareGridVisible) HasChangesAfterCompare = true;
        }

        /// <summary>
        /// The dropdown lists every CompareIngredientOverlayOption. A selection goes to
        /// OnSourceIngredientOverlayOptionNameSelected, which rebuilds the matching customer or
        /// site form. The target version below mirrors this on _targetSelections.
        /// </summary>
        private NorrorelFormContext<CompareIngredientSelections> CreateSourceOverlayOptionFormContext()
        {
            var formContext = new NorrorelFormContext<CompareIngredientSelections>
            {
                Entity = _sourceSelections,
                ShowLabels = false,
            };
            formContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty,
                x => x.OverlayOptionName,
                NorrorelEnum.GetAll<CompareIngredientOverlayOption>(),
                OnSourceIngredientOverlayOptionNameSelected,
                DisplayWidth._150, false);

            return formContext;
        }

        private NorrorelFormContext<CompareIngredientSelections> CreateTargetOverlayOptionFormContext()
        {
            var formContext = new NorrorelFormContext<CompareIngredientSelections>
            {
                Entity = _targetSelections,
                ShowLabels = false,
            };
            
            formContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty,
                x => x.OverlayOptionName,
                NorrorelEnum.GetAll<CompareIngredientOverlayOption>(),
                OnTargetIngredientOverlayOptionNameSelected,
                DisplayWidth._150, false);
            
            return formContext;
        }

        #endregion

        #region nutrient view

        /// <summary>
        /// Builds the filter dropdown with two groups. The view group is Or-based and has the
        /// current NutrientViewName preselected. The type group is And-based and has every
        /// ingredient nutrient type preselected. The defaults are All plus all types. The
        /// dictionary keys are the same tokens stored in NutrientViewToken and NutrientTypeToken,
        /// so the edit handlers can find their entries later.
        /// </summary>
        private Task CreateFilterContext()
        {
            var context = new NorrorelFilterDropdownContext();

            context.AddEnumFilterCheckFieldsOr(BestmixIngredientViewFilter.GetAll(),
                BestmixIngredientViewFilter.GetByName(NutrientViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
                OnNutrientViewFilterEdited);

            var nutrientTypes = FormulaNutrientConstraintHelper.GetIngredientTypes();
            context.AddEnumFilterCheckFieldsAnd(nutrientTypes,
                new HashSet<BestmixFormulaNutrientValueType>(FormulaNutrientConstraintHelper.GetIngredientTypes()),
                BestmixToken.UiLabel_AnalysisFilter,
                OnNutrientTypeFilterFieldsEdited);
            
            context.DefaultFilterValues.Add(BestmixIngredientViewFilter.All);
            context.DefaultFilterValues.AddRange(nutrientTypes);
            
            NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
            NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
            // Each group needs an entry in SelectedFilterValues before values can be added to it.
            // Adding the same token twice would throw, so this method is meant to run once, from
            // BuildFilterButtons.
            context.SelectedFilterValues.Add(NutrientViewToken, []);
            context.SelectedFilterValues.Add(NutrientTypeToken, []);
            context.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName.AsToken());
            context.SelectedFilterValues[NutrientTypeToken].AddRange(nutrientTypes.Select(x => x.Name));

            FilterDropdownContext = context;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stores the chosen view, replaces the selected view value with it, tells the filter
        /// button its context changed, and rebuilds the grid filter. First throws if
        /// BuildFilterButtons has not yet added the filter button.
        /// </summary>
        private Task OnNutrientViewFilterEdited(FilterArgs arg)
        {
            NutrientViewName = arg.FilterFieldName;
            // Clearing the entry first keeps exactly one view selected, because the view group is
            // exclusive.
            FilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
            FilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
            var control = FilterButtons.OfType<NorrorelMenuFilterButton>().First();
            control.Filtercontext.FilterEdited();
            SetViewAndFilterNutrient();

            return Task.CompletedTask;
        }

        /// <summary>
        /// An empty edit list produces an empty selection, not null. An empty selection means
        /// SetViewAndFilterNutrient adds no type clause at all.
        /// </summary>
        private Task OnNutrientTypeFilterFieldsEdited(IList<FilterArgs> arg)
        {
            // Each FilterFieldName is turned back into its value type by name. For example, edits
            // for OnProduct and OnDM give a two-item list, and that list then rewrites the
            // selected names in the dropdown.
            SelectedNutrientTypeValues = arg.Any()
                ? arg.Select(f => BestmixFormulaNutrientValueType.GetByName(f.FilterFieldName)).ToList()
                : [];
            FilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
            FilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues
                .Select(x => x.Name));
            var control = FilterButtons.OfType<NorrorelMenuFilterButton>().First();
            control.Filtercontext.FilterEdited();
            SetViewAndFilterNutrient();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds two sub-filters and joins them with And. The first depends on the current view
        /// name. The second holds one Like clause on the row's AnalysisBase name for each selected
        /// type, joined with Or. The result is stored in NutrientFilter, which the grid reads
        /// through DynamicFixedFilter.
        /// </summary>
        public void SetViewAndFilterNutrient()
        {
            if (CompareIngredientGridContext != null)
            {
                var composedFilter = new NorrorelFilter<CompareIngredientRow>();

                // Only the WithValue and WithoutValue views add clauses, each testing both the
                // source and the target value joined with Or. Any other view name, such as All,
                // leaves this sub-filter without fields.
                if (NutrientViewName == BestmixIngredientViewFilter.WithValue.Name)
                {
                    composedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualSourceValue,
                        NorrorelFilterOperator.NotEqual, true);
                    composedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualTargetValue,
                        NorrorelFilterOperator.NotEqual, true);
                }
                else if (NutrientViewName == BestmixIngredientViewFilter.WithoutValue.Name)
                {
                    composedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualSourceValue,
                        NorrorelFilterOperator.Equal, true);
                    composedFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualTargetValue,
                        NorrorelFilterOperator.Equal, true);
                }

                var composedFilter2 = new NorrorelFilter<CompareIngredientRow>();
                // With two selected types the clauses read "name Like OnProduct Or name Like
                // OnDM". With none selected this sub-filter gets no fields.
                if (SelectedNutrientTypeValues != null && SelectedNutrientTypeValues.Any())
                {
                    
                        foreach (var value in SelectedNutrientTypeValues)
                        {
                            composedFilter2.AddFilterField(NorrorelBooleanOperator.Or, x => x.AnalysisBase.Name,
                                NorrorelFilterOperator.Like, value.Name);
                        }
                    
                }

                //create composite filter
                var filter = new NorrorelFilter<CompareIngredientRow>(NorrorelBooleanOperator.And,
                    new INorrorelFilter[] { composedFilter, composedFilter2 });

                NutrientFilter = filter;
            }
        }

        /// <summary>
        /// Creates the filter context, wraps it in the single filter button this collection holds,
        /// and builds the nutrient selection table form from the tables the template allows.
        /// FilterButtons is assigned last, so the edit handlers' lookup of the first
        /// NorrorelMenuFilterButton finds the button added here.
        /// </summary>
        private async Task BuildFilterButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            await CreateFilterContext();

            var filterButton = new NorrorelMenuFilterButton(FilterDropdownContext);
            // Tells the new button its context has values before the button is shown, so it starts
            // in step with the preselected filters.
            filterButton.Filtercontext.FilterEdited();

            buttons.Add(filterButton);

            var selection = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_template);

            NutrientSelectionTableFormContext =
                await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this,
                    selection, SelectNutrientSelectionTable, false, false);
            
            FilterButtons = buttons;
        }
        
        /// <summary>
        /// The selected table may be null. In that case ApplyNutrientSelectionTable falls back to
        /// all sequenced nutrients.
        /// </summary>
        private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable? selected)
        {
            NutrientSelectionTable = selected;
            await ApplyNutrientSelectionTable();
        }

        /// <summary>
        /// Restores the table only when the per-template user setting already holds a value.
        /// Without one, NutrientSelectionTable stays as it is, null on first open.
        /// </summary>
        private async Task GetNutrientSelectionTableFromUserSettings()
        {
            var tableSelection =
                NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(_template);

            var selectedNutrientSelectionTable = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);

            if (UserSettingsService.Data.GetValueForKey(selectedNutrientSelectionTable.Name) != null)
            {
                await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, tableSelection, selectedNutrientSelectionTable);
            }
        }
        
        /// <summary>
        /// The key name combines the setting name, the template Id and the template's mapped domain
        /// type name. For setting name N, template Id 7 and domain type name D, the key is "N_7_D",
        /// so each template keeps its own choice.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{_template.Id}_{_template.GetMappedDomainType().Name}");
        }
        
        /// <summary>
        /// Gets the nutrient ids to show, in order, either from all sequenced nutrients or from the
        /// chosen table fetched again from the API. It then wraps the matching sequence ids in a
        /// new sequencer keyed on the row's SequenceId.
        /// </summary>
        public async Task ApplyNutrientSelectionTable()
        {
            List<int>? sequencedNutrients;
            if (NutrientSelectionTable is null)
            {
                sequencedNutrients = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds(false);
            }
            else
            {
                // Only the Id of the list object is used. The full table is loaded to read its
                // nutrient selection values.
                var tableFromApi = await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id, false);
                // The ?. leaves the list null when the table has no selection values, and that
                // null is passed on to GetAllSequencedNutrientSequenceIds.
                sequencedNutrients = tableFromApi.NutrientSelectionValues
                    ?.GetNutrientSequenceForAnimalType(null);
            }

            var validNutrientIds = NutrientSequenceHelper.GetAllSequencedNutrientSequenceIds(sequencedNutrients);

            CompareIngredientContextSequencer = new NorrorelSequencer<CompareIngredientRow, int>(
                x => x.SequenceId,
                validNutrientIds);
        }

        /// <summary>
        /// Builds the single context menu entry for a value column. Right-clicking the target
        /// column offers copy-to-left, which copies target into source. Any other field offers
        /// copy-to-right. The can-execute check always returns true, because CopyAndSave runs its
        /// own validation.
        /// </summary>
        private NorrorelMenuItemCollection GenerateContextMenuItems(string fieldName)
        {
            var copyTargetToSource = fieldName == nameof(CompareIngredientRow.VisualTargetValue);
            var contextToken = copyTargetToSource ? BestmixToken.Button_CopyAndSaveToleft : BestmixToken.Button_CopyAndSaveToRight;

            var resetMenuItem = new NorrorelMenuButton(contextToken,
                NorrorelImage.None,
                CommandBuilder.CreateAsync(() => CopyAndSave(copyTargetToSource)),
                () => true)
            {
                ContextMenuItemType = ContextMenuItemType.ItemGridContext
            };
            return new NorrorelMenuItemCollection(resetMenuItem);
        }

        #endregion
        #region grid

        /// <summary>
        /// Columns show the nutrient code, description, unit and analysis type, then the source
        /// value, target value, difference and difference percent. The two value columns take their
        /// headers from SourceValueFieldToken and TargetValueFieldToken and carry the copy menus.
        /// The value columns and the difference column use the nutrient's number of decimals; the
        /// percent column always uses 2.
        /// </summary>
        private NorrorelGridContext<CompareIngredientRow> CreateCompareIngredientGridContext()
        {
            var gridContext = new NorrorelGridContext<CompareIngredientRow>();

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.AnalysisBase.DisplayValue);

            // The header token given here is replaced at display time by the DynamicToken lambda.
            // Until Compare sets SourceValueFieldToken, that lambda returns null.
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Value, x => x.VisualSourceValue, false, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals).WithIsSortable(false)
                .WithAllowMoving(false).WithContextMenuItems(GenerateContextMenuItems(nameof(CompareIngredientRow.VisualSourceValue)))
                .DynamicToken = () => SourceValueFieldToken;
            gridContext.AddFieldNumeric(NorrorelTranslateToken.Select, x => x.VisualTargetValue, false, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals).WithIsSortable(false)
                .WithHeaderImage(BestmixImage.CompareReport).WithAllowMoving(false).WithContextMenuItems(GenerateContextMenuItems(nameof(CompareIngredientRow.VisualTargetValue)))
                .DynamicToken = () => TargetValueFieldToken; 
            
            gridContext.AddFieldNumeric(BestmixToken.Field_Difference, x => x.VisualDifference, false,
                x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals).WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.VisualDifferencePerc, false,
                numberOfDecimals: 2).WithIsSortable(false).WithAllowMoving(false);

            // These hooks are lambdas, so the grid always reads the current sequencer and filter
            // properties. Replacing those properties is enough to refresh the grid.
            gridContext.DynamicSequencer = () => CompareIngredientContextSequencer;
            gridContext.DynamicFixedFilter = () => NutrientFilter;
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                NorrorelUserSettingKey.GetOrCreateKey(
                    UserSettingKey.Ingredient_CompareIngredient_Dialog_Analysis_Grid.Name));

            return gridContext;
        }

        /// <summary>
        /// Builds two rows per nutrient, one on product and one on dry matter. Both rows share the
        /// same nutrient object and formatter. Nutrients blocked by security are skipped, and the
        /// rest are ordered by Id, so three visible nutrients give six rows. All values start empty
        /// until Compare fills them.
        /// </summary>
        private async Task<List<CompareIngredientRow>> CreateCompareIngredientRows()
        {
            var compareIngredientList = new List<CompareIngredientRow>();
            // The ! operator only silences the nullable warning. If the working data set has no
            // unit system, .Value throws InvalidOperationException.
            var unitSystem = ApiClient.ListObjectCache.Get<ListUnitSystem>(new WorkingDataSet(ClientContext).UnitSystemId!.Value);

            foreach (var nutrient in (await ApiClient.GetListObjects<ListNutrient>()).Where(n => n.BlockedBySecurity == false).OrderBy(x => x.Id))
            {
                var formatter = unitSystem.GetFormatter(nutrient.Id);

                var rowOnProduct = new CompareIngredientRow(nutrient, formatter,
                    BestmixFormulaNutrientValueType.OnProduct);

                var rowOnDM = new CompareIngredientRow(nutrient, formatter,
                    BestmixFormulaNutrientValueType.OnDM);

                compareIngredientList.Add(rowOnProduct);
                compareIngredientList.Add(rowOnDM);
            }

            return compareIngredientList;
        }

        #endregion

        #region Compare

        /// <summary>
        /// Source is checked before target, and &amp;&amp; stops at the first failure. That way at
        /// most one warning box appears per attempt.
        /// </summary>
        private bool CanCompare()
        {
            if (_sourceSelections == null || _targetSelections == null)
            {
                return false;
            }

            if (CheckSelectedIsCorrect(_sourceSelections) && CheckSelectedIsCorrect(_targetSelections))
            {
                return true;
            }

            return false;

        }
        /// <summary>
        /// Shows a warning and returns false when the ingredient is missing, when the chosen
        /// customer or site overlay has no customer or site, or when that overlay's analysis is
        /// locked on the ingredient and the user lacks the matching ignore-lock permission. The
        /// General option passes once an ingredient is set.
        /// </summary>
        private bool CheckSelectedIsCorrect(CompareIngredientSelections compareIngredientSelections)
        {
            if (!compareIngredientSelections.IngredientId.HasValue)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleMissingFields,
                    BestmixToken.UiLabel_CompareIngredient, MsgBoxButton.Ok, MsgBoxImage.Warning);
                return false;
            }
            else
            {
                if (compareIngredientSelections.OverlayOptionName == CompareIngredientOverlayOption.CustomerOverlay.Name)
                {
                    if (compareIngredientSelections.Customer == null)
                    {
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleMissingFields,
                            BestmixToken.UiLabel_CompareIngredient, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return false;
                    }

                    // The permission is checked first, so the lock flag is read only for users
                    // without the ignore permission.
                    if (!Permissions.HasFunctionPermission(BestmixFunctionPermission
                            .IngredientFunction_IgnoreLockCustomerAnalysis)
                        && compareIngredientSelections.Ingredient.LockCustomerAnalysis)
                    {
                        var code = compareIngredientSelections.Ingredient.Code;
                        var description = compareIngredientSelections.Ingredient.DescriptionOrNoDescription;

                        DialogProvider.ShowMessageBox(this,
                            BestmixToken.ErrMsg_CompareAnalysisCannotBeAccessed.WithParams(code, description),
                            BestmixToken.UiLabel_CompareIngredient, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return false;
                    }
                }

                if (compareIngredientSelections.OverlayOptionName == CompareIngredientOverlayOption.SiteOverlay.Name)
                {
                    if (compareIngredientSelections.Site == null)
                    {
                        DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CompareNotPossibleMissingFields,
                            BestmixToken.UiLabel_CompareIngredient, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return false;
                    }

                    if (!Permissions.HasFunctionPermission(BestmixFunctionPermission
                            .IngredientFunction_IgnoreLockSiteAnalysis)
                        && compareIngredientSelections.Ingredient.LockSiteAnalysis)
                    {
                        var code = compareIngredientSelections.Ingredient.Code;
                        var description = compareIngredientSelections.Ingredient.DescriptionOrNoDescription;

                        DialogProvider.ShowMessageBox(this,
                            BestmixToken.ErrMsg_CompareAnalysisCannotBeAccessed.WithParams(code, description),
                            BestmixToken.UiLabel_CompareIngredient, MsgBoxButton.Ok, MsgBoxImage.Warning);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Validates both sides, then opens the source and target analyses one after the other
        /// through their own controllers. It sets the two column headers to "code - description"
        /// and writes each row's pair of values. The wait cursor covers the whole operation, and at
        /// the end the grid is shown and the stale flag is cleared.
        /// </summary>
        private async Task Compare()
        {
            if (CanCompare() == false)
            {
                return;
            }

            using (WaitCursor.CreateWaitCursor(false))
            {
                var sourceAnalysis = await _sourceEntityController.Open(_sourceSelections);
                var targetAnalysis = await _targetEntityController.Open(_targetSelections);

                // With code "A1" and description "Wheat", the source column header becomes "A1 -
                // Wheat".
                SourceValueFieldToken =
                    (_sourceSelections.Ingredient.Code + " - " + _sourceSelections.Ingredient.DescriptionText)
                    .AsToken();
                TargetValueFieldToken =
                    (_targetSelections.Ingredient.Code + " - " + _targetSelections.Ingredient.DescriptionText)
                    .AsToken();

                foreach (var row in CompareIngredientGridContext.Items)
                {
                    // If an analysis or a nutrient entry is missing, the ?. chain hands SetValues
                    // a null for that side instead of throwing.
                    var sourceValue = sourceAnalysis?.GetByNutrientId(row.Nutrient.Id);
                    var targetValue = targetAnalysis?.GetByNutrientId(row.Nutrient.Id);

                    // The row's AnalysisBase decides whether the on-product or on-dry-matter
                    // display value is used. That is why CreateCompareIngredientRows builds one
                    // row per nutrient for each base.
                    if (row.AnalysisBase == BestmixFormulaNutrientValueType.OnProduct)
                    {
                        row.SetValues(sourceValue?.DisplayValueOnProduct.Value, targetValue?.DisplayValueOnProduct.Value);
                    }
                    else
                    {
                        row.SetValues(sourceValue?.DisplayValueOnDryMatter.Value, targetValue?.DisplayValueOnDryMatter.Value);                        
                    }
                }

                IsCompareGridVisible = true;
                HasChangesAfterCompare = false;
            }
        }

        /// <summary>
        /// The old customer and site are cleared before the new option is stored, so a selection
        /// made under one overlay never survives a switch. The selection form is rebuilt, and for
        /// General it becomes null. The target handler below does the same on the target side.
        /// </summary>
        private async Task OnSourceIngredientOverlayOptionNameSelected(string overlayOption)
        {
            _sourceSelections.Customer = null;
            _sourceSelections.Site = null;
            _sourceSelections.OverlayOptionName = overlayOption;
            if(IsCompareGridVisible) HasChangesAfterCompare = true;
            SourceOverlaySelectionFormContext = await CreateOverlaySelectionFormContext(overlayOption, _sourceSelections);
        }
        
        private async Task OnTargetIngredientOverlayOptionNameSelected(string overlayOption)
        {
            _targetSelections.Customer = null;
            _targetSelections.Site = null;
            _targetSelections.OverlayOptionName = overlayOption;
            if (IsCompareGridVisible) HasChangesAfterCompare = true;
            TargetOverlaySelectionFormContext = await CreateOverlaySelectionFormContext(overlayOption, _targetSelections);
        }

        /// <summary>
        /// Returns null for General. For a customer or site overlay it returns a lookup form whose
        /// list is cut down to entries the user may update for that overlay domain type, with the
        /// Id &gt; -1 filter applied. Changes made through the dropdown or the list dialog write
        /// straight into the given selections object. Any other option name returns a form with no
        /// fields.
        /// </summary>
        private async Task<NorrorelFormContext<CompareIngredientSelections>?> CreateOverlaySelectionFormContext(
            string overlayOption, CompareIngredientSelections selections)
        {
            if (overlayOption == CompareIngredientOverlayOption.General.Name)
            {
                return null;
            }
            
            var formContext = new NorrorelFormContext<CompareIngredientSelections>
            {
                Entity = selections,
                ShowLabels = false,
            };
            if (overlayOption == CompareIngredientOverlayOption.CustomerOverlay.Name)
            {
                var listCustomerUnFiltered = await ApiClient.GetListObjects<ListCustomer>();

                // The list is filtered by the Update permission on the customer overlay domain
                // type, using the CustomerId property name, before it reaches the lookup.
                var filteredList =
                    Permissions.FilterForGivenDomainTypeSecurityProperty(listCustomerUnFiltered, BestmixDomainType.IngredientCustomerOverlay,
                        nameof(ListIngredient.CustomerId), EntityPermission.Update, null, true)
                .ToList();

                var gridContext = GridContextBuilder.CreateLookupEditContext(filteredList);
                gridContext.FixedFilter = CustomerFilter;
                
                // The dropdown callback writes into the captured selections object, so one method
                // serves both the source and the target side.
                formContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.Customer, gridContext, DisplayWidth._300,
                    (ListCustomer? customer) =>
                    {
                        selections.Customer = customer;
                        
                        if(IsCompareGridVisible) HasChangesAfterCompare = true;
                        return Task.CompletedTask;
                    });
                
                gridContext.SelectFromListCommand = CommandBuilder.CreateAsync(() => SelectCustomerOverlayFromList(selections));
            }
            else if (overlayOption == CompareIngredientOverlayOption.SiteOverlay.Name)
            {
                var listSiteUnFiltered = await ApiClient.GetListObjects<ListSite>();
                
                var filteredList = Permissions.FilterForGivenDomainTypeSecurityProperty(listSiteUnFiltered, BestmixDomainType.IngredientSiteOverlay,
                        nameof(Bestmix.Domain.DomainObjectInterfaces.IHasSiteId.SiteId), EntityPermission.Update, null, true)
                    .ToList();
                
                var gridContext = GridContextBuilder.CreateLookupEditContext(filteredList);
                gridContext.FixedFilter = SiteFilter;
                
                formContext.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.Site, gridContext, DisplayWidth._300,
                    (ListSite? site) =>
                    {
                        selections.Site = site;
                        if(IsCompareGridVisible) HasChangesAfterCompare = true;
                        return Task.CompletedTask;
                    });
                
                gridContext.SelectFromListCommand = CommandBuilder.CreateAsync(() => SelectSiteOverlayFromList(selections));
            }

            return formContext;
        }

        /// <summary>
        /// Whatever the dialog returns is assigned, including null, so a null result clears the
        /// site. The customer version below behaves the same way.
        /// </summary>
        private async Task SelectSiteOverlayFromList(CompareIngredientSelections selections)
        {
            var site = await CommonDialogs.SelectFromListSingle(this, SiteFilter);
            selections.Site = site;
            if(IsCompareGridVisible) HasChangesAfterCompare = true;
        }
        
        private async Task SelectCustomerOverlayFromList(CompareIngredientSelections selections)
        {
            var customer = await CommonDialogs.SelectFromListSingle(this, CustomerFilter);
            selections.Customer = customer;
            if(IsCompareGridVisible) HasChangesAfterCompare = true;
        }

        /// <summary>
        /// Copies the selected nutrients' values from one side and saves them to the other, using
        /// the destination's analysis base. It then runs Compare again so the grid shows the saved
        /// values, and sets RefreshSourceIngredient when the source ingredient may have changed.
        /// </summary>
        private async Task CopyAndSave(bool copyTargetToSource)
        {
            // Both sides must pass validation, since both controllers must hold an open analysis
            // to copy from and to.
            if (CanCompare() == false)
            {
                return;
            }

            // copyTargetToSource true reads from the target and writes to the source. false does
            // the reverse.
            var fromController = copyTargetToSource ? _targetEntityController : _sourceEntityController;
            var toController = !copyTargetToSource ? _targetEntityController : _sourceEntityController;
            // Selecting both the on-product and on-dry-matter rows of one nutrient yields that
            // nutrient once. The two rows share the same nutrient object, so Distinct collapses
            // them.
            var nutrients = CompareIngredientGridContext.SelectedItems
                .Select(row => row.Nutrient) // selects a unique list of nutrients
                .Distinct()
                .ToList();
            // The values are requested in the destination's analysis base, so what is saved
            // matches how that side stores its analysis.
            var analysisBase = toController.GetAnalysisBase();
            var valuesToCopy = fromController.GetValuesToCopy(analysisBase, nutrients);
            await toController.SaveValuesToCopy(valuesToCopy, analysisBase, _reasonForChange, NutrientViewName, NutrientSelectionTable);
            // Compare validates again and reopens both analyses, so the grid and headers reflect
            // what was just saved.
            await Compare();
            // When both sides are the same ingredient, copying into the target also changes the
            // source. In that case the source is marked for refresh as well.
            var syncedIngredients = _targetSelections.Ingredient.DomainKey == _sourceSelections.Ingredient.DomainKey;
            var showRefresh = copyTargetToSource || syncedIngredients;
            if (showRefresh)
            {
                RefreshSourceIngredient = true;
            }
        }
        #endregion
        #endregion
    }
}
