/*
 * Preview and finishing page of a batch-processing wizard that shows, for each ingredient and
 * nutrient, the old and newly calculated values and their absolute and percentage differences. The
 * values appear in two grids, one on product and one on dry matter. The shared state supplies the
 * configuration, the domain type name, and the object that computes the preview and saves the
 * changes. The preview is computed on activation only when the shared state flags changed values,
 * and finishing saves through the same object. A user setting, read once in the constructor,
 * decides which tabs are visible.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;

public class IngredientEquationPreviewViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private readonly ISharedEquationPreview _sharedState;

    public IngredientEquationPreviewViewModel(ISharedEquationPreview sharedState)
    {
        _sharedState = sharedState;

        // Show tabs based on current display setting
        var displaySetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name)
                             ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        // When no value is stored, the OnProductAndDm name is passed to both checks as the
        // fallback.
        TabAnalysisOnProductVisible = BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(displaySetting);
        TabAnalysisOnDryMatterVisible = BestmixShowAnalysisValues.ShowAnalysisValueOnDm(displaySetting);

        // The grid contexts are built once, after _sharedState is assigned, because
        // CreateGridContext reads its domain type name.
        CreatePreviewContexts();
    }

    private ICanExecuteEquationPreview CanExecuteEquationPreview => _sharedState.CanExecuteEquationPreview;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Preview;

    private bool _tabAnalysisOnProductVisible;

    public bool TabAnalysisOnProductVisible
    {
        get => _tabAnalysisOnProductVisible;
        set
        {
            if (_tabAnalysisOnProductVisible == value)
            {
                return;
            }

            _tabAnalysisOnProductVisible = value;
            OnPropertyChanged(nameof(TabAnalysisOnProductVisible));
        }
    }

    private bool _tabAnalysisOnDryMatterVisible;

    public bool TabAnalysisOnDryMatterVisible
    {
        get => _tabAnalysisOnDryMatterVisible;
        set
        {
            if (_tabAnalysisOnDryMatterVisible == value)
            {
                return;
            }

            _tabAnalysisOnDryMatterVisible = value;
            OnPropertyChanged(nameof(TabAnalysisOnDryMatterVisible));
        }
    }

    private NorrorelGridContext<EquationPreviewDto> _onProductPreviewGridContext;

    public NorrorelGridContext<EquationPreviewDto> OnProductPreviewGridContext
    {
        get => _onProductPreviewGridContext;
        set
        {
            if (Equals(_onProductPreviewGridContext, value))
            {
                return;
            }

            _onProductPreviewGridContext = value;
            OnPropertyChanged(nameof(OnProductPreviewGridContext));
        }
    }

    /// <summary>
    /// Both item lists start empty, so the grids' DynamicItems return an empty list and not null
    /// before the first preview runs.
    /// </summary>
    private List<EquationPreviewDto> _onProductPreviewItems = [];

    public List<EquationPreviewDto> OnProductPreviewItems
    {
        get => _onProductPreviewItems;
        set
        {
            if (Equals(_onProductPreviewItems, value))
            {
                return;
            }

            _onProductPreviewItems = value;
            OnPropertyChanged(nameof(OnProductPreviewItems));
        }
    }

    private NorrorelGridContext<EquationPreviewDto> _onDryMatterPreviewGridContext;

    public NorrorelGridContext<EquationPreviewDto> OnDryMatterPreviewGridContext
    {
        get => _onDryMatterPreviewGridContext;
        set
        {
            if (Equals(_onDryMatterPreviewGridContext, value))
            {
                return;
            }

            _onDryMatterPreviewGridContext = value;
            OnPropertyChanged(nameof(OnDryMatterPreviewGridContext));
        }
    }

    private List<EquationPreviewDto> _onDryMatterPreviewItems = [];

    public List<EquationPreviewDto> OnDryMatterPreviewItems
    {
        get => _onDryMatterPreviewItems;
        set
        {
            if (Equals(_onDryMatterPreviewItems, value))
            {
                return;
            }

            _onDryMatterPreviewItems = value;
            OnPropertyChanged(nameof(OnDryMatterPreviewItems));
        }
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // The flag is cleared before the await, so activating again while the preview is still
        // computing does not start a second computation.
        if (_sharedState.ValuesChanged)
        {
            _sharedState.ValuesChanged = false;
            // Disposing the StopWatchTimer at the end of the using block limits the timing to the
            // preview call, which is tracked under the Performance category.
            using (new StopWatchTimer("Performance Improvement (Parallelization) on Preview Tab (Batch Processing Ingredients).", NorrorelTrackCategory.Performance))
            {
                (OnProductPreviewItems, OnDryMatterPreviewItems) = await CanExecuteEquationPreview.EquationPreview(this, _sharedState.Configuration);
            }
        }
    }

    /// <summary>
    /// The DynamicItems lambdas read the item properties each time they are called, so the lists
    /// assigned in OnActivated reach the grids without the contexts being rebuilt.
    /// </summary>
    private void CreatePreviewContexts()
    {
        var onProductPreviewGridContext = CreateGridContext();
        onProductPreviewGridContext.DynamicItems = () => OnProductPreviewItems;
        OnProductPreviewGridContext = onProductPreviewGridContext;

        var onDryMatterPreviewGridContext = CreateGridContext();
        onDryMatterPreviewGridContext.DynamicItems = () => OnDryMatterPreviewItems;
        OnDryMatterPreviewGridContext = onDryMatterPreviewGridContext;
    }

    /// <summary>
    /// Finishing is the same as saving, and the result of Save is returned unchanged.
    /// </summary>
    public Task<bool> OnFinish() => Save();

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.Navigation_Preview;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

    public bool FinishFast => false;

    public async Task<bool> Save() => await CanExecuteEquationPreview.SaveChanges(this, _sharedState.Configuration);

    public bool CanSave => true;

    private NorrorelGridContext<EquationPreviewDto> CreateGridContext()
    {
        var context = new NorrorelGridContext<EquationPreviewDto>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.Description);
        // The extended description column is added hidden.
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescription).WithIsVisible(false);

        // At most one of the next three columns is added, since the name can match only one domain
        // type. For Ingredient the customer comes from the ingredient itself, and for the overlay
        // types it comes from the overlay fields of the row.
        if (_sharedState.ForDomainTypeName == BestmixDomainType.Ingredient.Name)
        {
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
        }

        if (_sharedState.ForDomainTypeName == BestmixDomainType.IngredientCustomerOverlay.Name)
        {
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.OverlayCustomer);
        }

        if (_sharedState.ForDomainTypeName == BestmixDomainType.IngredientSiteOverlay.Name)
        {
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.OverlaySite);
        }

        context.AddFieldLabel(BestmixToken.Field_Nutrient, x => x.NutrientDescription);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
        // All four numeric columns take their decimal count from each row's NumberOfDecimals, so
        // precision can differ from one nutrient row to the next.
        context.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, x => x.OldValue, false, x => x.NumberOfDecimals);
        context.AddFieldNumeric(BestmixToken.Field_Calculated, x => x.NewValue, false, x => x.NumberOfDecimals);
        context.AddFieldNumeric(BestmixToken.Field_DifferenceAbs, x => x.Difference, false, x => x.NumberOfDecimals);
        context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DiffPercent, false, x => x.NumberOfDecimals);

        return context;
    }
}
