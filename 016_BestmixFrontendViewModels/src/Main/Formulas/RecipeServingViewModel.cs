/*
 * Adapts the generic servings view to recipes. After base initialization it builds the toolbar
 * buttons and the servings grid. The plus button offers servings filtered by the ids that the
 * non-assigned-servings API function returns for the recipe's current servings, minus volume-unit
 * servings when the recipe is not liquid. Chosen servings are added through a shared function, and
 * the rows refresh on success. The create button and a row double-click each open a serving dialog
 * with this view model as parent.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Translations;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaServingsViewModel<>))]
public class RecipeServingViewModel: FormulaServingsViewModel<Recipe>
{
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // CreateServingsButtons is async void and is not awaited, so CreateServingsGridContext
        // runs once the button method hits its first await that has not completed. The actions
        // button is built after that await and reads ServingsGridContext at that moment.
        CreateServingsButtons();
        CreateServingsGridContext();
    }

    private async Task<NorrorelMenuFlyoutButton> CreatePlusButton()
    {
        NorrorelTranslateToken addToken = BestmixToken.UiLabel_AddServing;

        ISelectModelsFromSearchableFlyoutViewModel selectViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListServing>();
        selectViewModel.Filter = await GetServingsFilter();

        // The ids of the picked entities go to AddServings, and the grid rows refresh only when
        // the call succeeds.
        selectViewModel.EntitiesSelected += async (sender, args) =>
        {
            if((await ExecuteSharedFunction<Recipe>(SharedFunction.AddServings, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)))).Success) RefreshServingsRows();
        };

        return NorrorelPlusButtonBuilder.Create(addToken, selectViewModel);
    }

    private async Task<NorrorelFilter<ListServing>> GetServingsFilter()
    {
        List<int> nonRelatedServingIds = await GetNonRelatedServings();

        // An empty id list gives a filter with no field on Id. With, say, three ids, the filter is
        // built on Id with those three values.
        NorrorelFilter<ListServing> filter = nonRelatedServingIds.Count != 0
            ? new NorrorelFilter<ListServing>(x => x.Id, nonRelatedServingIds, false)
            : new();

        // When LiquidRecipe is false, servings whose portion unit type is the volume unit are not
        // offered.
        if (Entity.LiquidRecipe == false)
        {
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.PortionUnitTypeName, NorrorelFilterOperator.NotEqual,
                BestmixUnitType.VolumeUnit.Name);
        }

        return filter;
    }

    private async Task<List<int>> GetNonRelatedServings()
    {
        // The recipe's current serving ids are sent as the function's int list argument.
        FunctionResponse response =
            await ExecuteFunction(Bestmix.Domain.ApiFunctions.ApiFunction.GetNonAssignedServings, new Serving(),
                new FunctionArgument().WithIntList(Entity.Servings.ServingsValues.EntityIds));

        // The function's JSON result is read as a plain list of serving ids.
        return response.Result.Json.FromJson<List<int>>();
    }

    private async void CreateServingsButtons()
    {
        NorrorelMenuItemCollection buttons = new();

        // Without read access no buttons are added, but ServingsButtons is still set to the empty
        // collection.
        if (HasAccessRead)
        {
            NorrorelMenuButton createServingButton = new(BestmixToken.Button_CreateServing, NorrorelImage.CreateNew, CommandBuilder.CreateAsync((_) => CreateNewServing()), () => CreateServingButtonEnabled);

            buttons.Add(createServingButton);

            NorrorelMenuFlyoutButton plusButton = await CreatePlusButton();
            buttons.Add(plusButton);


            // The actions button has no command of its own. Its items are the grid's context menu
            // items, or null if no grid context is set.
            NorrorelMenuButton actionsButton = new(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true)
            {
                Items = ServingsGridContext?.ContextMenuItems
            };

            buttons.Add(actionsButton);
        }

        ServingsButtons = buttons;
    }

    private async Task CreateNewServing()
    {
        // CreateNew runs on the new view model before its window is shown.
        ServingCreateNewViewModel vm = new(this);

        await vm.CreateNew();
        await DialogProvider.ShowWindow(vm, true, this);
    }

    protected override async Task RowDoubleClicked(ListServing serving)
    {
        // A null row is ignored. Otherwise the full Serving is loaded by id and
        // OnAfterEntityOpened runs before the edit window is shown.
        if (serving != null)
        {
            Serving s = await ApiClient.Open<Serving>(serving.Id);
            ServingEditViewModel vm = new(this){Entity = s};
            await vm.OnAfterEntityOpened();
            await DialogProvider.ShowWindow(vm, true, this);
        }
    }
}
