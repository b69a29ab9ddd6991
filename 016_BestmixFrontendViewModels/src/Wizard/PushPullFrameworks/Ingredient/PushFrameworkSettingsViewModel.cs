/*
 * A wizard page lets the user pick an ingredient push-pull framework and shows that framework's
 * settings. A lookup offers frameworks of the ingredient type that the user may read. Each choice
 * loads the full framework into this page and into the shared state, and flags the push page to
 * reload its rows. Initialization builds the selection form, then a settings form bound to
 * whichever framework is loaded, then loads the default passed to the constructor.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks.Ingredient;

public class PushFrameworkSettingsViewModel : WizardExPageViewModelBase
{
    private NorrorelFormContext<PushFrameworkSettingsViewModel> _pushFrameworkSelectionFormContext;
    private INorrorelFormContext _pushFrameworkContentContext;
    private ListPushPullFramework _selectedListPushPullFramework;
    private PushPullFramework _selectedPushPullFramework;
    public override NorrorelTranslateToken DisplayToken { get; }

    public NorrorelFormContext<PushFrameworkSettingsViewModel> PushFrameworkSelectionFormContext
    {
        get { return _pushFrameworkSelectionFormContext; }
        set
        {
            if (Equals(_pushFrameworkSelectionFormContext, value))
                return;

            _pushFrameworkSelectionFormContext = value;
            OnPropertyChanged(nameof(PushFrameworkSelectionFormContext));
        }
    }

    public INorrorelFormContext PushFrameworkContentContext
    {
        get
        {
            return _pushFrameworkContentContext;
        }
        set
        {
            if (Equals(_pushFrameworkContentContext, value))
                return;

            _pushFrameworkContentContext = value;
            OnPropertyChanged(nameof(PushFrameworkContentContext));
        }
    }
    
    public ListPushPullFramework SelectedListPushPullFramework
    {
        get
        {
            return _selectedListPushPullFramework;
        }
        set
        {
            if (Equals(_selectedListPushPullFramework, value))
                return;
            _selectedListPushPullFramework = value;
            OnPropertyChanged(nameof(SelectedListPushPullFramework));
        }
    }

    public PushPullFramework SelectedPushPullFramework
    {
        get
        {
            return _selectedPushPullFramework;
        }
        set
        {
            if (Equals(_selectedPushPullFramework, value))
                return;
            _selectedPushPullFramework = value;
            OnPropertyChanged(nameof(SelectedPushPullFramework));
        }
    }
    public PushFrameworkSharedState SharedState { get; }

    public PushFrameworkSettingsViewModel(ListPushPullFramework defaultPushPullFramework,
                                          PushFrameworkSharedState sharedState)
    {
        DisplayToken = BestmixToken.UiLabel_Settings;
        Header = BestmixToken.UiLabel_Settings;
        // Must not be null: OnInitialized passes it to SelectedPushPullFrameworkChanged, which
        // reads its Id.
        SelectedListPushPullFramework = defaultPushPullFramework;
        SharedState = sharedState;
    }
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        PushFrameworkSelectionFormContext = await CreatePushFrameworkSelectionFormContext();

        PushFrameworkContentContext = IngredientPushPullFrameworkViewModelHelper.CreateSettingsFormContext(true);

        // A lambda lets the form show each newly loaded framework without being rebuilt.
        PushFrameworkContentContext.DynamicEntity = () => SelectedPushPullFramework;
        // Loads the default framework and fills the shared state before the user touches the
        // lookup.
        await SelectedPushPullFrameworkChanged(SelectedListPushPullFramework);
    }

    public async Task<NorrorelFormContext<PushFrameworkSettingsViewModel>> CreatePushFrameworkSelectionFormContext()
    {
        var ctx = new NorrorelFormContext<PushFrameworkSettingsViewModel>();
        // The whole list is fetched. The filter below restricts what the lookup offers to entries
        // whose sub-type name equals the ingredients type and whose HasReadPermission is true.
        var list = await ApiClient.GetListObjects<ListPushPullFramework>();
        var filter = new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName,
                                                            NorrorelFilterOperator.Equals,
                                                            BestmixPushPullFrameworkType.Ingredients.Name);
        filter.AddFilterField(NorrorelBooleanOperator.And,
                              x => x.HasReadPermission,
                              NorrorelFilterOperator.Equals,
                              true);
        // The lookup is bound to SelectedListPushPullFramework on this view model and calls
        // SelectedPushPullFrameworkChanged on each choice. Null input is disallowed and the clear
        // button is hidden, so the user cannot empty the selection.
        ctx.AddFieldForeignKeyLookup(null,
                                     this,
                                     BestmixToken.Field_PushPullFramework,
                                     ctxVm => ctxVm.SelectedListPushPullFramework,
                                     list,
                                     filter,
                                     null,
                                     SelectedPushPullFrameworkChanged)
            .WithAllowNullInput(false)
            .WithHideClear(true);

        ctx.Entity = this;
        return ctx;
    }

    public async Task SelectedPushPullFrameworkChanged(ListPushPullFramework listEntity)
    {
        SelectedListPushPullFramework = listEntity;
        // The chained assignment stores the fetched framework both here and in the shared state.
        // The push page reads it from the shared state when it loads rows and when it finishes.
        SharedState.SelectedPushPullFramework = SelectedPushPullFramework = await ApiClient.Get<PushPullFramework>(listEntity.Id);
        // The push page reloads its rows on its next activation.
        SharedState.RepopulateIngredientRows = true;
    }
}
