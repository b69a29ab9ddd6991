/*
 * Holds the site or customer and the nutrient conditions for one site- or customer-analysis query
 * condition. Depending on the analysis type, a site or a customer is picked through a lookup grid
 * whose select button writes back through the matching property. Picking a different site or
 * customer resets the nutrient conditions to an empty AND group. The command opens a dialog seeded
 * with the current conditions and replaces them only when the dialog is confirmed. Error flags are
 * set only by Validate, and the setters clear them.
 */
using Norrorel.Framework.NorrorelEnums; // NorrorelColor
using Norrorel.Framework.ApiInterfaces; // IListObjectCache
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid; // NorrorelGridContext
using Norrorel.Framework.Frontend.Interfaces.Dialog; // IDialogProvider
using Norrorel.Framework.Frontend.WpfControls.Helpers; // RelayCommand
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums; // UserSettingKey
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis; // NutrientCondition
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums; // DialogLogicalOperator
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders; // fluent syntax
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs; // QueryDefinitionSetNutrientConditionsDialogViewModel
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared; // AnalysisValueViewModel
using PropertyChanged;
using QueryProperty = Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums.QueryProperty;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

[AddINotifyPropertyChangedInterface]
public class AnalysisOperatorAndValueViewModel : IOperatorAndValueViewModel
{
  private ListSite? _site;
  private ListCustomer? _customer;
  private AnalysisValueViewModel? _value;
  private readonly IListObjectCache _listObjectCache;
  private readonly BestmixQueryDefinitionType _queryDefinitionType;
  private readonly QueryProperty _analysisType;
  private readonly Func<bool> _isQueryDefinitionPrivate;
  private readonly IDialogProvider _dialogProvider;

  public NorrorelGridContext<ListSite>? SiteContext { get; set; }
  /// <summary>
  /// Equal values stop here; SetSiteOperator then also ignores null and a site with the same Id.
  /// </summary>
  public ListSite? SiteOperator { get => _site; set
  {
    if (Equals(_site, value))
      return;
    SetSiteOperator(value);
  } }
  public NorrorelGridContext<ListCustomer>? CustomerContext { get; set; }
  public ListCustomer? CustomerOperator
  {
    get => _customer;
    set
    {
      if (Equals(_customer, value))
        return;
      SetCustomerOperator(value);
    }
  }
  public bool SiteOperatorHasErrors { get; set; }
  public bool CustomerOperatorHasErrors { get; set; }
  public AnalysisValueViewModel? Value
  {
    get => _value;
    set
    {
      // Assigning different conditions clears ValueHasErrors, so a flag raised by Validate
      // disappears once the user edits the conditions.
      if (Equals(_value, value))
        return;
      _value = value;
      ValueHasErrors = false;
    }
  }

  public bool ValueHasErrors { get; private set; } = false;
  /// <summary>
  /// DependsOn makes the generated notification fire for HasErrors whenever any of the three flags
  /// changes.
  /// </summary>
  [DependsOn(nameof(SiteOperatorHasErrors), nameof(CustomerOperatorHasErrors), nameof(ValueHasErrors))]
  public bool HasErrors => SiteOperatorHasErrors || CustomerOperatorHasErrors || ValueHasErrors;
  public bool IsSiteAnalysis { get; }
  public bool IsCustomerAnalysis { get; }
  public RelayCommand SetNutrientConstraintsCommand { get; }

  public AnalysisOperatorAndValueViewModel(QueryProperty analysisType,
                                     Func<bool> isQueryDefinitionPrivate,
                                     IDialogProvider dialogProvider,
                                     IListObjectCache listObjectCache,
                                     BestmixQueryDefinitionType queryDefinitionType)
  {
    // At most one of these two flags is true; for any other analysis type both stay false, and
    // Validate then checks neither site nor customer.
    IsSiteAnalysis = analysisType == QueryProperty.SiteAnalysis;
    IsCustomerAnalysis = analysisType == QueryProperty.CustomerAnalysis;
    _analysisType = analysisType;
    _isQueryDefinitionPrivate = isQueryDefinitionPrivate;
    _dialogProvider = dialogProvider;
    _listObjectCache = listObjectCache;
    _queryDefinitionType = queryDefinitionType;
    SetNutrientConstraintsCommand = new RelayCommand(SetNutrientConstraints);
    // Starts as an empty AND group, which Validate reports as an error until conditions are added.
    Value = new AnalysisValueViewModel(DialogLogicalOperator.And.Name, []);
    // Built after the fields are assigned, because the builders read _listObjectCache and write
    // back through the property setters.
    SiteContext = BuildSiteContext();
    CustomerContext = BuildCustomerContext();
  }

