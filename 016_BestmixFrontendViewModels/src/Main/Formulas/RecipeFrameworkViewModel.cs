/*
 * Shows the recipe's framework recipes, the ids kept in Entity.PushPullFrameworkRecipes, in a grid
 * and lets the user edit that list. After base initialization, a plus flyout button and a grid
 * context are built. Recipes picked in the flyout are added to the collection, and selected rows
 * are removed through a context-menu command or the Delete key. The grid reads the collection
 * again through a lambda, so it reflects the changes made by adding and removing.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class RecipeFrameworkViewModel : FormulaEditViewModelPartBase<Domain.DomainObjects.Formulas.Recipe>
{
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Framework;

    private INorrorelGridContext? _frameworkContext;

    /// <summary>
    /// The setter is private and raises PropertyChanged only when the reference changes, so only
    /// BuildSelectionContext replaces the grid.
    /// </summary>
    public INorrorelGridContext? FrameworkContext
    {
        get => _frameworkContext;
        private set
        {
            if (Equals(_frameworkContext, value))
            {
                return;
            }

            _frameworkContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection? _frameworkButtons;

    public NorrorelMenuItemCollection? FrameworkButtons
    {
        get => _frameworkButtons;
        set
        {
            if (Equals(_frameworkButtons, value))
            {
                return;
            }

            _frameworkButtons = value;
            OnPropertyChanged();
        }
    }

    public override async Task OnInitialized()
    {
        // Base initialization is awaited before the button and grid are built, because both use
        // Entity and the permissions. The wait cursor stays active until both steps finish.
        using (WaitCursor.CreateWaitCursor())
        {
            await base.OnInitialized();
            BuildSelectionContext();
        }
    }

    private void BuildSelectionContext()
    {
        FrameworkButtons =
        [
            CreatePlusButton()
        ];
        FrameworkContext = CreateGridContext();
    }

    private INorrorelGridContext CreateGridContext()
    {
        var ctx = new NorrorelGridContext<ListRecipe>();

        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_Code,
            x => x.Code
        );
        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_Description,
            x => x.Description
        );
        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_ExtendedDescription,
            x => x.ExtendedDescription
        )
            .WithIsVisible(false);
        ctx.AddFieldLabel(
            BestmixToken.Field_Site,
            x => x.SiteDescription
        );
        ctx.AddFieldLabel(
            BestmixToken.Field_Customer,
            x => x.CustomerDescription
        );
        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_Version,
            x => x.Version
        );
        ctx.AddFieldLabel(
            NorrorelTranslateToken.Field_Type,
            x => x.DomainSubType.DisplayValue
        );
        ctx.AddFieldLabel(
            BestmixToken.Field_AnimalType,
            x => x.AnimalType.DescriptionOrNoDescription
        );
        ctx.AddFieldLabel(
            BestmixToken.Field_Template,
            x => x.RecipeTemplate.DescriptionOrNoDescription
        );

        // A delegate rather than a snapshot, so each time the grid pulls its items it sees the
        // current ids, after additions and removals too.
        ctx.DynamicItems = () => Entity.PushPullFrameworkRecipes.ListObjects.Cast<ListRecipe>();

        var caption = BestmixToken.Button_RemoveEntities
            .WithParams(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        // The lambda reads ctx.SelectedItems when it runs, not when it is created, so it removes
        // whatever rows are selected at that moment; Delete with no modifier keys triggers the
        // same command.
        var command = CommandBuilder.Create(_ => RemoveRecipes(ctx.SelectedItems),
            null,
            Key.Delete,
            ModifierKeys.None,
            true);

        ctx.ContextMenuItems =
        [
            new NorrorelMenuButton(
                caption,
                NorrorelImage.Delete,
                command,
                () => HasAccessRead
            )
        ];

        // Rows the user's security would block stay listed, so the framework list shows every
        // stored id.
        ctx.HideEntitiesBlockedBySecurity = false;
        // Recipe update permission decides which default empty-state variant the grid shows when
        // the list is empty.
        bool hasPermissionEditOrAdd = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Recipe,
            EntityPermission.Update);
        ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasPermissionEditOrAdd));

        var userSettingKey = GetOrCreateUserTemplateKey(UserSettingKey.Recipe_Framework_RecipesGrid);
        ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);

        return ctx;
    }

    private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
    {
        // Ties grid settings to the recipe's template: a key named K with template typed id 7
        // becomes "K_7". A null Entity interpolates as an empty string, leaving "K_".
        return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Recipe,
            $"{userSettingKey.Name}_{Entity?.GetTemplateTypedId()}");
    }

    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var dt = BestmixDomainType.Recipe;

        var caption = BestmixToken.UILabel_Add
            .WithParams(dt?.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        var b = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(dt);
        // Candidates are limited to recipes the user may update that share the edited recipe's
        // DomainSubTypeName, and the flyout filter further restricts them to active versions.
        var filter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Update);
        filter.AddFilterField(x => x.DomainSubTypeName, NorrorelFilterOperator.EqualTo, Entity.DomainSubTypeName);
        b.Filter = filter;
        b.FlyoutFilter = new NorrorelFilter<ListRecipe>(x => x.ActiveVersion, NorrorelFilterOperator.EqualTo, true);
        // The selected entities' ids are packed into a FunctionArgument and passed through
        // AddRecipes, so flyout selections take the same path as any other caller of AddRecipes.
        b.EntitiesSelected += (_, args) =>
        {
            var args2 = new FunctionArgument();
            args2.WithIntList(args.Entities.Select(x => x.Id));
            AddRecipes(args2);
        };

        return NorrorelPlusButtonBuilder.Create(caption, b);
    }

    private void RemoveRecipes(IList entitiesToRemove)
    {
        EntityIdBlobCollectionHelper.RemoveFromCollection(this, BestmixDomainType.Recipe, Entity.PushPullFrameworkRecipes, entitiesToRemove);
    }

    private void AddRecipes(FunctionArgument args)
    {
        var ids = args.IntListNonNullable;
        // The non-nullable id list goes to AddDistinct on the same collection that the grid's
        // DynamicItems reads.
        EntityIdBlobCollectionHelper.AddDistinct(Entity.PushPullFrameworkRecipes, ids);
    }
}
