/*
 * Drives an ingredient's analysis tab in one of two modes, chosen from the entity's CustomerId. In
 * customer mode (CustomerId other than -1) a single grid shows the entity's own analysis values.
 * The grid is narrowed by a folder filter and a nutrient view filter and ordered by a sequencer,
 * and cell edits go to the server as a SetAnalysisValues function call. In general mode two
 * overlay view models, Site and Customer, are built in the constructor and one is shown at a time;
 * folder, view, column and selection-table changes are forwarded to both. OnInitialized has to
 * finish first: it reads user settings, the nutrient list and the selection table, picks the
 * starting overlay and builds commands and buttons, and only then hooks overlay events and sets
 * Initialized. Filter choices and the shown overlay type are written back to user settings as they
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
	public class IngredientAnalysisPerfViewModel : EditViewModelPartBase<Ingredient>, IIngredientAnalysisViewModel, IHasNutrientSelectionTable, ICanHaveMultipleViews
	{
		public enum EIngredientAnalysisPerfView { GeneralIngredientView, CustomerIngredientView}
		
		#region Private Fields
		/// <summary>
		/// One overlay view model per overlay type, filled in the constructor and never reassigned,
		/// so the Site and Customer key lookups used throughout always find an entry.
		/// </summary>
		private readonly Dictionary<BestmixOverlayType, IngredientOverlayAnalysisViewModel> _overlayViewModels;
		/// <summary>
		/// Awaited at the start of SaveCurrentOverlays when not null; a null callback is simply
		/// skipped.
		/// </summary>
		private readonly Func<Task> _onBeforeSave;
		/// <summary>
		/// Per-template key under which the name of the last shown overlay type is stored and read
		/// back on the next load.
		/// </summary>
		private NorrorelUserSettingKey _overlayTypeFilterKey;
		private WorkingDataSet _wds;
		private bool _isCustomerSpecific;
		/// <summary>
		/// Set in OnInitialized to NutrientFolderChanged closed over AnalysisValue (customer mode)
		/// or AnalysisOverlayRow (general mode); the type argument decides which branch of that
		/// method runs.
		/// </summary>
		private Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> _folderChanged;
		private IList<ListNutrient> _nutrientList;
		private IControlUserSetting _analysisGridUserSettings;
		private INorrorelFormContext _nutrientSelectionTableFormContext;
		private bool _mandatoryNst;
		private NorrorelMenuItemCollection _analysisButtons;
		private NorrorelEnum _nutrientViewToken;
		private NorrorelEnum _nutrientTypeToken;
		/// <summary>
		/// Filled from user settings only on first load, then cleared and refilled in place by
		/// OnNutrientTypeFilterEdited; the same list instance feeds the dropdown's selected values
		/// and the column visibility flags.
		/// </summary>
		private List<BestmixIngredientNutrientValueType> _selectedNutrientTypeValues = new List<BestmixIngredientNutrientValueType>();
		/// <summary>
		/// Both flags are read through WithDynamicIsVisible lambdas in the customer grid, so
		/// changing them shows or hides the value columns without rebuilding the grid.
		/// </summary>
		private bool _visibleColumnOnProduct = true;
		private bool _visibleColumnOnDm = true;
		private FolderNavigationViewModel<ListNutrient> _nutrientFolderNavigation;
		private IngredientOverlayAnalysisViewModel _overlayViewModel;
		/// <summary>
		/// Starts as the All view's name and is replaced only when user settings hold a stored view
		/// name.
		/// </summary>
		private string _nutrientViewName = BestmixEntityViewFilter.All.Name;
		private NorrorelFilter<AnalysisValue> _nutrientViewFilter;
		/// <summary>
		/// Stays null until the first folder change in customer mode; it is combined with
		/// NutrientViewFilter into the grid's fixed filter.
		/// </summary>
		private NorrorelFilter<AnalysisValue> _folderFilter;
		private NorrorelGridContext<AnalysisValue> _analysisContext;
		private NorrorelSequencer<AnalysisValue, int> _analysisContextSequencer;
		/// <summary>
		/// Mutated in place by Clear and AddRange, so the overlays that received this instance see
		/// the same list; the property setter and its change notification are not involved in those
		/// updates.
		/// </summary>
		private List<int> _folderIds = new List<int>();
		/// <summary>
		/// Nutrient ids in display order, produced by ApplyNutrientSelectionTable and used either
		/// by the customer grid's sequencer or by both overlays.
		/// </summary>
		private List<int> _nutrientSequence = new List<int>();
		private INorrorelFormContext _overlayTypeLookupContext;
		private ICommand _clearCommand;
		private ICommand _saveOverlayCommand;
		private ICommand _resetOverlayCommand;
		/// <summary>
		/// Set only as the last step of OnInitialized; OnAfterEntityRefresh checks it before
		/// touching OverlayViewModel.
		/// </summary>
		private bool _initialized;
		private string _overlayTypeName;
		private ListNutrientSelectionTable _nutrientSelectionTable;
        private NorrorelFilterDropdownContext _analysisFilterDropdownContext;
        private NorrorelTranslateToken _analysisFilterToolTip;
        private string _currentView;
        /// <summary>
        /// True only while OverlayTypeChanged writes back the previous type name, so the lookup's
        /// callback re-entering OverlayTypeChanged returns at once instead of prompting again.
        /// </summary>
        private bool _isRevertingOverlayType;
        #endregion

        #region Constructor
        public IngredientAnalysisPerfViewModel(IManageOverlaysData siteOverlayAnalysisManager, IManageOverlaysData customerOverlayAnalysisManager, Func<Task> onBeforeSave, bool lockSiteAnalysis, bool lockCustomerAnalysis)
		{
			_overlayViewModels = new Dictionary<BestmixOverlayType, IngredientOverlayAnalysisViewModel>
			{
				{ BestmixOverlayType.Site, new IngredientSiteOverlayAnalysisViewModel(this, siteOverlayAnalysisManager, lockSiteAnalysis) },
				{ BestmixOverlayType.Customer, new IngredientCustomerOverlayAnalysisViewModel(this, customerOverlayAnalysisManager, lockCustomerAnalysis) }
			};
			_onBeforeSave = onBeforeSave;
        }
        #endregion

        #region Properties
        private NorrorelUserSettingKey OverlayTypeFilterKey
		{
			get => _overlayTypeFilterKey;
			set
			{
				if (Equals(_overlayTypeFilterKey, value))
				{
					return;
				}
				_overlayTypeFilterKey = value;
				OnPropertyChanged();
			}
		}

		private WorkingDataSet Wds
		{
			get => _wds;
			set
			{
				if (Equals(_wds, value))
				{
					return;
				}
				_wds = value;
				OnPropertyChanged();
			}
		}

		private bool IsCustomerSpecific
		{
			get => _isCustomerSpecific;
			set
			{
				if (_isCustomerSpecific == value)
				{
					return;
				}
				_isCustomerSpecific = value;
				OnPropertyChanged();
			}
		}

		private Action<NorrorelTranslateToken, IFolder, IEnumerable<int>> FolderChanged
		{
			get => _folderChanged;
			set
			{
				if (Equals(_folderChanged, value))
				{
					return;
				}
					_folderChanged = value;
				OnPropertyChanged();
			}
		}

		private IList<ListNutrient> NutrientList
		{
			get => _nutrientList;
			set
			{
				if (Equals(_nutrientList, value))
				{
					return;
				}
				_nutrientList = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Null when Entity is null; its Id and DomainTypeName make up the suffix of every
		/// per-template user-setting key built here.
		/// </summary>
		private NorrorelTypedId TemplateTypedId => Entity?.GetTemplateTypedId();

		/// <summary>
		/// Parent cast used for the template, the formula context, pending-change flags and the
		/// parent's own per-template keys.
		/// </summary>
		public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;
		#endregion

		#region Binding Properties
		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Analysis;
		public NorrorelImage OverlayImage => OverlayViewModel?.OverlayImage ?? NorrorelImage.None;
		public IControlUserSetting AnalysisGridUserSettings
		{
			get => _analysisGridUserSettings;
			set
			{
				if (Equals(_analysisGridUserSettings, value))
				{
					return;
				}
				_analysisGridUserSettings = value;
				OnPropertyChanged();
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
				OnPropertyChanged();
			}
		}

		public bool MandatoryNST
		{
			get => _mandatoryNst;
			set
			{
				if (_mandatoryNst == value)
				{
					return;
				}
				_mandatoryNst = value;
				OnPropertyChanged();
			}
		}

		public NorrorelMenuItemCollection AnalysisButtons
		{
			get => _analysisButtons;
			set
			{
				if (Equals(_analysisButtons, value))
				{
					return;
				}
				_analysisButtons = value;
				OnPropertyChanged();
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
				OnPropertyChanged();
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
				OnPropertyChanged();
			}
		}

		public List<BestmixIngredientNutrientValueType> SelectedNutrientTypeValues
		{
			get => _selectedNutrientTypeValues;
			set
			{
				if (Equals(_selectedNutrientTypeValues, value))
				{
					return;
				}
				_selectedNutrientTypeValues = value;
				OnPropertyChanged();
			}
		}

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
				OnPropertyChanged();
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
				OnPropertyChanged();
			}
		}

		public FolderNavigationViewModel<ListNutrient> NutrientFolderNavigation
		{
			get => _nutrientFolderNavigation;
			set
			{
				if (Equals(_nutrientFolderNavigation, value))
				{
					return;
				}
				_nutrientFolderNavigation = value;
				OnPropertyChanged();
			}
		}

        /// <summary>
        /// Every property that forwards to the shown overlay is notified here, so bindings to its
        /// image, enable flags, lookup context, manager, list object and task refresh when the
        /// overlay type switches.
        /// </summary>
        public IngredientOverlayAnalysisViewModel OverlayViewModel
		{
			get => _overlayViewModel;
			set
			{
				if (Equals(_overlayViewModel, value))
				{
					return;
				}
				_overlayViewModel = value;
				OnPropertyChanged(nameof(OverlayImage));
				OnPropertyChanged(nameof(ResetOverlayEnabled));
				OnPropertyChanged(nameof(SaveOverlayEnabled));
				OnPropertyChanged(nameof(OverlayLookupContext));
				OnPropertyChanged(nameof(OverlayAnalysisManager));
				OnPropertyChanged(nameof(OverlayListObject));
				OnPropertyChanged(nameof(SetAnalysisValueTask));
				OnPropertyChanged();
			}
		}

		private NorrorelFilter<AnalysisValue> NutrientViewFilter
		{
			get => _nutrientViewFilter;
			set
			{
				if (Equals(_nutrientViewFilter, value))
				{
					return;
				}
				_nutrientViewFilter = value;
				OnPropertyChanged();
			}
		}

		private NorrorelFilter<AnalysisValue> FolderFilter
		{
			get => _folderFilter;
			set
			{
				if (Equals(_folderFilter, value))
				{
					return;
				}
				_folderFilter = value;
				OnPropertyChanged();
			}
		}

		public NorrorelGridContext<AnalysisValue> AnalysisContext
		{
			get => _analysisContext;
			set
			{
				if (Equals(_analysisContext, value))
				{
					return;
				}
				_analysisContext = value;
				OnPropertyChanged();
			}
		}

        public NorrorelSequencer<AnalysisValue, int> AnalysisContextSequencer
		{
			get => _analysisContextSequencer;
			set
			{
				if (Equals(_analysisContextSequencer, value))
				{
					return;
				}
				_analysisContextSequencer = value;
				OnPropertyChanged();
			}
		}

		private List<int> FolderIds
		{
			get => _folderIds;
			set
			{
				if (Equals(_folderIds, value))
				{
					return;
				}
				_folderIds = value;
				OnPropertyChanged();
			}
		}

		private List<int> NutrientSequence
		{
			get => _nutrientSequence;
			set
			{
				if (Equals(_nutrientSequence, value))
				{
					return;
				}
				_nutrientSequence = value;
				OnPropertyChanged();
			}
		}

		public NorrorelTranslateToken ResetOverlayToken => BestmixToken.UILabel_ResetOverlays;
		public NorrorelTranslateToken SaveOverlayToken => BestmixToken.UILabel_SaveOverlays;

		public bool SiteOverlayEnabled => _overlayViewModels[BestmixOverlayType.Site].OverlayEnabled;
		/// <summary>
		/// Both flags read OverlayViewModel without a null check; they hold only after
		/// OverlayTypeChanged has run in general mode, and customer mode never sets
		/// OverlayViewModel.
		/// </summary>
		public bool ResetOverlayEnabled => OverlayViewModel.ResetOverlayEnabled;
		public bool SaveOverlayEnabled => OverlayViewModel.SaveOverlayEnabled;

		public INorrorelFormContext OverlayTypeLookupContext
		{
			get => _overlayTypeLookupContext;
			set
			{
				if (Equals(_overlayTypeLookupContext, value))
				{
					return;
				}
				_overlayTypeLookupContext = value;
				OnPropertyChanged();
			}
		}

		public INorrorelFormContext OverlayLookupContext => OverlayViewModel?.OverlayLookupContext;

		public ICommand ClearCommand
		{
			get => _clearCommand;
			set
			{
				if (Equals(_clearCommand, value))
				{
					return;
				}
				_clearCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand SaveOverlayCommand
		{
			get => _saveOverlayCommand;
			set
			{
				if (Equals(_saveOverlayCommand, value))
				{
					return;
				}
				_saveOverlayCommand = value;
				OnPropertyChanged();
			}
		}

		public ICommand ResetOverlayCommand
		{
			get => _resetOverlayCommand;
			set
			{
				if (Equals(_resetOverlayCommand, value))
				{
					return;
				}
				_resetOverlayCommand = value;
				OnPropertyChanged();
			}
		}

		public IManageOverlaysData OverlayAnalysisManager => OverlayViewModel?.OverlayAnalysisManager;

		public IListObjectWithCodeDesc OverlayListObject => OverlayViewModel?.OverlayListObject;

		/// <summary>
		/// True when either overlay's manager has unsaved changes, whichever overlay is currently
		/// shown.
		/// </summary>
		public bool HasPendingOverlayChanges => _overlayViewModels.Values.Any(overlayViewModel => overlayViewModel.OverlayAnalysisManager.HasPendingChanges);

		public bool Initialized
		{
			get => _initialized;
			private set
			{
				if (_initialized == value)
				{
					return;
				}
				_initialized = value;
				OnPropertyChanged();
			}
		}

		public Task SetAnalysisValueTask => OverlayViewModel?.SetAnalysisValueTask;

		public string OverlayTypeName
		{
			get => _overlayTypeName;
			private set
			{
				if (string.Equals(_overlayTypeName, value, StringComparison.Ordinal))
				{
					return;
				}
				_overlayTypeName = value;
				OnPropertyChanged();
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
				OnPropertyChanged();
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
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Each permission flag is looked up again on every read rather than cached.
		/// </summary>
		public bool HasFunctionIgnoreLockSiteAnalysis => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis, false);

		public bool HasFunctionIgnoreLockCustomerAnalysis => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis, false);

		public bool HasFunctionResetOverlays => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_ResetOverlays, false);

		public bool HasFunctionSaveOverlays => Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_SaveOverlays, false);
		#endregion

		/// <summary>
		/// Runs the whole startup sequence; the order below matters because later steps read state
		/// set by earlier ones.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();
			
			// CustomerId -1 marks a general ingredient and any other value a customer-specific
			// one; this flag picks the branch in nearly every method below.
			IsCustomerSpecific = Entity.CustomerId != -1;
			// The view key is the enum member's name as text, for example
			// "CustomerIngredientView".
			CurrentView = IsCustomerSpecific ? $"{EIngredientAnalysisPerfView.CustomerIngredientView}" : $"{EIngredientAnalysisPerfView.GeneralIngredientView}";
			Wds = new WorkingDataSet(ClientContext);
			OverlayTypeFilterKey = GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_AnalysisView_OverlayType);
			AnalysisGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_Edit_AnalysisGrid);
			// The folder callback is chosen before the navigation is built, because the navigation
			// receives it at construction.
			FolderChanged = IsCustomerSpecific ? NutrientFolderChanged<AnalysisValue> : NutrientFolderChanged<AnalysisOverlayRow>;
			NutrientList = await ApiClient.GetListObjects<ListNutrient>();
			// The callback's null checks on AnalysisContext and OverlayViewModel keep it harmless
			// if it fires before the grid or an overlay exists.
			NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(NutrientList, FolderChanged);
			MandatoryNST = IngredientEditViewModel.IngredientTemplate?.MandatoryNST ?? false;
			// Settings are read before ApplyNutrientSelectionTable, so any selection table
			// restored from settings is in place before the nutrient sequence is computed.
			await GetFiltersFromUserSettings();
			await ApplyNutrientSelectionTable();
			if (!IsCustomerSpecific)
			{
				// These keys come from the parent edit view model's key builder, not this class's
				// GetOrCreateUserTemplateKey.
				NorrorelUserSettingKey siteFilterKey = IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_AnalysisView_Site);
				NorrorelUserSettingKey customerFilterKey = IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_AnalysisView_Customer);
				// Both overlays are initialized up front, so a later switch only has to build the
				// grid of an overlay that has not yet been shown.
				await _overlayViewModels[BestmixOverlayType.Site].InitializeOverlay(Wds, IngredientEditViewModel, siteFilterKey);
				await _overlayViewModels[BestmixOverlayType.Customer].InitializeOverlay(Wds, IngredientEditViewModel, customerFilterKey);
				string lastOverlayTypeName = UserSettingsService.Controls.GetValueForKey(OverlayTypeFilterKey.Name);
				IListObjectWithCodeDesc listObject = GetInitialOverlayListObject(lastOverlayTypeName, _overlayViewModels[BestmixOverlayType.Site].ListObjectFilterKey, _overlayViewModels[BestmixOverlayType.Customer].ListObjectFilterKey);
				// With no matching overlay object, the stored type name is used, or Site when
				// nothing is stored; otherwise the type follows the object found, ListSite giving
				// Site and anything else Customer. For example, a stored Customer name whose
				// stored id no longer matches yields a null object and still restores Customer.
				OverlayTypeName = listObject == null ? !string.IsNullOrEmpty(lastOverlayTypeName) ? lastOverlayTypeName : BestmixOverlayType.Site.Name : listObject is ListSite ? BestmixOverlayType.Site.Name : BestmixOverlayType.Customer.Name;
				// This runs before BuildOverlayButtons. OverlayTypeChanged sets OverlayViewModel,
				// which the overlay commands read, so it is set before they are first evaluated.
				await OverlayTypeChanged(OverlayTypeName);
				// Commands and the overlay-type lookup are built only in general mode, after an
				// overlay has been chosen.
				BuildOverlayButtons();
			}

			await BuildAnalysisButtons();
			// This creates a grid only in customer mode; in general mode each overlay builds its
			// own grid.
			await CreateAndSetAnalysisGridContext();
			// The view filter is applied after the grid exists, since ApplyFilterNutrientView does
			// nothing while AnalysisContext is null.
			if (IsCustomerSpecific)
			{
				ApplyFilterNutrientView();
			}
			else
			{
				ApplyGeneralFilterNutrientView();
			}
			// Overlay events are hooked only now, so nothing raised during the initialization
			// above reaches these handlers.
			HookEvents();
			Initialized = true;
		}

		/// <summary>
		/// Subscribes the same two handlers on both overlays; OnCleanup removes exactly these four
		/// subscriptions.
		/// </summary>
		private void HookEvents()
		{
			_overlayViewModels[BestmixOverlayType.Site].OnGeneralValueEdited += OnOverlayGeneralValueEdited;
			_overlayViewModels[BestmixOverlayType.Customer].OnGeneralValueEdited += OnOverlayGeneralValueEdited;
			_overlayViewModels[BestmixOverlayType.Site].OnOverlayListObjectChangesSaved += OnOverlayListObjectChangesSaved;
			_overlayViewModels[BestmixOverlayType.Customer].OnOverlayListObjectChangesSaved += OnOverlayListObjectChangesSaved;
		}

		/// <summary>
		/// After a general value edit on either overlay, both overlays update their caches,
		/// Customer first and then Site; each one is skipped when it has no current overlay.
		/// </summary>
		private async Task OnOverlayGeneralValueEdited(object sender, EventArgs e)
		{
			await UpdateCachedIngredientOverlays(BestmixOverlayType.Customer);
			await UpdateCachedIngredientOverlays(BestmixOverlayType.Site);
		}

		/// <summary>
		/// After overlay object changes are saved, both overlays reload their caches;
		/// RefreshCachedIngredientOverlays also skips an overlay whose manager holds general values
		/// only.
		/// </summary>
		private async Task OnOverlayListObjectChangesSaved(object sender, EventArgs e)
		{
			await RefreshCachedIngredientOverlays(BestmixOverlayType.Customer);
			await RefreshCachedIngredientOverlays(BestmixOverlayType.Site);
		}

		protected override async Task OnAfterEntityRefresh()
		{
			await base.OnAfterEntityRefresh();
			// Only general ingredients that finished initialization forward the refresh, because
			// customer mode never sets OverlayViewModel.
			if (Initialized && Entity.CustomerId == -1)
			{
				await OverlayViewModel.OnAfterEntityRefresh();
			}
		}

		/// <summary>
		/// Picks the overlay object to show first, in this order: the Site object when the Site
		/// overlay is enabled and the editor was opened from a formula; the Customer object whose
		/// id equals the working set's customer; the Site object whose id equals the working set's
		/// site; otherwise the object of the stored overlay type whose id equals the id stored
		/// under that type's filter key. Returns null when none of these match.
		/// </summary>
		private IListObjectWithCodeDesc GetInitialOverlayListObject(string lastOverlayTypeName, NorrorelUserSettingKey siteFilterKey, NorrorelUserSettingKey customerFilterKey)
		{
			IListObjectWithCodeDesc listObject = null;

			if (SiteOverlayEnabled && IngredientEditViewModel.IsOpenedFromWithinFormula)
			{
				listObject = _overlayViewModels[BestmixOverlayType.Site].OverlayListObject;
			}
			else
			{
				// Ids must be positive to count, and an object that is missing or not IHasId gives
				// null, which never equals an int.
				bool isCurrentSite = Wds.SiteId > 0 && (_overlayViewModels[BestmixOverlayType.Site].OverlayListObject as IHasId)?.Id == Wds.SiteId;
				bool isCurrentCustomer = Wds.CustomerId > 0 && (_overlayViewModels[BestmixOverlayType.Customer].OverlayListObject as IHasId)?.Id == Wds.CustomerId;
				// Customer is checked before Site, so when both match the working set the Customer
				// object wins.
				if (isCurrentCustomer)
				{
					listObject = _overlayViewModels[BestmixOverlayType.Customer].OverlayListObject;
				}
				else if (isCurrentSite)
				{
					listObject = _overlayViewModels[BestmixOverlayType.Site].OverlayListObject;
				}
				else
				{
					string siteId = UserSettingsService.Controls.GetValueForKey(siteFilterKey.Name);
					string customerId = UserSettingsService.Controls.GetValueForKey(customerFilterKey.Name);
					// A missing setting becomes -1 and stored text such as "42" becomes 42; text
					// that is not a number makes Convert.ToInt32 throw FormatException.
					int? lastSiteId = siteId != null ? Convert.ToInt32(siteId) : -1;
					int? lastCustomerId = customerId != null ? Convert.ToInt32(customerId) : -1;
					bool hasLastSite = (_overlayViewModels[BestmixOverlayType.Site].OverlayListObject as IHasId)?.Id == lastSiteId;
					bool hasLastCustomer = (_overlayViewModels[BestmixOverlayType.Customer].OverlayListObject as IHasId)?.Id == lastCustomerId;
					// A null stored type name is treated like Site, so a user with no stored type
					// gets the Site object when its id matches.
					if (lastOverlayTypeName == null || lastOverlayTypeName == BestmixOverlayType.Site.Name)
					{
						if (hasLastSite)
						{
							listObject = _overlayViewModels[BestmixOverlayType.Site].OverlayListObject;
						}
					}
					else if (hasLastCustomer)
					{
						listObject = _overlayViewModels[BestmixOverlayType.Customer].OverlayListObject;
					}
				}
			}
			
			return listObject;
		}

		/// <summary>
		/// Public entry point that also rebuilds the folder navigation; the grid itself is
		/// recreated only in customer mode.
		/// </summary>
		public Task UpdateAnalysisContext()
		{
			return CreateAndSetAnalysisGridContext(true);
		}

		/// <summary>
		/// Without a selected table, the sequence covers all nutrients through the helper. With
		/// one, the full table is fetched by id and its values give the sequence for the animal
		/// type; a table with no values collection leaves the sequence null.
		/// </summary>
		public async Task ApplyNutrientSelectionTable()
		{
			if (NutrientSelectionTable == null)
			{
				NutrientSequence = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds();
			}
			else
			{
				NutrientSelectionValueCollection nutrientSelectionWrapper = (await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id)).NutrientSelectionValues;
                NutrientSequence = nutrientSelectionWrapper?.GetNutrientSequenceForAnimalType();
			}

			if (IsCustomerSpecific)
			{
				// A new sequencer keyed on NutrientId replaces the old one; the grid reads it
				// through its DynamicSequencer lambda, so it picks up the new order without being
				// rebuilt.
				AnalysisContextSequencer = new NorrorelSequencer<AnalysisValue, int>(x => x.NutrientId, NutrientSequence);
			}
			else
			{
				_overlayViewModels.Values.ForEach(overlayViewModel =>
				{
					overlayViewModel.ApplyNutrientSequence(NutrientSequence);
				});
			}
		}

		/// <summary>
		/// Passing true re-reads the view name and the selection table but not the nutrient value
		/// types. The buttons are then rebuilt so the dropdown shows the refreshed values, and the
		/// sequence and view filter are reapplied.
		/// </summary>
		public async Task RefreshFilters()
		{
			await GetFiltersFromUserSettings(true);
			await BuildAnalysisButtons();
			await ApplyNutrientSelectionTable();
			if (IsCustomerSpecific)
			{
				ApplyFilterNutrientView();
			}
			else
			{
				ApplyGeneralFilterNutrientView();
			}
		}

		public void LockSiteAnalysisChanged(bool value)
		{
			_overlayViewModels[BestmixOverlayType.Site].AnalysisLockChanged(value);
		}

		public void LockCustomerAnalysisChanged(bool value)
		{
			_overlayViewModels[BestmixOverlayType.Customer].AnalysisLockChanged(value);
		}

		/// <summary>
		/// Posted to the current thread's dispatcher and declared async void, so callers cannot
		/// await it; once it runs, each flag is true exactly when its value type is in
		/// SelectedNutrientTypeValues.
		/// </summary>
		public async void ApplyColumnVisibility()
		{
			await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
			{
				VisibleColumnOnProduct = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
				VisibleColumnOnDm = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
				VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
				VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
			});
		}
		
		/// <summary>
		/// Branches on the type argument's name. A concrete folder (HierarchicalId other than -1)
		/// narrows to that folder's id; a null folder or -1 means the all-folders case, which uses
		/// every id in allFoldersIds.
		/// </summary>
		private void NutrientFolderChanged<T>(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
		{
			Type type = typeof(T);

			if (type.Name == "AnalysisValue")
			{
				if (AnalysisContext != null)
				{
					// In customer mode the folder filter is rebuilt; the all-folders case passes
					// showNoneIfEmptyFilter as false.
					FolderFilter = folder != null && folder.HierarchicalId != -1
						? new NorrorelFilter<AnalysisValue>(x => x.Nutrient.FolderId, folder.Id)
						: new NorrorelFilter<AnalysisValue>(x => x.Nutrient.FolderId, allFoldersIds, showNoneIfEmptyFilter: false);
					// Folder and view filters are ANDed into a new fixed filter, so changing one
					// keeps the other in effect.
					AnalysisContext.FixedFilter = new NorrorelFilter<AnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
				}
			}
			else if (type.Name == "AnalysisOverlayRow")
			{
				if (OverlayViewModel != null)
				{
					// In general mode the shared FolderIds list is rebuilt in place; a null
					// allFoldersIds in the all-folders case leaves it empty.
					FolderIds.Clear();
					if (folder != null && folder.HierarchicalId != -1)
					{
						FolderIds.Add(folder.Id);
					}
					else if (allFoldersIds != null)
					{
						FolderIds.AddRange(allFoldersIds);
					}
					_overlayViewModels.Values.ForEach(overlayViewModel =>
					{
						overlayViewModel.OnFoldersChanged(FolderIds);
					});
				}
			}
		}

		/// <summary>
		/// Does no asynchronous work and returns a completed task; in general mode only the
		/// optional navigation reset applies.
		/// </summary>
		private Task CreateAndSetAnalysisGridContext(bool resetFolderNavigation = false)
		{
			if (resetFolderNavigation)
			{
				NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(NutrientList, FolderChanged);
			}
			if (IsCustomerSpecific)
			{
                AnalysisContext = CreateCustomerSpecificGridContext();
            }
			return Task.CompletedTask;
		}

		/// <summary>
		/// Chooses the grid's empty-state view. A held state is left as it is. Without Nutrient
		/// read permission the state is Blocked. When anything narrows the rows (an active grid
		/// filter, a view other than All, or a selected selection table) it is NoResults, and
		/// otherwise Empty. For example, the WithValues view with no grid filters gives NoResults.
		/// </summary>
		private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
		{
			bool hasNutrientReadPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, EntityPermission.Read);

			if (ctx.EmptyStatesManager.HoldCurrentState)
			{
				return;
			}
			
			if (!hasNutrientReadPermission)
			{
				ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
			}
			else if (gridFiltersActive || NutrientViewName != BestmixEntityViewFilter.All.Name || NutrientSelectionTable != null)
			{
				ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
			}
			else
			{
				ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
			}
		}

		private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
		{
			// Key name is the setting name, template id and template domain type name joined by
			// underscores, for example setting "S", id 7 and type "T" give "S_7_T".
			return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Ingredient, $"{userSettingKey.Name}_{TemplateTypedId.Id}_{TemplateTypedId.DomainTypeName}");
		}

        /// <summary>
        /// Builds the customer-mode grid over the entity's own analysis values.
        /// </summary>
        private NorrorelGridContext<AnalysisValue> CreateCustomerSpecificGridContext()
        {
            NorrorelGridContext<AnalysisValue> gridContext = new NorrorelGridContext<AnalysisValue>();
            gridContext.AddSubEntityOverviewFields<AnalysisValue, ListNutrient>(anaValue => anaValue.Nutrient);
            gridContext.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);
            // The debug column showing the formatter's decimal count is added only in the internal
            // application scope.
            if (NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                gridContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, true);
            }
            // Both value columns take their decimal count from each row's formatter, send edits to
            // ValuesEdited together with their analysis base, and turn read-only per row from
            // IsReadOnly.
            gridContext
                .AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValueOnProduct.Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, onGridCellsUserEdited: async x => await ValuesEdited(x, BestmixAnalysisBase.OnProduct))
                .WithDynamicIsReadonly<AnalysisValue>(x => x.IsReadOnly)
                .WithDynamicIsVisible(() => VisibleColumnOnProduct);

            gridContext
                .AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValueOnDryMatter.Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, onGridCellsUserEdited: async x => await ValuesEdited(x, BestmixAnalysisBase.OnDryMatter))
                .WithDynamicIsReadonly<AnalysisValue>(x => x.IsReadOnly)
                .WithDynamicIsVisible(() => VisibleColumnOnDm);

            // Items are read through a lambda on every refresh, so after the entity reloads the
            // grid sees the new Analysis list.
            gridContext.DynamicItems = () => Entity.Analysis;
            gridContext.DynamicSequencer = () => AnalysisContextSequencer;
            gridContext.ShowAutoFilterRow = true;
            gridContext.HideEntitiesBlockedBySecurity = true;
            // Grid layout settings are stored per template through the parent's key builder.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisValue>()));
            gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Large));
            return gridContext;
        }
		
		private async Task ValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis)
		{
			// Maps each edited row's nutrient id to its new value; for example, edits of 1.2 and
			// an emptied cell on nutrients 5 and 9 give {5: 1.2, 9: null}. Two edited cells with
			// the same nutrient id in one batch would make ToDictionary throw.
			Dictionary<int, double?> valuesByNutrientId = listRowCell.ToDictionary(x => ((AnalysisValue)x.CurrentRow).NutrientId, x => (double?)x.CellValue);
			var arg = new FunctionArgument().WithEnum(onAnalysis).WithJsonObject(valuesByNutrientId);
			// The values are sent to the server with the analysis base as an enum argument; the
			// parent's flags are set afterwards to mark that its equation must run again and that
			// analysis changes are pending.
			await ExecuteFunction(ApiFunction.SetAnalysisValues, Entity, arg);
			IngredientEditViewModel.AlreadyExecutedEquation = false;
            IngredientEditViewModel.HasPendingAnalysisChanges = true;
		}
		
		/// <summary>
		/// The stored view name is applied only when present, so the default All view survives a
		/// missing setting.
		/// </summary>
		private Task GetFiltersFromUserSettings(bool refreshFilters = false)
		{
			NorrorelUserSettingKey userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
			string nutrientViewName = UserSettingsService.Data.GetValueForKey(userSettingKey.Name);
			if (nutrientViewName != null)
			{
				NutrientViewName = nutrientViewName;
			}
			// Value types are added only on first load; on a refresh the list is not cleared, so
			// adding again would duplicate entries.
			if (!refreshFilters)
			{
                // When nothing is stored, the OnProductAndDm name is used, and the two helper
                // checks decide which value types it enables.
                string showAnalysisForSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
				if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnalysisForSetting))
				{
					SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnProduct);
				}
				if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnalysisForSetting))
				{
                    SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.OnDM);
				}
			}

			return GetNutrientSelectionTableFromUserSettings(refreshFilters);
		}

		/// <summary>
		/// The helper runs on every first load and on a refresh only when an id is stored.
		/// </summary>
		private async Task GetNutrientSelectionTableFromUserSettings(bool refreshFilters)
		{
			NutrientSelectionTableSelectionValueCollection possibleNutrientSelectionTable = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientEditViewModel.IngredientTemplate);
			NorrorelUserSettingKey userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
			string nutrientSelectionTableIdSetting = UserSettingsService.Data.GetValueForKey(userSettingKey.Name);
			if (!refreshFilters || nutrientSelectionTableIdSetting != null)
			{
				await NutrientSelectionTableHelper.SetSelectedNutrientSelectionTable(this, possibleNutrientSelectionTable, userSettingKey);
			}
			// On first load with no stored id, a table chosen by the helper has its id saved, so
			// later loads and refreshes find a stored value.
			if (!refreshFilters && nutrientSelectionTableIdSetting == null && NutrientSelectionTable != null)
			{
				UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientSelectionTable?.Id.ToString());
			}
		}

		/// <summary>
		/// Rebuilds the filter dropdown context, wraps it in a filter button and notifies it once
		/// of the current selections. It then rebuilds the selection-table form context;
		/// AnalysisButtons is assigned last, so bindings see the complete collection.
		/// </summary>
		private async Task BuildAnalysisButtons()
		{
			await CreateAnalysisFilterContext();
			NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
			NorrorelMenuFilterButton filterButton = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
			filterButton.Filtercontext.FilterEdited();
			buttons.Add(filterButton);

			NutrientSelectionTableSelectionValueCollection tablesCollection = NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(IngredientEditViewModel.IngredientTemplate);
			NutrientSelectionTableFormContext = await NutrientSelectionTableHelper.CreateNutrientSelectionTableFormContext(this, tablesCollection, SelectNutrientSelectionTable);
			AnalysisButtons = buttons;
		}
		
		public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
		{
			get => _analysisFilterDropdownContext;
			private set
			{
				if (Equals(_analysisFilterDropdownContext, value))
				{
					return;
				}
				_analysisFilterDropdownContext = value;
				OnPropertyChanged();
			}
		}
		
		public NorrorelTranslateToken AnalysisFilterToolTip
		{
			get => _analysisFilterToolTip;
			set
			{
				if (Equals(_analysisFilterToolTip, value))
				{
					return;
				}
				_analysisFilterToolTip = value;
				OnPropertyChanged();
			}
		}
		
		/// <summary>
		/// Builds two filter groups: the nutrient view, combined with Or, and the value types,
		/// combined with And. Defaults are the All view plus every value type. The selected-values
		/// map is keyed by the two tokens stored in NutrientViewToken and NutrientTypeToken, so the
		/// edit handlers reach the same entries.
		/// </summary>
		private Task CreateAnalysisFilterContext()
		{
			NorrorelFilterDropdownContext analysisFilterDropdownContext = new NorrorelFilterDropdownContext();
			analysisFilterDropdownContext.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(NutrientViewName), BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient), OnNutrientViewFilterEdited);
			List<BestmixIngredientNutrientValueType> analysisValueFilter = BestmixIngredientNutrientValueType.GetAll();
			analysisFilterDropdownContext.AddEnumFilterCheckFieldsAnd(analysisValueFilter, new HashSet<BestmixIngredientNutrientValueType>(SelectedNutrientTypeValues), BestmixToken.UiLabel_AnalysisFilter, OnNutrientTypeFilterEdited);
			
			analysisFilterDropdownContext.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
			analysisFilterDropdownContext.DefaultFilterValues.AddRange(analysisValueFilter);
			
			NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
			NutrientTypeToken = BestmixToken.UiLabel_AnalysisFilter;
			// The context is new on every call, so adding these two keys never meets an existing
			// one.
			analysisFilterDropdownContext.SelectedFilterValues.Add(NutrientViewToken, new HashSet<string>());
			analysisFilterDropdownContext.SelectedFilterValues.Add(NutrientTypeToken, new HashSet<string>());
			analysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
			analysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));

			AnalysisFilterDropdownContext = analysisFilterDropdownContext;
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// The lookup edits this view model's OverlayTypeName and offers only Site and Customer; a
		/// choice calls OverlayTypeChanged.
		/// </summary>
		private NorrorelFormContext<IngredientAnalysisPerfViewModel> BuildOverlayTypeLookupContext()
		{
			NorrorelFormContext<IngredientAnalysisPerfViewModel> context = new NorrorelFormContext<IngredientAnalysisPerfViewModel>(null) { ShowLabels = false, Entity = this };
			List<BestmixOverlayType> overlayTypes = new List<BestmixOverlayType> { BestmixOverlayType.Site, BestmixOverlayType.Customer };
			context.AddFieldEnumLookup(NorrorelTranslateToken.Empty, x => x.OverlayTypeName, overlayTypes, OverlayTypeChanged, DisplayWidth.W150).HideBorder = true;
			return context;
		}

		/// <summary>
		/// The selected view replaces the previous one, so the dropdown holds a single view name,
		/// and it is saved to user settings at once.
		/// </summary>
		private Task OnNutrientViewFilterEdited(FilterArgs arg)
		{
			NutrientViewName = arg.FilterFieldName;
			AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
			AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
			NorrorelUserSettingKey userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_AnalysisView);
			UserSettingsService.Data.SetValueForKey(userSettingKey.Name, NutrientViewName);
			// BuildAnalysisButtons always adds a filter button, so First finds one once the
			// buttons exist.
			AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
			if (IsCustomerSpecific)
			{
				ApplyFilterNutrientView();
			}
			else
			{
				ApplyGeneralFilterNutrientView();
			}
			return Task.CompletedTask;
		}

        /// <summary>
        /// Rebuilds the value types from the checked entries. With no entries, both value columns
        /// are hidden in customer mode. In general mode each overlay recomputes its own columns.
        /// Unlike the view name, this choice is not written to user settings here.
        /// </summary>
        public Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
		{
			SelectedNutrientTypeValues.Clear();
			arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixIngredientNutrientValueType.GetByName(x.FilterFieldName)));
			if (IsCustomerSpecific)
			{
				VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnProduct.Name);
				VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixIngredientNutrientValueType.OnDM.Name);
			}
			else
			{
				_overlayViewModels.Values.ForEach(overlayViewModel =>
				{
					overlayViewModel.OnColumnVisibilityChanged();
				});
			}
			
			AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].Clear();
			AnalysisFilterDropdownContext.SelectedFilterValues[NutrientTypeToken].AddRange(SelectedNutrientTypeValues.Select(x => x.Name));
			AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
			return Task.CompletedTask;
		}
		
		/// <summary>
		/// Stores the new table, clears user sorting in customer mode so the sequence order shows,
		/// and notifies both overlays in general mode. It then saves the id (a null table stores a
		/// null value) and recomputes the sequence.
		/// </summary>
		private Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
		{
			NutrientSelectionTable = nutrientSelectionTable;
			if (IsCustomerSpecific)
			{
				AnalysisContext?.ClearUserSorting?.Invoke();
			}
			else
			{
				_overlayViewModels.Values.ForEach(overlayViewModel =>
				{
					overlayViewModel.OnNutrientSelectionTableChanged();
				});
			}
            NorrorelUserSettingKey userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsIngredient_NutrientSelectionTable);
			UserSettingsService.Data.SetValueForKey(userSettingKey.Name, nutrientSelectionTable?.Id.ToString());
			return ApplyNutrientSelectionTable();
		}

		/// <summary>
		/// A new view filter is built on each call; only the WithValues view adds a condition,
		/// keeping rows whose PersistedValue is not null, while every other view leaves the filter
		/// empty.
		/// </summary>
		public void ApplyFilterNutrientView()
		{
			if (AnalysisContext != null)
			{
				NutrientViewFilter = new NorrorelFilter<AnalysisValue>();
				if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
				{
					NutrientViewFilter.AddFilterField(x => x.PersistedValue, NorrorelFilterOperator.IsNotNull, true);
				}
				AnalysisContext.FixedFilter = new NorrorelFilter<AnalysisValue>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
			}
		}
		
		/// <summary>
		/// Re-sends the current folder ids to both overlays; this does nothing until
		/// OverlayTypeChanged has set OverlayViewModel.
		/// </summary>
		public void ApplyGeneralFilterNutrientView()
		{
			if (OverlayViewModel != null)
			{
				_overlayViewModels.Values.ForEach(overlayViewModel =>
				{
					overlayViewModel.OnFoldersChanged(FolderIds);
				});
			}
		}
		
		#region functions overlays
		private void BuildOverlayButtons()
		{
			// ClearCommand reads OverlayViewModel when invoked, so it always acts on the overlay
			// currently shown.
			ClearCommand = CommandBuilder.Create(() => OverlayViewModel.ClearSelectedOverlayObject());
			// Save and reset carry can-execute delegates that read the shown overlay's enable
			// flags at evaluation time.
			SaveOverlayCommand = CommandBuilder.CreateAsync(() => SaveCurrentOverlays(), () => SaveOverlayEnabled);
			ResetOverlayCommand = CommandBuilder.Create(ResetOverlay, () => ResetOverlayEnabled);
			OverlayTypeLookupContext = BuildOverlayTypeLookupContext();
		}

		/// <summary>
		/// Switches the shown overlay. If the overlay still shown has pending changes, the user
		/// picks Yes (save), No (discard) or Cancel. Cancel writes the other type's name back on
		/// the dispatcher at Background priority under the guard flag and keeps the current
		/// overlay. After a save or a discard both overlays refresh their caches; then the new
		/// overlay is shown and its name saved.
		/// </summary>
		private async Task OverlayTypeChanged(string overlayTypeName)
		{
			if (_isRevertingOverlayType)
			{
				return;
			}

			// Only two types exist, so the previous one is the other type; switching to Customer
			// gives Site.
			string previousOverlayTypeName = overlayTypeName == BestmixOverlayType.Site.Name ? BestmixOverlayType.Customer.Name : BestmixOverlayType.Site.Name;
			BestmixOverlayType newOverlayType = BestmixOverlayType.GetByName(overlayTypeName);
			IngredientOverlayAnalysisViewModel overlayViewModel = _overlayViewModels[newOverlayType];

			// The pending-change check still sees the outgoing overlay, since OverlayViewModel is
			// reassigned only below. On the first call from OnInitialized OverlayViewModel is
			// null, so OverlayListObject is null and the prompt is skipped.
			if (OverlayListObject != null && OverlayAnalysisManager.HasPendingChanges)
			{
				bool? result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_SaveOverlays, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Triangle, false);
				if (!result.HasValue)
				{
					await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
					{
						_isRevertingOverlayType = true;
						try
						{
                            OverlayTypeName = previousOverlayTypeName;
							NotifyOfPropertyChange(nameof(OverlayTypeName));
						}
						finally
						{
							_isRevertingOverlayType = false;
						}
					}, DispatcherPriority.Background);
					return;
				}
				using (new BusyIndicator(this, OverlayViewModel.AnalysisContext))
				{
					bool saved = false;
					if (result.Value)
					{
						saved = await OverlayViewModel.SaveCurrentOverlay();
					}
					else
					{
						OverlayViewModel.RevertOverlayChanges();
						saved = true;
					}
					if (saved)
					{
						await _overlayViewModels.Values.ForEachAsync(async overlayViewModel => await RefreshCachedIngredientOverlays(overlayViewModel.OverlayType));
					}
				}
			}
			OverlayTypeName = overlayTypeName;
            // IsInitialized is read before the switch, so the grid is built only the first time an
            // overlay is shown, starting from the current folder selection.
            bool isInitialized = overlayViewModel.IsInitialized;
            OverlayViewModel = overlayViewModel;
            if (!isInitialized)
            {
                OverlayViewModel.BuildAnalysisGridContext(FolderIds);
            }

            UserSettingsService.Controls.SetValueForKey(OverlayTypeFilterKey.Name, overlayTypeName);
		}

		/// <summary>
		/// Skips an overlay with no current overlay object or whose manager holds general values
		/// only; otherwise it reloads the cache and then redraws that overlay's analysis.
		/// </summary>
		public async Task RefreshCachedIngredientOverlays(BestmixOverlayType overlayType)
		{
			IngredientOverlayAnalysisViewModel overlayViewModel = _overlayViewModels[overlayType];
			if (overlayViewModel?.OverlayAnalysisManager?.CurrentOverlay != null && !overlayViewModel.OverlayAnalysisManager.HasGeneralOnly)
			{
				await overlayViewModel.RefreshCachedIngredientOverlays();
				overlayViewModel.RefreshOverlayAnalysis();
			}
		}

		/// <summary>
		/// Like the refresh above but calls the overlay's update path and does not skip managers
		/// holding general values only.
		/// </summary>
		private async Task UpdateCachedIngredientOverlays(BestmixOverlayType overlayType)
		{
			IngredientOverlayAnalysisViewModel overlayViewModel = _overlayViewModels[overlayType];
			if (overlayViewModel?.OverlayAnalysisManager?.CurrentOverlay != null)
			{
				await overlayViewModel.UpdateCachedIngredientOverlays();
				overlayViewModel.RefreshOverlayAnalysis();
			}
		}
		
		public void RefreshOverlayAnalysis(BestmixOverlayType overlayType)
		{
			IngredientOverlayAnalysisViewModel overlayViewModel = _overlayViewModels[overlayType];
			if (overlayViewModel?.OverlayAnalysisManager?.CurrentOverlay != null)
			{
				overlayViewModel.RefreshOverlayAnalysis();
			}
		}

		/// <summary>
		/// Discards changes only on the shown overlay, then refreshes both overlays' caches because
		/// either may show data derived from it.
		/// </summary>
		public async Task RevertOverlayChanges()
		{
			if (OverlayViewModel?.OverlayAnalysisManager.HasPendingChanges ?? false)
			{
				IngredientOverlayAnalysisViewModel overlayViewModel = OverlayViewModel;
				overlayViewModel.RevertOverlayChanges();
				await _overlayViewModels.Values.ForEachAsync(async overlayViewModel => await RefreshCachedIngredientOverlays(overlayViewModel.OverlayType));
			}
		}

		/// <summary>
		/// The before-save callback runs even when nothing is pending. The result is false when
		/// there were no pending changes or the overlay's save reported failure, and both caches
		/// are refreshed only after a successful save. The busy indicator covers the shown
		/// overlay's grid for the whole save and refresh.
		/// </summary>
		public async Task<bool> SaveCurrentOverlays(bool reasonForChangeAsked = false)
		{
			if (_onBeforeSave != null)
			{
                await _onBeforeSave();
			}

			bool saved = false;
			using (new BusyIndicator(this, OverlayViewModel.AnalysisContext))
			{
				if (OverlayViewModel.OverlayAnalysisManager.HasPendingChanges)
				{
					saved = await OverlayViewModel.SaveCurrentOverlay(reasonForChangeAsked);
				}
				
				if (saved)
				{
					await _overlayViewModels.Values.ForEachAsync(async overlayViewModel => await RefreshCachedIngredientOverlays(overlayViewModel.OverlayType));
				}
			}
            return saved;
		}

		/// <summary>
		/// Only an explicit Yes resets the shown overlay; framework exceptions from the dialog or
		/// the reset go to the exception handler, and any other exception propagates.
		/// </summary>
		private void ResetOverlay()
		{
			try
			{
				bool? result = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Triangle, false);
				if (result == true)
				{
					using (new BusyIndicator(this, OverlayViewModel.AnalysisContext))
					{
						OverlayViewModel.ResetOverlay();
					}
				}
			}
			catch (NorrorelException e)
			{
				ExceptionHandler.Handle(e);
			}
		}
		#endregion

		#region ICanHaveMultipleViews

		public string CurrentView
		{
			get => _currentView;
			set
			{
				if(string.Equals(_currentView, value, StringComparison.Ordinal))
				{
					return;
				}
				_currentView = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The interface member hands out the base class's Views dictionary.
		/// </summary>
		IDictionary<object, object> ICanHaveMultipleViews.Views => base.Views;
		#endregion
		
		/// <summary>
		/// Removes the four handlers added in HookEvents before the base cleanup runs.
		/// </summary>
		protected override Task OnCleanup()
		{
			_overlayViewModels[BestmixOverlayType.Site].OnGeneralValueEdited -= OnOverlayGeneralValueEdited;
			_overlayViewModels[BestmixOverlayType.Customer].OnGeneralValueEdited -= OnOverlayGeneralValueEdited;
			_overlayViewModels[BestmixOverlayType.Site].OnOverlayListObjectChangesSaved -= OnOverlayListObjectChangesSaved;
			_overlayViewModels[BestmixOverlayType.Customer].OnOverlayListObjectChangesSaved -= OnOverlayListObjectChangesSaved;
			return base.OnCleanup();
		}
	}
}
