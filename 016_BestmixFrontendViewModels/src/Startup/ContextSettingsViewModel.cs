/*
 * Keeps the customer, site and dimension selectors in step with a WorkingDataSet, and builds the
 * button forms for settings, user settings, information links and account actions such as
 * login-as, switching back and exit. OnInitialized first builds the customer and site lookup
 * grids, then creates the WorkingDataSet and, when all-sites filtering is not permitted, moves it
 * off the -2 site. After that it sets up the dimension lookup and applies ingredient flags, name
 * system overlays and forecast values. InitFormContexts is a separate call that creates the four
 * form contexts from the current permissions. User selections flow through WdsSiteChanged,
 * WdsCustomerChanged and WdsDimensionChanged, which write into Wds, publish a working-dataset key
 * through the event aggregator and update currency and price weight unit. Incoming working-dataset
 * keys and entity notifications raise change notifications again or reload the lookup lists and
 * name system overlays.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Session;
using Norrorel.Framework.Tracking;
using Bestmix.Business;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.DataMigration;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Startup
{
	public partial class ContextSettingsViewModel : ViewModelBase, IHandle<NorrorelWorkingDatasetKey>, IHandle<EntityNotification>
	{
		/// <summary>
		/// Turns an expression such as x =&gt; x.WdsSite into the property path string given to
		/// OnPropertyChanged, so each notification names its property through a compiled lambda
		/// instead of a hand-typed string.
		/// </summary>
		private static string PropertyName<T, TProperty>(System.Linq.Expressions.Expression<Func<T, TProperty>> property) => property.PropertyPath();

		/// <summary>
		/// Synthetic row with Id -2, built once in the constructor. PrepareCustomersList puts it
		/// first in every customer list, and GetFilteredCustomer returns it when Wds.CustomerId is
		/// -2.
		/// </summary>
		private readonly ListCustomer _allCustomersRow;

		/// <summary>
		/// Built once in the constructor. It carries Id -2 only when the user holds
		/// Site_AllSitesFiltering, otherwise it is a default ListSite; either way PrepareSitesList
		/// inserts it at index 0.
		/// </summary>
		private readonly ListSite _allSitesRow;

		/// <summary>
		/// The server's customer with Id -1, found and relabelled by PrepareCustomersList and
		/// relabelled again on a UI language change.
		/// </summary>
		private ListCustomer _noCustomerRow;

		/// <summary>
		/// Starts true; RefreshPermissions sets it to false while it works and back to true when it
		/// completes.
		/// </summary>
		private bool _isUserSettingsFlyoutEnabled = true;

		/// <summary>
		/// Passed to the user, optimization and application settings dialogs when they are opened.
		/// </summary>
		private List<ITabManager> _tabManagers;

		private INorrorelFormContext _norrorelFormContext;

		private INorrorelFormContext _norrorelFormUserContext;

		private INorrorelFormContext _norrorelFormWhatsNewContext;

		private INorrorelFormContext _norrorelFormApplicationFunctionContext;

		private NorrorelTranslateToken _token;

		private NorrorelGridContext<ListCustomer> _wdsCustomerGridContext;

		private NorrorelGridContext<ListSite> _wdsSiteGridContext;

		private NorrorelGridContext<ListDimension> _wdsDimensionGridContext;

		private ICommand _dimensionClearCommand;

		/// <summary>
		/// Created in OnInitialized. SetFilteredCustomer, SetFilteredSite and the change handlers
		/// read it without a null check, so they must only run after initialization.
		/// </summary>
		private WorkingDataSet _wds;

		/// <summary>
		/// Explicit customer choice. Once set, it takes precedence over Wds in GetFilteredCustomer,
		/// and the setter path here ignores null, so the choice stays until another customer is
		/// chosen.
		/// </summary>
		private ListCustomer _wdsCustomer;

		/// <summary>
		/// Explicit site choice, used the same way as _wdsCustomer by GetFilteredSite and
		/// SetFilteredSite.
		/// </summary>
		private ListSite _wdsSite;

		private ListDimension _wdsDimension;

		/// <summary>
		/// Set while the cannot-switch-site message box is up. Resetting the lookup's selected item
		/// can call WdsSiteChanged again, and this flag makes that nested call return at once.
		/// </summary>
		private bool _isErrorOpen;

		/// <summary>
		/// Kept by the owning code to say whether detail screens are open; it blocks site switches
		/// that change currency or unit and makes the refresh, login-as and switch-back buttons
		/// read-only.
		/// </summary>
		private bool _areDetailsScreenOpen;

		public bool IsMonitorOpen;

		private ApplicationViewModel _applicationViewModel;

		/// <summary>
		/// Bound to the enabled state of the user settings flyout; it raises a notification only on
		/// an actual change.
		/// </summary>
		public bool IsUserSettingsFlyoutEnabled
		{
			get
			{
				return _isUserSettingsFlyoutEnabled;
			}
			set
			{
				if (_isUserSettingsFlyoutEnabled != value)
				{
					_isUserSettingsFlyoutEnabled = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.IsUserSettingsFlyoutEnabled));
				}
			}
		}

		/// <summary>
		/// Raises a notification only when a different list instance is assigned; changes inside
		/// the list are not reported.
		/// </summary>
		public List<ITabManager> TabManagers
		{
			get
			{
				return _tabManagers;
			}
			set
			{
				if (!Equals(_tabManagers, value))
				{
					_tabManagers = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.TabManagers));
				}
			}
		}

		/// <summary>
		/// Form with the application, integration, migration, multi-user and monitor buttons, built
		/// by CreateSettingsFormContext.
		/// </summary>
		public INorrorelFormContext SettingsFormContext
		{
			get
			{
				return _norrorelFormContext;
			}
			set
			{
				if (!Equals(_norrorelFormContext, value))
				{
					_norrorelFormContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.SettingsFormContext));
				}
			}
		}

		/// <summary>
		/// Form built by CreateUserSettingsFormContext.
		/// </summary>
		public INorrorelFormContext UserSettingsFormContext
		{
			get
			{
				return _norrorelFormUserContext;
			}
			set
			{
				if (!Equals(_norrorelFormUserContext, value))
				{
					_norrorelFormUserContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.UserSettingsFormContext));
				}
			}
		}

		/// <summary>
		/// Form with the release notes and documentation buttons, built by
		/// CreateWhatsNewFormContext.
		/// </summary>
		public INorrorelFormContext WhatsNewFormContext
		{
			get
			{
				return _norrorelFormWhatsNewContext;
			}
			set
			{
				if (!Equals(_norrorelFormWhatsNewContext, value))
				{
					_norrorelFormWhatsNewContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WhatsNewFormContext));
				}
			}
		}

		/// <summary>
		/// Form with login-as, switch-back and exit, built by CreateApplicationFunctionFormContext.
		/// </summary>
		public INorrorelFormContext ApplicationFunctionFormContext
		{
			get
			{
				return _norrorelFormApplicationFunctionContext;
			}
			set
			{
				if (!Equals(_norrorelFormApplicationFunctionContext, value))
				{
					_norrorelFormApplicationFunctionContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.ApplicationFunctionFormContext));
				}
			}
		}

		/// <summary>
		/// Holds the token chosen by GetUserDescription in OnInitialized: the impersonated user's
		/// name in impersonation mode, the user's own name otherwise.
		/// </summary>
		public NorrorelTranslateToken UserDescription
		{
			get
			{
				return _token;
			}
			set
			{
				if (!Equals(_token, value))
				{
					_token = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.UserDescription));
				}
			}
		}

		/// <summary>
		/// Null when Parent is not an ApplicationViewModel. LoginAs, SwitchBackToOriginalUser and
		/// ShowApplicationSettings dereference it without a check.
		/// </summary>
		public ApplicationViewModel Conductor => Parent as ApplicationViewModel;

		public NorrorelTranslateToken SettingsToken { get; } = BestmixToken.UiLabel_Settings;

		/// <summary>
		/// True only when the working dataset's SiteId is -2, the Id of the all-sites row. A null
		/// Wds gives false, because a lifted comparison of null with -2 is false.
		/// </summary>
		public bool HasWdsSite => Wds?.SiteId == -2;

		/// <summary>
		/// Same rule as HasWdsSite, applied to CustomerId and the all-customers row.
		/// </summary>
		public bool HasWdsCustomer => Wds?.CustomerId == -2;

		/// <summary>
		/// True when a working dataset exists and has a nutrient selection table id.
		/// </summary>
		public bool HasWdsNst
		{
			get
			{
				if (Wds == null)
				{
					return false;
				}
				return Wds.NutrientSelectionTableId.HasValue;
			}
		}

		/// <summary>
		/// True when either the release notes or the documentation permission is held, which
		/// matches the two buttons CreateWhatsNewFormContext can add.
		/// </summary>
		public bool IsInfomationSectionNotEmpty
		{
			get
			{
				if (!HasWhatsNewPermission)
				{
					return HasDocumentationPermision;
				}
				return true;
			}
		}

		public bool HasWhatsNewPermission => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_WhatsNew, false);

		public bool HasDocumentationPermision => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Documentation, false);

		public bool SiteVisible => base.Permissions.HasFeature(BestmixFeature.ManageSites, false);

		/// <summary>
		/// Needs both the Dimension feature and the UseDimensions application setting. The
		/// ApplicationViewModel setter raises a notification for this property because the result
		/// depends on it.
		/// </summary>
		public bool DimensionVisible
		{
			get
			{
				if (base.Permissions.HasFeature(BestmixFeature.Dimension, false))
				{
					return ApplicationViewModel.AppSettings.UseDimensions;
				}
				return false;
			}
		}

		public bool HasApplicationSettingsPermission => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.ApplicationSetting_AppSettings, false);

		public bool HasIntegrationSettingsPermission => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.ApplicationSetting_SyncSettings, false);

		public bool HasMigrationSettingsPermission => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.ApplicationSetting_MigrationBX3, false);

		public bool HasMultiUserDataControlPermission => base.Permissions.HasFunctionPermission(BestmixFunctionPermission.ApplicationSetting_MultiUserDataControl, false);

		/// <summary>
		/// Reads the tracker configuration on every access instead of caching it.
		/// </summary>
		public bool MonitoringIsAllowed => NorrorelTrackerSettings.FromConfiguration().AllowMonitorOutput;

		/// <summary>
		/// True when any of the four setting permissions is held or monitor output is allowed.
		/// These are the same checks that decide which buttons CreateSettingsFormContext adds, so
		/// the section only shows when it has at least one button.
		/// </summary>
		public bool HasAnySettings
		{
			get
			{
				if (!(HasApplicationSettingsPermission || HasIntegrationSettingsPermission || HasMigrationSettingsPermission || HasMultiUserDataControlPermission))
				{
					return MonitoringIsAllowed;
				}
				return true;
			}
		}

		/// <summary>
		/// A read-only user never sees the settings section, whatever permissions or configuration
		/// allow.
		/// </summary>
		public bool SettingsVisible
		{
			get
			{
				if (!base.Permissions.IsReadOnlyUser)
				{
					return HasAnySettings;
				}
				return false;
			}
		}

		/// <summary>
		/// Automation ids are derived from the field token and the control type name, giving each
		/// control a stable lookup key.
		/// </summary>
		public string UserSettingsButtonAutomationId => AutomationIdHelper.GetAutomationIdForFormControl(BestmixToken.Button_UserSettings, $"{NorrorelFormFieldType.Button}");

		public NorrorelGridContext<ListCustomer> WdsCustomerContext
		{
			get
			{
				return _wdsCustomerGridContext;
			}
			set
			{
				if (!Equals(_wdsCustomerGridContext, value))
				{
					_wdsCustomerGridContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsCustomerContext));
				}
			}
		}

		public NorrorelImage CustomerImage => BestmixImage.Customer;

		public string WdsCustomerAutomationId => AutomationIdHelper.GetAutomationIdForWdsFormControl(BestmixToken.Field_Customer, $"{NorrorelFormFieldType.Combobox}");

		public NorrorelGridContext<ListSite> WdsSiteContext
		{
			get
			{
				return _wdsSiteGridContext;
			}
			set
			{
				if (!Equals(_wdsSiteGridContext, value))
				{
					_wdsSiteGridContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsSiteContext));
				}
			}
		}

		public NorrorelImage SiteImage => BestmixImage.Site;

		public string WdsSiteAutomationId => AutomationIdHelper.GetAutomationIdForWdsFormControl(BestmixToken.Field_Site, $"{NorrorelFormFieldType.Combobox}");

		public NorrorelGridContext<ListDimension> WdsDimensionContext
		{
			get
			{
				return _wdsDimensionGridContext;
			}
			set
			{
				if (!Equals(_wdsDimensionGridContext, value))
				{
					_wdsDimensionGridContext = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsDimensionContext));
				}
			}
		}

		public NorrorelImage DimensionImage => BestmixImage.Dimension;

		public string WdsDimensionAutomationId => AutomationIdHelper.GetAutomationIdForWdsFormControl(BestmixToken.Field_Dimension, $"{NorrorelFormFieldType.Combobox}");

		/// <summary>
		/// Assigned only by InitializeDimension, so it stays null when dimensions are not visible.
		/// </summary>
		public ICommand DimensionClearCommand
		{
			get
			{
				return _dimensionClearCommand;
			}
			private set
			{
				if (!Equals(_dimensionClearCommand, value))
				{
					_dimensionClearCommand = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.DimensionClearCommand));
				}
			}
		}

		/// <summary>
		/// Shows a different user image while impersonating, so the header shows which mode is
		/// active.
		/// </summary>
		public NorrorelImage UserImage
		{
			get
			{
				if (!base.ClientContext.Session.IsRunningInImpersonationMode)
				{
					return BestmixImage.User_Inverted;
				}
				return NorrorelImage.LoginAs_White;
			}
		}

		public bool IsRunningInImpersonationMode => base.ClientContext.Session.IsRunningInImpersonationMode;

		/// <summary>
		/// HasWdsSite, HasWdsCustomer, HasWdsNst, WdsCustomer and WdsSite all read from Wds, so a
		/// new instance raises notifications for each of them as well as for Wds itself.
		/// </summary>
		public WorkingDataSet Wds
		{
			get
			{
				return _wds;
			}
			set
			{
				if (!Equals(_wds, value))
				{
					_wds = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.HasWdsSite));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.HasWdsCustomer));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.HasWdsNst));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsCustomer));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsSite));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.Wds));
				}
			}
		}

		public ListDimension WdsDimension
		{
			get
			{
				return _wdsDimension;
			}
			set
			{
				if (!Equals(_wdsDimension, value))
				{
					_wdsDimension = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsDimension));
				}
			}
		}

		/// <summary>
		/// The getter falls back through GetFilteredCustomer. The setter compares against the
		/// backing field, not the getter. A null value leaves the choice unchanged but still raises
		/// the notification, so a bound lookup reads back the current customer.
		/// </summary>
		public ListCustomer WdsCustomer
		{
			get
			{
				return GetFilteredCustomer();
			}
			set
			{
				if (!Equals(_wdsCustomer, value))
				{
					SetFilteredCustomer(value);
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsCustomer));
				}
			}
		}

		/// <summary>
		/// Guard flag described on _isErrorOpen; bindings are notified as it changes.
		/// </summary>
		public bool IsErrorOpen
		{
			get
			{
				return _isErrorOpen;
			}
			set
			{
				if (_isErrorOpen != value)
				{
					_isErrorOpen = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.IsErrorOpen));
				}
			}
		}

		/// <summary>
		/// Raises IsRefreshPermissionsDisabled as well, because that property only mirrors this
		/// flag and drives the refresh button's dynamic read-only state.
		/// </summary>
		public bool AreDetailsScreenOpen
		{
			get
			{
				return _areDetailsScreenOpen;
			}
			set
			{
				if (_areDetailsScreenOpen != value)
				{
					_areDetailsScreenOpen = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.IsRefreshPermissionsDisabled));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.AreDetailsScreenOpen));
				}
			}
		}

		public bool IsRefreshPermissionsDisabled => AreDetailsScreenOpen;

		/// <summary>
		/// Resolves in three steps: the explicit choice, then the all-customers row when
		/// Wds.CustomerId is -2, then Wds.Customer. Example: no choice and CustomerId 15 gives
		/// Wds.Customer; no choice and a null Wds gives null.
		/// </summary>
		private ListCustomer GetFilteredCustomer()
		{
			if (_wdsCustomer != null)
			{
				return _wdsCustomer;
			}
			if (Wds?.CustomerId == -2)
			{
				return _allCustomersRow;
			}
			return Wds?.Customer;
		}

		/// <summary>
		/// Writes the Id into Wds before keeping the row, so the working dataset and the lookup
		/// agree. Choosing the all-customers row writes -2, which makes HasWdsCustomer true.
		/// </summary>
		private void SetFilteredCustomer(ListCustomer chosenCustomer)
		{
			if (chosenCustomer != null)
			{
				Wds.CustomerId = chosenCustomer.Id;
				_wdsCustomer = chosenCustomer;
			}
		}

		/// <summary>
		/// Same pattern as WdsCustomer: the getter falls back through GetFilteredSite, and a null
		/// value only raises the notification.
		/// </summary>
		public ListSite WdsSite
		{
			get
			{
				return GetFilteredSite();
			}
			set
			{
				if (!Equals(_wdsSite, value))
				{
					SetFilteredSite(value);
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.WdsSite));
				}
			}
		}

		/// <summary>
		/// Same three-step order as GetFilteredCustomer, using SiteId, _allSitesRow and Wds.Site.
		/// </summary>
		private ListSite GetFilteredSite()
		{
			if (_wdsSite != null)
			{
				return _wdsSite;
			}
			if (Wds?.SiteId == -2)
			{
				return _allSitesRow;
			}
			return Wds?.Site;
		}

		/// <summary>
		/// Keeps Wds.SiteId and the shown site in step; TryReapplyNameSystem also calls it to swap
		/// in a refreshed copy of the current site.
		/// </summary>
		private void SetFilteredSite(ListSite chosenSite)
		{
			if (chosenSite != null)
			{
				Wds.SiteId = chosenSite.Id;
				_wdsSite = chosenSite;
			}
		}

		/// <summary>
		/// DimensionVisible reads the application settings through this property, so a new view
		/// model raises a notification for it too.
		/// </summary>
		public ApplicationViewModel ApplicationViewModel
		{
			get
			{
				return _applicationViewModel;
			}
			set
			{
				if (!Equals(_applicationViewModel, value))
				{
					_applicationViewModel = value;
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.DimensionVisible));
					OnPropertyChanged(PropertyName((ContextSettingsViewModel x) => x.ApplicationViewModel));
				}
			}
		}

		/// <summary>
		/// The view model is stored before the synthetic rows are built. BuildAllSitesRow checks
		/// permissions here, so permissions must already be available when this view model is
		/// constructed.
		/// </summary>
		public ContextSettingsViewModel(ApplicationViewModel vm)
		{
			ApplicationViewModel = vm;
			_allCustomersRow = BuildAllCustomersRow();
			_allSitesRow = BuildAllSitesRow();
		}

		/// <summary>
		/// The lookup grids are built before Wds exists because list preparation does not read it.
		/// SelectSiteWhenNoRightsOnAllSites needs both Wds and WdsSiteContext, and the forecast
		/// step needs WdsDimension, which InitializeDimension sets, so the order below matters.
		/// </summary>
		public override async Task OnInitialized()
		{
			UserDescription = GetUserDescription();
			await BuildWdsCustomerContext();
			await BuildWdsSiteContext();
			Wds = new WorkingDataSet(base.ClientContext);
			await SelectSiteWhenNoRightsOnAllSites();
			await InitializeDimension();
			await IngredientSiteAvailabilityHelper.SetIngredientFlagsForFiltering(Wds, this);
			await ApplyNameSystem(Wds.Site);
			await OverviewForecastValueHelper.ApplyForecastValues(Wds, this, WdsDimension);
		}

		/// <summary>
		/// IsRunningInImpersonationMode is a nullable bool. The Ensure.That checks cover the client
		/// context, the session and that flag before the name is read.
		/// </summary>
		private NorrorelTranslateToken GetUserDescription()
		{
			Norrorel.Framework.Exceptions.Ensure.That(base.ClientContext != null, "ClientContext is null.");
			Norrorel.Framework.Exceptions.Ensure.That(base.ClientContext?.Session != null, "ClientContext.Session is null.");
			_ = base.ClientContext?.Session?.IsRunningInImpersonationMode;
			Norrorel.Framework.Exceptions.Ensure.That(base.ClientContext != null && base.ClientContext.Session != null && base.ClientContext.Session.IsRunningInImpersonationMode != null, "ClientContext.Session.IsRunningInImpersonationMode is null.");
			// Only an explicit true picks the impersonated user's name; false picks the user's own
			// full name.
			if (base.ClientContext.Session.IsRunningInImpersonationMode == true)
			{
				return base.ClientContext.Session.LoggedInAsUserFullname.AsToken();
			}
			return base.ClientContext.Session.UserFullname.AsToken();
		}

		private async Task SelectSiteWhenNoRightsOnAllSites()
		{
			Norrorel.Framework.Exceptions.Ensure.That(base.Permissions != null, "Permissions is null.");
			// Only acts when the working dataset starts on site -2 and the user lacks all-sites
			// filtering. In that case _allSitesRow is a default ListSite, which sits at index 0
			// and is dropped by Skip(1).
			if (Wds?.SiteId == -2 && !base.Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_AllSitesFiltering, false))
			{
                // detect first site user has read permission for: 
                var filteredSiteList = (await PrepareSitesList()).Skip(1);
                // If no site has read permission, listSite is null and WdsSiteChanged returns at
                // once, so Wds keeps SiteId -2.
                ListSite listSite = filteredSiteList.FirstOrDefault((ListSite x) => x.HasReadPermission);
				await WdsSiteChanged(listSite);
			}
		}

		/// <summary>
		/// When dimensions are not visible, WdsDimensionContext, WdsDimension and
		/// DimensionClearCommand are left unset.
		/// </summary>
		private async Task InitializeDimension()
		{
			if (DimensionVisible)
			{
				await BuildWdsDimensionContext();
				WdsDimension = Wds.Dimension;
				// The clear command only empties WdsDimension. It does not touch Wds.DimensionId
				// and publishes nothing, unlike WdsDimensionChanged.
				DimensionClearCommand = CommandBuilder.Create(delegate()
				{
					WdsDimension = null;
				});
			}
		}

		/// <summary>
		/// Code holds the translated text from the moment of building; OnUiLanguageChanged writes
		/// it again when the language changes.
		/// </summary>
		private ListCustomer BuildAllCustomersRow()
		{
			return new ListCustomer
			{
				Id = -2,
				Code = BestmixToken.UiLabel_AllCustomers.TokenTranslatedValue,
				Permission = EntityPermission.Read
			};
		}

		private ListSite BuildAllSitesRow()
		{
			// Without the all-sites permission, an empty row is returned, and HasWdsSite can then
			// only be true from a SiteId set elsewhere.
			if (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.Site_AllSitesFiltering, false))
			{
				return new ListSite
				{
					Id = -2,
					Code = BestmixToken.UiLabel_AllSites.TokenTranslatedValue,
					Permission = EntityPermission.Read
				};
			}
			return new ListSite();
		}

		/// <summary>
		/// Both the select-from-list button and the lookup route selections to WdsCustomerChanged.
		/// The modified-on and created-on columns are passed as tokens to leave out of the dialog.
		/// </summary>
		private async Task BuildWdsCustomerContext()
		{
			NorrorelGridContext<ListCustomer> gridContext = BuildCustomerFilterContext(BestmixToken.Field_Customer);
			gridContext.WithSelectFromListButtonWithoutFields(WdsCustomerChanged, null, new NorrorelTranslateToken[] { NorrorelTranslateToken.Field_ModifiedOn, NorrorelTranslateToken.Field_CreatedOn });
			gridContext.Items = await PrepareCustomersList();
			gridContext.SelectedItemChanged = WdsCustomerChanged;
			// As for sites, the "all" (-2) and "general" (-1) rows are left out of the
			// select-from-list dialog.
			gridContext.FixedFilter = new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
			gridContext.SynchronizeSingleSelectFromListWithLookupSelectedItem = true;
			WdsCustomerContext = gridContext;
		}

		/// <summary>
		/// Same setup as the customer context, using the generic display-value column and
		/// WdsSiteChanged as the callback.
		/// </summary>
		private async Task BuildWdsSiteContext()
		{
			NorrorelGridContext<ListSite> gridContext = BuildFilterContext<ListSite>(BestmixToken.Field_Site);
			gridContext.WithSelectFromListButtonWithoutFields(WdsSiteChanged, null, new NorrorelTranslateToken[] { NorrorelTranslateToken.Field_ModifiedOn, NorrorelTranslateToken.Field_CreatedOn });
			IList<ListSite> items = await PrepareSitesList();
			gridContext.Items = items;
			gridContext.SelectedItemChanged = WdsSiteChanged;
			gridContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
			gridContext.SynchronizeSingleSelectFromListWithLookupSelectedItem = true;
			WdsSiteContext = gridContext;
		}

		/// <summary>
		/// The dimension list gets no synthetic rows. An empty selection is labelled only through
		/// WatermarkToken, and the plain select-from-list button keeps all columns.
		/// </summary>
		private async Task BuildWdsDimensionContext()
		{
			NorrorelGridContext<ListDimension> gridContext = BuildFilterContext<ListDimension>(BestmixToken.Field_Dimension);
			gridContext.WithSelectFromListButton(WdsDimensionChanged);
			gridContext.Items = (await base.ApiClient.GetListObjects<ListDimension>()).OrderBy((ListDimension x) => x.Code);
			gridContext.SelectedItemChanged = WdsDimensionChanged;
			gridContext.FixedFilter = new NorrorelFilter<ListDimension>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
			gridContext.WatermarkToken = BestmixToken.UiLabel_NoDimension;
			WdsDimensionContext = gridContext;
		}

		/// <summary>
		/// Differs from BuildFilterContext only in using FilterDisplayValue for both the lookup
		/// text and the single star-width column.
		/// </summary>
		private NorrorelGridContext<ListCustomer> BuildCustomerFilterContext(NorrorelTranslateToken token)
		{
			NorrorelGridContext<ListCustomer> norrorelGridContext = new NorrorelGridContext<ListCustomer>
			{
				ShowAutoFilterRow = false,
				ShowColumnHeaders = false,
				ShowGridLines = false,
				IsMultiSelect = false,
				AlternateRowColor = NorrorelColor.None,
				LookupDisplayMember = "FilterDisplayValue"
			};
			NorrorelGridContext<ListCustomer> gridContext = norrorelGridContext;
			gridContext.AddFieldLabel(token, (ListCustomer x) => x.FilterDisplayValue).WithWidthInStars(1);
			return gridContext;
		}

		/// <summary>
		/// TList must also implement IHasDisplayValue, or the cast in the column getter throws
		/// InvalidCastException at runtime.
		/// </summary>
		private NorrorelGridContext<TList> BuildFilterContext<TList>(NorrorelTranslateToken token) where TList : IListObject
		{
			NorrorelGridContext<TList> norrorelGridContext = new NorrorelGridContext<TList>
			{
				ShowAutoFilterRow = false,
				ShowColumnHeaders = false,
				ShowGridLines = false,
				IsMultiSelect = false,
				AlternateRowColor = NorrorelColor.None,
				LookupDisplayMember = "DisplayValue"
			};
			NorrorelGridContext<TList> gridContext = norrorelGridContext;
			gridContext.AddFieldLabel(token, (TList x) => ((IHasDisplayValue)x).DisplayValue).WithWidthInStars(1);
			return gridContext;
		}

		/// <summary>
		/// Gives the order [all customers (-2), general (-1), other customers by Code]. The -1 row
		/// is removed from its sorted position and put back at index 0, then the all row is
		/// inserted in front of it. Each call builds a new list but reuses the same
		/// _allCustomersRow instance.
		/// </summary>
		private async Task<IList<ListCustomer>> PrepareCustomersList()
		{
			IList<ListCustomer> source = (await base.ApiClient.GetListObjects<ListCustomer>()).OrderBy((ListCustomer x) => x.Code).ToList();
			_noCustomerRow = source.FirstOrDefault((ListCustomer x) => x.Id == -1);
			if (_noCustomerRow != null)
			{
				_noCustomerRow.Code = BestmixToken.UiLabel_GeneralInBrackets.TokenTranslatedValue;
			}
			source.Remove(_noCustomerRow);
			source.Insert(0, _noCustomerRow);
			source.Insert(0, _allCustomersRow);
			return source;
		}

		/// <summary>
		/// Gives [_allSitesRow, sites by Code]. SelectSiteWhenNoRightsOnAllSites relies on the
		/// synthetic row being at index 0.
		/// </summary>
		private async Task<IList<ListSite>> PrepareSitesList()
		{
			List<ListSite> list = (await base.ApiClient.GetListObjects<ListSite>()).OrderBy((ListSite x) => x.Code).ToList();
			list.Insert(0, _allSitesRow);
			return list;
		}

		/// <summary>
		/// Turns the flyout back on when it is opened.
		/// </summary>
		public void OnOpeningUserSettings()
		{
			IsUserSettingsFlyoutEnabled = true;
		}

		/// <summary>
		/// Processes a site pick in order: ignore null or nested calls; refuse a currency or unit
		/// change while detail screens are open; re-apply currency and unit only for the same site;
		/// ignore while the cache is refetching. Otherwise it switches the site, refreshes
		/// ingredient flags and name system, publishes SiteId, and applies currency and unit.
		/// </summary>
		private async Task WdsSiteChanged(ListSite arg)
		{
			if (arg == null || IsErrorOpen)
			{
				return;
			}
			// A site without its own currency or unit never conflicts. Example: Wds.CurrencyId 1
			// and arg.CurrencyId 2 with a detail screen open is refused; arg.CurrencyId null skips
			// that half of the check.
			if ((arg.CurrencyId.HasValue && arg.CurrencyId != Wds.CurrencyId) || (arg.PriceWeightUnitId.HasValue && arg.PriceWeightUnitId != Wds.PriceWeightUnitId))
			{
				if (AreDetailsScreenOpen)
				{
					IsErrorOpen = true;
					base.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CantSwitchWdsSite, null);
					// Puts the lookup back on the current site. The notification makes bindings
					// drop the rejected pick, while IsErrorOpen makes the nested WdsSiteChanged
					// return.
					WdsSiteContext.SelectedItem = WdsSite;
					NotifyOfPropertyChange(() => WdsSite);
					IsErrorOpen = false;
					return;
				}
			}
            // Picking the current site again does not republish. It only copies the site's
            // currency and unit into Wds, which picks up values edited on that site.
            if (arg.Id == WdsSite?.Id)
            {
                await ApplyCurrencyAndUnitAndRefreshAsync(
                    arg.CurrencyId,
                    arg.PriceWeightUnitId,
                    () => Wds.SiteCurrencyId,
                    v => Wds.SiteCurrencyId = v,
                    v => Wds.SitePriceWeightUnitId = v
                );
                return;
            }
            if (Wds.BusyRefetchingCache.GetValueOrDefault())
			{
				return;
			}
			WdsSite = arg;
			using (new BusyIndicator(null, WdsSiteContext))
			{
				await IngredientSiteAvailabilityHelper.SetIngredientFlagsForFiltering(WdsSite.Id, this);
				await ApplyNameSystem(WdsSite);
				// The SiteId key is published with a callback that runs handlers through the UI
				// thread invoker, since subscribers update bound state.
				await base.EventAggregator.PublishAsync(BestmixWorkingDatasetKey.SiteId, (Func<Task> a) => base.UiThreadInvoker.Invoke(a));
			}
            await ApplyCurrencyAndUnitAndRefreshAsync(
            arg.CurrencyId,
            arg.PriceWeightUnitId,
            () => Wds.SiteCurrencyId,
            v => Wds.SiteCurrencyId = v,
            v => Wds.SitePriceWeightUnitId = v
			);
        }

		/// <summary>
		/// Compares the nullable ids by value and by HasValue. Example: current 3 and new null
		/// counts as a change, while both null does not. Both values are always written, but only a
		/// currency change runs ParameterValueHelperFactory.Create; a unit-only change does not.
		/// </summary>
		private async Task ApplyCurrencyAndUnitAndRefreshAsync(int? newCurrencyId, int? newPriceWeightUnitId, Func<int?> getCurrentCurrencyId, Action<int?> setCurrentCurrencyId, Action<int?> setCurrentPriceWeightUnitId)
		{
			int? num = getCurrentCurrencyId();
			int? num2 = newCurrencyId;
			bool currencyChanged = !(num.GetValueOrDefault() == num2.GetValueOrDefault() && num.HasValue == num2.HasValue);
            setCurrentCurrencyId(newCurrencyId);
            setCurrentPriceWeightUnitId(newPriceWeightUnitId);
            if (currencyChanged)
            {
                await ParameterValueHelperFactory.Create(new BestmixSharedBusinessServices(base.SharedBusinessServices));
            }
        }

		/// <summary>
		/// Follows the site handler's shape without the details-screen check. Re-picking the same
		/// customer only re-applies currency and unit. While the cache is refetching, the pick is
		/// ignored completely, including currency and unit.
		/// </summary>
		private async Task WdsCustomerChanged(ListCustomer arg)
		{
			if (arg == null)
			{
				return;
			}
			int id = arg.Id;
			// If no customer is resolved, id2 is null and the int-to-nullable comparison is false,
			// so the full switch path runs.
			int? id2 = WdsCustomer?.Id;
			if (id == id2)
			{
                await ApplyCurrencyAndUnitAndRefreshAsync(
                arg.CurrencyId,
                arg.PriceWeightUnitId,
                () => Wds.CustomerCurrencyId,
                v => Wds.CustomerCurrencyId = v,
                v => Wds.CustomerPriceWeightUnitId = v
                );
                return;
			}
			if (!Wds.BusyRefetchingCache.GetValueOrDefault())
			{
				WdsCustomer = arg;
				using (new BusyIndicator(null, WdsCustomerContext))
				{
					await base.EventAggregator.PublishAsync(BestmixWorkingDatasetKey.CustomerId, (Func<Task> a) => base.UiThreadInvoker.Invoke(a));
				}
            await ApplyCurrencyAndUnitAndRefreshAsync(
            arg.CurrencyId,
            arg.PriceWeightUnitId,
            () => Wds.CustomerCurrencyId,
            v => Wds.CustomerCurrencyId = v,
            v => Wds.CustomerPriceWeightUnitId = v
			);

            }
        }

		/// <summary>
		/// Null is allowed and clears Wds.DimensionId. The selection and Wds are updated even while
		/// the cache is refetching; only the forecast refresh and the DimensionId publication are
		/// skipped.
		/// </summary>
		private async Task WdsDimensionChanged(ListDimension arg)
        {
            WdsDimension = arg;

            Wds.DimensionId = arg?.Id;
            if (!Wds.BusyRefetchingCache.GetValueOrDefault())
            {
                using (new BusyIndicator(null, WdsDimensionContext))
                {
                    await OverviewForecastValueHelper.ApplyForecastValues(Wds, this, WdsDimension);
                    await base.EventAggregator.PublishAsync(BestmixWorkingDatasetKey.DimensionId, (Func<Task> a) => base.UiThreadInvoker.Invoke(a));
                }
            }
        }

        /// <summary>
        /// Runs in one of two modes. A site id given from a site notification reloads that site
        /// when it is the current one. Otherwise a name system id given from a name system
        /// notification re-applies overlays when the current site uses that name system. A site id
        /// for another site does nothing.
        /// </summary>
        private async Task TryReapplyNameSystem(int? modifiedSiteId = null, int? modifiedNameSystemId = null)
		{
			ListSite listSite;
			int? nameSystemId;
			int? nameSystemId2;
			// Example: the current site is 7 with name system 3, and a notification for site 7 now
			// reports 5; the refreshed row replaces _wdsSite and overlays are rebuilt. If it still
			// reports 3, nothing happens.
			if (modifiedSiteId.HasValue && modifiedSiteId.Value != -2 && modifiedSiteId.Value == WdsSite.Id)
			{
				listSite = (await base.ApiClient.GetListObjects<ListSite>()).FirstOrDefault((ListSite x) => x.Id == modifiedSiteId.Value);
				if (listSite != null)
				{
					nameSystemId = listSite.NameSystemId;
					nameSystemId2 = WdsSite.NameSystemId;
					if (!(nameSystemId.GetValueOrDefault() == nameSystemId2.GetValueOrDefault() && nameSystemId.HasValue == nameSystemId2.HasValue))
					{
						SetFilteredSite(listSite);
						await ApplyNameSystem(WdsSite);
					}
				}
			}
			else if (modifiedNameSystemId.HasValue)
			{
				int value = modifiedNameSystemId.Value;
				nameSystemId2 = WdsSite.NameSystemId;
				// Only the current site's name system matters. A notification for name system 4
				// while the site uses 3, or uses none, is ignored.
				if (value == nameSystemId2.GetValueOrDefault() && nameSystemId2.HasValue)
				{
					await ApplyNameSystem(WdsSite);
				}
			}
		}

		/// <summary>
		/// Overlays load only when the site is a real site (not -2), the user setting
		/// UseNameSystems parses as JSON true, and the site has a name system. In every other case
		/// the overlays are cleared.
		/// </summary>
		private async Task ApplyNameSystem(ListSite site)
		{
			if (site.Id != -2 && JsonExtensions.FromJson<bool?>(base.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_UseNameSystems.Name), null) == true && site.NameSystemId.HasValue)
			{
				NameSystem nameSystemEntity = await base.ApiClient.Get<NameSystem>(site.NameSystemId.Value);
				// The dictionary is keyed by IngredientId. If two overlays share an ingredient,
				// the later one overwrites the earlier.
				Dictionary<int, NameSystemIngredientOverlayValue> dictionary = new Dictionary<int, NameSystemIngredientOverlayValue>(nameSystemEntity.IngredientOverlays.Count);
				foreach (NameSystemIngredientOverlayValue ingredientOverlay in nameSystemEntity.IngredientOverlays)
				{
					// Empty descriptions become null DTOs, so that only overlays with text carry a
					// multi-language value.
					ingredientOverlay.DescriptionDto = (ingredientOverlay.Description.IsEmpty() ? null : MultiLanguageTextDto.FromLocaleValues(ingredientOverlay.Description));
					ingredientOverlay.ExtendedDescriptionDto = (ingredientOverlay.ExtendedDescription.IsEmpty() ? null : MultiLanguageTextDto.FromLocaleValues(ingredientOverlay.ExtendedDescription));
					dictionary[ingredientOverlay.IngredientId] = ingredientOverlay;
				}
				// NameSystemOverlays is set through the ListIngredient type, so the overlay map is
				// shared by every ListIngredient rather than held per instance.
				ListIngredient.NameSystemOverlays = dictionary;
			}
			else
			{
				ListIngredient.NameSystemOverlays = null;
			}
		}

		/// <summary>
		/// A null argument becomes an empty list. TabManagers is set after the forms are built,
		/// which is fine because the button delegates read it only when clicked.
		/// </summary>
		public Task InitFormContexts(List<ITabManager> tabManagers)
		{
			SettingsFormContext = CreateSettingsFormContext();
			UserSettingsFormContext = CreateUserSettingsFormContext();
			WhatsNewFormContext = CreateWhatsNewFormContext();
			ApplicationFunctionFormContext = CreateApplicationFunctionFormContext();
			TabManagers = tabManagers ?? new List<ITabManager>();
			return Task.CompletedTask;
		}

		private void ShowOptimizationSettingsDialog()
		{
			// The dialog is not awaited, so this returns as soon as the dialog is shown.
			base.DialogProvider.ShowDialog(new EditOptimizationSettingsDialogViewModel(TabManagers), this);
		}

		/// <summary>
		/// Adds up to five buttons in fixed order, each behind the same check that HasAnySettings
		/// uses. Each button's action is passed in the valueLostFocusCommand slot of
		/// AddFieldButton.
		/// </summary>
		private INorrorelFormContext CreateSettingsFormContext()
		{
			NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext = new NorrorelFormContext<ContextSettingsViewModel>();
			if (HasApplicationSettingsPermission)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext2 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.Button_ApplicationSettings;
                    NorrorelTranslateToken? toolTip = BestmixToken.Button_ApplicationSettings;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
                        ShowApplicationSettings();
                        return Task.CompletedTask;
                    };
                    NorrorelImage? valueImage = BestmixImage.ApplicationSettings;
                    norrorelFormContext2.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			if (HasIntegrationSettingsPermission)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext3 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.UILabel_IntegrationSettings;
                    NorrorelTranslateToken? toolTip = BestmixToken.UILabel_IntegrationSettings;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
                        ShowSyncSettings();
                        return Task.CompletedTask;
                    };
                    NorrorelImage? valueImage = BestmixImage.SyncSettings;
                    norrorelFormContext3.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			if (HasMigrationSettingsPermission)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext4 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixMigrationType.MigrationFromBX3.TranslateToken;
                    NorrorelTranslateToken? toolTip = BestmixMigrationType.MigrationFromBX3.TranslateToken;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
                        // The migration button returns DoMigration's task directly, so the form
                        // field waits for the wizard to close.
                        return DoMigration(BestmixMigrationType.MigrationFromBX3);
                    };
                    NorrorelImage? valueImage = NorrorelImage.Import;
                    norrorelFormContext4.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			if (HasMultiUserDataControlPermission)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext5 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.Button_MultiUserDataControl;
                    NorrorelTranslateToken? toolTip = BestmixToken.Button_MultiUserDataControl;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
                        return ShowMultiUserDataControl();
                    };
                    NorrorelImage? valueImage = BestmixImage.MultiUserDataControl;
                    norrorelFormContext5.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			// Reads the tracker configuration again instead of using MonitoringIsAllowed; both
			// read the same setting.
			if (NorrorelTrackerSettings.FromConfiguration().AllowMonitorOutput)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext6 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.Button_ShowMonitor;
                    NorrorelTranslateToken? toolTip = BestmixToken.Button_ShowMonitor;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
                        return ShowMonitor();
                    };
                    NorrorelImage? valueImage = NorrorelImage.Information;
                    norrorelFormContext6.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			// Binding the form to this view model and hiding labels makes the form a bare column
			// of image buttons.
			norrorelFormContext.Entity = this;
			norrorelFormContext.ShowLabels = false;
			return norrorelFormContext;
		}

		/// <summary>
		/// Returns null for null or "", otherwise the value unchanged.
		/// </summary>
		public static string NullIfEmpty(string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				return value;
			}
			return null;
		}

		/// <summary>
		/// Brings an open monitor window to the front instead of opening a second one. The match
		/// compares DataContext.ToString() with the type's full name, which holds as long as
		/// MonitorViewModel keeps object's default ToString.
		/// </summary>
		private Task ShowMonitor()
		{
			foreach (Window window in Application.Current.Windows)
			{
				// A window with no DataContext compares as "", which never equals a type name.
				if ((window.DataContext?.ToString() ?? "") == typeof(Bestmix.Frontend.ViewModels.Monitor.MonitorViewModel).ToString())
				{
					window.Activate();
					return Task.CompletedTask;
				}
			}
			return new WindowManager().ShowWindowAsync(new Bestmix.Frontend.ViewModels.Monitor.MonitorViewModel(NorrorelTracker.Monitor));
		}

		/// <summary>
		/// Each button builds its link from the Bestmix API base URL, the generatecode path, the
		/// current bearer token and a redirect path from configuration. A new GUID is added as
		/// no-cache, so every click gives a distinct URL.
		/// </summary>
		private INorrorelFormContext CreateWhatsNewFormContext()
		{
			NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext = new NorrorelFormContext<ContextSettingsViewModel>();
			if (HasWhatsNewPermission)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext2 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.UILabel_ReleaseNotes;
                    NorrorelTranslateToken? toolTip = BestmixToken.UILabel_ReleaseNotes;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
						var releaseNotesRedirectUrl = base.ClientContext.ApiUrl(NorrorelDomain.Bestmix) + "/document360/generatecode" + "?id_token=" + base.ClientContext.AuthenticationClient.BearerToken;
						var redirectPath = ConfigurationAppSettings.Get("Document360.ReleaseNotes.RedirectPath");
						var finalUrl = $"{releaseNotesRedirectUrl}&RedirectPath={redirectPath}&no-cache={Guid.NewGuid()}";

						NorrorelProcess.Start(finalUrl);

						return Task.CompletedTask;
                    };
                    NorrorelImage? valueImage = BestmixImage.WhatsNew;
                    norrorelFormContext2.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			if (HasDocumentationPermision)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext3 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.UILabel_Documentation;
                    NorrorelTranslateToken? toolTip = BestmixToken.UILabel_Documentation;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
						var documentationRedirectUrl = base.ClientContext.ApiUrl(NorrorelDomain.Bestmix) + "/document360/generatecode" + "?id_token=" + base.ClientContext.AuthenticationClient.BearerToken;
						var redirectPath = ConfigurationAppSettings.Get("Document360.Documentation.RedirectPath");
						var finalUrl = $"{documentationRedirectUrl}&RedirectPath={redirectPath}&no-cache={Guid.NewGuid()}";

						NorrorelProcess.Start(finalUrl);

						return Task.CompletedTask;
                    };
                    NorrorelImage? valueImage = BestmixImage.Documentation;
                    norrorelFormContext3.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			norrorelFormContext.Entity = this;
			norrorelFormContext.ShowLabels = false;
			return norrorelFormContext;
		}

		/// <summary>
		/// The User Settings button appears when any one of the listed user-setting permissions is
		/// held. Refresh Permissions and Save are always added, Optimization depends on its
		/// permission, and Load and Delete are added but only visible in internal scope.
		/// </summary>
		private INorrorelFormContext CreateUserSettingsFormContext()
		{
			NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext = new NorrorelFormContext<ContextSettingsViewModel>();
			if (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_GeneralSettings) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_Language) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_WorkingDataset) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_DecimalSettings) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_SavingOptionsForIngredientPriceLists) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_SavingOptionsForConstraints) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_General_ColorSettings) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_ViewParametersCompositionAnalysis) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_DefaultConstraintTypeWhenAddingMaterialsInTheComposition) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_Equations) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_ViewParametersCompositionAnalysis) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_DefaultConstraintTypeWhenAddingMaterialsInTheComposition) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_Equations) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_AnalysisValues) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_SaveAsIngredient) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_Equations) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ingredient_IngredientFilter) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Product_ViewParametersCompositionAnalysis) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_RationProject_Equations) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Procision_ViewParametersCompositionAnalysis) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Procision_DefaultConstraintTypeForAddedPOMaterials) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Sample_AnalysisValues) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_UserSettingsProfile) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_Snapshot) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Ration_Snapshot) || base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_Recipe_SwingSettings))
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext2 = norrorelFormContext;
				NorrorelTranslateToken localize = BestmixToken.Button_UserSettings;
				NorrorelTranslateToken? toolTip = BestmixToken.Button_UserSettings;
				DisplayWidth displayWidth = DisplayWidth._300;
				Func<INorrorelFormField, Task> valueLostFocusCommand = async delegate
				{
					await ShowUserSettingsDialog();
				};
				NorrorelImage? valueImage = NorrorelImage.User;
                norrorelFormContext2.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
            }
            NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext3 = norrorelFormContext;
			NorrorelTranslateToken localize2 = BestmixToken.Button_RefreshPermissions;
			NorrorelTranslateToken? toolTip2 = BestmixToken.Button_RefreshPermissions;
			DisplayWidth displayWidth2 = DisplayWidth._300;
			Func<INorrorelFormField, Task> valueLostFocusCommand2 = async delegate
			{
				await RefreshPermissions();
			};
			NorrorelImage? valueImage2 = BestmixImage.RefreshUserPermissions;
			// The refresh button stays read-only while detail screens are open, because
			// IsRefreshPermissionsDisabled mirrors AreDetailsScreenOpen, and it offers an
			// information dialog about the action.
			norrorelFormContext3.AddFieldButton(localize2, toolTip2, displayWidth2, valueLostFocusCommand2, null, valueImage2, NorrorelFormFieldContentAlignment.Stretch, showExceptionAsFormFieldFailure: false).WithDynamicIsReadOnly(() => IsRefreshPermissionsDisabled).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, ((NorrorelTranslateToken)BestmixToken.Tooltip_FieldInformation).WithParams(BestmixToken.Button_RefreshPermissions), BestmixToken.UiLabel_RefreshPermissions_Info, this));
			if (base.Permissions.HasFunctionPermission(BestmixFunctionPermission.UserSetting_OptimizationSettings))
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext4 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.Button_OptimizationSettings;
                    NorrorelTranslateToken? toolTip = BestmixToken.Button_OptimizationSettings;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = delegate
                    {
                        ShowOptimizationSettingsDialog();
                        return Task.CompletedTask;
                    };
                    NorrorelImage? valueImage = BestmixImage.Optimize;
                    norrorelFormContext4.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage);
                }
            }
			// Internal scope is read once when the form is built, so the Load and Delete buttons
			// keep the visibility they had at that time.
			bool isInternalScope = NorrorelApplication.CurrentApplication.IsInternalScope;
            NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext5 = norrorelFormContext;
			NorrorelTranslateToken localize3 = BestmixToken.Button_LoadUserSettings;
			NorrorelTranslateToken? toolTip3 = BestmixToken.Button_LoadUserSettings;
			DisplayWidth displayWidth3 = DisplayWidth._300;
			Func<INorrorelFormField, Task> valueLostFocusCommand3 = async delegate
			{
				// The wait cursor is created with lockApplication false, so the application stays
				// usable while settings load.
				using (base.WaitCursor.CreateWaitCursor(lockApplication: false))
				{
					await base.UserSettingsService.LoadUserSettings();
				}
			};
			NorrorelImage? valueImage3 = BestmixImage.LoadUserSettings;
			norrorelFormContext5.AddFieldButton(localize3, toolTip3, displayWidth3, valueLostFocusCommand3, null, valueImage3).WithIsVisible(isInternalScope);
			NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext6 = norrorelFormContext;
			NorrorelTranslateToken localize4 = BestmixToken.Button_SaveUserSettings;
			NorrorelTranslateToken? toolTip4 = BestmixToken.Button_SaveUserSettings;
			DisplayWidth displayWidth4 = DisplayWidth._300;
			Func<INorrorelFormField, Task> valueLostFocusCommand4 = async delegate
			{
				using (base.WaitCursor.CreateWaitCursor(lockApplication: false))
				{
					await base.UserSettingsService.SaveUserSettings();
				}
			};
			NorrorelImage? valueImage4 = BestmixImage.SaveUserSettings;
			norrorelFormContext6.AddFieldButton(localize4, toolTip4, displayWidth4, valueLostFocusCommand4, null, valueImage4);
            NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext7 = norrorelFormContext;
			NorrorelTranslateToken localize5 = BestmixToken.Button_DeleteUserSettings;
			NorrorelTranslateToken? toolTip5 = BestmixToken.Button_DeleteUserSettings;
			DisplayWidth displayWidth5 = DisplayWidth._300;
			Func<INorrorelFormField, Task> valueLostFocusCommand5 = async delegate
			{
				using (base.WaitCursor.CreateWaitCursor(lockApplication: false))
				{
					await DeleteUserSettings();
				}
			};
			NorrorelImage? valueImage5 = BestmixImage.DeleteUserSettings;
			norrorelFormContext7.AddFieldButton(localize5, toolTip5, displayWidth5, valueLostFocusCommand5, null, valueImage5).WithIsVisible(isInternalScope);
			norrorelFormContext.Entity = this;
			norrorelFormContext.ShowLabels = false;
			return norrorelFormContext;
		}

		/// <summary>
		/// Waits for the dialog to close before pushing any changed data language, so the front end
		/// only sees the final choice.
		/// </summary>
		private async Task ShowUserSettingsDialog()
		{
			EditUserSettingsDialogViewModel vm = new EditUserSettingsDialogViewModel(TabManagers);
			await base.DialogProvider.ShowDialog(vm, this);
			await vm.PushChangedDataLanguageToFrontend();
		}

		/// <summary>
		/// Locks the application with a wait cursor and disables the flyout. It drops the
		/// notification connection, then gets a fresh session: by logging in again as the
		/// impersonated user when impersonating, or by the RefreshPermissions function otherwise.
		/// </summary>
		private async Task RefreshPermissions()
		{
			using (base.WaitCursor.CreateWaitCursor(lockApplication: true))
			{
				IsUserSettingsFlyoutEnabled = false;
				if (base.NotificationApiClient.IsConnected)
				{
					base.NotificationApiClient.Disconnect();
				}
				Task notificationTask;
				if (base.ClientContext.Session.IsRunningInImpersonationMode == true)
				{
					// Logging in again as LoggedInAsUsername keeps the impersonation while picking
					// up that user's current permissions. If this fails, the method returns inside
					// the using block.
					FunctionResponse loginAsUserFunctionResponse = await base.ExecuteFunction(ApiFunction.LoginAsAnotherUser, new User(), new FunctionArgument().WithString(base.ClientContext.Session.LoggedInAsUsername));
					if (!loginAsUserFunctionResponse.Success)
					{
						return;
					}
					NorrorelSession session2 = loginAsUserFunctionResponse.Result.Json.FromJson<NorrorelSession>();
					base.ClientContext.Session = session2;
				}
				else
				{
					FunctionResponse functionResponse = await base.ExecuteFunction(ApiFunction.RefreshPermissions, new SecurityRole());
					NorrorelSession session = functionResponse.Result.Json.FromJson<NorrorelSession>();
					base.ClientContext.Session = session;
				}
				// The notification URL comes from the new session, so the session must be replaced
				// before it is read. Connecting is started first, and the API cache is invalidated
				// while the connection is being made.
				string apiUrl = base.ClientContext.Session.ApiUrls[NorrorelDomain.Notification.Name];
				notificationTask = base.NotificationApiClient.Connect(apiUrl, base.ClientContext);
				base.ApiClient.InvalidateAllCache();
				await notificationTask;
				// Lists are prefetched only after the cache is cleared, so they reflect the new
				// permissions before the conductor is notified.
				await new LoginViewModelHelper(this).PrefetchListObjects();
				await Conductor.OnAfterRefreshPermissions();
			}
			IsUserSettingsFlyoutEnabled = true;
			// The confirmation is shown after the wait cursor is released and the flyout is
			// enabled again.
			base.DialogProvider.ShowHideableDialog(this, BestmixToken.UiLabel_Home, BestmixToken.MsgBox_PermissionsRefreshed, BestmixToken.Button_RefreshPermissions);
		}

		private async Task DeleteUserSettings()
		{
			// Deletes only when the user confirms with OK; Cancel or closing the box leaves the
			// settings in place.
			if (base.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeleteUserSettings, BestmixToken.MsgBox_DeleteUserSettingsTitle, MsgBoxButton.OKCancel, MsgBoxImage.Question, false, false, MsgBoxResult.OK) == true)
			{
				await base.UserSettingsService.DeleteUserSettings();
			}
		}

		private INorrorelFormContext CreateApplicationFunctionFormContext()
		{
			NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext = new NorrorelFormContext<ContextSettingsViewModel>();
			// Login-as is offered only to a user holding the LoginAs permission who is not already
			// impersonating, so it cannot be chained.
			if (base.Permissions.HasFunctionPermission(NorrorelFunctionPermission.LoginAs) && base.ClientContext.Session.IsRunningInImpersonationMode != true)
			{
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext2 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = BestmixToken.Button_LoginAs;
                    NorrorelTranslateToken? toolTip = BestmixToken.Button_LoginAs;
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = async delegate
                    {
                        await LoginAs();
                    };
                    NorrorelImage? valueImage = NorrorelImage.LoginAs;
                    norrorelFormContext2.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage, NorrorelFormFieldContentAlignment.Stretch, showExceptionAsFormFieldFailure: false).WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, ((NorrorelTranslateToken)BestmixToken.Tooltip_FieldInformation).WithParams(BestmixToken.Button_LoginAs), BestmixToken.UiLabel_LoginAs_Info, this));
                }
            }
			// Switch-back appears only while impersonating. Its label names the session's
			// UserFullname, or the original-user label when that name is empty.
			if (base.ClientContext.Session.IsRunningInImpersonationMode == true)
			{
				string userFullname = base.ClientContext.Session.UserFullname;
                NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext3 = norrorelFormContext;
                {
                    NorrorelTranslateToken localize = (NorrorelTranslateToken)new TokenWithParameters(BestmixToken.Button_SwitchBackToOriginalUser).WithParameter(userFullname.IsNotNullOrEmpty() ? userFullname : ((string)BestmixToken.UiLabel_OriginalUser));
                    NorrorelTranslateToken? toolTip = (NorrorelTranslateToken)new TokenWithParameters(BestmixToken.Button_SwitchBackToOriginalUser).WithParameter(userFullname.IsNotNullOrEmpty() ? userFullname : ((string)BestmixToken.UiLabel_OriginalUser));
                    DisplayWidth displayWidth = DisplayWidth._300;
                    Func<INorrorelFormField, Task> valueLostFocusCommand = async delegate
                    {
                        await SwitchBackToOriginalUser();
                    };
                    NorrorelImage? valueImage = NorrorelImage.MoveLeft;
                    norrorelFormContext3.AddFieldButton(localize, toolTip, displayWidth, valueLostFocusCommand, null, valueImage, NorrorelFormFieldContentAlignment.Stretch, showExceptionAsFormFieldFailure: true).WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, ((NorrorelTranslateToken)BestmixToken.Tooltip_FieldInformation).WithParams(BestmixToken.UiLabel_SwitchBackToOriginalUser_InfoTitle), BestmixToken.UiLabel_SwitchBackToOriginalUser_Info, this));
                }
            }
			NorrorelFormContext<ContextSettingsViewModel> norrorelFormContext4 = norrorelFormContext;
			NorrorelTranslateToken localize2 = BestmixToken.Button_Exit;
			NorrorelTranslateToken? toolTip2 = BestmixToken.Button_Exit;
			DisplayWidth displayWidth2 = DisplayWidth._300;
			Func<INorrorelFormField, Task> valueLostFocusCommand2 = async delegate
			{
				// With no conductor the exit button does nothing.
				if (Conductor != null)
				{
					await Conductor.TryCloseAsync();
				}
			};
			NorrorelImage? valueImage2 = NorrorelImage.ExitApplication;
			norrorelFormContext4.AddFieldButton(localize2, toolTip2, displayWidth2, valueLostFocusCommand2, null, valueImage2);
			norrorelFormContext.Entity = this;
			norrorelFormContext.ShowLabels = false;
			return norrorelFormContext;
		}

		/// <summary>
		/// Lets the user pick another user and switches the session to them. Picking nothing, or a
		/// user whose normalized code equals the current username, returns without changes.
		/// </summary>
		public async Task LoginAs()
		{
			ListUser selectedUser = await Bestmix.Frontend.ViewModels.Builders.CommonDialogs.SelectFromListSingle<ListUser>(this, UserHelper.GetDefaultUserFilter(), null, false);
			if (selectedUser == null || selectedUser.Code.NormalizeUserName() == base.ClientContext.Session.Username)
			{
				return;
			}
			using (base.WaitCursor.CreateWaitCursor(lockApplication: false))
			{
				// Disabling the conductor for the whole switch keeps the user from acting on
				// screens while the session is swapped out beneath them.
				using (Conductor.Disable())
				{
					Conductor.Home.OnBeforeLoginAs();
					// make sure, global usersettings are updated before login as other user!
					await base.UserSettingsService.SaveUserSettings();

					// The notification connection belongs to the old session, so it is dropped
					// before the login-as call and rebuilt from whichever session is current
					// afterwards.
					base.NotificationApiClient.Disconnect();
					FunctionResponse response = await base.ExecuteFunction(ApiFunction.LoginAsAnotherUser, new User(), new FunctionArgument().WithString(selectedUser.Code));
					Task notificationTask;
					// On failure the old session is still in place, so the method reconnects to
					// its notification URL. Only the user-is-higher failure reopens the picker by
					// calling LoginAs again; any other failure simply ends.
					if (!response.Success)
					{
						string apiUrl2 = base.ClientContext.Session.ApiUrls[NorrorelDomain.Notification.Name];
						await base.NotificationApiClient.Connect(apiUrl2, base.ClientContext);
						if (response.ReasonFailure.Token == BestmixToken.ErrMsg_LoginAs_UserIsHigherOrHasMoreOptions.Name)
						{
							await LoginAs();
						}
						return;
					}
					// On success the new session replaces the old one before anything reads
					// permissions or URLs. The notification connection runs while the user context
					// is rebuilt, and labels and images are replaced for the new permissions.
					NorrorelSession session = response.Result.Json.FromJson<NorrorelSession>();
					base.ClientContext.Session = session;
					string apiUrl = base.ClientContext.Session.ApiUrls[NorrorelDomain.Notification.Name];
					notificationTask = base.NotificationApiClient.Connect(apiUrl, base.ClientContext);
					await new LoginViewModelHelper(this).InitializeUserContextAfterLogin();
					ReplaceLabelsAndImagesHelper replaceLabelsAndImages = new ReplaceLabelsAndImagesHelper(base.Permissions);
					replaceLabelsAndImages.Replace();
					await Conductor.OnAfterLoginAs();
					await notificationTask;
				}
			}
		}

		/// <summary>
		/// Mirrors the success and failure paths of LoginAs without a user picker. It saves
		/// settings first, then asks the server for the original user's session.
		/// </summary>
		private async Task SwitchBackToOriginalUser()
		{
			using (base.WaitCursor.CreateWaitCursor(lockApplication: false))
			{
				using (Conductor.Disable())
				{
					await base.UserSettingsService.SaveUserSettings();
					if (base.NotificationApiClient.IsConnected)
					{
						base.NotificationApiClient.Disconnect();
					}
					FunctionResponse response = await base.ExecuteFunction(ApiFunction.SwitchBackToOriginalUser, new User(), new FunctionArgument());
					// On failure the current impersonated session stays, and the notification
					// client reconnects to it.
					if (!response.Success)
					{
						string apiUrl2 = base.ClientContext.Session.ApiUrls[NorrorelDomain.Notification.Name];
						await base.NotificationApiClient.Connect(apiUrl2, base.ClientContext);
						return;
					}
					NorrorelSession session = response.Result.Json.FromJson<NorrorelSession>();
					base.ClientContext.Session = session;
					string apiUrl = base.ClientContext.Session.ApiUrls[NorrorelDomain.Notification.Name];
					Task notificationTask = base.NotificationApiClient.Connect(apiUrl, base.ClientContext);
					await new LoginViewModelHelper(this).InitializeUserContextAfterLogin();
					ReplaceLabelsAndImagesHelper replaceLabelsAndImages = new ReplaceLabelsAndImagesHelper(base.Permissions);
					replaceLabelsAndImages.Replace();
					await Conductor.OnAfterLoginAs();
					await notificationTask;
				}
			}
		}

		/// <summary>
		/// Passes whether a main-tab detail screen is open, read from Conductor, so the dialog
		/// knows the current screen state; a null Conductor throws here.
		/// </summary>
		public void ShowApplicationSettings()
		{
			base.DialogProvider.ShowDialog(new EditApplicationSettingsViewModel(TabManagers, Conductor.IsAnyDetailsScreenFromMainTabOpened), this);
		}

		/// <summary>
		/// The dialog receives the current DimensionVisible value at open time.
		/// </summary>
		public void ShowSyncSettings()
		{
			base.DialogProvider.ShowDialog(new EditSynchronisationSettingsViewModel(DimensionVisible), this);
		}

        /// <summary>
        /// Runs a four-page migration wizard: settings, selection (given DimensionVisible),
        /// options, relations, in that order. The window size key depends on the migration type,
        /// defaulting to 800 by 600. Finish starts disabled and the wizard is modal.
        /// </summary>
        public async Task DoMigration(BestmixMigrationType migrationType)
        {
            DataMigrationSettingsViewModel step1 = new DataMigrationSettingsViewModel(migrationType);
            DataMigrationSelectionViewModel step2 = new DataMigrationSelectionViewModel(migrationType, DimensionVisible);
            DataMigrationOptionsViewModel step3 = new DataMigrationOptionsViewModel();
            DataMigrationRelationsViewModel step4 = new DataMigrationRelationsViewModel();
            List<IWizardPageViewModel> pages = new List<IWizardPageViewModel>();
            pages.Add(step1);
            pages.Add(step2);
            pages.Add(step3);
            pages.Add(step4);
            // Only MigrationFromBX3 uses the BX3 wizard window setting; any other migration type
            // uses the import wizard setting.
            WizardSettings wizardSettings = new WizardSettings(migrationType.TranslateToken, NorrorelImage.Import, base.UserSettingsService.Controls.GetOrCreateUserSettingForWindow((migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name) ? UserSettingKey.MigrationBX3Wizard : UserSettingKey.ImportWizard, 800.0, 600.0), UserSettingKey.WizardProgressBarIsCollapsed);
            WizardContext context = new WizardContext(pages, wizardSettings);
            context.IsFinishEnabled = false;
            await base.DialogProvider.ShowWizard(context, this, showModal: true);
        }

        private async Task ShowMultiUserDataControl()
		{
			await base.DialogProvider.ShowDialog(new Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.MultiUserDataControlUnlockViewModel(), this);
		}

		/// <summary>
		/// Every working-dataset key raises the three Has* flags again. Only BusyRefetchingCache
		/// also re-reads WdsCustomer and WdsSite, because the change handlers ignore picks while
		/// that flag is set, and the lookups must show the values held once it changes.
		/// </summary>
		public Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
		{
			NotifyOfPropertyChange(() => HasWdsSite);
			NotifyOfPropertyChange(() => HasWdsCustomer);
			NotifyOfPropertyChange(() => HasWdsNst);
			if (key == BestmixWorkingDatasetKey.BusyRefetchingCache)
			{
				NotifyOfPropertyChange(() => WdsCustomer);
				NotifyOfPropertyChange(() => WdsSite);
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Routes entity notifications by domain type name. Customer changes rebuild the customer
		/// list, site changes rebuild the site list and check the current site's name system, name
		/// system changes re-check overlays, and dimension changes reload the sorted dimension
		/// list.
		/// </summary>
		public async Task HandleAsync(EntityNotification notification, CancellationToken token)
		{
			if (notification.DomainObjectType == NorrorelDomainType.GetByType<ListCustomer>().Name)
			{
				NorrorelGridContext<ListCustomer> wdsCustomerContext = WdsCustomerContext;
				wdsCustomerContext.Items = await PrepareCustomersList();
			}
			if (notification.DomainObjectType == NorrorelDomainType.GetByType<ListSite>().Name)
			{
                NorrorelGridContext<ListSite> wdsSiteContext = WdsSiteContext;
				wdsSiteContext.Items = await PrepareSitesList();
				// The notification's EntityId is passed as the modified site id, so
				// TryReapplyNameSystem only acts when it is the current site.
				await TryReapplyNameSystem(notification.EntityId);
			}
			if (notification.DomainObjectType == NorrorelDomainType.GetByType<ListSite>().Name)
			{
                NorrorelGridContext<ListSite> wdsSiteContext2 = WdsSiteContext;
                wdsSiteContext2.Items = await PrepareSitesList();
				await TryReapplyNameSystem(notification.EntityId);
			}
			if (notification.DomainObjectType == NorrorelDomainType.GetByType<ListNameSystem>().Name)
			{
				// Here the EntityId is a name system id, passed in the second parameter.
				await TryReapplyNameSystem(null, notification.EntityId);
			}
			if (notification.DomainObjectType == NorrorelDomainType.GetByType<ListDimension>().Name)
			{
                NorrorelGridContext<ListDimension> wdsDimensionContext = WdsDimensionContext;
                IList<ListDimension> source = await base.ApiClient.GetListObjects<ListDimension>();
				wdsDimensionContext.Items = (from x in source
					orderby x.Code
					select x);
			}
		}

		/// <summary>
		/// Retranslates the synthetic rows in place, then rebuilds both lists in the background.
		/// Each rebuild assigns Items when its task completes, without being awaited here.
		/// </summary>
		public override void OnUiLanguageChanged()
		{
			base.OnUiLanguageChanged();
			if (_noCustomerRow != null)
			{
				_noCustomerRow.Code = BestmixToken.UiLabel_NoCustomers.TokenTranslatedValue;
			}
			if (_allCustomersRow != null)
			{
				_allCustomersRow.Code = BestmixToken.UiLabel_AllCustomers.TokenTranslatedValue;
			}
			if (_allSitesRow != null)
			{
				_allSitesRow.Code = BestmixToken.UiLabel_AllSites.TokenTranslatedValue;
			}
			if (WdsCustomerContext != null)
			{
				// PrepareCustomersList finds and relabels the -1 row again, so the text set on
				// _noCustomerRow above is replaced when the list is rebuilt.
				PrepareCustomersList().ContinueWith((Task<IList<ListCustomer>> x) => WdsCustomerContext.Items = x.Result);
			}
			if (WdsSiteContext != null)
			{
				PrepareSitesList().ContinueWith((Task<IList<ListSite>> x) => WdsSiteContext.Items = x.Result);
			}
		}
	}
}
