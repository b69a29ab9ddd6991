using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using JetBrains.Annotations;
using ViewModelBase = Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

/// <summary>
/// Represents the view model for selecting a <see cref="Parameter"/> within a nutritional information wizard.
/// Inherits from <see cref="WizardPageViewModelBase"/> and implements functionality to manage the selection
/// of <see cref="Parameter"/> instances based on specified filtering criteria.
/// </summary>
public sealed class SelectParameterViewModel : WizardPageViewModelBase
{
    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Parameter.TranslateToken;

    /// <summary>
    /// The selected parameter is kept here as an id only; 0 means nothing is selected.
    /// </summary>
    private SharedParameterSettings SharedState { get; }

    private NorrorelFormContext<SelectParameterViewModel>? _selectParameterForm;

    /// <summary>
    /// Gets or sets the form context used for selecting a parameter in the nutritional information wizard.
    /// </summary>
    /// <remarks>
    /// This property represents the form context for the parameter selection process.
    /// It is used to manage the form's state and handle binding between the form and the
    /// underlying view model, supporting validation and data updates in the wizard page.
    /// </remarks>
    public NorrorelFormContext<SelectParameterViewModel>? SelectParameterForm
    {
        get => _selectParameterForm;
        set => SetField(ref _selectParameterForm, value);
    }

    private ListParameter? _selectedParameter;

    /// <summary>
    /// Gets or sets the currently selected parameter in the nutritional information wizard.
    /// The selected parameter is used to configure or filter the data presented in the associated visualization or analysis.
    /// </summary>
    public ListParameter? SelectedParameter
    {
        get => _selectedParameter;
        set => SetField(ref _selectedParameter, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectParameterViewModel"/> class.
    /// </summary>
    public SelectParameterViewModel(SharedParameterSettings sharedState)
    {
        SharedState = sharedState;
        Header = BestmixToken.SelectTableParameter;
    }

    /// <inheritdoc />
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await CreateSelectParameterForm();
        // With no stored id the lookup starts empty instead of asking the cache for id 0.
        SelectedParameter = SharedState.SelectedParameterId == 0 ? null : ApiClient.ListObjectCache.Get<ListParameter>(SharedState.SelectedParameterId, true);
    }
    
    /// <summary>Creates the form context used for selecting a parameter in the nutritional information wizard.</summary>
    private async Task CreateSelectParameterForm()
    {
        var ctx = new NorrorelFormContext<SelectParameterViewModel>();
        // All parameters are loaded; the filter given to the lookup narrows the list to table
        // parameters the user can read.
        var parameters = await ApiClient.GetListObjects<ListParameter>(filter: null);
        var dataTypeTableFilter = new NorrorelFilter<ListParameter>(x => x.DataTypeName, NorrorelFilterOperator.EqualTo, NorrorelDataType.Table.Name);
        var readPermissionFilter = new NorrorelFilter<ListParameter>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
        var filter = new NorrorelFilter<ListParameter>(NorrorelBooleanOperator.AND, readPermissionFilter, dataTypeTableFilter);
        ctx.AddFieldForeignKeyLookup(null, this, DisplayToken, x => x.SelectedParameter, parameters, filter, NorrorelApiFunction.Nothing, async x =>
        {
            await Task.CompletedTask;
            SelectedParameter = x;
        });
        ctx.Entity = this;
        
        SelectParameterForm = ctx;
    }

    /// <inheritdoc />
    public override async Task UpdateState()
    {
        await base.UpdateState();
        // Clearing the lookup leaves the id stored earlier in shared state as it was.
        if (SelectedParameter != null)
        {
            SharedState.HasPendingChanges = true;
            SharedState.SelectedParameterId = SelectedParameter.Id;
        }
    }
    
    /// <inheritdoc />
    public override Task<bool> EvaluatePage()
    {
        Errors.Clear();

        // Checks the id in shared state, not SelectedParameter, so validity depends on UpdateState
        // having run before.
        var isValid = SharedState.SelectedParameterId != 0;

        if (!isValid)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelect.WithParamsToLower(DisplayToken));
        }

        return Task.FromResult(isValid);
    }
}
