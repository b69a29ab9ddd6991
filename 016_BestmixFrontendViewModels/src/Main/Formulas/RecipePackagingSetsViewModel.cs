/*
 * Drives a recipe's packaging sets tab. It loads the recipe's sets through a backend function
 * keyed by the recipe id, wraps them in an observable collection with a filtered default view, and
 * selects the first set. Saving sends back only the sets that were changed or deleted. A material
 * price list is fetched only when prices may be shown and the recipe has a readable price list.
 * The recipe template's settings decide which sub tabs are visible and which one opens first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using ApiFunctions = Bestmix.Domain.ApiFunctions;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class RecipePackagingSetsViewModel : PackagingSetsViewModelBase<Recipe>, IHasCustomTabValidation
{
    #region Private fields

    private IControlUserSetting _packagingSetsLayoutUserSettings;

    #endregion Private fields

    #region Ctor

    public RecipePackagingSetsViewModel(FormulaEditController controller, RecipeTemplate recipeTemplate) : base(controller)
    {
        RecipeTemplate = recipeTemplate;

        PackagingSetsLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsRecipe_PackagingSets_PackagingSetsLayout));
    }

    #endregion Ctor

    #region Public properties

    public IControlUserSetting PackagingSetsLayoutUserSettings
    {
        get => _packagingSetsLayoutUserSettings;
        set
        {
            // Skips both the assignment and the change notification when the same setting object
            // is assigned again.
            if (Equals(_packagingSetsLayoutUserSettings, value)) return;
            _packagingSetsLayoutUserSettings = value;
            OnPropertyChanged(nameof(PackagingSetsLayoutUserSettings));
        }
    }

    #endregion Public properties

    #region Special properties

    public RecipeTemplate RecipeTemplate { get; }

    /// <summary>
    /// A null anywhere in the template chain makes the tab hidden, because null compared with true
    /// is false.
    /// </summary>
    public bool IsGeneralTabVisible => RecipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.PackagingSetsGeneral.Name) == true;
    public bool IsPackagingTabVisible => RecipeTemplate?.TemplateSettings?.SubTabSettings?.IsTabVisible(TabKeys.FormulaSubTabKey.Packaging.Name) == true;

    #endregion Special properties

    #region Overrides

    public override bool IsEditable => true;

    #endregion Overrides

    #region Methods

    protected override async Task LoadPackagingSets()
    {
        var functionResponse = await ExecuteFunction(ApiFunctions.ApiFunction.GetPackagingSetsForRecipeId, Entity, new FunctionArgument().WithInt(Entity.Id));

        // A new collection replaces the old one, so the view below must be rebuilt from it each
        // load.
        PackagingSets = new NorrorelObservableCollection<PackagingSet>(functionResponse.Result.Json.FromJson<List<PackagingSet>>());

        // setup data grid
        PackagingSetsView = System.Windows.Data.CollectionViewSource.GetDefaultView(PackagingSets);
        // The filter only affects what the grid shows, so saving still sees every set, including
        // hidden ones.
        PackagingSetsView.Filter = FilterPackagingSet;

        // Runs after the view exists, so the selection is made against the filtered view.
        await SelectFirstPackagingSet();
    }

    protected override async Task SavePackagingSets()
    {
        // Unchanged sets are left out; if nothing changed, an empty list is still sent.
        var argument = new FunctionArgument().WithJsonObject(PackagingSets.Where(x => x.IsDirty || x.IsDeleted));

        await ExecuteFunction(ApiFunctions.ApiFunction.SavePackagingSetsForRecipe, Entity, argument);
    }

    protected override async Task<MaterialPriceList> GetMaterialPriceList()
    {
        // Yields null as soon as any of the three conditions fails.
        return HasFunctionShowPrices && Entity.MaterialPriceListId.HasValue && Entity.MaterialPriceList.HasReadPermission
            ? await SharedBusinessServices.DomainObjectCache.Cache<MaterialPriceList>(Entity.MaterialPriceListId.Value)
            : null;
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The default name is mapped to the tab index: General is 0 and Packaging is 1. Any other
        // name, or null, leaves the index unchanged.
        switch (RecipeTemplate?.TemplateSettings?.SubTabSettings?.GetDefaultSubTabName(TabKeys.FormulaTabKey.PackagingSets.Name))
        {
            case "PackagingSetsGeneral":
                SelectedSubTabIndex = 0;
                break;

            case "Packaging":
                SelectedSubTabIndex = 1;
                break;
        }
    }

    #endregion Methods
}
