/*
 * Provides the ingredient version of the material price list editor and reuses the view of the
 * generic price list. Initialization picks the ingredient grid settings and site filters before
 * the base class initializes. Opening an entity builds the filter control before the base open
 * logic runs. The price grid reads its rows and fixed filter through delegates, so each evaluation
 * sees the current values.
 */
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

/// <summary>
/// Holds the material price information for a ingredient.
/// </summary>
[UseViewFrom(typeof(PriceListViewModel<>))]
public class IngredientPriceListViewModel : PriceListViewModel<ListIngredient>
{
  public IngredientPriceListViewModel(MaterialPriceListEditViewModel parentViewModel) : base(parentViewModel)
  { }

  public override async Task OnInitialized()
  {
    // Both values are assigned before the base initialization call below, so they are already in
    // place when that call runs.
    MaterialsGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_IngredientGrid);
    MaterialSiteFilters = FilterHelper.GetIngredientSiteFilters<MaterialPriceValueDto>();
    await base.OnInitialized();
  }

  protected override async Task OnAfterEntityOpen()
  {
    await CreateFilterControl();

    await base.OnAfterEntityOpen();
  }

  protected override NorrorelGridContext<MaterialPriceValueDto> CreateMaterialPricesGridContext()
  {
    var result = new NorrorelGridContext<MaterialPriceValueDto>();
    var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
    result.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.MaterialCode);
    result.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
    result.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.MaterialExtendedDescription)
      .WithIsVisible(false);
    result.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.MaterialFolder);
    // The status column is added only when statuses are enabled, and even then it starts hidden.
    if (applicationSettings.UseStatuses)
    {
      result.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus)
        .WithIsVisible(false);
    }
    result.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer);
    result.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, x => x.MaterialArticleCode)
      .WithIsVisible(false);
    result.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, x => x.MaterialArticleDescription)
      .WithIsVisible(false);
    result.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
    // Editing one price cell and replacing a whole column both pass true for the price weight unit
    // option, so both edit paths treat prices alike.
    result.AddFieldNumeric(BestmixToken.Field_Price, x => x.Price, true, _priceValuesDecimals,
      async x => await SetMaterialPriceValue(x, applyPriceWeightUnit: true))
      .OnColumnReplaceValues = async x => await ReplaceMaterialPriceValues(x, true);

    // Minimum and maximum columns exist only with the required multiblend option. Their headers
    // carry the unit description when it is set, and fall back to the plain Minimum and Maximum
    // tokens when it is null or empty.
    if (HasRequiredMultiblendOption)
    {
      var minimumColumnHeader = _unitDescription.IsNotNullOrEmpty()
        ? BestmixToken.Field_Minimum_Unit.WithParams(_unitDescription)
        : NorrorelTranslateToken.Minimum;
      var maximumColumnHeader = _unitDescription.IsNotNullOrEmpty()
        ? BestmixToken.Field_Maximum_Unit.WithParams(_unitDescription)
        : NorrorelTranslateToken.Maximum;
      result.AddFieldNumeric(minimumColumnHeader, x => x.Minimum, true,
        _consumptionDecimals, SetMinimum);
      result.AddFieldNumeric(maximumColumnHeader, x => x.Maximum, true,
        _consumptionDecimals, SetMaximum);
    }

    // Rows and the fixed filter are given as delegates, so PriceValues and MaterialPricesFilter
    // are read when the grid calls them, not captured here.
    result.DynamicItems = () => PriceValues;
    result.UserSettings = base.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MaterialPriceList_Edit_IngredientPriceGrid);
    result.ShowAutoFilterRow = true;
    result.DynamicFixedFilter = () => MaterialPricesFilter;
    result.HideEntitiesBlockedBySecurity = true;
    result.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager
      .WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

    return result;
  }

  protected override void ApplyMaterialPricesWorkingDataSetFilter()
  {
    var workingDataSet = new WorkingDataSet(ClientContext);
    var filter = new NorrorelFilter<MaterialPriceValueDto>();

    // A CustomerId of -2 keeps the default-constructed filter. Any other value limits rows to
    // MaterialCustomerId -1 or that customer; for example, CustomerId 7 keeps rows whose
    // MaterialCustomerId is -1 or 7.
    if (workingDataSet.CustomerId != -2)
    {
      var customerIds = new List<int> { -1, workingDataSet.CustomerId };
      filter = new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialCustomerId, customerIds);
    }

    // The property is replaced on every call, so no earlier filter survives.
    MaterialPricesWorkingDataSetFilter = filter;
  }
}
