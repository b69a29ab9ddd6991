/*
 * Provides the coefficient section of the ingredient edit screen: a grid of the current
 * ingredient's coefficient values, narrowed by a folder navigator built from coefficient list
 * objects. Initialize only stores the entity. OnInitialized then loads the grid's user setting
 * through the parent IngredientEditViewModel, fetches the coefficient folders from the API, builds
 * the grid context and wires folder selection to the grid's fixed filter. Rows are read from
 * Entity.CoefficientValues each time the grid asks for them, so the entity must be set before the
 * grid loads. Whether a coefficient set is attached decides which of two grid properties exposes
 * the context and whether a caption naming the set is shown. OnActivated re-raises those values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientCoefficientsViewModel : EditViewModelPartBase<Ingredient>, IIngredientCoefficientsViewModel
{
  // ── Visibility Properties ───────────────────────────────────────────────

  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Coefficients;

  /// <summary>
  /// The `as` cast yields null when the part is hosted by a parent of another type, and the
  /// user-setting keys built in OnInitialized and CreateCoefficientsGridContext go through this
  /// property.
  /// </summary>
  public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

  /// <summary>
  /// False both when no entity is loaded and when the entity has no coefficient set.
  /// </summary>
  public bool ShowCoefficientSetNameVisible => Entity?.HasCoefficientSet ?? false;

  /// <summary>
  /// Used to show an extra text for the coefficients if a coefficientSet is selected
  /// </summary>
  public NorrorelTranslateToken CoefficientTranslateToken
    => !ShowCoefficientSetNameVisible
      ? NorrorelTranslateToken.Empty
      : NorrorelTranslateToken.FromText($"{BestmixToken.Field_CoefficientSet.TokenTranslatedValue} - {Entity?.CoefficientSet.DisplayValue}");

  // ── Properties ───────────────────────────────────────────────────

  /// <summary>
  /// The usersetting of the GridControl.
  /// </summary>
  private IControlUserSetting _coefficientGridUserSettings;

  public IControlUserSetting CoefficientGridUserSettings
  {
    get => _coefficientGridUserSettings;
    set
    {
      // Equals guards against raising change notifications when the same setting object is
      // assigned again.
      if (Equals(_coefficientGridUserSettings, value)) return;
      _coefficientGridUserSettings = value;
      OnPropertyChanged(nameof(CoefficientGridUserSettings));
    }
  }

  private NorrorelGridContext<CoefficientValue> _coefficientsGridContext;

  /// <summary>
  /// All coefficient values of the given entity as a dynamic grid
  /// </summary>
  public NorrorelGridContext<CoefficientValue> CoefficientsGridContext
  {
    get => _coefficientsGridContext;
    set
    {
      if (Equals(_coefficientsGridContext, value)) return;
      _coefficientsGridContext = value;
      // The two filtered views are derived from this context, so they are raised as well;
      // otherwise bound views would keep showing the old context.
      OnPropertyChanged(nameof(CoefficientsGridContextWithSetName));
      OnPropertyChanged(nameof(CoefficientsGridContextWithoutSetName));
      OnPropertyChanged(nameof(CoefficientsGridContext));
    }
  }

  private FolderNavigationViewModel<ListCoefficient> _coefficientFolders;

  /// <summary>
  /// The FolderNavigationViewModel for the Coefficients-Section
  /// </summary>
  public FolderNavigationViewModel<ListCoefficient> CoefficientFolders
  {
    get => _coefficientFolders;
    set
    {
      if (Equals(_coefficientFolders, value)) return;
      _coefficientFolders = value;
      OnPropertyChanged(nameof(CoefficientFolders));
    }
  }

  /// <summary>
  /// Exactly one of this property and CoefficientsGridContextWithoutSetName returns the context at
  /// any moment, so the view can place the grid either with or without the set caption.
  /// </summary>
  public INorrorelGridContext CoefficientsGridContextWithSetName => ShowCoefficientSetNameVisible ? CoefficientsGridContext : null;

  public INorrorelGridContext CoefficientsGridContextWithoutSetName => ShowCoefficientSetNameVisible ? null : CoefficientsGridContext;

  // ── Public Methods ───────────────────────────────────────────────

  public async Task Initialize(Ingredient entity)
  {
    // Awaiting a completed task only keeps the async signature; the entity is assigned
    // synchronously.
    await Task.CompletedTask;
    Entity = entity;
  }

  public override async Task OnInitialized()
  {
    await base.OnInitialized();

    // The key comes from the parent and is specific to the ingredient's template, so each template
    // keeps its own grid layout.
    CoefficientGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Edit_CoefficientGrid));

    var folders = await ApiClient.GetListObjects<ListCoefficient>();
    // The grid context is built before the folder navigator because the folder callback writes to
    // CoefficientsGridContext.FixedFilter.
    CoefficientsGridContext = CreateCoefficientsGridContext();
    CoefficientFolders = new FolderNavigationViewModel<ListCoefficient>(folders, CurrentFolderChanged);
  }

  public override async Task OnActivated()
  {
    await base.OnActivated();
    // These derived properties have no setter that raises change, so they are raised on every
    // activation to re-read the entity's coefficient set.
    NotifyOfPropertyChange(nameof(ShowCoefficientSetNameVisible));
    NotifyOfPropertyChange(nameof(CoefficientTranslateToken));
  }

  // ── Private Methods ──────────────────────────────────────────────

  private void CurrentFolderChanged(NorrorelTranslateToken norrorelTranslateToken, Norrorel.Framework.DomainObjects.Common.IFolder folder, IEnumerable<int> allFolderIds)
  {
    //Filter the grid based on = if folder and folder.Id = -1 = root => select all with SelectedFolderIds
    CoefficientsGridContext.FixedFilter =
      folder is {HierarchicalId: not -1}
        ? new NorrorelFilter<CoefficientValue>(x => x.Coefficient.FolderId, folder.Id)
        : new NorrorelFilter<CoefficientValue>(x => x.Coefficient.FolderId, allFolderIds);
  }

  /// <summary>
  /// Builds a grid with the referenced coefficient's overview columns plus a numeric value column,
  /// fed lazily from the entity and given per-template user settings.
  /// </summary>
  private NorrorelGridContext<CoefficientValue> CreateCoefficientsGridContext()
  {
    // Decimals come from a JSON user setting; when none is stored the value falls back to 2, while
    // a stored 3 gives three decimals.
    var userDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_CoefficientValuesDecimals.Name)
                         ?.FromJson<int>()
                       ?? 2;

    var context = new NorrorelGridContext<CoefficientValue>();
    context.AddSubEntityOverviewFields((CoefficientValue coeffValue) => coeffValue.Coefficient);

    context.AddFieldNumeric(NorrorelTranslateToken.Value, x => x.VisualValue, numberOfDecimals: userDecimals);

    // A delegate rather than a fixed list, so the grid reads whatever values the entity holds when
    // it loads.
    context.DynamicItems = () => Entity.CoefficientValues;

    // Coefficient-values can differ per ingredient
    context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<CoefficientValue>()));

    context.HideEntitiesBlockedBySecurity = true;

    // Read permission on coefficient sets is handed to the empty-state manager's permission check.
    var hasPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.CoefficientSet, EntityPermission.Read);
    context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasPermission));

    return context;
  }
}
