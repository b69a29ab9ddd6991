/*
 * Builds a dialog where the user collects recipes and queues one backend batch refresh for them.
 * Initialize fills a cloned list from the incoming selection, keeping only recipes with update
 * permission. OnInitialized then adds a plus-button flyout for adding recipes and a grid that
 * reads the same Recipes collection. Added recipes are locked through the entity lock helper
 * before they join the list, and removal asks for confirmation first. Confirm checks that the list
 * is not empty, enqueues the refresh with the recipe ids, registers the job as a running task and
 * unlocks the entity group when the job's task completes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Dialog for the batch recipe refresh, confirmed through Confirm and cancellable through the base
/// dialog.
/// </summary>
public class RecipeBatchProcessingRefreshDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private NorrorelTranslateToken _groupBoxHeader;
    private NorrorelMenuItemCollection _buttons;
    private INorrorelGridContext _formulaGridContext;
    private NorrorelObservableCollection<ListRecipe> _recipes;
    private NorrorelTranslateToken _errorMessage;
    private bool _showErrorMessage;
    /// <summary>
    /// Working data set read from the client context; its customer, dimension and site narrow the
    /// recipes the add flyout offers.
    /// </summary>
    private readonly WorkingDataSet _wds;
    /// <summary>
    /// Holds the lock group: locks are taken when recipes are added and released after the queued
    /// job's task completes.
    /// </summary>
    private readonly EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Evaluated once in the constructor and passed to the grid's empty-state manager.
    /// </summary>
    private readonly bool _hasReadPermissionForDomainType;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_BatchProcessingRecipes_Refresh;

    public override NorrorelImage Image => BestmixImage.BatchProcessing;

    public NorrorelTranslateToken GroupBoxHeader
    {
        get => _groupBoxHeader;
        set
        {
            if (Equals(_groupBoxHeader, value))
                return;

            _groupBoxHeader = value;
            OnPropertyChanged(nameof(GroupBoxHeader));
        }
    }

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        set
        {
            if (Equals(_buttons, value))
                return;

            _buttons = value;
            OnPropertyChanged(nameof(Buttons));
        }
    }

    public INorrorelGridContext FormulaGridContext
    {
        get => _formulaGridContext;
        set
        {
            if (Equals(_formulaGridContext, value))
                return;

            _formulaGridContext = value;
            OnPropertyChanged(nameof(FormulaGridContext));
        }
    }

    public NorrorelObservableCollection<ListRecipe> Recipes
    {
        get => _recipes;
        set
        {
            if (Equals(_recipes, value))
                return;

            _recipes = value;
            OnPropertyChanged(nameof(Recipes));
        }
    }

    /// <summary>
    /// Set only by CheckIfRecipesAreSelected, which also toggles ShowErrorMessage with it.
    /// </summary>
    public NorrorelTranslateToken? ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (Equals(_errorMessage, value))
                return;

            _errorMessage = value;
            OnPropertyChanged(nameof(ErrorMessage));
        }
    }

    public bool ShowErrorMessage
    {
        get => _showErrorMessage;
        set
        {
            if (_showErrorMessage == value)
                return;

            _showErrorMessage = value;
            OnPropertyChanged(nameof(ShowErrorMessage));
        }
    }

    /// <summary>
    /// Starts true and is set to false in Confirm once validation passes; nothing in this class
    /// sets it back to true.
    /// </summary>
    private bool _canConfirm = true;
    public override bool CanConfirm => _canConfirm;

    public RecipeBatchProcessingRefreshDialogViewModel(EntityLockHelper entityLockHelper)
    {
        _entityLockHelper = entityLockHelper;
        _wds = new WorkingDataSet(ClientContext);
        UseModernStyle = false;
        _hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe,
            EntityPermission.Read);
        // Labels the confirm button Refresh instead of the default confirm text.
        ConfirmOverrideToken = NorrorelTranslateToken.Button_Refresh;
    }

    public void Initialize(IEnumerable<ListRecipe> selectedRecipes)
    {
        GroupBoxHeader = BestmixDomainType.Recipe.TranslateTokenPlural;
        // Works on a clone of the selection rather than on the caller's recipe objects.
        var cloneOfSelectdRecipes = NorrorelCloner.Clone(new NorrorelObservableCollection<ListRecipe>(selectedRecipes));

        // Recipes without update permission are dropped without a message, e.g. five selected with
        // two lacking permission leaves three; ToList materializes them before RemoveRange changes
        // the collection.
        var recipesWithoutUpdatePermission = cloneOfSelectdRecipes.Where(x => !x.HasUpdatePermission).ToList();
        cloneOfSelectdRecipes.RemoveRange(recipesWithoutUpdatePermission);

        Recipes = cloneOfSelectdRecipes;
    }

    public override Task OnInitialized()
    {
        CreateAndSetAddFormulasContext();
        CreateAndSetFormulaGridContext();
        return Task.CompletedTask;
    }

    private void CreateAndSetAddFormulasContext()
    {
        Buttons = new NorrorelMenuItemCollection
        {
            CreatePlusButton()
        };
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var flyoutAddButtonToken =
            BestmixToken.UILabel_Add.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue);

        // The flyout gets its candidates through GetListRecipes, which loads every list recipe
        // from the API.
        var flyout = SelectModelsFromSearchableFlyoutViewModelBuilder
            .Create<ListRecipe>(async () => { return await GetListRecipes(); });
        flyout.Filter = CreatePlusButtonFilter();

        // Chosen entities go through AddRecipeToCollection, so they are locked before they are
        // added.
        flyout.EntitiesSelected += async (_, args) =>
        {
            await AddRecipeToCollection(args.Entities.Cast<ListRecipe>());
        };

        return NorrorelPlusButtonBuilder.Create(flyoutAddButtonToken, flyout);
    }

    private async Task<List<ListRecipe>> GetListRecipes()
    {
        var recipes = await ApiClient.GetListObjects<ListRecipe>();

        // OrderByDescending on a bool puts true first, so recipes whose CustomerId is not -1 come
        // before those with -1; ties then sort by customer, site and code.
        return recipes.OrderByDescending(x => x.CustomerId != -1).ThenBy(x => x.Customer.DescriptionOrNoDescription)
            .ThenBy(x => x.Site.DescriptionOrNoDescription).ThenBy(x => x.Code).ToList();
    }

    private NorrorelFilter<ListRecipe> CreatePlusButtonFilter()
    {
        var filters = new List<INorrorelFilter>();
        var filter1 = new NorrorelFilter<ListRecipe>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equal, true);

        filters.Add(filter1);

        // A CustomerId of -2 skips customer filtering. Otherwise the working customer is allowed,
        // plus -1 when the working customer is not -1, e.g. 7 gives {7, -1} and -1 gives {-1}.
        if (_wds.CustomerId != -2)
        {
            var ok = new List<int> {_wds.CustomerId};
            if (_wds.CustomerId != -1)
                ok.Add(-1);

            filters.Add(new NorrorelFilter<ListRecipe>(x => x.CustomerId, ok, false));
        }

        // With a dimension set in the working data set, an UnEqual-true condition on
        // PushPullFrameworkId is added.
        if (_wds.DimensionId is not null)
        {
            filters.Add(new NorrorelFilter<ListRecipe>(x => x.PushPullFrameworkId, NorrorelFilterOperator.UnEqual,
                true));
        }

        FilterHelper.AddWorkingDataSetSiteFilter(_wds, filters);

        // The update-permission, customer, dimension and site conditions must all hold, since they
        // are joined with And.
        return new NorrorelFilter<ListRecipe>(NorrorelBooleanOperator.And, filters.ToArray());
    }

    public void CreateAndSetFormulaGridContext()
    {
        // Application settings decide whether the status and version columns are added.
        var settings = new ApplicationSettings(ApplicationServices.ClientContext);

        var ctx = new NorrorelGridContext<ListRecipe>();
        ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
        ctx.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText)
            .WithIsVisible(false);
        ctx.AddFieldText(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        ctx.AddFieldText(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        if (settings.UseRecipeStatuses)
            ctx.AddFieldText(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription);
        if (settings.UseRecipeVersions)
            ctx.AddFieldText(NorrorelTranslateToken.Field_Version, x => x.Version);

        // A lambda instead of a captured collection, so the grid always reads the current Recipes,
        // even after the property is replaced.
        ctx.DynamicItems = () => Recipes;
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(BestmixToken.Button_RemoveEntities.WithParams(BestmixDomainType.Recipe.TranslateToken
                    .TokenTranslatedValue),
                NorrorelImage.Delete, CommandBuilder.Create(o => { RemoveRecipes(ctx.SelectedItems); }, key: Key.Delete)
            )
            {
                AutomationTokenParams = new List<NorrorelTranslateToken>
                {
                    BestmixDomainType.Recipe.TranslateToken
                }
            }
        };

        // The empty-state manager uses the read permission computed in the constructor.
        FormulaGridContext =
            ctx.WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(
                    _hasReadPermissionForDomainType));
    }

    private async Task AddRecipeToCollection(IEnumerable<ListRecipe> recipes)
    {
        // Locks are requested for the whole incoming batch before the duplicate check; when the
        // helper returns CancelCurrentAction, none of the recipes are added.
        if (await _entityLockHelper.AddLocksToGroupOrShowMdc(EntityLockActionType.SettingReference,
                recipes.Select(x => x.GetTypedId()).ToList(), this) == LockResult.CancelCurrentAction)
            return;

        // Ids already listed are skipped, so choosing a recipe that is already present does not
        // add it twice.
        var existingIds = new HashSet<int>(Recipes.Select(x => x.Id));

        foreach (var recipe in recipes)
        {
            if (!existingIds.Contains(recipe.Id))
                Recipes.Add(recipe);
        }
    }

    private void RemoveRecipes(NorrorelObservableCollection<ListRecipe> recipesToRemove)
    {
        var dialogResult = DialogProvider.ShowMessageBox(this,
            BestmixToken.MsgBox_RemoveSelectedEntities.WithParams(BestmixDomainType.Recipe.TranslateToken
                .TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
            BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken
                .TokenTranslatedValue),
            MsgBoxButton.YesNo,
            MsgBoxImage.DeleteDatabase);

        // Recipes are removed unless the message box returns false.
        if (dialogResult == false)
            return;

        Recipes.RemoveRange(recipesToRemove);
    }

    public async override Task<bool> Confirm()
    {
        // Validation runs first, so a failed check leaves _canConfirm true and the dialog stays
        // open.
        if (!CheckIfRecipesAreSelected())
            return false;

        _canConfirm = false;
        // Ids are read before the await, so the job receives the list as it is at confirmation.
        var recipeIds = Recipes.Select(x => x.Id).ToList();

        // The wait cursor and busy indicator cover only the enqueue call, not the job's execution.
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            var job = await QueuedBackendClient.EnqueueFunction(BestmixDomainType.Recipe,
                ApiFunction.BatchProcessingRecipeRefresh, new FunctionArgument().WithIntList(recipeIds));

            // Register job so it shows up as a running task.
            ApplicationServices.TaskManager
                .RegisterRunningTask(BestmixToken.Button_BatchProcessingRecipes_Refresh, job.Task);

            // job.Task may be null, in which case no unlock is scheduled. ContinueWith without
            // options runs on any completion, including failure.
            job.Task?.ContinueWith(_ => _entityLockHelper?.UnlockEntityGroup());
        }

        return true;
    }

    private bool CheckIfRecipesAreSelected()
    {
        // Clears earlier errors on each call, so a message shown for an empty list disappears once
        // recipes exist.
        ErrorMessage = null;
        ShowErrorMessage = false;

        if (Recipes.IsNullOrEmpty())
        {
            // The message is the localized "select at least one" text with the recipe type name in
            // lower case.
            ErrorMessage = BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(
                BestmixDomainType.Recipe.TranslateToken);
            ShowErrorMessage = true;
            return false;
        }

        return true;
    }
}
