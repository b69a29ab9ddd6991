/*
 * Edits per-site or per-customer overlay prices, either for one ingredient across its pricelists
 * or for one pricelist across its ingredients. The inherited Entities list holds flat base rows,
 * one per pricelist, ingredient and overlay entity. CalculateDataRows folds them into
 * OverlayPricesRows, one grid row per pricelist and ingredient pair, with one visual value per
 * customer or site. Edits, replaces, resets and currency changes call a server function and merge
 * the returned base rows into Entities by Id, then call CalculateDataRows again.
 * CalculateBatchProcessingRowsIntArgument carries the chosen display currency id into each of
 * these calls. The grid's fixed filter is rebuilt from a folder filter and a price view filter
 * whenever either one changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.EntityProcessing
{
	/// <summary>
	/// TList selects the overlay kind: ListCustomer gives customer overlays, and every other type
	/// is handled as a site overlay. The mode is fixed at construction by whether the edited entity
	/// is an Ingredient.
	/// </summary>
	public class EntityProcessingIngredientPricelistOverlayPricesViewModel<TList, TEntity, TListSubEntity> : MultipleEntitiesBaseViewModel<TList, TListSubEntity, BatchProcessingIngredientPricelistPricesBaseRow, BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>, ICanHaveMultipleViews, IHasWindowUserSetting
		where TList : ListObject
		where TEntity : IDomainObject
		where TListSubEntity : ListObject
	{
		/// <summary>
		/// Server function used by ValueEdited to save edited overlay price cells.
		/// </summary>
		private readonly NorrorelApiFunction _setIngredientOverlayPriceValuesBatchProcessing;
		private readonly TEntity _entity;
		/// <summary>
		/// When true, each grid row is one pricelist of the edited ingredient; when false, each row
		/// is one ingredient of the edited pricelist.
		/// </summary>
		private readonly bool _isIngredient;
		/// <summary>
		/// Read once at construction; fixed cost columns appear only when this is set and the view
		/// is an ingredient site overlay.
		/// </summary>
		private readonly bool _useFixedCosts;
		/// <summary>
		/// Rows bound to the grid. CalculateDataRows adds to and updates this list in place and
		/// only replaces it when clearRowData is true.
		/// </summary>
		private List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> _overlayPricesRows = new List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();
		/// <summary>
		/// Currency units loaded in OnInitialized in pricelist mode only; they feed the currency
		/// lookup.
		/// </summary>
		private IEnumerable<ListUnit> _allCurrencies;
		private NorrorelMenuItemCollection _ingredientPricesButtons;
		private string _priceViewName;
		private NorrorelEnum _priceViewToken;
		private NorrorelFilterDropdownContext _ingredientPricesFilterDropdownContext;
		private NorrorelFormContext<EntityProcessingIngredientPricelistOverlayPricesViewModel<TList, TEntity, TListSubEntity>> _visualCurrencyContext;
		private ListUnit _visualCurrency;
		private NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> _ingredientPricesFolderFilter;
		private NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> _ingredientPricesPriceViewFilter;
		/// <summary>
		/// Holds the name of an EEntityProcessingIngredientPricelistOverlayPricesView member:
		/// BaseView in ingredient mode, GroupBoxView in pricelist mode.
		/// </summary>
		private string _currentView;

		private bool IsCustomerOverlay
		{
			get { return typeof(TList) == typeof(ListCustomer); }
		}

		private bool IsSiteOverlay
		{
			get { return typeof(TList) == typeof(ListSite); }
		}

		public override NorrorelImage Image
		{
			get { return typeof(TList) == typeof(ListCustomer) ? BestmixImage.CustomerPrice : BestmixImage.SitePrice; }
		}

		/// <summary>
		/// Like the other properties here, the setter skips the change notification when the new
		/// value equals the current one.
		/// </summary>
		public List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> OverlayPricesRows
		{
			get { return _overlayPricesRows; }
			set
			{
				if (Equals(_overlayPricesRows, value))
				{
					return;
				}

				_overlayPricesRows = value;
				OnPropertyChanged(nameof(OverlayPricesRows));
			}
		}

		protected override NorrorelApiFunction CalculateBatchProcessingRows { get; }
		protected override NorrorelApiFunction ExecuteBatchProcessing { get; }
		public override NorrorelUserSettingKey LayoutGridUserSettingsKey => UserSettingKey.IngredientPricelistOverlay_Prices_LayoutGrid;

		public NorrorelMenuItemCollection IngredientPricesButtons
		{
			get { return _ingredientPricesButtons; }
			set
			{
				if (Equals(_ingredientPricesButtons, value))
				{
					return;
				}

				_ingredientPricesButtons = value;
				OnPropertyChanged(nameof(IngredientPricesButtons));
			}
		}

		public string PriceViewName
		{
			get { return _priceViewName; }
			private set
			{
				if (string.Equals(_priceViewName, value, StringComparison.Ordinal))
				{
					return;
				}

				_priceViewName = value;
				OnPropertyChanged(nameof(PriceViewName));
			}
		}

		public NorrorelEnum PriceViewToken
		{
			get { return _priceViewToken; }
			private set
			{
				if (Equals(_priceViewToken, value))
				{
					return;
				}

				_priceViewToken = value;
				OnPropertyChanged(nameof(PriceViewToken));
			}
		}

		public NorrorelFilterDropdownContext IngredientPricesFilterDropdownContext
		{
			get { return _ingredientPricesFilterDropdownContext; }
			private set
			{
				if (Equals(_ingredientPricesFilterDropdownContext, value))
				{
					return;
				}

				_ingredientPricesFilterDropdownContext = value;
				OnPropertyChanged(nameof(IngredientPricesFilterDropdownContext));
			}
		}

		public NorrorelFormContext<EntityProcessingIngredientPricelistOverlayPricesViewModel<TList, TEntity, TListSubEntity>> VisualCurrencyContext
		{
			get { return _visualCurrencyContext; }
			private set
			{
				if (Equals(_visualCurrencyContext, value))
				{
					return;
				}

				_visualCurrencyContext = value;
				OnPropertyChanged(nameof(VisualCurrencyContext));
			}
		}

		public ListUnit VisualCurrency
		{
			get { return _visualCurrency; }
			set
			{
				if (Equals(_visualCurrency, value))
				{
					return;
				}

				_visualCurrency = value;
				OnPropertyChanged(nameof(VisualCurrency));
			}
		}

		/// <summary>
		/// Setting this filter also raises PricesFilter, because that property is recomputed from
		/// it on every read.
		/// </summary>
		private NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> IngredientPricesFolderFilter
		{
			get { return _ingredientPricesFolderFilter; }

			set
			{
				if (Equals(_ingredientPricesFolderFilter, value))
				{
					return;
				}

				_ingredientPricesFolderFilter = value;
				OnPropertyChanged(nameof(PricesFilter));
				OnPropertyChanged(nameof(IngredientPricesFolderFilter));
			}
		}

		/// <summary>
		/// Also raises PricesFilter for the same reason as the folder filter.
		/// </summary>
		private NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> IngredientPricesPriceViewFilter
		{
			get { return _ingredientPricesPriceViewFilter; }
			set
			{
				if (Equals(_ingredientPricesPriceViewFilter, value))
				{
					return;
				}

				_ingredientPricesPriceViewFilter = value;
				OnPropertyChanged(nameof(PricesFilter));
				OnPropertyChanged(nameof(IngredientPricesPriceViewFilter));
			}
		}

		public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> PricesFilter
		{
			// Builds a new And filter on each read from the folder filter, the price view filter
			// and the ingredient site filters, so callers must assign the result again after
			// either part changes.
			get { return new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(NorrorelBooleanOperator.And, IngredientPricesFolderFilter, IngredientPricesPriceViewFilter, FilterHelper.GetIngredientSiteFilters<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>()); }
		}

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
		/// Exposes the inherited Views collection through the interface under the same name.
		/// </summary>
		IDictionary<object, object> ICanHaveMultipleViews.Views => Views;

		/// <summary>
		/// Picks the reset permission from the entity's third domain type and its domain type. Site
		/// entities use the pricelist or site-analysis permissions; otherwise Ingredient entities
		/// use the customer-analysis permissions and all others use the pricelist-customer
		/// permissions. In each pair, the Multiple variant applies only to a customer overlay in
		/// pricelist mode. Example: a customer overlay on a pricelist whose third domain type is
		/// not Site checks IngredientPricelist_MultipleCustomers_ResetOverlays.
		/// </summary>
		private bool HasFunctionResetOverlays
		{
			get
			{
				var isCustomerEdit = IsCustomerOverlay && !_isIngredient;

				NorrorelFunctionPermission permission;

				if (Entity.DomainType3Name == BestmixDomainType.Site.Name)
				{
					if (Entity.DomainTypeName == BestmixDomainType.IngredientPricelist.Name)
					{
						permission = isCustomerEdit ? BestmixFunctionPermission.IngredientPricelist_MultipleSite_ResetOverlays : BestmixFunctionPermission.IngredientPricelist_PerSite_ResetOverlays;
					}
					else
					{
						permission = isCustomerEdit ? BestmixFunctionPermission.IngredientFunction_SiteAnalysis_MultipleSites_ResetOverlays : BestmixFunctionPermission.IngredientFunction_SiteAnalysis_PerSite_ResetOverlays;
					}
				}
				else if (Entity.DomainTypeName == BestmixDomainType.Ingredient.Name)
				{
					permission = isCustomerEdit ? BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_MultipleCustomers_ResetOverlays : BestmixFunctionPermission.IngredientFunction_CustomerAnalysis_PerCustomer_ResetOverlays;
				}
				else
				{
					permission = isCustomerEdit ? BestmixFunctionPermission.IngredientPricelist_MultipleCustomers_ResetOverlays : BestmixFunctionPermission.IngredientPricelist_PerCustomer_ResetOverlays;
				}

				return Permissions.HasFunctionPermission(permission);
			}
		}

		/// <summary>
		/// Wires the row calculation, execution and price-saving server functions, and derives the
		/// mode from the runtime type of the entity.
		/// </summary>
		public EntityProcessingIngredientPricelistOverlayPricesViewModel(Configuration configuration, TEntity entity, bool discardConfiguration = false) : base(configuration, discardConfiguration)
		{
			CalculateBatchProcessingRows = ApiFunction.CalculateBatchProcessingIngredientPricelistOverlayPricesRows;
			ExecuteBatchProcessing = ApiFunction.ExecuteBatchProcessingIngredientPricelistOverlayPrices;
			_setIngredientOverlayPriceValuesBatchProcessing = ApiFunction.SetIngredientOverlayPriceValuesBatchProcessing;

			_entity = entity;

			_isIngredient = entity is Ingredient;
			var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
			_useFixedCosts = applicationSettings.UseFixedCosts;

			if (_isIngredient)
			{
				CurrentView = nameof(EEntityProcessingIngredientPricelistOverlayPricesView.BaseView);
			}
			else
			{
				CurrentView = nameof(EEntityProcessingIngredientPricelistOverlayPricesView.GroupBoxView);

				// In pricelist mode, the stored display currency id becomes the argument for row
				// calculation, so the first rows arrive in that currency. Ingredient mode leaves
				// the argument unchanged.
				CalculateBatchProcessingRowsIntArgument = VisualCurrencyUserSetting;
			}
		}

		/// <summary>
		/// Loads all list objects of TList and keeps those with Update permission, dropping Id -1.
		/// It then filters them through the site or customer overlay security property, checking
		/// SiteId for ListSite and CustomerId for any other TList.
		/// </summary>
		protected override async Task<List<TList>> GetAllowedSelectionEntities()
		{
			if (typeof(TList) == typeof(ListSite))
			{
				var sites = (await ApiClient.GetListObjects<TList>(null)).Where(s => s.Permission.HasFlag(EntityPermission.Update) && s.Id != -1).ToList();
				sites = Permissions.FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientPricelistSiteOverlay, "SiteId", EntityPermission.Update);

				return sites;
			}

			var customers = (await ApiClient.GetListObjects<TList>(null)).Where(s => s.Permission.HasFlag(EntityPermission.Update) && s.Id != -1).ToList();
			customers = Permissions.FilterForGivenDomainTypeSecurityProperty(customers, BestmixDomainType.IngredientPricelistCustomerOverlay, "CustomerId", EntityPermission.Update);

			return customers;
		}

		protected override void OnBeforeBaseInitialized()
		{
			// The title uses a different token per mode, filled with the overlay domain type token
			// and the entity display value, which is null when _entity is null.
			HeaderToken = _isIngredient ? BestmixToken.UiLabel_IngredientPriceOverlayTitle.WithParams(OverlayDomainType.TranslateToken, _entity?.DisplayValue) : BestmixToken.UiLabel_IngredientPricelistOverlayTitle.WithParams(OverlayDomainType.TranslateToken, _entity?.DisplayValue);
			// The selection setting key is set only for Site or Customer third domain types; any
			// other type leaves the inherited key unchanged.
			if (Entity.DomainType3Name == BestmixDomainType.Site.Name)
			{
				SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredientPricelist_OverlaySiteSelection.Name;
			}
			else if (Entity.DomainType3Name == BestmixDomainType.Customer.Name)
			{
				SelectionUserSettingsKey = UserSettingKey.UserSettingsIngredientPricelist_OverlayCustomerSelection.Name;
			}

			DataTabToken = BestmixToken.Navigation_Prices;
			DataTabImage = BestmixImage.Price;
		}

		public override async Task OnInitialized()
		{
			// The base initialization runs first; the remaining setup is for pricelist mode only.
			await base.OnInitialized();

			if (!_isIngredient)
			{
				BuildIngredientPricesButtons();

				var apiFilter = new ApiFilter
				{
					{ "DomainSubTypeName", BestmixUnitType.CurrencyUnit.Name }
				};

				_allCurrencies = await ApiClient.GetListObjects<ListUnit>(apiFilter);
				var visualCurrencyId = CalculateBatchProcessingRowsIntArgument;
				// First throws if no loaded currency has the id held in the row calculation
				// argument.
				var visualCurrency = _allCurrencies.First(x => x.Id == visualCurrencyId);
				VisualCurrency = visualCurrency;

				// Built after VisualCurrency is assigned, so the lookup opens on the current
				// currency.
				VisualCurrencyContext = CreateVisualCurrencyFormContext();
			}
		}

		public bool CanExecuteFunction
		{
			// Requires the data tab to be selected, at least one id in the entity's first
			// selection collection and at least one selected entity.
			get { return IsTabIndexDataSelected && Entity.Selections.ObjectCollection1.EntityIds.Any() && SelectedEntities.Any(); }
		}

		public bool CanResetOverlays
		{
			get { return this.SelectedEntities.Any(); }
		}

		protected override NorrorelMenuItemGroupCollection CreateGroupedButtons()
		{
			var groupedButtons = base.CreateGroupedButtons();

			// The reset button is added to group 10, and only in pricelist mode when the user
			// holds the reset permission chosen by HasFunctionResetOverlays. Its command is always
			// enabled; ResetOverlays itself checks the selection.
			if (!_isIngredient && HasFunctionResetOverlays)
			{
				groupedButtons.AddToSpecificGroup(10,
					new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays,
						BestmixImage.ResetOverlay,
						CommandBuilder.CreateAsync(
							ResetOverlays, () =>
							{
								return true;
							})));
			}

			return groupedButtons;
		}

		/// <summary>
		/// With no selected entities, shows an information box and stops. Otherwise it asks for
		/// confirmation and, on Yes, resets the overlays on the server in the current display
		/// currency. Only NorrorelException is handled here; other exceptions propagate.
		/// </summary>
		private async Task ResetOverlays()
		{
			try
			{
				if (!CanResetOverlays)
				{
					DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysNoSelectedCustomer, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.Ok, MsgBoxImage.Information);
					return;
				}

				if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllPriceOverlays, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Question) == true)
				{
					// The wait cursor and busy indicator are disposed when this scope ends,
					// including when the call throws.
					using var _ = this.WaitCursor.CreateWaitCursor();

					using (new BusyIndicator(this))
					{
						// The returned base rows replace Entities entirely; CalculateDataRows then
						// overwrites the visual values of the existing grid rows instead of
						// rebuilding them.
						Entities = (await ExecuteFunction(ApiFunction.ResetIngredientPricelistOverlayValuesBatchProcessing, Entity,
							new FunctionArgument().WithInt(CalculateBatchProcessingRowsIntArgument))).Result.Json
							.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();
						CalculateDataRows();
					}
				}
			}
			catch (NorrorelException exception)
			{
				ExceptionHandler.Handle(exception);
			}
		}

		/// <summary>
		/// Builds the toolbar with its single price view filter button.
		/// </summary>
		private void BuildIngredientPricesButtons()
		{
			var btns = new NorrorelMenuItemCollection();

			var btn = CreateIngredientPricesFilterButton(); 
			// FilterEdited is invoked on the new context, the same call OnPriceViewFilterEdited
			// makes after changing the selection.
			btn.Filtercontext.FilterEdited();
			btns.Add(btn);

			IngredientPricesButtons = btns;
		}

		/// <summary>
		/// Groups base rows by pricelist and ingredient id, then builds or updates one grid row per
		/// sub entity. A sub entity without an existing grid row and without base rows is skipped,
		/// and grid rows are never removed unless clearRowData is set. Example in pricelist mode:
		/// with pricelist 7, ingredient 12 and base rows for customers 3 and 5, the result is one
		/// row (7, 12) holding two visual values.
		/// </summary>
		protected override void CalculateDataRows(bool clearRowData = false)
		{
			if (clearRowData)
			{
				OverlayPricesRows = new List<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();
			}

			var entityDictionary = Entities
				.GroupBy(x => new { x.IngredientPricelistId, x.IngredientId }).ToDictionary(x => x.Key, x => x.ToList());

			foreach (var subEntity in SubEntities)
			{
				// The key is an anonymous type with the same property names, types and order as
				// the grouping key, so dictionary lookup compares it by value. Missing keys yield
				// an empty list.
				var baseRows = entityDictionary.GetValueForKey(_isIngredient ? new { IngredientPricelistId = subEntity.Id, IngredientId = _entity.Id } : new { IngredientPricelistId = _entity.Id, IngredientId = subEntity.Id }) ?? [];
				
				// SingleOrDefault throws on duplicates; rows are only added after this lookup
				// fails, which keeps at most one row per pricelist and ingredient pair.
				var overlayPriceRow = _isIngredient ? 
					this.OverlayPricesRows.SingleOrDefault(x => x.IngredientPricelistId == subEntity.Id && x.IngredientId == _entity.Id) : 
					this.OverlayPricesRows.SingleOrDefault(x => x.IngredientId == subEntity.Id && x.IngredientPricelistId == _entity.Id);

				// A new row copies its currency and price weight unit from the first base row of
				// its group.
				var baseRow = baseRows.FirstOrDefault();
				if (overlayPriceRow == null)
				{
					if (baseRow == null)
					{
						continue;
					}

					overlayPriceRow = new BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow()
					{
						IngredientPricelistId = baseRow.IngredientPricelistId,
						IngredientId = baseRow.IngredientId,
						CurrencyId = baseRow.CurrencyId,
						PriceWeightUnitId = baseRow.PriceWeightUnitId
					};

					OverlayPricesRows.Add(overlayPriceRow);
				}
				else if (baseRow != null)
				{
					// An existing row takes the currency of the newest base rows, which is how a
					// display currency change reaches the grid.
					overlayPriceRow.CurrencyId = baseRow.CurrencyId;
				}

				foreach (var baseRow2 in baseRows)
				{
					// Visual values are matched by CustomerId and SiteId. A new entry copies
					// IsReadonly once; an existing entry only has its VisualValue replaced.
					var test = overlayPriceRow.VisualValues.SingleOrDefault(x =>
							x.CustomerId == baseRow2.CustomerId && x.SiteId == baseRow2.SiteId);
					if (test == null)
					{
						overlayPriceRow.VisualValues.Add(new OverlayPriceVisualValue()
						{
							CustomerId = baseRow2.CustomerId,
							SiteId = baseRow2.SiteId,
							IsReadonly = baseRow2.IsReadonly,
							VisualValue = baseRow2.VisualValue
						});
					}
					else
					{
						test.VisualValue = baseRow2.VisualValue;
					}
				}
			}
		}


		/// <summary>
		/// Label columns describe the pricelist in ingredient mode and the ingredient in pricelist
		/// mode. All label fields are placed in one fixed, unmovable band before the overlay
		/// columns are added.
		/// </summary>
		protected override NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> CreateDataGridContext()
		{
			var gridContext = new NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>
			{
				AllowCopyColumnTo = false
			};

			if (_isIngredient)
			{
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.IngredientPricelist.Code);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.IngredientPricelist.DescriptionText);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.IngredientPricelist.ExtendedDescriptionText).WithIsVisible(false);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.IngredientPricelist.Folder.DisplayValue);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Status);
			}
			else
			{
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
				gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
			}

			gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

			gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
			var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
			// Only the fields added above are in GridFields at this point, so the overlay columns
			// added later stay outside the fixed band.
			gridContext.GridFields.ForEach(x => x.Band = emptyBand);

			gridContext.GridBands.Add(emptyBand);

			// Fixed cost columns are shown only for ingredient site overlays when fixed costs are
			// enabled.
			var withFixedCosts = _useFixedCosts && _isIngredient && IsSiteOverlay;
			// The overlay columns follow the first grid row as a template. Decimals come from the
			// user's price decimals setting and default to 2 when no setting is stored.
			BatchProcessingViewModelHelper.AddOverlayFieldsForIngredientPricelistGridContext(gridContext, OverlayPricesRows.FirstOrDefault(), ValueEdited, ReplaceIngredientPriceValue, withFixedCosts, IngredientFixedCostValueEdited, ReplaceIngredientFixedCostValue, ValueDecorating, ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name) is { } priceValuesDecimals ? priceValuesDecimals.FromJson<int>() : 2);

			gridContext.ShowAutoFilterRow = true;

			// A lambda is used so the grid reads the list that is current at each refresh, even
			// after OverlayPricesRows is reassigned.
			gridContext.DynamicItems = () => this.OverlayPricesRows;

			// A customer overlay uses the entity processing customer grid setting in ingredient
			// mode and the multiple customer grid setting in pricelist mode; any other overlay
			// uses the site grid setting.
			gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IsCustomerOverlay ? _isIngredient ? UserSettingKey.IngredientPricelistOverlay_EntityProcessing_CustomerPricesGrid : UserSettingKey.IngredientPricelistOverlay_MultipleCustomerPricesGrid : UserSettingKey.IngredientPricelistOverlay_EntityProcessing_SitePricesGrid); 

			// Sets the price view part of the fixed filter for the new context.
			ApplyFilterPriceView(gridContext);

			return gridContext;
		}

		/// <summary>
		/// Saves cells edited in overlay column counter. The ingredient id and overlay entity are
		/// read from the first row only, while each cell supplies its own pricelist id and value.
		/// The request uses the current display currency.
		/// </summary>
		private async Task ValueEdited(List<RowCellValue> listRowCell, int counter)
		{
			var currentRows = listRowCell.Select(x => x.CurrentRow).Cast<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();
			var valueArgs = listRowCell.Select(x => new SetIngredientOverlayPriceValuesBatchProcessingArg.ValueArg()
			{
				IngredientPricelistId = ((BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow)x.CurrentRow).IngredientPricelistId,
				EditValue = (double?)x.CellValue
			}).ToList();

			var arg = new SetIngredientOverlayPriceValuesBatchProcessingArg(currentRows.First().IngredientId, currentRows.First().VisualValues[counter].OverlayEntityId, valueArgs, CalculateBatchProcessingRowsIntArgument);

			// The running request is stored in SetValueTask before it is awaited.
			SetValueTask = ExecuteFunction(_setIngredientOverlayPriceValuesBatchProcessing, Entity, arg);

			var rows = (await SetValueTask).Result.Json.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();

			currentRows.ForEach(x => {x.NotifyOfPropertyChange("ValueEdited");});

			// Only VisualValue is copied back into matching base rows; returned rows with no
			// matching Id in Entities are ignored.
			rows.Join(Entities, updatedRow => updatedRow.Id, row => row.Id, (updatedRow, row) => new { updatedRow, row }).ForEach(x =>
			{
				x.row.VisualValue = x.updatedRow.VisualValue;
			});

			CalculateDataRows();
		}

		/// <summary>
		/// Opens a numeric replace dialog for price column counter; nothing happens for a null or
		/// empty selection. The callback sends the selected ids and the current values, nested by
		/// pricelist id and then ingredient id.
		/// </summary>
		private async Task ReplaceIngredientPriceValue(IList rows, int counter, string caption)
		{
			if (rows != null && rows.Count > 0)
			{
				var replaceDialog = new ReplaceNumericalDialogViewModel(BestmixToken.UiLabel_ReplacePriceValue.WithParams(caption), ReplaceInputType.DecimalInput,
					async inputFields =>
					{
						var ingredientRows = rows.Cast<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>().Select(x => x).ToList();

						var ingredientIds = ingredientRows.Select(x => x.IngredientId).ToHashSet();
						var ingredientPricelistIds = ingredientRows.Select(x => x.IngredientPricelistId).ToHashSet();

						var overlayEntityId = ingredientRows.First().VisualValues[counter].OverlayEntityId;
						// Inner ToDictionary throws on a repeated ingredient within one pricelist;
						// CalculateDataRows keeps the pairs unique.
						var ingredientPriceListValueDictionary = ingredientRows.Select(x => (x.IngredientPricelistId, x.IngredientId, x.VisualValues[counter].VisualValue.Value)).GroupBy(x => x.IngredientPricelistId).ToDictionary(x => x.Key, x => x.ToDictionary(y => y.IngredientId, y => y.Value));

						var arg = new ReplaceIngredientPriceValuesBatchProcessingArg(ingredientIds, ingredientPricelistIds, overlayEntityId, ingredientPriceListValueDictionary, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue, CalculateBatchProcessingRowsIntArgument);
						var response = await ExecuteFunction(ApiFunction.ReplaceIngredientOverlayPriceValueBatchProcessing, Entity, arg);
						// On failure, local rows stay unchanged.
						if (response.Success)
						{
							var updatedRows = response.Result.Json.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();
							var dictionary = Entities.ToDictionary(x => x.Id);

							foreach (var updatedRow in updatedRows)
							{
								// Each returned row overwrites the base row with the same Id in
								// full, not just its visual value.
								dictionary.GetValueForKey(updatedRow.Id).OverwriteFrom(updatedRow);
							}

							CalculateDataRows();

							foreach (var ingredientRow in ingredientRows)
							{
								ingredientRow.NotifyOfPropertyChange("ReplaceIngredientPriceValue");
							}
						}
					});

				await DialogProvider.ShowDialog(replaceDialog);
			}
		}

		/// <summary>
		/// Builds the same argument shape as a price edit but calls the fixed cost function, and
		/// leaves its response unread. Entities and the grid rows are not refreshed here.
		/// </summary>
		private async Task IngredientFixedCostValueEdited(List<RowCellValue> listRowCell, int counter)
		{
			var currentRows = listRowCell.Select(x => x.CurrentRow).Cast<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();
			var valueArgs = listRowCell.Select(x => new SetIngredientOverlayPriceValuesBatchProcessingArg.ValueArg()
			{
				IngredientPricelistId = ((BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow)x.CurrentRow).IngredientPricelistId,
				EditValue = (double?)x.CellValue
			}).ToList();

			var arg = new SetIngredientOverlayPriceValuesBatchProcessingArg(currentRows.First().IngredientId, currentRows.First().VisualValues[counter].OverlayEntityId, valueArgs, CalculateBatchProcessingRowsIntArgument);

			await ExecuteFunction(ApiFunction.SetIngredientFixedCostValuesBatchProcessing, Entity, arg);
		}

		/// <summary>
		/// Opens a replace dialog for the fixed cost column counter; its overlay entity id is used
		/// as the site id.
		/// </summary>
		private async Task ReplaceIngredientFixedCostValue(IList rows, int counter, string caption)
		{
			if (rows != null && rows.Count > 0)
			{
				var replaceDialog = new ReplaceNumericalDialogViewModel(BestmixToken.UiLabel_ReplaceFixedCostValue.WithParams(caption), ReplaceInputType.DecimalInput,
					async inputFields =>
					{
						var ingredientRows = rows.Cast<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>().Select(x => x).ToList();

						var ingredientIds = ingredientRows.Select(x => x.IngredientId).ToHashSet();
						var ingredientPricelistIds = ingredientRows.Select(x => x.IngredientPricelistId).ToHashSet();

						var siteId = ingredientRows.First().VisualValues[counter].OverlayEntityId;

						var arg = new ReplaceIngredientFixedCostValuesBatchProcessingArg(ingredientIds, ingredientPricelistIds, siteId, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue);
						var response = await ExecuteFunction(ApiFunction.ReplaceIngredientFixedCostValueBatchProcessing, Entity, arg);
						// The response maps pricelist ids to ingredient id and fixed cost pairs.
						// Example: {4: [(12, 3.5)]} sets FixedCostValue 3.5 on the visual value
						// for this site in row (pricelist 4, ingredient 12).
						if (response.Success && response.Result.Json != null)
						{
							var ingredientPriceListIdDictionary = response.Result.Json.FromJson<Dictionary<int, List<(int IngredientId, double? FixedCostValue)>>>();

							foreach (var ingredientPriceListId in ingredientPriceListIdDictionary.Keys)
							{
								// Indexes the grid rows of one pricelist by ingredient id, keeping
								// only their visual values for this site.
								var dictionary = OverlayPricesRows.Where(x => x.IngredientPricelistId == ingredientPriceListId).SelectMany(row => row.VisualValues, (row, overlayValue) => (row, overlayValue)).Where(x => x.overlayValue.SiteId == siteId).ToDictionary(x => x.row.IngredientId);

								foreach (var tuple in ingredientPriceListIdDictionary[ingredientPriceListId])
								{
									var ingredientId = tuple.IngredientId;
									var value = tuple.FixedCostValue;
									// The indexer throws if the response names an ingredient
									// without a loaded row for this pricelist and site.
									dictionary[ingredientId].overlayValue.VisualValue.FixedCostValue = value;
								}
							}
						}
					});

				await DialogProvider.ShowDialog(replaceDialog);
			}
		}


		/// <summary>
		/// Cells whose overlay mode has the Overlay flag get a dark orange background; all others
		/// keep the default decoration.
		/// </summary>
		private NorrorelGridCellDecoration ValueDecorating(PriceVisualValue visualValue)
		{
			var decoration = new NorrorelGridCellDecoration();

			if (visualValue.OverlayMode.HasFlag(PriceOverlayMode.Overlay))
			{
				decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
			}
			else if (visualValue.OverlayMode.HasFlag(PriceOverlayMode.Overlay))
			{
				decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
			}

			return decoration;
		}

		/// <summary>
		/// Filters on the folder of whatever each row lists: the pricelist in ingredient mode and
		/// the ingredient otherwise. A folder whose HierarchicalId is not -1 filters on that
		/// folder's id; a null folder or -1 filters on allFoldersIds instead.
		/// </summary>
		protected override void SubEntityFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
		{
			IngredientPricesFolderFilter = _isIngredient
				? folder != null && folder.HierarchicalId != -1
					? new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.IngredientPricelist.FolderId, folder.Id)
					: new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.IngredientPricelist.FolderId, allFoldersIds, false)
				: folder != null && folder.HierarchicalId != -1
					? new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.Ingredient.FolderId, folder.Id)
					: new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.Ingredient.FolderId, allFoldersIds, false);

			// Reassigned because PricesFilter returns a new combined filter on each read.
			DataGridContext.FixedFilter = PricesFilter;
		}

		/// <summary>
		/// Restores the price view from user settings, with All as the default when nothing is
		/// stored, and builds a one-field dropdown with that view preselected. SelectedFilterValues
		/// is keyed by the price view token and holds the name of the single chosen view.
		/// </summary>
		private NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
		{
			PriceViewName =
				((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey
					.UserSettingsIngredientPricelist_PriceView
					.Name) ?? BestmixEntityViewFilter.All.Name;

			var context = new NorrorelFilterDropdownContext();

			context.AddEnumFilterCheckFieldsOr(BestmixEntityViewFilter.GetAll(),
				BestmixEntityViewFilter.GetByName(PriceViewName), BestmixToken.UiLabel_PriceView,
				OnPriceViewFilterEdited);

			context.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

			PriceViewToken = BestmixToken.UiLabel_PriceView;
			context.SelectedFilterValues.Add(PriceViewToken, new HashSet<string>());
			context.SelectedFilterValues[PriceViewToken].Add(PriceViewName);

			IngredientPricesFilterDropdownContext = context;

			var btn = new NorrorelMenuFilterButton(IngredientPricesFilterDropdownContext);

			return btn;
		}

		/// <summary>
		/// Ignores a selection equal to the current view. Otherwise it stores the new view in user
		/// settings, applies it to the grid and refreshes the dropdown so it shows the new choice.
		/// </summary>
		private async Task OnPriceViewFilterEdited(FilterArgs arg)
		{
			if (PriceViewName == arg.FilterFieldName)
			{
				return;
			}

			PriceViewName = arg.FilterFieldName;

			((IUserSettingsVault)UserSettingsService.Data).SetValueForKey(
				UserSettingKey
					.UserSettingsIngredientPricelist_PriceView
					.Name, PriceViewName);

			this.ApplyFilterPriceView(DataGridContext);

			// Clearing before adding keeps exactly one selected view.
			IngredientPricesFilterDropdownContext.SelectedFilterValues[PriceViewToken].Clear();
			IngredientPricesFilterDropdownContext.SelectedFilterValues[PriceViewToken].Add(PriceViewName);

			IngredientPricesButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

			// The awaited task is already completed, so the method finishes synchronously.
			await Task.FromResult(true);
		}

		/// <summary>
		/// The WithValues view keeps only rows whose HasValues is true; any other view name gets an
		/// empty filter. A null grid context leaves the filters unchanged.
		/// </summary>
		public void ApplyFilterPriceView(NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow> dataGridContext)
		{
			if (dataGridContext != null)
			{
				if (PriceViewName == BestmixEntityViewFilter.WithValues.Name)
				{
					IngredientPricesPriceViewFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>(x => x.HasValues, NorrorelFilterOperator.Equal, true);
				}
				else
				{
					IngredientPricesPriceViewFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow>();
				}

				dataGridContext.FixedFilter = PricesFilter;
			}
		}

		/// <summary>
		/// A label-less form whose entity is this view model, so the currency lookup binds straight
		/// to VisualCurrency. It cannot be cleared or set to null.
		/// </summary>
		private NorrorelFormContext<EntityProcessingIngredientPricelistOverlayPricesViewModel<TList, TEntity, TListSubEntity>> CreateVisualCurrencyFormContext()
		{
			var context = new NorrorelFormContext<EntityProcessingIngredientPricelistOverlayPricesViewModel<TList, TEntity, TListSubEntity>>();

			var gridContext = GridContextBuilder.CreateLookupEditContext(_allCurrencies);

			context.AddFieldLookupedit(NorrorelTranslateToken.Empty, x => x.VisualCurrency, gridContext, DisplayWidth.XSmall, OnVisualCurrencySelected).WithWatermarkToken(BestmixToken.Field_Currency).WithHideClear().WithAllowNullInput(false);

			context.ShowLabels = false;
			context.Entity = this;

			return context;
		}

		/// <summary>
		/// Reselecting the current currency does nothing. Otherwise the new currency is shown,
		/// stored as the user setting and made the argument of later server calls. The rows are
		/// then recalculated on the server.
		/// </summary>
		private async Task OnVisualCurrencySelected(ListUnit currency)
		{
			if (currency.Id == this.VisualCurrency?.Id)
			{
				return;
			}

			using var _ = this.WaitCursor.CreateWaitCursor();

			using (new BusyIndicator(this))
			{
				VisualCurrency = currency;
				VisualCurrencyUserSetting = currency.Id;

				this.CalculateBatchProcessingRowsIntArgument = currency.Id;


				var response2 = await ExecuteFunction(ApiFunction.ReCalculateBatchProcessingIngredientPricelistOverlayPricesRows, this.Entity, new FunctionArgument().WithInt(CalculateBatchProcessingRowsIntArgument));
				var rows = response2.Result.Json.FromJson<List<BatchProcessingIngredientPricelistPricesBaseRow>>();

				rows.Join(Entities, updatedRow => updatedRow.Id, row => row.Id, (updatedRow, row) => new { updatedRow, row }).ForEach(x =>
				{
					x.row.VisualValue = x.updatedRow.VisualValue;
					// CurrencyId is merged as well as VisualValue so that CalculateDataRows can
					// pass the new currency on to the existing grid rows.
					x.row.CurrencyId = x.updatedRow.CurrencyId;
				});

				CalculateDataRows();
			}
		}

		/// <summary>
		/// Stored as a string under the visual currency setting key: it is read with
		/// FromJson&lt;int&gt; and written with ToString. The setter skips the write when the
		/// stored value already equals the new one.
		/// </summary>
		public int VisualCurrencyUserSetting
		{
			get
			{
				var valueForKey = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name).FromJson<int>();

				return valueForKey;
			}
			set
			{
				if (VisualCurrencyUserSetting == value)
				{
					return;
				}

				((IUserSettingsVault)UserSettingsService.Data).SetValueForKey(UserSettingKey.UserSettingsIngredientPricelist_VisualCurrencyId.Name, value.ToString());
				OnPropertyChanged(nameof(VisualCurrencyUserSetting));
			}
		}
	}
}
