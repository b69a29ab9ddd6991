/*
 * Drives a nutrient analysis grid with a band of two numeric columns (value on product, value on
 * dry matter) for each allowed customer, starting with the general customer -1. A customer with a
 * linked site also gets a band for that site. Rows come from the overlay manager through BuildRows
 * and are held in ContextRows, which the grid reads through an expression, so replacing the list
 * refreshes it. The customer lookup built by BuildOverlayLookupContext routes each choice to
 * OverlayListObjectChanged. That method may ask to save, then fetches rows, rebuilds the grid and
 * restores its fixed filter. The chosen customer id is written to a user setting, and
 * GetInitialOverlayListObject reads it back when the working data set names no customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
  /// <summary>
  /// The attribute names the base view model type, so this class shares that view and changes only
  /// the grid content and the lookup behind it.
  /// </summary>
  [UseViewFromAttribute(typeof(IngredientOverlayAnalysisViewModel))]
  public class IngredientCustomerOverlayAnalysisViewModel : IngredientOverlayAnalysisViewModel
  {
    /// <summary>
    /// Starts as an empty list so the grid's dynamic items are never null before InitializeOverlay
    /// assigns fetched rows.
    /// </summary>
    private List<CustomerAnalysisOverlayRow> contextRows = new List<CustomerAnalysisOverlayRow>();
    /// <summary>
    /// Null until CreateGridContext runs, and set to null again while OverlayListObjectChanged
    /// fetches rows for a new customer.
    /// </summary>
    private INorrorelGridContext<CustomerAnalysisOverlayRow> _analysisContext;
    private ListCustomer customerOverlayListObject;

    public override BestmixOverlayType OverlayType => BestmixOverlayType.Customer;

    public override INorrorelGridContext AnalysisContext => _analysisContext;

    /// <summary>
    /// The setter casts to ListCustomer, so assigning any other list object type throws
    /// InvalidCastException; null passes through.
    /// </summary>
    public override IListObjectWithCodeDesc OverlayListObject { get => CustomerOverlayListObject; protected set => CustomerOverlayListObject = (ListCustomer)value; }

    public List<CustomerAnalysisOverlayRow> ContextRows
    {
      get => this.contextRows;
      set
      {
        // Assigning the same list instance raises nothing, so changes made inside existing rows
        // need their own notifications, as SyncRows sends.
        if (object.Equals(this.contextRows, value))
          return;
        this.contextRows = value;
        this.OnPropertyChanged(nameof (ContextRows));
      }
    }

    public ListCustomer CustomerOverlayListObject
    {
      get => this.customerOverlayListObject;
      set
      {
        if (object.Equals(this.customerOverlayListObject, value))
          return;
        this.customerOverlayListObject = value;
        // Also raises the base property's name, because OverlayListObject reads this field and
        // bindings on either name must refresh.
        this.OnPropertyChanged("OverlayListObject");
        this.OnPropertyChanged(nameof (CustomerOverlayListObject));
      }
    }

    public bool HasFunctionIgnoreLockCustomerAnalysis => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis);

    public IngredientCustomerOverlayAnalysisViewModel(
      IIngredientAnalysisViewModel ingredientAnalysisViewModel,
      IManageOverlaysData overlayAnalysisManager,
      bool lockCustomerAnalysis)
      : base(ingredientAnalysisViewModel, overlayAnalysisManager)
    {
      // The lock only disables the overlay for users without the ignore-lock permission: lock true
      // without it gives false, and lock true with it gives true.
      this.OverlayEnabled = this.HasFunctionIgnoreLockCustomerAnalysis || !lockCustomerAnalysis;
    }

    public override async Task OnActivated()
    {
      await base.OnActivated();
      // A customer left selected while the overlay is disabled is cleared through the normal
      // switch path, so the save prompt can still appear first.
      if (!this.OverlayEnabled && this.OverlayListObject != null)
        await this.OverlayListObjectChanged((ListCustomer) null);
    }

    public override void AnalysisLockChanged(bool value)
    {
      // Only the enabled flag changes here; a customer still selected is cleared on the next
      // activation.
      this.OverlayEnabled = this.HasFunctionIgnoreLockCustomerAnalysis || !value;
    }

    public override async Task<INorrorelFormContext> BuildOverlayLookupContext()
    {
      // The list is already filtered by read permission and domain security and sorted by id.
      IList<ListCustomer> customers = await this.GetAllowedCustomersForOverlay();
      // Id != -1 keeps the general customer, which has its own band in the grid, out of the
      // lookup's choices.
      NorrorelFilter<ListCustomer> norrorelFilter = new NorrorelFilter<ListCustomer>((Expression<System.Func<ListCustomer, object>>) (x => (object) x.Id), NorrorelFilterOperator.NotEqual, (object) -1);
      // The form edits this view model itself, so the lookup binds to CustomerOverlayListObject
      // declared on this class.
      NorrorelFormContext<IngredientCustomerOverlayAnalysisViewModel> context = new NorrorelFormContext<IngredientCustomerOverlayAnalysisViewModel>((IHasValidity) null)
      {
        ShowLabels = false,
        Entity = this
      };
      // Each selection goes to OverlayListObjectChanged, and enablement follows OverlayEnabled
      // live, so AnalysisLockChanged affects the lookup without rebuilding the form.
      context.AddFieldForeignKeyLookup<IngredientCustomerOverlayAnalysisViewModel, ListCustomer>((IHasEntity) null, (INorrorelViewModel) this, NorrorelTranslateToken.Empty, (Expression<System.Func<IngredientCustomerOverlayAnalysisViewModel, ListCustomer>>) (x => x.CustomerOverlayListObject), (IEnumerable<ListCustomer>) customers, norrorelFilter, (NorrorelApiFunction) null, new System.Func<ListCustomer, Task>(this.OverlayListObjectChanged)).WithWatermarkToken(this.WatermarkToken).WithDynamicIsEnabled((Expression<System.Func<bool>>) (() => this.OverlayEnabled)).HideBorder = true;
      return (INorrorelFormContext) context;
    }

    public override void OnFoldersChanged(List<int> folderIds)
    {
      // Before a grid exists, and while a customer switch is rebuilding it, the folder change is
      // dropped and not stored for later.
      if (this.AnalysisContext == null)
        return;
      // Keeps rows whose nutrient's FolderId is in folderIds.
      NorrorelFilter<CustomerAnalysisOverlayRow> rowFilter = new NorrorelFilter<CustomerAnalysisOverlayRow>((Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.Nutrient.FolderId), (IEnumerable<int>) folderIds, false);
      NorrorelFilter<CustomerAnalysisOverlayRow> valuesFilter = new NorrorelFilter<CustomerAnalysisOverlayRow>();
      // Only the "with values" view adds the HasPersistedValue condition; otherwise valuesFilter
      // stays empty and only the folder condition applies.
      if (this.NutrientViewName == BestmixEntityViewFilter.WithValues.Name)
        valuesFilter.AddFilterField(NorrorelBooleanOperator.And, (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.HasPersistedValue), NorrorelFilterOperator.Equal, (object) true);
      // Both parts are joined with And, and the result replaces any earlier fixed filter.
      this._analysisContext.FixedFilter = new NorrorelFilter<CustomerAnalysisOverlayRow>(NorrorelBooleanOperator.And, rowFilter, valuesFilter);
    }

    public override void ApplyNutrientSequence(List<int> sequence)
    {
      // Orders rows by NutrientId following the given id list. The grid reads it through the
      // DynamicSequencer expression set in CreateGridContext, so swapping the sequencer reorders
      // the grid.
      this.AnalysisContextSequencer = new NorrorelSequencer<CustomerAnalysisOverlayRow, int>((Expression<System.Func<CustomerAnalysisOverlayRow, int>>) (x => x.NutrientId), (IList<int>) sequence, (Expression<System.Func<CustomerAnalysisOverlayRow, bool>>) null, true);
    }

    protected override void CreateGridContext()
    {
      // A fresh context is built on every call, which runs again on each customer switch.
      NorrorelGridContext<CustomerAnalysisOverlayRow> result = new NorrorelGridContext<CustomerAnalysisOverlayRow>();
      result.AddSubEntityOverviewFields<CustomerAnalysisOverlayRow, ListNutrient>((Expression<System.Func<CustomerAnalysisOverlayRow, ListNutrient>>) (row => row.Nutrient));
      result.AddFieldLabel(BestmixToken.Field_AnalysisMethod, (Expression<System.Func<CustomerAnalysisOverlayRow, IComparable>>) (x => x.AnalysisMethodDescription));
      result.AddFieldLabel(BestmixToken.Field_Unit, (Expression<System.Func<CustomerAnalysisOverlayRow, IComparable>>) (x => x.WeightBaseUnitDescription));
      // The decimals column is added only in internal scope.
      if (NorrorelApplication.CurrentApplication.IsInternalScope)
        result.AddFieldNumericInt(NorrorelTranslateToken.Field_Debug, (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.NumberOfDecimals), true);
      // The nutrient, method and unit fields share one fixed band that cannot be moved.
      NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(new bool?(true));
      // Only the fields added so far are assigned; each customer band below sets its own band on
      // its columns.
      result.GridFields.ForEach((System.Action<NorrorelGridField>) (x => x.Band = band));
      result.GridBands.Add(band);
      List<IListObjectWithCodeDesc> allowedListObjects = this.OverlayAnalysisManager.GetAllowedListObjects();
      // Sites are keyed by Id for the linked-site lookup below; a duplicate site id would make
      // ToDictionary throw.
      var dictionary = allowedListObjects.OfType<ListSite>().ToDictionary<ListSite, int>((System.Func<ListSite, int>) (x => x.Id));
      var customerList = allowedListObjects.OfType<ListCustomer>();
      // First throws InvalidOperationException if customer -1 is not among the allowed objects, so
      // the general band always comes first.
      var generalCustomer = customerList.First<ListCustomer>((System.Func<ListCustomer, bool>) (customer => customer.Id == -1));
      this.AddBand(result, generalCustomer, BestmixToken.Field_General.TokenTranslatedValue);
      // Example with allowed customers -1, 5 (linked to allowed site 2) and 7: bands come out
      // General, site 2, customer 5, customer 7.
      foreach (var listCustomer in customerList.Where<ListCustomer>((System.Func<ListCustomer, bool>) (customer => customer.Id != -1)))
      {
        // For a customer with SiteIdForOverlayValues set, one read-only band is added for the
        // linked site when it is among the allowed sites. This band comes before the customer's own
        // editable band.
        if (listCustomer.SiteIdForOverlayValues.HasValue)
        {
          ListSite site;
          if (dictionary.TryGetValue(listCustomer.SiteIdForOverlayValues.Value, out site))
          {
            string caption = $"{site.Code} - {site.DescriptionOrNoDescription}";
            this.AddBand(result, listCustomer, site, caption);
          }
        }
        // Caption "code - description", using the fallback text when there is no description.
        string customerCaption = $"{listCustomer.Code} - {listCustomer.DescriptionOrNoDescription}";
        this.AddBand(result, listCustomer, customerCaption);
      }
      // The grid reads ContextRows through this expression, so assigning a new list is enough to
      // refresh the rows.
      result.DynamicItems = (Expression<System.Func<IEnumerable<CustomerAnalysisOverlayRow>>>) (() => (IEnumerable<CustomerAnalysisOverlayRow>) this.ContextRows);
      result.DynamicSequencer = (Expression<System.Func<INorrorelSequencer>>) (() => (INorrorelSequencer) this.AnalysisContextSequencer);
      result.ShowAutoFilterRow = true;
      result.HideEntitiesBlockedBySecurity = true;
      // The settings key comes from the ingredient edit view model's template key for the
      // AnalysisOverlayRow overview grid.
      result.UserSettings = (IControlUserSetting) this.UserSettingsService.Controls.GetOrCreateUserSetting(this.IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<AnalysisOverlayRow>()));
      result.WithEmptyStatesManager((IManageGridControlEmptyStates) NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(new System.Action<INorrorelGridContext, bool>(this.DetermineCurrentEmptyStateCallback)));
      // The field is assigned before the change is raised, so bindings read the new grid.
      this._analysisContext = result;
      this.NotifyOfPropertyChange("AnalysisContext");
    }

    /// <summary>
    /// Adds a band of two numeric columns bound to the row's OverlaysByOverlayEntityId entry for
    /// this customer. Edits pass the value basis and the customer id to ValuesEdited.
    /// </summary>
    private void AddBand(NorrorelGridContext<CustomerAnalysisOverlayRow> result, ListCustomer listCustomer, string caption)
    {
      NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithAllowMoving(false).WithIsDynamic(true);
      result.GridBands.Add(band);
      // The id is copied into a local so the lambdas below capture an int rather than the list
      // object.
      int customerId = listCustomer.Id;
      // Cell read-only state comes from the entry's IsReadonly, visibility from
      // VisibleColumnOnProduct, and decoration from ValueDecorating using OverlayModeOnProduct.
      // For customer code C1 the automation id is "OverlaysByCustomerId.C1.CurrentValueOnProduct".
      result.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysByOverlayEntityId[customerId].CurrentValueOnProduct), true, (Expression<System.Func<CustomerAnalysisOverlayRow, int?>>) (x => x.NumberOfDecimals), (System.Func<List<RowCellValue>, Task>) (x => this.ValuesEdited(x, BestmixAnalysisBase.OnProduct, customerId))).WithDynamicIsReadonly<CustomerAnalysisOverlayRow>((Expression<System.Func<CustomerAnalysisOverlayRow, bool>>) (x => x.OverlaysByOverlayEntityId[customerId].IsReadonly)).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible((Expression<System.Func<bool>>) (() => this.VisibleColumnOnProduct)).WithBand(band).WithDecorator<CustomerAnalysisOverlayRow>((Func<RowCellValue<CustomerAnalysisOverlayRow>, NorrorelGridCellDecoration>) (x => IngredientOverlayAnalysisViewModel.ValueDecorating(x.CurrentRow.OverlaysByOverlayEntityId[customerId], BestmixAnalysisBase.OnProduct)), (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysByOverlayEntityId[customerId].OverlayModeOnProduct)).WithAutomationId("OverlaysByCustomerId" + "." + listCustomer.Code + "." + "CurrentValueOnProduct");
      // Mirrors the product column for dry matter, with visibility tied to VisibleColumnOnDm.
      result.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysByOverlayEntityId[customerId].CurrentValueOnDryMatter), true, (Expression<System.Func<CustomerAnalysisOverlayRow, int?>>) (x => x.NumberOfDecimals), (System.Func<List<RowCellValue>, Task>) (x => this.ValuesEdited(x, BestmixAnalysisBase.OnDryMatter, customerId))).WithDynamicIsReadonly<CustomerAnalysisOverlayRow>((Expression<System.Func<CustomerAnalysisOverlayRow, bool>>) (x => x.OverlaysByOverlayEntityId[customerId].IsReadonly)).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible((Expression<System.Func<bool>>) (() => this.VisibleColumnOnDm)).WithBand(band).WithDecorator<CustomerAnalysisOverlayRow>((Func<RowCellValue<CustomerAnalysisOverlayRow>, NorrorelGridCellDecoration>) (x => IngredientOverlayAnalysisViewModel.ValueDecorating(x.CurrentRow.OverlaysByOverlayEntityId[customerId], BestmixAnalysisBase.OnDryMatter)), (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysByOverlayEntityId[customerId].OverlayModeOnDryMatter)).WithAutomationId("OverlaysByCustomerId" + "." + listCustomer.Code + "." + "CurrentValueOnDryMatter");
    }

    /// <summary>
    /// Adds a band for a customer's linked site. Values are read from OverlaysBySiteIdByCustomerId
    /// under the key built from the customer and site ids, and edits still go to ValuesEdited with
    /// the customer id.
    /// </summary>
    private void AddBand(NorrorelGridContext<CustomerAnalysisOverlayRow> result, ListCustomer listCustomer, ListSite connectedListSite, string caption)
    {
      NorrorelGridBand band = new NorrorelGridBand(NorrorelTranslateToken.FromText(caption)).WithAllowMoving(false).WithIsDynamic(true);
      result.GridBands.Add(band);
      int customerId = listCustomer.Id;
      int siteId = connectedListSite.Id;
      string key = CustomerAnalysisOverlayRow.CreateLinkedSiteOverlayKey(customerId, siteId);
      // Unlike the customer band, no per-cell IsReadonly is applied, and the automation id uses
      // the customer's code, not the site's.
      result.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysBySiteIdByCustomerId[key].CurrentValueOnProduct), false, (Expression<System.Func<CustomerAnalysisOverlayRow, int?>>) (x => x.NumberOfDecimals), (System.Func<List<RowCellValue>, Task>) (x => this.ValuesEdited(x, BestmixAnalysisBase.OnProduct, customerId))).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible((Expression<System.Func<bool>>) (() => this.VisibleColumnOnProduct)).WithBand(band).WithDecorator<CustomerAnalysisOverlayRow>((Func<RowCellValue<CustomerAnalysisOverlayRow>, NorrorelGridCellDecoration>) (x => IngredientOverlayAnalysisViewModel.ValueDecorating(x.CurrentRow.OverlaysBySiteIdByCustomerId[key], BestmixAnalysisBase.OnProduct)), (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysBySiteIdByCustomerId[key].OverlayModeOnProduct)).WithAutomationId("OverlaysBySiteIdByCustomerId" + "." + listCustomer.Code + "." + "CurrentValueOnProduct");
      result.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysBySiteIdByCustomerId[key].CurrentValueOnDryMatter), false, (Expression<System.Func<CustomerAnalysisOverlayRow, int?>>) (x => x.NumberOfDecimals), (System.Func<List<RowCellValue>, Task>) (x => this.ValuesEdited(x, BestmixAnalysisBase.OnDryMatter, customerId))).WithIsSortable(false).WithAllowMoving(false).WithDynamicIsVisible((Expression<System.Func<bool>>) (() => this.VisibleColumnOnDm)).WithBand(band).WithDecorator<CustomerAnalysisOverlayRow>((Func<RowCellValue<CustomerAnalysisOverlayRow>, NorrorelGridCellDecoration>) (x => IngredientOverlayAnalysisViewModel.ValueDecorating(x.CurrentRow.OverlaysBySiteIdByCustomerId[key], BestmixAnalysisBase.OnDryMatter)), (Expression<System.Func<CustomerAnalysisOverlayRow, object>>) (x => (object) x.OverlaysBySiteIdByCustomerId[key].OverlayModeOnDryMatter)).WithAutomationId("OverlaysBySiteIdByCustomerId" + "." + listCustomer.Code + "." + "CurrentValueOnDryMatter");
    }

    /// <summary>
    /// Copies values from freshly loaded rows into the existing ContextRows objects instead of
    /// replacing the list, so the grid keeps the same row instances.
    /// </summary>
    protected override void SyncRows(List<AnalysisOverlayRow> updatedRows)
    {
      // A duplicate DomainKey among current rows would make ToDictionary throw.
      var dictionary = this.ContextRows.ToDictionary<CustomerAnalysisOverlayRow, string>((System.Func<CustomerAnalysisOverlayRow, string>) (r => r.DomainKey));
      // Cast throws InvalidCastException if an updated row is not a CustomerAnalysisOverlayRow.
      foreach (CustomerAnalysisOverlayRow row in updatedRows.Cast<CustomerAnalysisOverlayRow>())
      {
        CustomerAnalysisOverlayRow valueForKey = dictionary.GetValueForKey<string, CustomerAnalysisOverlayRow>(((AnalysisOverlayRow) row).DomainKey);
        foreach (KeyValuePair<int, AnalysisOverlayValue> keyValuePair in ((AnalysisOverlayRow) row).OverlaysByOverlayEntityId)
        {
          // Only entries present in the updated row are copied; entries the updated row lacks keep
          // their old values.
          AnalysisOverlayValue valueForKey1 = ((AnalysisOverlayRow) valueForKey).OverlaysByOverlayEntityId.GetValueForKey<int, AnalysisOverlayValue>(keyValuePair.Key);
          valueForKey1.CurrentValueOnProduct = keyValuePair.Value.CurrentValueOnProduct;
          valueForKey1.CurrentValueOnDryMatter = keyValuePair.Value.CurrentValueOnDryMatter;
          valueForKey1.HasPersistedValue = keyValuePair.Value.HasPersistedValue;
          valueForKey1.OverlayModeOnProduct = keyValuePair.Value.OverlayModeOnProduct;
          valueForKey1.OverlayModeOnDryMatter = keyValuePair.Value.OverlayModeOnDryMatter;
        }
        // Loops over the existing row's linked-site entries and copies only keys also found in the
        // updated row; HasPersistedValue is not copied for these.
        foreach (KeyValuePair<string, AnalysisOverlayValue> keyValuePair in valueForKey.OverlaysBySiteIdByCustomerId)
        {
          AnalysisOverlayValue analysisOverlayValue;
          if (row.OverlaysBySiteIdByCustomerId.TryGetValue(keyValuePair.Key, out analysisOverlayValue))
          {
            keyValuePair.Value.CurrentValueOnProduct = analysisOverlayValue.CurrentValueOnProduct;
            keyValuePair.Value.CurrentValueOnDryMatter = analysisOverlayValue.CurrentValueOnDryMatter;
            keyValuePair.Value.OverlayModeOnProduct = analysisOverlayValue.OverlayModeOnProduct;
            keyValuePair.Value.OverlayModeOnDryMatter = analysisOverlayValue.OverlayModeOnDryMatter;
          }
        }
      }
      // Since values changed inside existing objects, each row raises a change so its bound cells
      // re-read the entity dictionary.
      this.ContextRows.ForEach((System.Action<CustomerAnalysisOverlayRow>) (r => r.NotifyOfPropertyChange("OverlaysByOverlayEntityId")));
    }

    /// <summary>
    /// The image and watermark are set before base initialization. Rows are fetched afterwards for
    /// whatever OverlayListObject holds at that point.
    /// </summary>
    public override async Task InitializeOverlay(
      WorkingDataSet wds,
      IngredientEditViewModel ingredientEditViewModel,
      NorrorelUserSettingKey listObjectFilterKey)
    {
      this.OverlayImage = BestmixImage.Customer;
      this.WatermarkToken = BestmixToken.Field_Customer;
      await base.InitializeOverlay(wds, ingredientEditViewModel, listObjectFilterKey);
      this.ContextRows = await this.BuildRows();
    }

    private async Task<List<CustomerAnalysisOverlayRow>> BuildRows()
    {
      // Cast throws if the manager returns rows of another type.
      return (await this.OverlayAnalysisManager.GetIngredientOverlayAnalysisRows(this.OverlayListObject)).Cast<CustomerAnalysisOverlayRow>().ToList<CustomerAnalysisOverlayRow>();
    }

    /// <summary>
    /// Filters twice: the API call asks only for readable customers, then domain security on
    /// CustomerId narrows them. The result is sorted by Id, so ids 9, 3, -1 come out -1, 3, 9.
    /// </summary>
    private async Task<IList<ListCustomer>> GetAllowedCustomersForOverlay()
    {
      ApiFilter apiFilter = new ApiFilter();
      apiFilter.Add("HasReadPermission", "True");
      ApiFilter filter = apiFilter;
      List<ListCustomer> list = (await this.ApiClient.GetListObjects<ListCustomer>((IApiFilter) filter)).ToList<ListCustomer>();
      return this.Permissions.FilterForGivenDomainTypeSecurityProperty<ListCustomer>((IList<ListCustomer>) list, BestmixDomainType.IngredientCustomerOverlay, "CustomerId").OrderBy<ListCustomer, int>((System.Func<ListCustomer, int>) (s => s.Id)).ToList<ListCustomer>();
    }

    /// <summary>
    /// Switches the overlay to another customer. Selecting the customer already shown does nothing,
    /// and two nulls count as the same. When a customer is shown and the overlay manager holds
    /// pending changes, the user is asked to save first. Cancel keeps the current customer. Yes
    /// saves before switching, and keeps the current customer when the save does not happen. No
    /// switches and leaves the unsaved changes behind.
    /// </summary>
    public async Task OverlayListObjectChanged(ListCustomer arg)
    {
      // Compares ids, not instances; null and null match, and null against any customer does not.
      if (this.CustomerOverlayListObject?.Id == arg?.Id)
        return;
      // With no customer shown there is nothing to lose, so no prompt.
      if (this.CustomerOverlayListObject != null && this.OverlayAnalysisManager.HasPendingChanges)
      {
        // A null result means Cancel; Yes is the default button.
        bool? nullable = this.DialogProvider.ShowMessageBox((INorrorelViewModel) this, BestmixToken.MsgBox_SaveOverlays, NorrorelTranslateToken.MsgBox_SavePendingChangesTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question, false, false, MsgBoxResult.Yes);
        if (!nullable.HasValue)
        {
          // Re-raising the property makes the lookup read the old value back, undoing the user's
          // pick on screen.
          this.NotifyOfPropertyChange("CustomerOverlayListObject");
          return;
        }
        // False means No, which falls through to the switch without saving.
        if (nullable.GetValueOrDefault())
        {
          // The grid shows busy during the save, and the indicator is disposed on every exit from
          // the block, including the early return.
          using (BusyIndicator busyIndicator = new BusyIndicator((INorrorelViewModel) this, (ICanBeBusy) this.AnalysisContext))
          {
            // When the save does not happen (the reason dialog is cancelled), the switch is
            // abandoned as on Cancel, so the pending changes are kept.
            if (await this.SaveCurrentOverlay())
              await this.OverlayListObjectChangesSaved();
            else
            {
              this.NotifyOfPropertyChange("CustomerOverlayListObject");
              return;
            }
          }
        }
      }
      // The grid is about to be rebuilt, so its fixed filter is kept here and set again on the new
      // context once its rows are assigned.
      NorrorelFilter<CustomerAnalysisOverlayRow> savedFilter = this._analysisContext.FixedFilter;
      this._analysisContext.FixedFilter = (NorrorelFilter<CustomerAnalysisOverlayRow>) null;
      this.CustomerOverlayListObject = arg;
      // The base setter casts back to ListCustomer and finds the same value, so no second
      // notification is raised.
      this.OverlayListObject = (IListObjectWithCodeDesc) arg;
      // While rows are fetched, AnalysisContext is null, so folder changes arriving then are
      // ignored.
      this._analysisContext = null;
      List<CustomerAnalysisOverlayRow> rows = await this.BuildRows();
      this.CreateGridContext();
      this.ContextRows = rows;
      this._analysisContext.FixedFilter = savedFilter;
      // Save and reset are enabled only with a customer selected and CanUpdateOverlay true.
      this.ResetOverlayEnabled = this.OverlayListObject != null && this.CanUpdateOverlay;
      this.SaveOverlayEnabled = this.OverlayListObject != null && this.CanUpdateOverlay;
      IControlUserSettingsVault controls = this.UserSettingsService.Controls;
      string name = this.ListObjectFilterKey.Name;
      ListCustomer customerOverlayListObject = arg;
      // Clearing the selection stores null, which GetInitialOverlayListObject reads as no saved
      // customer.
      string valueToSet = customerOverlayListObject != null ? customerOverlayListObject.Id.ToString() : (string) null;
      controls.SetValueForKey(name, valueToSet, false);
    }

    /// <summary>
    /// The working data set's customer wins over the saved setting. Example: Wds.CustomerId 12
    /// selects 12; with -1 and a saved "8", customer 8 is selected. When the overlay is disabled
    /// neither applies, and the current value is returned unchanged.
    /// </summary>
    protected override IListObjectWithCodeDesc GetInitialOverlayListObject(NorrorelUserSettingKey filterKey)
    {
      int? workingCustomerId = new int?();
      int? savedCustomerId = new int?();
      if (this.OverlayEnabled)
      {
        if (this.Wds.CustomerId > -1)
        {
          workingCustomerId = new int?(this.Wds.CustomerId);
        }
        else
        {
          // Convert.ToInt32 throws FormatException if the stored text is not a number.
          string name = this.UserSettingsService.Controls.GetValueForKey(filterKey.Name);
          if (name != null)
            savedCustomerId = new int?(Convert.ToInt32(name));
        }
      }
      if (workingCustomerId.HasValue)
        this.CustomerOverlayListObject = this.ApiClient.ListObjectCache.Get<ListCustomer>(workingCustomerId.Value);
      else if (savedCustomerId.HasValue)
        this.CustomerOverlayListObject = this.ApiClient.ListObjectCache.Get<ListCustomer>(savedCustomerId.Value);
      return (IListObjectWithCodeDesc) this.CustomerOverlayListObject;
    }
  }
}
