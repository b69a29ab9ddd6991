/*
 * Lets the user pick other recipes to pull push-pull framework data from into the current recipe,
 * as one page of a wizard that also finishes it. When the page initializes, CreateRows fetches the
 * frameworks for the recipe's domain subtype and turns each one into framework/recipe pairs. It
 * keeps the pairs that pass CanPull and whose framework filter matches the current recipe, then
 * adds recipes whose framework entry manually selected the current recipe. The grid reads those
 * rows lazily. EvaluatePage checks the ticked rows and sets _canFinish, which OnFinish needs
 * before it confirms duplicate versions, locks sub-recipes and runs the shared save-and-pull
 * function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.QueryDefinitions.PredicateMappers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.PushPull;
using Bestmix.Domain.Dtos.QueryDefinitions.PushPullFramework;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PushPullFrameworks;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;


namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;

/// <summary>
/// Serves both as a wizard page and as the wizard's finisher, so OnFinish relies on state left by
/// the last EvaluatePage call.
/// </summary>
public class PullFrameworkViewModel : WizardExPageViewModelBase, IWizardExFinisher
{
    private readonly Recipe _recipe;
    private readonly IFormulaEditLockStrategy _formulaEditLockStrategy;
    /// <summary>
    /// Starts false, so OnFinish refuses to run until EvaluatePage has passed at least once.
    /// </summary>
    private bool _canFinish;
    /// <summary>
    /// Together with _hasUpdateAccess this decides whether OnFinish takes entity locks before
    /// pulling.
    /// </summary>
    private readonly bool _recipeOpenedInViewMode;
    private readonly bool _hasUpdateAccess;

    public override NorrorelTranslateToken DisplayToken { get; }

    private ApplicationSettings? _applicationSettings;
    protected ApplicationSettings ApplicationSettings
    {
        get => _applicationSettings;
        set
        {
            if (Equals(_applicationSettings, value))
            {
                return;
            }
            _applicationSettings = value;
            OnPropertyChanged();
        }
    }

    public PullFrameworkViewModel(Recipe recipe, IFormulaEditLockStrategy formulaEditLockStrategy,
        bool recipeOpenendInViewMode, bool hasUpdateAccess)
    {
        _recipe = recipe;
        _formulaEditLockStrategy = formulaEditLockStrategy;

        _recipeOpenedInViewMode = recipeOpenendInViewMode;
        _hasUpdateAccess = hasUpdateAccess;

        DisplayToken = BestmixToken.Button_Pull;
        Header = BestmixToken.UiLabel_PushFrameworkSelectTheFrameworkRecipe;
        // Must be set before CreateRecipesGridContext, which reads UseRecipeVersions to decide on
        // the version column.
        ApplicationSettings = new ApplicationSettings(ClientContext);
        RecipesGridContext = CreateRecipesGridContext();
    }

    private NorrorelGridContext<PullFrameworkRecipeRow>? _recipesGridContext;
    public NorrorelGridContext<PullFrameworkRecipeRow>? RecipesGridContext
    {
        get => _recipesGridContext;
        set
        {
            if (Equals(_recipesGridContext, value))
            {
                return;
            }
            _recipesGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Stays null until OnInitialized has awaited CreateRows; the grid pulls it through
    /// DynamicItems.
    /// </summary>
    private List<PullFrameworkRecipeRow>? _recipeRows;
    public List<PullFrameworkRecipeRow>? RecipeRows
    {
        get => _recipeRows;
        set
        {
            if (Equals(_recipeRows, value))
            {
                return;
            }
            _recipeRows = value;
            OnPropertyChanged();
        }
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Button_Pull;
    public NorrorelTranslateToken FinishButtonText => BestmixToken.Button_Pull;

    private NorrorelGridContext<PullFrameworkRecipeRow> CreateRecipesGridContext()
    {
        var gridContext = new NorrorelGridContext<PullFrameworkRecipeRow>();

        // The Use checkbox is the only editable column, and EvaluatePage and OnFinish read only
        // the rows ticked here.
        gridContext.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionText);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Folder, x => x.Recipe.Folder.DisplayValue);
        gridContext.AddFieldText(BestmixToken.Field_Site, x => x.Recipe.SiteDescription);
        gridContext.AddFieldText(BestmixToken.Field_Customer, x => x.Recipe.CustomerDescription);

        // The version column exists only when recipe versions are enabled, which matches the
        // version checks in EvaluatePage and OnFinish.
        if (ApplicationSettings.UseRecipeVersions)
        {
            gridContext.AddFieldText(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
        }

        gridContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.Recipe.AnimalType.DescriptionOrNoDescription);
        gridContext.AddFieldText(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription);
        gridContext.AddFieldText(BestmixToken.Field_PushPullFramework, x => x.PushPullFrameworkDescriptionText);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.Recipe.DomainSubType.DisplayToken.TokenTranslatedValue);
        gridContext.AddFieldText(BestmixToken.Field_Template, x => x.Recipe.RecipeTemplate.DescriptionOrNoDescription);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_ModifiedBy, x => x.Recipe.ModifiedBy);
        gridContext.AddFieldText(NorrorelTranslateToken.Field_ModifiedOn, x => x.Recipe.ModifiedOn);

        gridContext.UserSettings =
            (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                .PushFramework_Wizard_PullRecipesGrid);
        // A lambda rather than a copy, so the grid sees the list assigned later in OnInitialized.
        gridContext.DynamicItems = () => RecipeRows;

        return gridContext;
    }

    public override async Task OnInitialized()
    {
        RecipeRows = await CreateRows();
    }

    private async Task<List<PullFrameworkRecipeRow>> CreateRows()
    {
        // Frameworks are requested only for the current recipe's domain subtype.
        var args = new GetFormulaPushPullFrameworksForRecipePushArgs
        {
            DomainSubTypeName = _recipe.DomainSubTypeName
        };
        var pushPullFrameworksResult =
            await ApiClient.ExecuteFunction<GetFormulaPushPullFrameworksForRecipePushResult>(ApiFunction
                    .GetFormulaPushPullFrameworksForRecipePush, args,
                domainType: BestmixDomainType.PushPullFramework);

        //Om de lijsten op te halen die in een push-pull framework aanwezig zijn
        var frameworkRecipeIdsByFrameworkId = pushPullFrameworksResult.FrameworkRecipeIdsAndFrameworkIds
            .ToLookup(x => x.FrameworkId, x => x.RecipeId);
        // Expands each framework into one pair per member recipe; a framework with no entries in
        // the lookup yields an empty group and no pairs. After the checks, grouping on recipe id
        // keeps only the first passing framework. For example, recipe 7 passing in frameworks A
        // then B becomes a single row tied to A.
        var allPushPullFrameworkRows = pushPullFrameworksResult.Frameworks.Select(framework =>
            {
                var recipeIds = frameworkRecipeIdsByFrameworkId[framework.Id];
                var recipes = ApiClient.ListObjectCache.Get<ListRecipe>(recipeIds);
                return (framework, recipes);
            })
            .SelectMany(x => x.recipes.Select(y => (framework: x.framework, recipe: y)))
            .Where(x => CanPull(x.framework, x.recipe))
            .Where(x =>
            {
                // A framework with no filters in use contributes nothing here; its recipes can
                // only come back through the manual-selection loop below.
                if (!x.framework.Filter.FilterGroup.FiltersToUse.Any())
                {
                    return false;
                }

                // The predicate is built from the framework filter and the candidate recipe, then
                // applied to the current recipe, so the current recipe must match the framework
                // for the candidate to be offered.
                var filter = (FormulaPushPullFrameworkFilter)x.framework.Filter;
                // The application setting decides whether empty values are matched as empty when
                // the filter is evaluated.
                bool queryEmptyValuesAsEmpty = ApplicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;
                return FormulaPushPullFrameworkFilterToPredicateMapper.ToPredicate(filter, x.recipe, queryEmptyValuesAsEmpty)(_recipe).Value;
            })
            .GroupBy(x => x.recipe.Id)
            .Select(g => g.First())
            .Select(x => new PullFrameworkRecipeRow(x.recipe, x.framework))
            .ToList();

        //Om dubbeles te verwijderen, aangezien een lijst in meerdere push-pull frameworks kan staan
        var sourceRecipeFrameworkIds = pushPullFrameworksResult.FrameworkRecipeIdsAndFrameworkIds
            .Where(x => x.ManualSelectedRecipes.EntityIds.Contains(_recipe.Id))
            .Select(x => (x.RecipeId, x.FrameworkId));
        // Only recipes that some framework entry links to the current recipe by manual selection
        // are kept, keyed by id for the lookups in the loop.
        var recipesById = (await ApiClient.ListObjectCache.GetList<ListRecipe>())
            .Where(x => sourceRecipeFrameworkIds.Select(y => y.RecipeId).Contains(x.Id))
            .ToDictionary(x => x.Id);
        // Keyed by framework id so each manual entry can find its framework; a duplicate id would
        // make ToDictionary throw.
        var pullFrameworksById =
            pushPullFrameworksResult.Frameworks.ToDictionary(x => x.Id);

        // Adds recipes whose entry lists the current recipe among its manually selected recipes,
        // when no row exists yet for them and CanPull allows it. For example, recipe 12 in an
        // unfiltered framework F that manually selected the current recipe is skipped above but
        // added here with F. The Any check also stops a second entry for recipe 12 from adding it
        // twice.
        foreach (var sourceRecipeFrameworkId in sourceRecipeFrameworkIds)
        {
            if (!allPushPullFrameworkRows.Any(x => x.Recipe.Id == sourceRecipeFrameworkId.RecipeId)
                && CanPull(pullFrameworksById[sourceRecipeFrameworkId.FrameworkId],
                    recipesById[sourceRecipeFrameworkId.RecipeId]))
            {
                //Doen we in deze scope omdat we niet weten in welke framework die recipe zit
                var frameworkRow = new PullFrameworkRecipeRow(recipesById[sourceRecipeFrameworkId.RecipeId],
                    pullFrameworksById[sourceRecipeFrameworkId.FrameworkId]);
                allPushPullFrameworkRows.Add(frameworkRow);
            }
        }

        return allPushPullFrameworkRows;
    }

    /// <summary>
    /// Rejects, in order: the current recipe itself, recipes without read permission, and blocked
    /// recipes unless the user may ignore blocking. It also rejects any pair where the user lacks
    /// update data permission on the framework.
    /// </summary>
    private bool CanPull(PushPullFramework framework, ListRecipe listRecipe)
    {
        if (listRecipe.Id == _recipe.Id)
        {
            return false;
        }

        if (!listRecipe.HasReadPermission)
        {
            return false;
        }

        if (listRecipe.BlockedRecipe &&
            !Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, throwExceptionIfNoPermission: false))
        {
            return false;
        }

        if (!Permissions.HasDataPermission(framework, EntityPermission.Update, false, null))
        {
            return false;
        }
        
        return true;
    }

    public override Task<bool> EvaluatePage()
    {
        // Before initialization there are no rows to check, so the page reports valid.
        if (!IsInitialized)
        {
            return Task.FromResult(true);
        }

        // Errors are rebuilt on every evaluation, and every check runs even after one fails, so
        // the user sees all problems at once.
        Errors.Clear();
        _canFinish = true;

        if (RecipeRows is not null)
        {
            // All is true for an empty list, so having no rows at all also produces this error.
            if (RecipeRows.All(x => !x.Use))
            {
                Errors.Add(BestmixToken.ErrMsg_YouNeedToSelectAtLeastOneItem);
                _canFinish = false;
            }
        }

        // With versions enabled, at least one ticked row must share the current recipe's
        // FormulaMasterGuid, which means a version of the target recipe itself must be selected.
        if (ApplicationSettings.UseRecipeVersions)
        {
            var formulaMasterGuids = RecipeRows
                .Where(x => x.Use)
                .Select(x => x.Recipe.FormulaMasterGuid).ToHashSet();
            if (!formulaMasterGuids.Contains(_recipe.FormulaMasterGuid))
            {
                Errors.Add(BestmixToken.ErrMsg_PullNoVersionOfTargetRecipe);
                _canFinish = false;
            }
        }

        // Pulling limits needs the permission to manage lower and upper limits whenever any ticked
        // framework sets composition or analysis limits.
        var formulaPushPullSettings = RecipeRows?
            .Where(x => x.Use)
            .Select(x => x.PushPullFramework.FormulaPushPullSettings);
        if (formulaPushPullSettings is not null && (formulaPushPullSettings.Any(x => x.SetCompositionLimits) ||
                                                    formulaPushPullSettings.Any(x => x.SetAnalysisLimits)))
        {
            bool hasUpperLowerLimitsPermission = Permissions.HasFunctionPermission(
                BestmixFunctionPermission.RecipeFunction_ManageLowerAndUpperLimits, throwExceptionIfNoPermission: false);
            if (!hasUpperLowerLimitsPermission)
            {
                Errors.Add(BestmixToken.ErrMsg_PullLimitsNoPermisionToManageLimits);
                _canFinish = false;
            }
        }

        return Task.FromResult(_canFinish);
    }

    public async Task<bool> OnFinish()
    {
        // Blocks finishing when the last evaluation failed.
        if (!_canFinish)
        {
            return false;
        }
        
        if (RecipeRows is not null && ApplicationSettings.UseRecipeVersions)
        {
            // Ticked rows with the same code, site and customer are versions of one recipe. For
            // example, two ticked rows with code X at the same site and customer form a group of
            // 2, which triggers the question.
            var duplicateGuids = RecipeRows
                .Where(row => row.Use) // Eerst filteren op gekozen rijen
                .GroupBy(row => (
                    row.Recipe.Code,
                    row.Recipe.SiteId,
                    row.Recipe.CustomerId
                )) // Groeperen op code, site en customer
                .Where(group => group.Count() > 1) // Alleen groepen met meerdere versies behouden
                .ToList();

            if (duplicateGuids.Any()) 
            {
                bool? messageBoxResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_MultipleVersionsOfSameRecipeSelected, null, MsgBoxButton.YesNo,
                    MsgBoxImage.Question);
                // Only an explicit No aborts; a null answer is treated as Yes.
                if (!(messageBoxResult ?? true))
                {
                    return false;
                }
            }
        }

        // Keyed by recipe id; CreateRows yields at most one row per recipe, so the keys stay
        // unique.
        var recipeIdsAndPushPullFramework = RecipeRows.Where(x => x.Use).ToDictionary(x => x.Recipe.Id, x => x.PushPullFramework);
        
        var customArg = new FormulaSaveAndExecutePullCommandsArg(recipeIdsAndPushPullFramework);
        // Locks are checked only when the recipe is editable and the user has update access;
        // otherwise finishing proceeds without locking.
        bool hasAllLocksOrDidLockAll = true;
        if (!_recipeOpenedInViewMode && _hasUpdateAccess)
        {
            hasAllLocksOrDidLockAll = await CheckEntityLocks(recipeIdsAndPushPullFramework.Keys);
        }

        if (!hasAllLocksOrDidLockAll)
        {
            return false;
        }



        // The current recipe is saved and the pull commands run in one shared function, and its
        // Success flag alone decides the result.
        var result = await ExecuteSharedFunction<Recipe>(SharedFunction.FormulaSaveAndExecutePullCommands, _recipe, customArg);
        if (!result.Success)
            return false;

        return true;
    }

    private async Task<bool> CheckEntityLocks(IEnumerable<int> recipeIds )
    {
        // Asks the API which sub-recipe ids must be locked for the selected recipe ids, passing an
        // empty Recipe as the domain object, and reads the answer as a JSON list of ints.
        var functionResult = await ExecuteFunction(ApiFunction.GetSubRecipeIdsToLockForRecipes, new Recipe(), new FunctionArgument().WithIntList(recipeIds));
        var list = functionResult.Result.Json.FromJson<List<int>>();
        var typedIds = new List<NorrorelTypedId>();
        foreach (int id in list)
        {
            // Each returned id is wrapped as a typed id of the recipe domain type so the lock
            // strategy can lock it.
            typedIds.Add(new NorrorelTypedId() { Id = id, DomainTypeName = BestmixDomainType.Recipe.Name });
        }

        // Only CancelCurrentAction aborts; any other lock result lets the pull continue.
        if (await _formulaEditLockStrategy.AddLocksToGroupOrShowMdc(EntityLockActionType.AddingMaterial(_recipe), typedIds, this) ==
            LockResult.CancelCurrentAction)
        {
            return false;
        }

        return true;
    }
}
