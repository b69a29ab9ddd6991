/*
 * Supplies the composition tab of a product master edit view, working as a part of a parent
 * ProductMasterEditViewModel. On initialization it builds a form context holding a recipe lookup.
 * It then creates an analysis control and a layout setting, each keyed from the parent's user
 * template keys. After an entity refresh it rebuilds only the form context, which refetches the
 * active recipes and replaces the customer recipe filter.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.UserSettings;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

public class ProductMasterCompositionViewModel : Norrorel.Framework.Frontend.ViewModels.Base.EditViewModelPartBase<ProductMaster>, IProductMasterCompositionViewModel
{
    /// <summary>
    /// Null when the parent is another type; OnInitialized and the recipe-change callback
    /// dereference it with the null-forgiving operator, so they require this parent type.
    /// </summary>
    protected ProductMasterEditViewModel? EditViewModel => ParentViewModel as ProductMasterEditViewModel;
    protected ProductMasterTemplate? ProductMasterTemplate => EditViewModel?.ProductMasterTemplate;

    private NorrorelFormContext<ProductMaster> _compositionFormContext;
    public NorrorelFormContext<ProductMaster> CompositionFormContext
    {
        get => _compositionFormContext;
        set
        {
            // Assigning the same instance again returns early and raises no PropertyChanged; the
            // other setters follow the same pattern.
            if (Equals(_compositionFormContext, value)) return;
            _compositionFormContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelFilter<Recipe> _customerRecipeFilter;
    public NorrorelFilter<Recipe> CustomerRecipeFilter
    {
        get => _customerRecipeFilter;
        set
        {
            if (Equals(_customerRecipeFilter, value)) return;
            _customerRecipeFilter = value;
            OnPropertyChanged();
        }
    }

    private AnalysisControlViewModel<ProductMaster> _analysisControlViewModel;
    public AnalysisControlViewModel<ProductMaster> AnalysisControlViewModel
    {
        get => _analysisControlViewModel;
        set
        {
            if (Equals(_analysisControlViewModel, value)) return;
            _analysisControlViewModel = value;
            OnPropertyChanged();
        }
    }

    private IUserSetting _layoutUserSettings;
    public IUserSetting LayoutUserSettings
    {
        get => _layoutUserSettings;
        private set
        {
            if (Equals(_layoutUserSettings, value)) return;
            _layoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Composition;

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The form context is built before the analysis control, and both read Entity and
        // EditViewModel as set by the base initialization.
        await CreateAndSetCompositionFormContext();
        
        // Each of the four analysis settings, and the layout setting below, gets its own key from
        // the parent for its UserSettingKey.
        var gridKey = EditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Composition_AnalysisGrid);
        var nstKey = EditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Composition_NstSelection);
        var viewKey = EditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Composition_NutrientView);
        var showValuesKey = EditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Composition_ShowAnalysisValues);
        
        AnalysisControlViewModel = new AnalysisControlViewModel<ProductMaster>(Entity, ProductMasterTemplate, gridKey, nstKey, viewKey, showValuesKey);
        LayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(EditViewModel!.GetOrCreateUserTemplateKey(UserSettingKey.ProductMaster_Composition_Layout));
    }

    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        
            // A refresh arriving before initialization skips the rebuild, because OnInitialized
            // builds the context itself.
            if (IsInitialized)
            {
                await CreateAndSetCompositionFormContext();
            }
    }

    private async Task CreateAndSetCompositionFormContext()
    {
        var compositionCtx = new NorrorelFormContext<ProductMaster>(this);

        // The active-version condition is passed to the API as the string "True", while the lookup
        // filter below uses a boolean.
        var apiFilter = new ApiFilter { { nameof(Recipe.ActiveVersion), "True" } };
        var allActiveRecipes = await ApiClient.GetListObjects<ListRecipe>(apiFilter, false);
        // The filter is replaced on every rebuild; the lookup reads it through a lambda, so it
        // sees the value current when it is called.
        CustomerRecipeFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<Recipe>(Entity, true);
        CustomerRecipeFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.ActiveVersion, NorrorelFilterOperator.Equal, filterValue: true, NorrorelFilterFieldParenthesisMode.None);

        // The candidate list is fetched once per rebuild and returned by the lambda without
        // refetching; choosing a recipe hands off to the parent's OnRecipeChanged.
        compositionCtx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_InheritFromRecipe, x => x.Recipe, () => allActiveRecipes, () => CustomerRecipeFilter, null,
                async recipe => await EditViewModel!.OnRecipeChanged(), false, false, "DisplayValueWithoutVersion", false, false, null, false,
                new[] { "Field_Version", "Field_VersionInformation", "UiLabel_Active" })
            .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.X600);
        // The lambda reads Entity at call time, so the context follows an entity replaced by a
        // later refresh.
        compositionCtx.DynamicEntity = () => Entity;
        // Assigned only after setup, so the PropertyChanged raised by the setter announces a
        // complete context.
        CompositionFormContext = compositionCtx;
    }
}
