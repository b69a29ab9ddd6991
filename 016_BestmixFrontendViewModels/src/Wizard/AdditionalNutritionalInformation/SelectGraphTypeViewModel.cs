/*
 * Keeps the chart type chosen on a wizard page for a nutritional-information graph and copies it
 * into shared wizard state. The constructor stores the shared state and preselects the given
 * default. When the page's state is updated, the selection is written to SharedState.ChartType
 * only if one is set. Evaluating the page fails with a translated error while no chart type is
 * selected. Subclasses can override CreateCustomOptionsFormContext to supply an extra options
 * form; here it returns null.
 */
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

public class SelectGraphTypeViewModel : WizardPageViewModelBase
{
    public override NorrorelTranslateToken DisplayToken => TranslateTokens.BestmixToken.UILabel_Graph;

    protected ISharedNutritionalInfo SharedState { get; }

    private BestmixChartType _selectedChartType;
    public BestmixChartType SelectedChartType
    {
        get => _selectedChartType;
        set
        {
            // The static Equals copes with null on either side, so clearing or setting the value
            // from null raises PropertyChanged only on a real change.
            if(Equals(_selectedChartType, value)) return;
            _selectedChartType = value;
            OnPropertyChanged();
        }
    }

    public List<BestmixChartType> PossibleChartTypes { get; }

    private INorrorelFormContext _customOptionsFormContext;
    public INorrorelFormContext CustomOptionsFormContext
    {
        get => _customOptionsFormContext;
        set
        {
            if(Equals(_customOptionsFormContext, value)) return;
            _customOptionsFormContext = value;
            OnPropertyChanged();
        }
    }

    public SelectGraphTypeViewModel(ISharedNutritionalInfo sharedState, BestmixChartType defaultChartType, List<BestmixChartType> possibleChartTypes)
    {
        SharedState = sharedState;
        Header = TranslateTokens.BestmixToken.UILabel_SelectGraphProperties;

        SelectedChartType = defaultChartType;
        PossibleChartTypes = possibleChartTypes;
    }

    protected virtual INorrorelFormContext CreateCustomOptionsFormContext()
    {
        return null;
    }

    public void SwitchChartType(BestmixChartType chartType)
    {
        SelectedChartType = chartType;
    }

    public override async Task UpdateState()
    {
        await base.UpdateState();
        // With no selection the value stored earlier in shared state is left as it was, not
        // overwritten with null.
        if(SelectedChartType != null)
        {
            SharedState.ChartType = SelectedChartType;
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        // When the base check fails, Errors is not cleared and no chart-type error is added.
        if(!await base.EvaluatePage()) { return false; }

        // Clearing first means the missing-selection message from an earlier evaluation does not
        // linger once a type has been chosen.
        Errors.Clear();

        var noGraphTypeSelected = SelectedChartType == null;
        if(noGraphTypeSelected)
        {
            Errors.Add(TranslateTokens.BestmixToken.UILabel_YouNeedToSelect.WithParamsToLower(TranslateTokens.BestmixToken.UILabel_TypeGraph));
        }

        return !noGraphTypeSelected;
    }
}
