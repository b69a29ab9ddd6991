/*
 * Shows and edits the ingredient's push-pull framework ingredient list as a grid. On
 * initialization it first builds a plus button. That button's searchable flyout adds the picked
 * ingredient ids to Entity.PushPullFrameworkIngredients. It then builds a grid context that lists
 * that collection and removes selected rows through a context menu or the Delete key. The grid and
 * the surrounding layout each load a per-user setting through keys from the parent
 * IngredientEditViewModel, so this part only initializes when hosted by that view model.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections;
using System.Windows.Input;
using Entity = Bestmix.Domain.DomainObjects.Ingredient;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientFrameworkViewModel : EditViewModelPartBase<Entity>
{
  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Framework;

  /// <summary>
  /// The `as` cast yields null under any other parent type, and initialization dereferences it
  /// without a check.
  /// </summary>
  public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

  #region Observable Fields

  //Grid Layout
  private IUserSetting _gridLayoutUserSettings;

  public IUserSetting GridLayoutUserSettings
  {
    get => _gridLayoutUserSettings;
    private set
    {
      // Equal values skip both the assignment and the change notification, so bound views are not
      // refreshed needlessly; the other observable setters follow the same rule.
      if (Equals(_gridLayoutUserSettings, value))
      {
        return;
      }

      _gridLayoutUserSettings = value;
      OnPropertyChanged(nameof(GridLayoutUserSettings));
    }
  }

  //Context: Declarative Context, built from settings
  private INorrorelGridContext _frameworkContext;

  public INorrorelGridContext FrameworkContext
  {
    get => _frameworkContext;
    private set
    {
      if (Equals(_frameworkContext, value))
      {
        return;
      }

      _frameworkContext = value;
      OnPropertyChanged(nameof(FrameworkContext));
    }
  }

  //Buttons
  private NorrorelMenuItemCollection _frameworkButtons;

  public NorrorelMenuItemCollection FrameworkButtons
  {
    get => _frameworkButtons;
    set
    {
      if (Equals(_frameworkButtons, value))
      {
        return;
      }

      _frameworkButtons = value;
      OnPropertyChanged(nameof(FrameworkButtons));
    }
  }

  public NorrorelObservableCollection<ListIngredient> IngredientSelection { get; } = new NorrorelObservableCollection<ListIngredient>();
  #endregion
  #region Override Standard Functions
  public override async Task OnInitialized()
  {
    // The wait cursor does not lock the rest of the application, and it is disposed when the block
    // ends, also when a step throws.
    using (WaitCursor.CreateWaitCursor(lockApplication: false))
    {
      // Base setup is awaited before the button, grid and settings are built.
      await base.OnInitialized();
      BuildSelectionContext();

      // This is the layout setting exposed to the view, keyed separately from the grid's own
      // setting loaded in CreateGridContext.
      NorrorelUserSettingKey settingKey = IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Ingredient_PushPullFramework_Layout);
      GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);
    }
  }

  #endregion

  #region OnInitialized - BuildSelectionContext

  private void BuildSelectionContext()
  {
    FrameworkButtons =
    [
      CreatePlusButton()
    ];

    FrameworkContext = CreateGridContext();
  }
  #endregion

  #region OnInitialized - Context
  /// <summary>
  /// The collection is passed as a lambda rather than as a list, so the grid reads
  /// Entity.PushPullFrameworkIngredients.ListObjects whenever it calls it.
  /// </summary>
  private INorrorelGridContext CreateGridContext()
  {
    //Context
    INorrorelGridContext ctx = CommonGridContexts.CreateGridContextForEntityIdBlobCollection(() => Entity.PushPullFrameworkIngredients.ListObjects, typeof(ListIngredient));

    //Buttons
    NorrorelTranslateToken removeToken = BestmixToken.Button_RemoveEntities.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
    // The lambda reads ctx.SelectedItems when the command runs, so it removes whatever is selected
    // at that moment; Delete without modifiers triggers the same removal.
    ICommand removeCommand = CommandBuilder.Create(o => { RemoveIngredients(ctx.SelectedItems); }, null, Key.Delete, ModifierKeys.None, useFocusCleanerDuringCommand: true);

    // HasAccessUpdate is passed as a delegate instead of a fixed value, so the remove entry can
    // follow the current update access.
    ctx.ContextMenuItems = new(new NorrorelMenuButton(removeToken, NorrorelImage.Delete, removeCommand, () => HasAccessUpdate));

    ctx.HideEntitiesBlockedBySecurity = true;

    //Empty states
    bool hasPermission = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ingredient, Norrorel.Framework.Enums.EntityPermission.Read);
    // The Read permission result for ingredients is handed to the empty-state manager together
    // with all default empty states.
    ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasPermission));

    // These are per-user grid settings, keyed separately from the layout setting in OnInitialized.
    NorrorelUserSettingKey settingKey = IngredientEditViewModel.GetOrCreateUserTemplateKey(NorrorelEnums.UserSettingKey.Ingredient_Framework_IngredientsGrid);
    ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(settingKey);

    return ctx;
  }

  #endregion

  #region OnInitialized - Plusbutton

  private NorrorelMenuFlyoutButton CreatePlusButton()
  {
    NorrorelDomainType entity = BestmixDomainType.Ingredient;
    NorrorelTranslateToken norrorelTranslateToken = BestmixToken.UILabel_Add.WithParams(entity?.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

    ISelectModelsFromSearchableFlyoutViewModel selectIngredientViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(entity);
    selectIngredientViewModel.ActOnAsyncNotification = true;
    // Limits the flyout's candidates to the ingredient site filters.
    selectIngredientViewModel.Filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
    // Selected entities are reduced to their ids and packed into a FunctionArgument, which
    // AddIngredients unpacks again.
    selectIngredientViewModel.EntitiesSelected += (sender, args) =>
    {
      AddIngredients(new FunctionArgument()
        .WithIntList(args.Entities.Select(x => x.Id)));
    };

    return NorrorelPlusButtonBuilder.Create(norrorelTranslateToken, [selectIngredientViewModel]);
  }

  #endregion

  #region Remove

  /// <summary>
  /// entitiesToRemove is the grid's SelectedItems at command time; this view model and the domain
  /// type are passed along with the framework collection.
  /// </summary>
  private void RemoveIngredients(IList entitiesToRemove)
  {
    EntityIdBlobCollectionHelper.RemoveFromCollection(this, BestmixDomainType.Ingredient, Entity.PushPullFrameworkIngredients, entitiesToRemove);
  }

  #endregion

  #region Add

  private void AddIngredients(FunctionArgument args)
  {
    // Unpacks the ids packed in CreatePlusButton before handing them to AddDistinct with the
    // framework collection.
    List<int> ids = args.IntListNonNullable;

    EntityIdBlobCollectionHelper.AddDistinct(Entity.PushPullFrameworkIngredients, ids);
  }
  #endregion
}
