/*
 * Backs the edit screen for a sample. The screen has a header form with customer, analysis base,
 * template ingredient, advisor, lab and dates, plus an analysis tab whose grid lists the entity's
 * analysis values per nutrient. OnAfterEntityOpened runs setup in a fixed order: it restores the
 * view filter, nutrient-type filter and selection table from user settings, loads the nutrient
 * list, then builds the grid context, folder navigation, filter button and the row sequencer. The
 * grid reads Entity.Analysis and AnalysisContextSequencer through delegates, so replacing either
 * one is picked up without rebuilding the grid. Filter and table choices are written back to user
 * settings, and edited cells go to the server through ApiFunction.SetAnalysisValues.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.UserSettings.Data;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using System.Security.Claims;
using System.Windows.Threading;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using BestmixDomainType = Bestmix.Domain.DomainTypes.BestmixDomainType;
using ListFolder = Bestmix.Domain.ListObjects.ListFolder;
using Customer = Bestmix.Domain.DomainObjects.Customer;

namespace Bestmix.Frontend.ViewModels.Main
{
	/// <summary>
	/// Edit view model for Sample that also supplies a permission version for access checks and the
	/// field lists used for per-tab validation.
	/// </summary>
	public class SampleEditViewModel : EditViewModelBase<Sample>, IHasEntityWithPermissionVersion, IHasTabIndexValidation
	{
		/// <summary>
		/// IsCustomerSpecific picks the permission version used by the access checks.
		/// IsCustomerEnabled decides whether a new sample gets a customer lookup in the header.
		/// Both setters are private, so these arguments are where the flags start.
		/// </summary>
		public SampleEditViewModel(bool isCustomerSpecific, bool isCustomerEnabled)
		{
			IsCustomerSpecific = isCustomerSpecific;
			IsCustomerEnabled = isCustomerEnabled;
		}

		/// <summary>
		/// Leaves both flags false, so a new sample uses the general permission version and shows
		/// the customer only as a hidden read-only field.
		/// </summary>
		public SampleEditViewModel()
		{
		}

		/// <summary>
		/// Builds HTML-like markup from a bold "Code - Description" and, when CustomerId is not -1,
		/// an italic customer suffix. For code S1, description Grass and customer North this gives
		/// "&lt;b&gt;S1 - Grass&lt;/b&gt;&lt;i&gt; (Customer North)&lt;/i&gt;", with the label
		/// translated. A CustomerId of -1 gives just the bold part.
		/// </summary>
		protected override string DetailLine => string.Join(string.Empty,
			"<b>", Entity.Code + " - " + Entity.DescriptionOrNoDescription, "</b>",
			Entity.CustomerId == -1 ? string.Empty : string.Join(string.Empty, "<i>", $" ({BestmixToken.Field_Customer.TokenTranslatedValue} {Entity.Customer?.DescriptionOrNoDescription})", "</i>"));

		/// <summary>
		/// The tab indexes are shared by SelectedTabIndex and GetFieldsOnTab, so they must match
		/// the tab order in the view.
		/// </summary>
		private const int TabIndexGeneral = 0;
		private const int TabIndexAnalysis = 1;

		private int _selectedTabIndex;

		public int SelectedTabIndex
		{
			get => _selectedTabIndex;
			set
			{
				// The equality guard keeps a repeated assignment from raising a change
				// notification. The other setters below follow the same pattern.
				if (_selectedTabIndex == value) return;
				_selectedTabIndex = value;
				OnPropertyChanged(nameof(SelectedTabIndex));
			}
		}

		private IControlUserSetting _analysisGridUserSettings;

		public IControlUserSetting AnalysisGridUserSettings
		{
			get => _analysisGridUserSettings;
			set
			{
				if (Equals(_analysisGridUserSettings, value)) return;
				_analysisGridUserSettings = value;
				OnPropertyChanged(nameof(AnalysisGridUserSettings));
			}
		}

		private string _showAnalysisValuesName;

		public string ShowAnalysisValuesName
		{
			get => _showAnalysisValuesName;
			set
			{
				if (string.Equals(_showAnalysisValuesName, value, StringComparison.Ordinal)) return;
				_showAnalysisValuesName = value;
				OnPropertyChanged(nameof(ShowAnalysisValuesName));
			}
		}

		private FolderNavigationViewModel<ListNutrient> _nutrientFolderNavigation;

		public FolderNavigationViewModel<ListNutrient> NutrientFolderNavigation
		{
			get => _nutrientFolderNavigation;
			set
			{
				if (Equals(_nutrientFolderNavigation, value)) return;
				_nutrientFolderNavigation = value;
				OnPropertyChanged(nameof(NutrientFolderNavigation));
			}
		}

		private NorrorelGridContext<AnalysisValue> _analysisContext;

		public NorrorelGridContext<AnalysisValue> AnalysisContext
		{
			get => _analysisContext;
			set
			{
				if (Equals(_analysisContext, value)) return;
				_analysisContext = value;
				OnPropertyChanged(nameof(AnalysisContext));
			}
		}

		private NorrorelSequencer<AnalysisValue, int> _analysisContextSequencer;

		public NorrorelSequencer<AnalysisValue, int> AnalysisContextSequencer
		{
			get => _analysisContextSequencer;
			set
			{
				if (Equals(_analysisContextSequencer, value)) return;
				_analysisContextSequencer = value;
				OnPropertyChanged(nameof(AnalysisContextSequencer));
			}
		}

		#region Filters

		/// <summary>
		/// Starts at the "All" view until GetFiltersFromUserSettings replaces it with a stored
		/// value.
		/// </summary>
		private string _nutrientViewName =
			BestmixEntityViewFilter.All.Name;

		public string NutrientViewName
		{
			get => _nutrientViewName;
			set
			{
				if (string.Equals(_nutrientViewName, value, StringComparison.Ordinal)) return;
				_nutrientViewName = value;
				OnPropertyChanged(nameof(NutrientViewName));
			}
		}

		/// <summary>
		/// Holds the key under which the view selection is kept in the dropdown's
		/// SelectedFilterValues. It is set once in CreateAnalysisFilterContext and reused by
		/// OnNutrientViewFilterEdited.
		/// </summary>
		private NorrorelEnum _nutrientViewToken;

		public NorrorelEnum NutrientViewToken
		{
			get => _nutrientViewToken;
			private set
			{
				if (Equals(_nutrientViewToken, value)) return;
				_nutrientViewToken = value;
				OnPropertyChanged(nameof(NutrientViewToken));
			}
		}

		/// <summary>
		/// This list is mutated in place by GetFiltersFromUserSettings and
		/// OnNutrientTypeFilterEdited. The setter compares by reference, so those in-place changes
		/// raise no notification for this property.
		/// </summary>
		private List<BestmixSampleNutrientValueType> _selectedNutrientTypeValues = [];

		public List<BestmixSampleNutrientValueType> SelectedNutrientTypeValues
		{
			get => _selectedNutrientTypeValues;
			set
			{
				if (Equals(_selectedNutrientTypeValues, value)) return;
				_selectedNutrientTypeValues = value;
				OnPropertyChanged(nameof(SelectedNutrientTypeValues));
			}
		}

		/// <summary>
		/// Read by the grid's dynamic visibility of the on-product value column, so toggling it
		/// shows or hides that column without rebuilding the context.
		/// </summary>
		private bool _visibleColumnOnProduct = true;

		public bool VisibleColumnOnProduct
		{
			get => _visibleColumnOnProduct;
			set
			{
				if (_visibleColumnOnProduct == value) return;
				_visibleColumnOnProduct = value;
				OnPropertyChanged(nameof(VisibleColumnOnProduct));
			}
		}

		/// <summary>
		/// Read by the grid's dynamic visibility of the on-dry-matter value column.
		/// </summary>
		private bool _visibleColumnOnDm = true;

		public bool VisibleColumnOnDm
		{
			get => _visibleColumnOnDm;
			set
			{
				if (_visibleColumnOnDm == value) return;
				_visibleColumnOnDm = value;
				OnPropertyChanged(nameof(VisibleColumnOnDm));
			}
		}

		/// <summary>
		/// Combined with FolderFilter in ApplyFilterNutrientView into a single AND filter that
		/// becomes the grid's fixed filter.
		/// </summary>
		private NorrorelFilter<AnalysisValue> _nutrientViewFilter;

		private NorrorelFilter<AnalysisValue> NutrientViewFilter
		{
			get => _nutrientViewFilter;
			set
			{
				if (Equals(_nutrientViewFilter, value)) return;
				_nutrientViewFilter = value;
				OnPropertyChanged(nameof(NutrientViewFilter));
			}
		}

		private NorrorelFilter<AnalysisValue> _folderFilter;

		private NorrorelFilter<AnalysisValue> FolderFilter
		{
			get => _folderFilter;
			set
			{
				if (Equals(_folderFilter, value)) return;
				_folderFilter = value;
				OnPropertyChanged(nameof(FolderFilter));
			}
		}

		#endregion

		private bool _isCustomerSpecific;

		public bool IsCustomerSpecific
		{
			get => _isCustomerSpecific;
			// Changing this flag switches PermissionVersionName, so the three access properties
			// are notified as well as the flag itself.
			private set
			{
				if (_isCustomerSpecific == value) return;
				_isCustomerSpecific = value;
				OnPropertyChanged(nameof(PermissionVersionName));
				OnPropertyChanged(nameof(HasAccessCreate));
				OnPropertyChanged(nameof(HasAccessRead));
				OnPropertyChanged(nameof(HasAccessUpdate));
				OnPropertyChanged(nameof(IsCustomerSpecific));
			}
		}

		private bool _isCustomerEnabled;

		public bool IsCustomerEnabled
		{
			get => _isCustomerEnabled;
			private set
			{
				if (_isCustomerEnabled == value) return;
				_isCustomerEnabled = value;
				OnPropertyChanged(nameof(IsCustomerEnabled));
			}
		}


		#region Security
		/// <summary>
		/// Serves only as a fallback: the access checks prefer the entity's own
		/// PermissionVersionName and fall back to this one when the entity or its version is null.
		/// </summary>
		private string PermissionVersionName => IsCustomerSpecific
			? HasCustomerPermissionVersion.Customer.Name
			: HasCustomerPermissionVersion.General.Name;

		/// <summary>
		/// The null-conditional lets these checks run before an entity is loaded, with the version
		/// derived from IsCustomerSpecific.
		/// </summary>
		public override bool HasAccessCreate =>
			Permissions.HasDataPermission(Entity, EntityPermission.Create, false, Entity?.PermissionVersionName ?? PermissionVersionName);

		public override bool HasAccessRead =>
			Permissions.HasDataPermission(Entity, EntityPermission.Read, false, Entity?.PermissionVersionName ?? PermissionVersionName);

		public override bool HasAccessUpdate =>
			Permissions.HasDataPermission(Entity, EntityPermission.Update, false, Entity?.PermissionVersionName ?? PermissionVersionName);
		#endregion


		private IList<ListNutrient> _nutrientList;

		private INorrorelFormContext _nutrientSelectionTableFormContext;

		public INorrorelFormContext NutrientSelectionTableFormContext
		{
			get => _nutrientSelectionTableFormContext;
			private set
			{
				if (Equals(_nutrientSelectionTableFormContext, value)) return;
				_nutrientSelectionTableFormContext = value;
				OnPropertyChanged(nameof(NutrientSelectionTableFormContext));
			}
		}

		private ListNutrientSelectionTable _nutrientSelectionTable;

		public ListNutrientSelectionTable NutrientSelectionTable
		{
			get => _nutrientSelectionTable;
			set
			{
				if (Equals(_nutrientSelectionTable, value)) return;
				_nutrientSelectionTable = value;
				OnPropertyChanged(nameof(NutrientSelectionTable));
			}
		}

		private NorrorelMenuItemCollection _analysisButtons;

		public NorrorelMenuItemCollection AnalysisButtons
		{
			get => _analysisButtons;
			set
			{
				if (Equals(_analysisButtons, value)) return;
				_analysisButtons = value;
				OnPropertyChanged(nameof(AnalysisButtons));
			}
		}

		/// <summary>
		/// Uses the same function permission that OnAfterEntityOpened checks before opening on the
		/// analysis tab.
		/// </summary>
		public bool IsAnalysisTabVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.Sample_TabAnalysis);

		/// <summary>
		/// Posts the work onto the dispatcher of the calling thread. When it finishes, each column
		/// flag is true exactly when its value type is in SelectedNutrientTypeValues. Because the
		/// method is async void, callers cannot await its completion.
		/// </summary>
		public async void ApplyColumnVisibility()
		{
			await Dispatcher.CurrentDispatcher.InvokeAsync(() =>
			{
				VisibleColumnOnProduct = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixSampleNutrientValueType.OnProduct.Name);
				VisibleColumnOnDm = !SelectedNutrientTypeValues.Exists(x => x.Name == BestmixSampleNutrientValueType.OnDM.Name);
				VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixSampleNutrientValueType.OnProduct.Name);
				VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixSampleNutrientValueType.OnDM.Name);
			});
		}

		public override async Task OnAfterEntityOpened()
		{
			// Lets the base class finish opening so Entity and IsNewlyCreatedEntity are set before
			// they are read below.
			await base.OnAfterEntityOpened();

			// For an existing sample, customer specificity comes from the data: any CustomerId
			// other than -1 counts. A new sample keeps the constructor's flag.
			if (!IsNewlyCreatedEntity)
				IsCustomerSpecific = Entity.CustomerId != -1;

			// A new sample always opens on the General tab. An existing one opens on Analysis only
			// when the user holds the tab permission.
			SelectedTabIndex = !IsNewlyCreatedEntity && Permissions.HasFunctionPermission(BestmixFunctionPermission.Sample_TabAnalysis) ? TabIndexAnalysis : TabIndexGeneral;

			AnalysisGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Sample_Edit_AnalysisGrid);

			ShowAnalysisValuesName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsSample_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;

			// Must run before BuildAnalysisButtons and ApplyNutrientSelectionTable. Those read
			// NutrientViewName, SelectedNutrientTypeValues and NutrientSelectionTable, which this
			// call restores.
			await GetFiltersFromUserSettings();

			// The nutrient list has to be loaded before CreateAnalysisGridContext, which builds
			// the folder navigation from it.
			_nutrientList = await ApiClient.GetListObjects<ListNutrient>();

			AnalysisContext = CreateAnalysisGridContext();

			NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(_nutrientList, NutrientFolderChanged);

			await BuildAnalysisButtons();

			await ApplyNutrientSelectionTable();

			// Only new samples have their folder checked against the folders the user may create
			// in.
			if (IsNewlyCreatedEntity)
				await SetAllowedFolders();
		}

		/// <summary>
		/// A refresh rebuilds only the row sequencer. The grid still picks up the refreshed
		/// Entity.Analysis through its items delegate.
		/// </summary>
		public override async Task OnAfterEntityRefreshed()
		{
			await ApplyNutrientSelectionTable();
		}

		private List<ListFolder> _allowedFolders;

		public List<ListFolder> AllowedFolders
		{
			get => _allowedFolders;
			set
			{
				if (Equals(_allowedFolders, value)) return;
				_allowedFolders = value;
				OnPropertyChanged(nameof(AllowedFolders));
			}
		}

		/// <summary>
		/// Fetches every folder and keeps those for the Sample domain type. It then keeps only
		/// folders whose FolderId the user may set on Create under the entity's permission version,
		/// falling back to the view model's version. The result is sorted by display value.
		/// </summary>
		public async Task SetAllowedFolders(bool isCopyToExisting = false)
		{
			var folders = await ApiClient.GetListObjects<ListFolder>();
			folders = folders.Where(x => x.DomainTypeName == BestmixDomainType.Sample.Name).ToList();

			folders = Permissions.FilterForGivenDomainTypeSecurityProperty(folders, BestmixDomainType.Sample, nameof(Norrorel.Framework.DomainObjectInterfaces.IHasFolderId.FolderId), EntityPermission.Create,
				new HashSet<string>([Entity.PermissionVersionName ?? PermissionVersionName]));
			
			//Alphabetical sort
			AllowedFolders = folders.OrderBy(x => x.DisplayValue).ToList();

			//If the folder id that is currently set is not among the allowed folders, reset it
			var allowedFolderIds = new HashSet<int>(AllowedFolders.Select(f => f.Id));
			// If the sample's folder is not allowed, the server clears it through SetForeignKey
			// with a null id. For example, with allowed ids {3, 7} and FolderId 5, the folder is
			// reset.
			if (!allowedFolderIds.Contains(Entity.FolderId))
			{
				await NorrorelApplication.CurrentApplication.ApiClient.ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString(nameof(Sample.FolderId)).WithInt((int?)null));
			}
		}

		#region Form
		public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Sample> formContext)
		{
			// Builds the header fields. The lookups need their list objects, which are fetched
			// from the API before the fields are added.
			formContext.GetField(x => x.Code).DisplayWidth = DisplayWidth.Large;

			// The editable, required customer lookup appears only for a new, customer-specific
			// sample when customers are enabled. In every other case the customer is a read-only,
			// one-way text field, visible only while IsCustomerSpecific is true.
			if (IsCustomerSpecific && IsNewlyCreatedEntity && IsCustomerEnabled)
			{
				var customers = await ApiClient.GetListObjects<ListCustomer>();

				// Offers only customers the user may assign on Create under the customer
				// permission version.
				var customerFiltered = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.Sample, nameof(Sample.CustomerId), EntityPermission.Create,
					new HashSet<string>([HasCustomerPermissionVersion.Customer.Name]));
				formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Customer, x => x.Customer,
						customerFiltered)
					.WithIsRequired(true);
			}
			else
			{
				formContext.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.XLarge).WithIsReadOnly(true).WithIsOneWayBinding(true).WithDynamicIsVisible(() => IsCustomerSpecific);
			}

			var ingredients = await ApiClient.GetListObjects<ListIngredient>();

			var users = await ApiClient.GetListObjects<ListUser>();

			var labs = await ApiClient.GetListObjects<ListLab>();


			formContext.AddFieldText(BestmixToken.Field_CustomerID, x => x.CustomerIdentifier, DisplayWidth.XLarge).WithIsReadOnly(true);

			// Choosing an analysis base calls ApiFunction.SetAnalysisBase on the server. It then
			// calls SetAnalysisBase here, which rebuilds the analysis grid.
			formContext.AddFieldEnumLookup(this, BestmixToken.Field_AnalysisBase, x => x.AnalysisBaseName,
					BestmixAnalysisBase.GetAll(), ApiFunction.SetAnalysisBase, SetAnalysisBase)
				.WithIsRequired(true).WithShowFailureIndicator();

			formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_TemplateIngredient, x => x.Ingredient, ingredients)
				.WithDisplayWidth(DisplayWidth.Large);

			formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Advisor, x => x.Advisor,
				users, UserHelper.GetDefaultUserFilter());

			formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Lab, x => x.Lab, labs);

			formContext.AddFieldText(BestmixToken.Field_LabReference, x => x.LabReference, DisplayWidth.XLarge);

			formContext.AddFieldDate(BestmixToken.Field_SamplingDate, x => x.SamplingDate, DisplayWidth.XLarge);

			// Status is required and shows a failure indicator, but it is read-only here, so it is
			// never set from this form.
			formContext.AddFieldText(BestmixToken.Field_SampleStatus, x => x.StatusName, DisplayWidth.XLarge).WithIsRequired(true).WithShowFailureIndicator().WithIsReadOnly(true);

			formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Remark, DisplayWidth.Large).DisplayHeightInPixels = 200;
		}
		#endregion

		/// <summary>
		/// Replaces AnalysisContext with a freshly built context. Task.FromResult only wraps the
		/// assignment to fit the Task-returning callback signature.
		/// </summary>
		public Task SetAnalysisBase(BestmixAnalysisBase analysisBase)
		{
			return Task.FromResult(AnalysisContext = CreateAnalysisGridContext());
		}

		#region NutrientFolder
		/// <summary>
		/// Callback from the nutrient folder navigation. It does nothing until the grid context
		/// exists.
		/// </summary>
		private void NutrientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
		{
			if (AnalysisContext == null)
				return;

			// A null folder, or one whose HierarchicalId is -1, filters on all folder ids passed
			// in. Any other folder filters on its own Id; for example, folder 12 gives
			// Nutrient.FolderId = 12.
			AnalysisContext.FixedFilter = (folder != null) && folder.HierarchicalId != -1
				? new NorrorelFilter<AnalysisValue>(x => x.Nutrient.FolderId, folder.Id)
				: new NorrorelFilter<AnalysisValue>(x => x.Nutrient.FolderId, allFoldersIds);
		}

		#endregion

		#region Analysis

		public NorrorelGridContext<AnalysisValue> CreateAnalysisGridContext()
		{
			// The folder navigation is recreated together with each new grid context.
			NutrientFolderNavigation = new FolderNavigationViewModel<ListNutrient>(_nutrientList, NutrientFolderChanged);

			var emptyStatesCallback = (Action<INorrorelGridContext, bool>)DetermineCurrentEmptyStateCallback;

			var context = new NorrorelGridContext<AnalysisValue>();

			// Adds the nutrient's overview fields as columns, taken from each row's Nutrient.
			context.AddSubEntityOverviewFields((AnalysisValue anaValue) => anaValue.Nutrient);

			context.AddFieldLabel(BestmixToken.Field_AnalysisMethod, x => x.AnalysisMethodDescription);

			context.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

			if (NorrorelApplication.CurrentApplication.IsInternalScope)
			{
				// The extra column showing decimal places appears only in internal scope.
				context.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, true);
			}

			// The value column is editable unless the row's IsReadOnly is true. An edit is sent
			// with the OnProduct base so the server knows which value was entered. Decimal places
			// come from each row's formatter.
			context.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValueOnProduct.Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
					async x => await ValuesEdited(x, BestmixAnalysisBase.OnProduct))
				.WithDynamicIsReadonly<AnalysisValue>(x => x.IsReadOnly)
				.WithDynamicIsVisible(() => VisibleColumnOnProduct);

			context.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValueOnDryMatter.Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
					async x => await ValuesEdited(x, BestmixAnalysisBase.OnDryMatter))
				.WithDynamicIsReadonly<AnalysisValue>(x => x.IsReadOnly)
				.WithDynamicIsVisible(() => VisibleColumnOnDm);

			context.ShowAutoFilterRow = true;

			// Items are read through a delegate, so a refreshed Entity.Analysis shows without a
			// new context. The sequencer below works the same way.
			context.DynamicItems = () => Entity.Analysis;

			context.DynamicSequencer = () => AnalysisContextSequencer;

			context.HideEntitiesBlockedBySecurity = true;

			context.UserSettings =
				UserSettingsService.Controls
					.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisValue>());


			// The callback below decides which empty state the grid shows whenever it has no rows.
			context.WithEmptyStatesManager(
				NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(emptyStatesCallback));

			return context;
		}

		/// <summary>
		/// Checks in priority order: a held state stays; no read permission on nutrients gives
		/// Blocked; any active filter gives NoResults; otherwise the grid is plainly Empty.
		/// </summary>
		private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
		{
			bool hasAccessToNutrients = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Nutrient, EntityPermission.Read);

			if (ctx.EmptyStatesManager.HoldCurrentState)
				return;

			if (!hasAccessToNutrients)
			{
				ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
				return;
			}

			// A grid filter, a view other than "All" or a chosen selection table counts as
			// filtering, so an empty grid then means no results rather than no data.
			if (gridFiltersActive
				|| NutrientViewName != BestmixRecipeViewAnalysis.All.Name
				|| NutrientSelectionTable != null)
			{
				ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
				return;
			}
			ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
		}

		private async Task ValuesEdited(List<RowCellValue> listRowCell, BestmixAnalysisBase onAnalysis)
		{
			// Maps each edited row's NutrientId to its new cell value. For example, nutrient 4 set
			// to 1.5 and nutrient 9 cleared give {4: 1.5, 9: null}. ToDictionary throws if two
			// edited cells share a NutrientId.
			Dictionary<int, double?> analysisValuesIdAndValue = listRowCell.ToDictionary(x => ((AnalysisValue)x.CurrentRow).NutrientId, x => (double?)x.CellValue);

			var fa = new FunctionArgument().WithEnum(onAnalysis).WithJsonObject(analysisValuesIdAndValue);

			await ExecuteFunction(ApiFunction.SetAnalysisValues, Entity, fa);
		}

		public async Task ApplyNutrientSelectionTable()
		{
			// With no table chosen, every sequenced nutrient id is used. Otherwise the full table
			// is fetched and its sequence for the animal type is used. When that table has no
			// NutrientSelectionValues, nutrientIds is null.
			List<int> nutrientIds = NutrientSelectionTable is null
				? await NutrientSelectionTableHelper.GetAllSequencedNutrientIds()
				: (await ApiClient.Get<NutrientSelectionTable>(NutrientSelectionTable.Id)).NutrientSelectionValues?.GetNutrientSequenceForAnimalType();

			// The sequencer orders rows by NutrientId in the order of nutrientIds.
			AnalysisContextSequencer = new NorrorelSequencer<AnalysisValue, int>(x => x.NutrientId, nutrientIds);
		}

		#endregion Analysis

		#region AnalysisButtons

		/// <summary>
		/// The filter context has to exist before the button that wraps it is built. FilterEdited
		/// is then called once, as OnNutrientViewFilterEdited does after each change.
		/// </summary>
		private async Task BuildAnalysisButtons()
		{
			var buttons = new NorrorelMenuItemCollection();

			await CreateAnalysisFilterContext();
			var btnFilter = new NorrorelMenuFilterButton(AnalysisFilterDropdownContext);
			btnFilter.Filtercontext.FilterEdited();
			buttons.Add(btnFilter);

			// The selection table form is not a menu button. It is stored on its own property for
			// the analysis tab and for tab validation.
			NutrientSelectionTableFormContext = await CreateNutrientSelectionTableFormContext();

			// Assigned last. OnNutrientViewFilterEdited relies on this collection holding a
			// NorrorelMenuFilterButton, and First() would throw without one.
			AnalysisButtons = buttons;
		}

		private async Task<INorrorelFormContext> CreateNutrientSelectionTableFormContext()
		{
			var context = new NorrorelFormContext<SampleEditViewModel>();

			// The lookup offers only selection tables the server reports as readable, using the
			// HasReadPermission API filter.
			var listNutrientSelectionTablesHasReadAccess = await ApiClient.GetListObjects<ListNutrientSelectionTable>(new ApiFilter { { nameof(ListNutrientSelectionTable.HasReadPermission), true.ToString() } });

			var nutrientSelectionTableLookupContext = GridContextBuilder.CreateLookupEditContext(listNutrientSelectionTablesHasReadAccess);

			context.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.NutrientSelectionTable, nutrientSelectionTableLookupContext, DisplayWidth.XLarge, SelectNutrientSelectionTable)
				.WithWatermarkToken(BestmixToken.Field_NutrientSelectionTable);

			context.ShowLabels = false;

			// The form's entity is this view model, so the lookup binds to NutrientSelectionTable
			// and selections go through SelectNutrientSelectionTable.
			context.Entity = this;

			return context;
		}

		private async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
		{
			NutrientSelectionTable = nutrientSelectionTable;

			// User sorting is cleared so that the new table's sequence decides the row order.
			AnalysisContext?.ClearUserSorting?.Invoke();

			var setting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsSample_NutrientSelectionTable);

			// Stores the table id, or null when the lookup is cleared.
			// GetNutrientSelectionTableFromUserSettings reads it on the next open.
			UserSettingsService.Data.SetValueForKey(setting.Name, nutrientSelectionTable?.Id.ToString());

			await ApplyNutrientSelectionTable();
		}

		#endregion

		private NorrorelFilterDropdownContext _analysisFilterDropdownContext;

		public NorrorelFilterDropdownContext AnalysisFilterDropdownContext
		{
			get => _analysisFilterDropdownContext;
			private set
			{
				if (Equals(_analysisFilterDropdownContext, value)) return;
				_analysisFilterDropdownContext = value;
				OnPropertyChanged(nameof(AnalysisFilterDropdownContext));
			}
		}

		/// <summary>
		/// Builds two groups in the filter dropdown. The entity view is a single OR choice
		/// preselected from NutrientViewName. The value types are AND checks preselected from
		/// SelectedNutrientTypeValues. The work is synchronous; the Task is already completed on
		/// return.
		/// </summary>
		private Task CreateAnalysisFilterContext()
		{
			var context = new NorrorelFilterDropdownContext();

			context.AddEnumFilterCheckFieldsOr(
				BestmixEntityViewFilter.GetAll(),
				BestmixEntityViewFilter.GetByName(NutrientViewName),
				BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient),
				OnNutrientViewFilterEdited);

			var nutrientTypeList = BestmixSampleNutrientValueType.GetAll();

			context.AddEnumFilterCheckFieldsAnd(nutrientTypeList, new HashSet<BestmixSampleNutrientValueType>(SelectedNutrientTypeValues), BestmixToken.UiLabel_AnalysisFilter,
				OnNutrientTypeFilterEdited);

			// Reset filter to default
			context.DefaultFilterValues.Add(BestmixEntityViewFilter.All);
			// The same token built for the filter label is kept as the dictionary key, so later
			// edits can replace the selection under this key.
			NutrientViewToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Nutrient);
			context.SelectedFilterValues.Add(NutrientViewToken, []);
			context.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);
			AnalysisFilterDropdownContext = context;

			return Task.CompletedTask;
		}

		/// <summary>
		/// Stores and persists the chosen view, replaces the dropdown's recorded selection with
		/// exactly that name and notifies the filter button. It then rebuilds the grid's fixed
		/// filter.
		/// </summary>
		private Task OnNutrientViewFilterEdited(FilterArgs arg)
		{
			NutrientViewName = arg.FilterFieldName;

			var setting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsSample_AnalysisView);
			((IUserSettingsVault)UserSettingsService.Data).SetValueForKey(setting.Name, NutrientViewName, false);

			AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Clear();
			AnalysisFilterDropdownContext.SelectedFilterValues[NutrientViewToken].Add(NutrientViewName);

			AnalysisButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

			ApplyFilterNutrientView();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Rebuilds the selected value types from the checked entries and sets each column's
		/// visibility from them. For example, with only OnDM checked, the product column hides and
		/// the dry matter column shows. These choices are not written to user settings here.
		/// </summary>
		public Task OnNutrientTypeFilterEdited(IList<FilterArgs> arg)
		{
			SelectedNutrientTypeValues.Clear();

			arg.ForEach(x => SelectedNutrientTypeValues.Add(BestmixSampleNutrientValueType.GetByName(x.FilterFieldName)));

			VisibleColumnOnProduct = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixSampleNutrientValueType.OnProduct.Name);
			VisibleColumnOnDm = SelectedNutrientTypeValues.Exists(x => x.Name == BestmixSampleNutrientValueType.OnDM.Name);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Only the WithValues view adds a condition, on PersistedValue being not equal to true;
		/// every other view leaves the view filter empty. The AND of folder and view filters
		/// replaces any FixedFilter set by NutrientFolderChanged. Nothing happens before the grid
		/// context exists.
		/// </summary>
		public void ApplyFilterNutrientView()
		{
			if (AnalysisContext != null)
			{
				NutrientViewFilter = new NorrorelFilter<AnalysisValue>();

				if (NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
				{
					NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PersistedValue,
						NorrorelFilterOperator.NotEqual, true);
				}

				AnalysisContext.FixedFilter = new NorrorelFilter<AnalysisValue>(NorrorelBooleanOperator.And, [FolderFilter, NutrientViewFilter]);
			}
		}

		/// <summary>
		/// Restores the view name when one is stored. Unless refreshFilters is set, it also adds
		/// the value types implied by the stored show-analysis setting to
		/// SelectedNutrientTypeValues, without clearing the list first.
		/// </summary>
		private async Task GetFiltersFromUserSettings(bool refreshFilters = false)
		{
			var setting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsSample_AnalysisView);

			var filterFromUserSettings = UserSettingsService.Data.GetValueForKey(setting.Name);

			if (filterFromUserSettings != null)
			{
				NutrientViewName = filterFromUserSettings;
			}

			if (!refreshFilters)
			{
				// Uses the same setting and default as ShowAnalysisValuesName in
				// OnAfterEntityOpened.
				var analysisBase = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsSample_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;

				if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(analysisBase))
					SelectedNutrientTypeValues.Add(BestmixSampleNutrientValueType.OnProduct);


				if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(analysisBase))
					SelectedNutrientTypeValues.Add(BestmixSampleNutrientValueType.OnDM);
			}

			await GetNutrientSelectionTableFromUserSettings(refreshFilters);
		}

		/// <summary>
		/// A stored numeric id selects the matching readable list object, or null when none
		/// matches, and returns. With refreshFilters and nothing stored, the current table is kept.
		/// Otherwise, after persisting any table already set, the table comes from the working data
		/// set, as it also does for a non-numeric stored value.
		/// </summary>
		private async Task GetNutrientSelectionTableFromUserSettings(bool refreshFilters)
		{
			var setting = GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsSample_NutrientSelectionTable);

			var nutrientSelectionTableString = UserSettingsService.Data.GetValueForKey(setting.Name);

			if (refreshFilters && nutrientSelectionTableString == null)
				return;

			if (nutrientSelectionTableString != null && int.TryParse(nutrientSelectionTableString, out int userSelectedNutrientSelectionTable))
			{
				var nutrientSelectionTables = await ApiClient.GetListObjects<ListNutrientSelectionTable>();
				NutrientSelectionTable = nutrientSelectionTables.FirstOrDefault(x => x.Id == userSelectedNutrientSelectionTable);
				return;
			}
			else if (nutrientSelectionTableString == null && NutrientSelectionTable != null)
			{
				UserSettingsService.Data.SetValueForKey(setting.Name, NutrientSelectionTable?.Id.ToString());

			}

			var sflh = new WorkingDataSet(ClientContext);

			NutrientSelectionTable = sflh.NutrientSelectionTable;
		}

		/// <summary>
		/// Scopes each setting key to the Sample category while keeping its original name.
		/// </summary>
		private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
		{
			return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Sample, userSettingKey.Name);
		}

		/// <summary>
		/// When the working data set reports a new nutrient selection table id, the row sequencer
		/// is rebuilt from the current NutrientSelectionTable.
		/// </summary>
		public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
		{
			await base.HandleAsync(key, cancellationToken);

			if (key == BestmixWorkingDatasetKey.NutrientSelectionTableId)
			{
				await ApplyNutrientSelectionTable();
			}
		}

		#region IHasTabIndexValidation

		/// <summary>
		/// Error flags indexed by tab index; only indexes 0 and 1 correspond to tabs defined here.
		/// </summary>
		public bool[] TabErrors { get; } = new bool[10];

		/// <summary>
		/// The General tab validates the header form's bound fields. The Analysis tab validates
		/// only the selection table form, not the grid cells. Any other index returns an empty
		/// list.
		/// </summary>
		public List<string> GetFieldsOnTab(int tabIndex)
		{
			var result = default(List<string>);

			switch (tabIndex)
			{
				case TabIndexGeneral:

					result = TabValidator.GetBoundFields(HeaderFormContext);
					break;

				case TabIndexAnalysis:

					result = TabValidator.GetBoundFields(NutrientSelectionTableFormContext);
					break;

				default:

					result = [];
					break;
			}

			return result;
		}


		#endregion

	}

}
