/*
 * Shows a product master's extra ingredients as an action form, an optional plus button and an
 * ingredients grid, all built by ExtraIngredientsViewModelHelper from the current Entity and this
 * view model. OnInitialized runs the helper's Initialize before asking it for each part, so the
 * helper is set up before any part is created. Each bindable property raises a change notice only
 * when its value really changes. After an entity refresh the whole setup runs again, and the
 * parent's working data set is replaced.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

public class ProductMasterExtraIngredientsViewModel : EditViewModelPartBase<ProductMaster>, IProductMasterExtraIngredientsViewModel
{
    private NorrorelFormContext<ProductMaster> actionFormContext;
    private NorrorelMenuItemCollection buttons;
    private INorrorelGridContext ingredientsGridContext;
    private string selectedIngredientActionName;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ExtraIngredients;

    /// <summary>
    /// This is null when the parent view model is of another type.
    /// </summary>
    public ProductMasterEditViewModel EditViewModel => ParentViewModel as ProductMasterEditViewModel;
    
    public NorrorelFormContext<ProductMaster> ActionFormContext
    {
        get => actionFormContext;
        set
        {
            if (Equals(actionFormContext, value))
            {
                return;
            }

            actionFormContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Declared with new, so this hides the base Buttons; code that reaches this object through the
    /// base type sees the base member, not this collection.
    /// </summary>
    public new NorrorelMenuItemCollection Buttons
    {
        get => buttons;
        set
        {
            if (Equals(buttons, value))
            {
                return;
            }

            buttons = value;
            OnPropertyChanged();
        }
    }

    public INorrorelGridContext IngredientsGridContext
    {
        get => ingredientsGridContext;
        set
        {
            if (Equals(ingredientsGridContext, value))
            {
                return;
            }

            ingredientsGridContext = value;
            OnPropertyChanged();
        }
    }

    public string SelectedIngredientActionName
    {
        get => selectedIngredientActionName;
        set
        {
            if (string.Equals(selectedIngredientActionName, value, StringComparison.Ordinal))
            {
                return;
            }

            selectedIngredientActionName = value;
            // ShowInformationDialog is computed from this value and has no setter of its own, so
            // its change notice is raised here for bindings to update.
            OnPropertyChanged(nameof(ShowInformationDialog));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The names are compared with ordinal equality, so this is true only when the selected name
    /// exactly matches that one action's name; null or any other action gives false.
    /// </summary>
    public bool ShowInformationDialog => SelectedIngredientActionName == BestmixExtraIngredientAction.AddAsPartMaterialsAreProportionallyAdjusted.Name;

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        var extraIngredientsViewModelHelper = new ExtraIngredientsViewModelHelper(Entity, this);

        await extraIngredientsViewModelHelper.Initialize();
        ActionFormContext = extraIngredientsViewModelHelper.CreateActionFormContext();

        // The helper may return no plus button, and then the bar gets an empty collection rather
        // than a null one.
        Buttons = 
            extraIngredientsViewModelHelper.CreatePlusButton() is { } plusButton ?
                new NorrorelMenuItemCollection { plusButton } :
                new NorrorelMenuItemCollection();
        
        IngredientsGridContext = await extraIngredientsViewModelHelper.CreateIngredientsGridContext();
    }

    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        // This rebuilds every part from the refreshed Entity, including a second call to
        // base.OnInitialized; the parent's Wds is replaced only after the rebuild has finished.
        await OnInitialized();
        EditViewModel.Wds = new WorkingDataSet(ClientContext);
    }
}
