/*
 * Drives a wizard page where the user sets import options for the data migration items chosen on
 * the wizard's selection page. On initialization it takes that selection page from the wizard and
 * maps each item's description token to the item. On every activation it clears the current view
 * and flags the base items that selected overlay or set items depend on. It then builds a form
 * context and a folder-selection grid context for each selected or related item that yields
 * fields, and lists those items as navigation entries. Choosing an entry shows that item's
 * contexts, and evaluation validates every form context and reports the items whose options are
 * invalid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

namespace Bestmix.Frontend.ViewModels.DataMigration;

/// <summary>
/// Wizard page whose state is rebuilt in OnActivated, so changes made on the selection page show up
/// each time the page is reached.
/// </summary>
public class DataMigrationOptionsViewModel : WizardPageViewModelBase
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_SelectOptionsImport;

    private IControlUserSetting? gridLayoutUserSettings;
    /// <summary>
    /// Like the other properties here, the private setter raises a change notification only when
    /// the new value differs from the stored one, so rebinding the same object causes no UI
    /// refresh.
    /// </summary>
    public  IControlUserSetting? GridLayoutUserSettings
    {
        get => gridLayoutUserSettings;
        private set
        {
            if (Equals(gridLayoutUserSettings, value))
            {
                return;
            }

            gridLayoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    private DataMigrationSelectionViewModel? importSelectionViewModel;
    public  DataMigrationSelectionViewModel? ImportSelectionViewModel
    {
        get => importSelectionViewModel;
        private set
        {
            if (Equals(importSelectionViewModel, value))
            {
                return;
            }

            importSelectionViewModel = value;
            OnPropertyChanged();
        }
    }

    private NorrorelNavigationItemCollection? navigationItemList;
    public  NorrorelNavigationItemCollection? NavigationItemList
    {
        get => navigationItemList;
        private set
        {
            if (Equals(navigationItemList, value))
            {
                return;
            }

            navigationItemList = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts empty rather than null, so the navigation lookups never see null before the first
    /// activation; OnActivated replaces it with a freshly built dictionary.
    /// </summary>
    private Dictionary<IDataMigrationItem, INorrorelFormContext>? importOptionsFormContextDictionary = new();
    public  Dictionary<IDataMigrationItem, INorrorelFormContext>? ImportOptionsFormContextDictionary
    {
        get => importOptionsFormContextDictionary;
        private set
        {
            if (Equals(importOptionsFormContextDictionary, value))
            {
                return;
            }

            importOptionsFormContextDictionary = value;
            OnPropertyChanged();
        }
    }

    private Dictionary<IDataMigrationItem, INorrorelGridContext>? importOptionsGridContextDictionary = new();
    public  Dictionary<IDataMigrationItem, INorrorelGridContext>? ImportOptionsGridContextDictionary
    {
        get => importOptionsGridContextDictionary;
        private set
        {
            if (Equals(importOptionsGridContextDictionary, value))
            {
                return;
            }

            importOptionsGridContextDictionary = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Keyed by each item's Description, which is also the token given to its navigation entry, so
    /// NavSelected can get from a clicked entry back to its item.
    /// </summary>
    private Dictionary<NorrorelTranslateToken, IDataMigrationItem>? translateTokenToDataMigrationItem = new();
    public  Dictionary<NorrorelTranslateToken, IDataMigrationItem>? TranslateTokenToDataMigrationItem
    {
        get => translateTokenToDataMigrationItem;
        private set
        {
            if (Equals(translateTokenToDataMigrationItem, value))
            {
                return;
            }

            translateTokenToDataMigrationItem = value;
            OnPropertyChanged();
        }
    }

     /// <summary>
     /// Empty while no navigation entry has been chosen, which OnActivated restores on every visit.
     /// </summary>
     private NorrorelTranslateToken currentOptionsTranslateToken = NorrorelTranslateToken.Empty;
     public  NorrorelTranslateToken CurrentOptionsTranslateToken
     {
         get => currentOptionsTranslateToken;
         private set
         {
             if (Equals(currentOptionsTranslateToken, value))
             {
                 return;
             }

             currentOptionsTranslateToken = value;
             OnPropertyChanged();
         }
     }

    private INorrorelFormContext? currentOptionsFormContext;
    public  INorrorelFormContext? CurrentOptionsFormContext
    {
        get => currentOptionsFormContext;
        private set
        {
            if (Equals(currentOptionsFormContext, value))
            {
                return;
            }

            currentOptionsFormContext = value;
            OnPropertyChanged();
        }
    }

    private INorrorelGridContext? currentOptionsGridContext;
    public  INorrorelGridContext? CurrentOptionsGridContext
    {
        get => currentOptionsGridContext;
        private set
        {
            if (Equals(currentOptionsGridContext, value))
            {
                return;
            }

            currentOptionsGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Kept in step with CurrentOptionsFormContext by NavSelected: true only when the chosen item
    /// has a form context.
    /// </summary>
    private bool formContextVisible;
    public  bool FormContextVisible
    {
        get => formContextVisible;
        private set
        {
            if (formContextVisible == value)
            {
                return;
            }

            formContextVisible = value;
            OnPropertyChanged();
        }
    }

    private bool gridContextVisible;
    public  bool GridContextVisible
    {
        get => gridContextVisible;
        private set
        {
            if (gridContextVisible == value)
            {
                return;
            }

            gridContextVisible = value;
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ImportOptions_GridLayout);
        // Must be set before the token map is built on the next line, because that map reads the
        // selection page's items.
        ImportSelectionViewModel = Wizard.GetPage<DataMigrationSelectionViewModel>();

        TranslateTokenToDataMigrationItem = CreateTranslateTokenToDataMigrationItem();
    }

    public override async Task OnActivated()
    {
        // Clears the previous choice so no stale context from an earlier visit remains visible
        // after the item selection may have changed.
        CurrentOptionsTranslateToken = NorrorelTranslateToken.Empty;
        CurrentOptionsFormContext = null;
        CurrentOptionsGridContext = null;
        FormContextVisible = false;
        GridContextVisible = false;

        // Order matters: related flags must be set before the dictionaries are built, since both
        // filter on IsRelatedSelected, and navigation items are built last because they look items
        // up in both dictionaries.
        await SetRelatedDataMigrationItems();
        ImportOptionsFormContextDictionary = await CreateImportOptionsDictionary();
        ImportOptionsGridContextDictionary = await CreateImportOptionsFolderSelectionDictionary();
        NavigationItemList = await CreateNavigationItems();
    }

    /// <summary>
    /// Recomputes IsRelatedSelected from scratch. For example, selecting only an ingredient site
    /// overlay clears the ingredient item's flag, then sets it again, so the ingredient item's
    /// options are offered even though it was not itself selected.
    /// </summary>
    private async Task SetRelatedDataMigrationItems()
    {
        IDataMigrationItem? ingredientMigrationItem = ImportSelectionViewModel!.DataMigrationItems.FirstOrDefault(x => x is IngredientDataMigrationItem);
        IDataMigrationItem? pricelistMigrationItem = ImportSelectionViewModel!.DataMigrationItems.FirstOrDefault(x => x is IngredientPricelistDataMigrationItem);
        IDataMigrationItem? declarationCategoryMigrationItem = ImportSelectionViewModel!.DataMigrationItems.FirstOrDefault(x => x is DeclarationCategoryDataMigrationItem);
        IDataMigrationItem? declarationIngredientMigrationItem = ImportSelectionViewModel!.DataMigrationItems.FirstOrDefault(x => x is DeclarationIngredientDataMigrationItem);

        if (ingredientMigrationItem != null)
        {
            ingredientMigrationItem.IsRelatedSelected = false;
        }

        if (pricelistMigrationItem != null)
        {
            pricelistMigrationItem.IsRelatedSelected = false;
        }

        // The two declaration flags are cleared only as a pair, matching the loop below, which
        // sets both together for a declaration set.
        if (declarationCategoryMigrationItem != null && declarationIngredientMigrationItem != null)
        {
            declarationCategoryMigrationItem.IsRelatedSelected = false;
            declarationIngredientMigrationItem.IsRelatedSelected = false;
        }

        foreach (IDataMigrationItem selectedItem in ImportSelectionViewModel.DataMigrationItems.Where(x => x.IsSelected))
        {
            // Each overlay or production property selection marks the base ingredient item as
            // related; the `!` assumes that item exists in the list whenever such a selection is
            // present.
            if (selectedItem is IngredientSiteOverlayDataMigrationItem or IngredientCustomerOverlayDataMigrationItem or IngredientProductionPropertyDataMigrationItem)
            {
                ingredientMigrationItem!.IsRelatedSelected = true;
            }
            else if (selectedItem is IngredientPricelistSiteOverlayDataMigrationItem or IngredientPricelistCustomerOverlayDataMigrationItem)
            {
                pricelistMigrationItem!.IsRelatedSelected = true;
            }
            else if (selectedItem is DeclarationSetDataMigrationItem)
            {
                declarationCategoryMigrationItem!.IsRelatedSelected = true;
                declarationIngredientMigrationItem!.IsRelatedSelected = true;
            }
        }

        // Awaits an already completed task, so the method finishes synchronously.
        await Task.FromResult(false);
    }

    /// <summary>
    /// Covers every item, selected or not, so any navigation entry built later can be resolved.
    /// Dictionary.Add throws if two items share a Description, so descriptions must be unique.
    /// </summary>
    private Dictionary<NorrorelTranslateToken, IDataMigrationItem> CreateTranslateTokenToDataMigrationItem()
    {
        Dictionary<NorrorelTranslateToken, IDataMigrationItem> translateTokenToDataMigrationItem = new();

        foreach (IDataMigrationItem dataMigrationItem in ImportSelectionViewModel!.DataMigrationItems)
        {
            translateTokenToDataMigrationItem.Add(dataMigrationItem.Description, dataMigrationItem);
        }

        return translateTokenToDataMigrationItem;
    }

    private Task<NorrorelNavigationItemCollection> CreateNavigationItems()
    {
        NorrorelNavigationItemCollection navCollection = new();
        NorrorelNavigationItemList navList = new(BestmixToken.Navigation_ImportOptions, NorrorelImage.None);

        // An item gets an entry only if it has a form context or a grid context; selected items
        // whose options produced no fields stay out of the navigation.
        foreach (IDataMigrationItem dataMigrationItem in ImportSelectionViewModel!.DataMigrationItems.Where(x => x.IsSelected || x.IsRelatedSelected))
        {
            if (ImportOptionsFormContextDictionary!.GetValueForKey(dataMigrationItem) != null || ImportOptionsGridContextDictionary!.GetValueForKey(dataMigrationItem) != null)
            {
                navList.NavItems.Add(new NorrorelNavigationItem(dataMigrationItem.Description, dataMigrationItem.Image, NavSelected));
            }
        }

        navCollection.Add(navList);
        return Task.FromResult(navCollection);
    }

    private async Task<Dictionary<IDataMigrationItem, INorrorelFormContext>> CreateImportOptionsDictionary()
    {
        Dictionary<IDataMigrationItem, INorrorelFormContext> dictionary = new();

        foreach (IDataMigrationItem dataMigrationItem in ImportSelectionViewModel!.DataMigrationItems.Where(x => x.IsSelected || x.IsRelatedSelected))
        {
            // The options form depends on the migration type chosen on the selection page, so it
            // is recreated on each activation rather than cached.
            INorrorelFormContext formContext = await dataMigrationItem.CreateImportOptionsContext(this, ImportSelectionViewModel.MigrationType);
            // Validity is computed with false here, before the user has edited anything;
            // EvaluatePage recomputes it with true.
            formContext.CalculateValidity(false);

            // Forms without fields are dropped, which also keeps such items out of the navigation
            // and out of evaluation.
            if (formContext.FormFields.Any())
            {
                dictionary.Add(dataMigrationItem, formContext);
            }
        }

        return dictionary;
    }

    private async Task<Dictionary<IDataMigrationItem, INorrorelGridContext>> CreateImportOptionsFolderSelectionDictionary()
    {
        Dictionary<IDataMigrationItem, INorrorelGridContext> dictionary = new();

        foreach (IDataMigrationItem dataMigrationItem in ImportSelectionViewModel!.DataMigrationItems.Where(x => x.IsSelected || x.IsRelatedSelected))
        {
            // The item may return null for the folder-selection grid; null grids and grids without
            // fields are both skipped.
            INorrorelGridContext? gridContext = await dataMigrationItem.CreateImportOptionsFoldersSelectionContext(this, ImportSelectionViewModel.MigrationType);

            if (gridContext != null && gridContext.GridFields.Any())
            {
                dictionary.Add(dataMigrationItem, gridContext);
            }
        }

        return dictionary;
    }

    private async Task NavSelected(NorrorelNavigationItemBase arg)
    {
        // The indexer throws if the token is not in the map; entries are built from item
        // descriptions, and those are all keys of this map.
        IDataMigrationItem selectedMigrationItem = TranslateTokenToDataMigrationItem![arg.Token];
        CurrentOptionsFormContext = ImportOptionsFormContextDictionary!.GetValueForKey(selectedMigrationItem);
        CurrentOptionsGridContext = ImportOptionsGridContextDictionary!.GetValueForKey(selectedMigrationItem);
        CurrentOptionsTranslateToken = selectedMigrationItem.Description;
        // Visibility follows from whether the chosen item had an entry in each dictionary, so an
        // item can show a form, a grid or both.
        FormContextVisible = CurrentOptionsFormContext != null;
        GridContextVisible = CurrentOptionsGridContext != null;

        await Task.FromResult(false);
    }

    public override Task<bool> EvaluatePage()
    {
        // Before initialization the dictionaries and the selection page are not ready, so the page
        // reports failure without touching Errors.
        if (!IsInitialized)
        {
            return Task.FromResult(false);
        }

        Errors.Clear();
        bool evaluationSucceded = true;

        ImportOptionsFormContextDictionary!.Values.ForEach(x => x.NoValidationRequired = false);
        // Clears NoValidationRequired and recomputes validity with true for every form context;
        // only form contexts are checked here, and grid contexts take no part in the page result.
        ImportOptionsFormContextDictionary!.Values.ForEach(x =>
                                                           {
                                                               x.NoValidationRequired = false;
                                                               x.CalculateValidity(true);
                                                           });

        // Collects the description token of each item whose form is invalid, so the error list can
        // name the failing items.
        List<NorrorelTranslateToken> invalidOptionsContexts = ImportOptionsFormContextDictionary
                                                          .Where(x => !x.Value.IsValid)
                                                          .Select(x => x.Key.Description)
                                                          .ToList();

        if (invalidOptionsContexts.Any())
        {
            evaluationSucceded = false;
            // Errors gets a general heading token first, then one description token per invalid
            // item; for example, two invalid forms give three entries.
            Errors.Add(BestmixToken.Navigation_OptionsNotValid);
            Errors.AddRange(invalidOptionsContexts);
        }

        return Task.FromResult(evaluationSucceded);
    }
}