  public void Validate()
  {
    SiteOperatorHasErrors = IsSiteAnalysis && SiteOperator is null;
    CustomerOperatorHasErrors = IsCustomerAnalysis && CustomerOperator is null;
    // True when Value is null or holds no conditions, for example a freshly reset AND group with
    // an empty list.
    ValueHasErrors = (Value?.NutrientConditions).IsNullOrEmpty();
  }

  private void SetSiteOperator(ListSite? newSite)
  {
    // A null selection is ignored, so the previous site and its conditions stay in place.
    if (newSite == null)
      return;
    // Compares by Id, so another instance of the same site keeps the existing conditions, while a
    // different site (e.g. Id 3 replaced by Id 5) discards them.
    if (_site is null || _site.Id != newSite.Id)
    {
      _site = newSite;
      Value = new AnalysisValueViewModel(DialogLogicalOperator.And.Name, []);
      SiteOperatorHasErrors = false;
    }
  }

  private void SetCustomerOperator(ListCustomer? newCustomer)
  {
    // Same rules as SetSiteOperator: null is ignored, and only a different customer Id resets the
    // conditions.
    if (newCustomer == null)
      return;
    if (_customer is null || _customer.Id != newCustomer.Id)
    {
      _customer = newCustomer;
      Value = new AnalysisValueViewModel(DialogLogicalOperator.And.Name, []);
      CustomerOperatorHasErrors = false;
    }
  }

  private async Task SetNutrientConstraints(object? obj)
  {
    // Both keys are built from the query definition type name and the analysis type name, so each
    // combination keeps its own grid layout and window size.
    var editGridName = UserSettingKey.GetOrCreateKeyForQueryDefinitionNutrientConditionsDialogGrid(_queryDefinitionType.Name, _analysisType.Name);
    var dialogWindowSize = UserSettingKey.GetOrCreateKeyForQueryDefinitionNutrientConditionsDialogWindow(_queryDefinitionType.Name, _analysisType.Name);
    var dialog = new QueryDefinitionSetNutrientConditionsDialogViewModel(_isQueryDefinitionPrivate, false, _queryDefinitionType, editGridName, dialogWindowSize);
    await dialog.LoadNutrientConditionsValue(Value);
    // Only a true dialog result replaces Value; cancelling leaves the earlier conditions and their
    // error flag unchanged.
    if (await _dialogProvider.ShowDialog(dialog, null))
      Value = await dialog.GetNutrientConditionsValue();
  }

  private NorrorelGridContext<ListSite> BuildSiteContext()
  {
    var context = new NorrorelGridContext<ListSite>
    {
      ShowAutoFilterRow = false,
      ShowColumnHeaders = false,
      ShowGridLines = false,
      IsMultiSelect = false,
      AlternateRowColor = NorrorelColor.None,
      LookupDisplayMember = "DisplayValue"
    };
    context.AddFieldLabel(BestmixToken.Field_Site, x => x.DisplayValue)
      .WithWidthInStars(1);
    // Routing the pick through SiteOperator applies the same equality check and condition reset as
    // a direct assignment.
    context.WithSelectFromListButton(x =>
    {
      SiteOperator = x;
      return Task.CompletedTask;
    });
    // System sites are excluded, and the rest are listed by Code.
    context.Items = _listObjectCache.Get<ListSite>().Where(x => !x.SystemSite).OrderBy(x => x.Code);
    context.WatermarkToken = BestmixToken.UiLabel_SelectSite;
    return context;
  }

  private NorrorelGridContext<ListCustomer> BuildCustomerContext()
  {
    var context = new NorrorelGridContext<ListCustomer>
    {
      ShowAutoFilterRow = false,
      ShowColumnHeaders = false,
      ShowGridLines = false,
      IsMultiSelect = false,
      AlternateRowColor = NorrorelColor.None,
      LookupDisplayMember = "DisplayValue"
    };
    context.AddFieldLabel(BestmixToken.Field_Customer, x => x.DisplayValue).WithWidthInStars(1);
    context.WithSelectFromListButton(x =>
    {
      CustomerOperator = x;
      return Task.CompletedTask;
    });
    // System customers are excluded, and the rest are listed by Code.
    context.Items = _listObjectCache.Get<ListCustomer>().Where(x => !x.SystemCustomer).OrderBy(x => x.Code);
    context.WatermarkToken = BestmixToken.UILabel_SelectCustomer;
    return context;
  }
}
