/*
 * Runs a dialog that compares snapshots of the main production order across tabs for composition,
 * consolidated composition, analysis and parameters. The constructor builds one controller that
 * all four tab view models share, but adds the consolidated tab to the visible items only when the
 * controller allows it. On initialization the dialog builds three option forms and pushes a
 * default value option and highlighting into every tab. Later option changes fan out to the tabs
 * in a fixed order. While the dialog is active, the two composition tabs mirror each other's value
 * type through events. Clearing snapshots goes through a shared function and then notifies each
 * tab.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison;

/// <summary>
/// Dialog host that owns the snapshot comparison tabs and relays the top-level option controls to
/// them.
/// </summary>
public sealed class ProductionOrderSnapshotComparisonViewModel : DialogViewModelBase, ICanConfirm
{
    /// <summary>
    /// Taken from the state helper at construction; its snapshot display value is appended to the
    /// dialog title.
    /// </summary>
    private readonly ProductionOrder _mainProductionOrder;
    private readonly ProductionOrderStateHelper _stateHelper;
    /// <summary>
    /// The concrete tab types are kept in fields because the value-type-changed events are
    /// subscribed on them rather than on the interface properties.
    /// </summary>
    private readonly ProductionOrderSnapshotComparisonCompositionControlViewModel _compositionControlViewModel;
    private readonly ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel _consolidatedCompositionControlViewModel;
    private readonly ProductionOrderSnapshotComparisonAnalysisControlViewModel _analysisCompositionControlViewModel;
    private readonly ProductionOrderSnapshotComparisonParametersControlViewModel _parametersControlViewModel;

    /// <summary>
    /// Backing fields for the two options shown above the tabs; the tabs receive changes through
    /// the Changed methods, not by binding to these.
    /// </summary>
    private string _valueOptionName;
    private bool _highLight;
    private NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel> _optionValuesFormContext;
    private NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel> _optionResetButtonFormContext;
    private NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel> _optionHighlightFormContext;

    /// <summary>
    /// The consolidated tab is always constructed, even when it is not added to Items, so every
    /// field and property here is non-null after construction.
    /// </summary>
    public ProductionOrderSnapshotComparisonViewModel(ProductionOrderStateHelper stateHelper)
    {
        _stateHelper = stateHelper;
        _mainProductionOrder = stateHelper.MainProductionOrder;

        UseModernStyle = false;
        DialogTitle = NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_CompareSnapshots.TokenTranslatedValue} {_mainProductionOrder.SnapshotDisplayValue}");
        // Remembers this dialog's window settings under its own key, with 800 and 600 as the
        // initial size values.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.ProductionOrder_Snapshot_Comparison_Dialog, 800, 600);

        var controller = new ProductionOrderSnapshotComparisonController(this, stateHelper);
        // Each tab gets its own user template key, so its grid layout is stored separately from
        // the other tabs.
        _compositionControlViewModel = new ProductionOrderSnapshotComparisonCompositionControlViewModel(controller, _stateHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Snapshot_ComparisonComposition_Grid));
        _consolidatedCompositionControlViewModel = new ProductionOrderSnapshotComparisonConsolidatedCompositionControlViewModel(controller, _stateHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Snapshot_ComparisonConsolidatedComposition_Grid));
        _analysisCompositionControlViewModel = new ProductionOrderSnapshotComparisonAnalysisControlViewModel(controller, _stateHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Snapshot_ComparisonAnalysis_Grid));
        _parametersControlViewModel = new ProductionOrderSnapshotComparisonParametersControlViewModel(controller, _stateHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Snapshot_ComparisonParameters_Grid));

        Items.Add(_compositionControlViewModel);
        // Adding the tab to Items is what makes it visible; the property set below still points at
        // the tab when it is hidden.
        if (controller.ShowConsolidatedCompositionTab())
        {
            Items.Add(_consolidatedCompositionControlViewModel);
        }

        Items.Add(_analysisCompositionControlViewModel);
        Items.Add(_parametersControlViewModel);

        CompositionControl = _compositionControlViewModel;
        ConsolidatedCompositionControl = _consolidatedCompositionControlViewModel;
        AnalysisControl = _analysisCompositionControlViewModel;
        ParametersControl = _parametersControlViewModel;
    }

    public override NorrorelImage Image => BestmixImage.CompareSnapshot;

    public IProductionOrderSnapshotComparisonCompositionTabViewModelBase CompositionControl { get; }
    public IProductionOrderSnapshotComparisonCompositionTabViewModelBase ConsolidatedCompositionControl { get; }
    public IProductionOrderSnapshotComparisonTabViewModel AnalysisControl { get; }
    public IProductionOrderSnapshotComparisonTabViewModel ParametersControl { get; }

    public override async Task OnInitialized()
    {
        // Form contexts are created only after base initialization, then the defaults are pushed:
        // the first value option, then highlighting switched on.
        await base.OnInitialized();

        CreateAndSetOptionFormContexts();

        await ValueOptionChanged(BestmixSequenceComparisonValue.Value.Name);
        await HighlightCheckboxChanged(true);
    }

    public override Task OnActivated()
    {
        base.OnActivated();
        // Handlers are attached on every activation and detached on every deactivation, so
        // repeated activations do not stack subscriptions.
        AddEventHandlers();

        return Task.CompletedTask;
    }

    public override Task OnDeactivated(bool close)
    {
        base.OnDeactivated(close);

        RemoveEventHandlers();

        return Task.CompletedTask;
    }

    public string ValueOptionName
    {
        get => _valueOptionName;
        set
        {
            // Ordinal comparison, so a value that differs only in case still counts as a change
            // and raises PropertyChanged.
            if (string.Equals(_valueOptionName, value, StringComparison.Ordinal)) return;
            _valueOptionName = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValueOptionName)));
        }
    }

    public bool HighLight
    {
        get => _highLight;
        set
        {
            if (_highLight == value) return;
            _highLight = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HighLight)));
        }
    }

    /// <summary>
    /// The three form context properties have private setters; they are assigned once in
    /// CreateAndSetOptionFormContexts and then exposed for binding.
    /// </summary>
    public NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel> OptionValuesFormContext
    {
        get => _optionValuesFormContext;
        private set
        {
            if (Equals(_optionValuesFormContext, value)) return;
            _optionValuesFormContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(OptionValuesFormContext)));
        }
    }

    public NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel> OptionResetButtonFormContext
    {
        get => _optionResetButtonFormContext;
        private set
        {
            if (Equals(_optionResetButtonFormContext, value)) return;
            _optionResetButtonFormContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(OptionResetButtonFormContext)));
        }
    }

    public NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel> OptionHighlightFormContext
    {
        get => _optionHighlightFormContext;
        private set
        {
            if (Equals(_optionHighlightFormContext, value)) return;
            _optionHighlightFormContext = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(OptionHighlightFormContext)));
        }
    }

    /// <summary>
    /// Builds three separate forms with this view model as the entity, so their fields bind
    /// directly to ValueOptionName and HighLight.
    /// </summary>
    private void CreateAndSetOptionFormContexts()
    {
        var optionValuesFormContext = new NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel>(null)
        {
            Entity = this,
            ShowLabels = false
        };

        // The lookup is bound to ValueOptionName, offers every comparison value, and calls
        // ValueOptionChanged when the selection changes.
        optionValuesFormContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty, x => x.ValueOptionName,
            BestmixSequenceComparisonValue.GetAll(), ValueOptionChanged, DisplayWidth.W150);

        OptionValuesFormContext = optionValuesFormContext;

        var optionResetButtonFormContext = new NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel>(null)
        {
            Entity = this,
            ShowLabels = false
        };

        // The button's result is discarded; any guarding happens inside ClearSnapshots.
        optionResetButtonFormContext.AddFieldRoundedButton(NorrorelTranslateToken.Empty, BestmixToken.Button_ClearSnapshots,
            displayWidth: DisplayWidth.W150, executor: _ => ClearSnapshots());

        OptionResetButtonFormContext = optionResetButtonFormContext;

        // Unlike the two forms above, this one leaves labels visible so the checkbox shows its
        // caption.
        var optionHighlightFormContext = new NorrorelFormContext<ProductionOrderSnapshotComparisonViewModel>(null)
        {
            Entity = this
        };

        optionHighlightFormContext.AddFieldCheckBox(BestmixToken.Field_HighlightChangedValues, x => x.HighLight, HighlightCheckboxChanged);

        OptionHighlightFormContext = optionHighlightFormContext;
    }

    /// <summary>
    /// Stores the new option, then awaits each tab in turn, so a later tab is updated only after
    /// the earlier one has finished.
    /// </summary>
    private async Task ValueOptionChanged(string valueOptionName)
    {
        ValueOptionName = valueOptionName;

        await CompositionControl.OnValueOptionChanged(valueOptionName);
        // This runs even when the consolidated tab is hidden, keeping its state consistent with
        // the other tabs.
        await ConsolidatedCompositionControl?.OnValueOptionChanged(valueOptionName);
        await ParametersControl.OnValueOptionChanged(valueOptionName);
        await AnalysisControl.OnValueOptionChanged(valueOptionName);
    }

    /// <summary>
    /// Same fan-out as ValueOptionChanged, in the same tab order, for the highlight flag.
    /// </summary>
    private async Task HighlightCheckboxChanged(bool highLight)
    {
        HighLight = highLight;

        await CompositionControl.OnHighlightCheckboxChanged(highLight);
        await ConsolidatedCompositionControl?.OnHighlightCheckboxChanged(highLight);
        await ParametersControl.OnHighlightCheckboxChanged(highLight);
        await AnalysisControl.OnHighlightCheckboxChanged(highLight);
    }

    /// <summary>
    /// Called only after the shared clear function reports success, so the tabs never drop their
    /// snapshot data when that function fails.
    /// </summary>
    private async Task OnClearSnapshots()
    {
        await CompositionControl.OnClearSnapshots();
        await ConsolidatedCompositionControl?.OnClearSnapshots();
        await ParametersControl.OnClearSnapshots();
        await AnalysisControl.OnClearSnapshots();
    }

    /// <summary>
    /// Cross-wiring: a value type change in either composition tab is forwarded to the other one,
    /// never back to the tab that raised it.
    /// </summary>
    private void AddEventHandlers()
    {
        _compositionControlViewModel.OnCompositionValueTypeChanged += OnCompositionValueTypeChanged;
        _consolidatedCompositionControlViewModel.OnCompositionValueTypeChanged += OnConsolidatedCompositionValueTypeChanged;
    }

    private void RemoveEventHandlers()
    {
        _compositionControlViewModel.OnCompositionValueTypeChanged -= OnCompositionValueTypeChanged;
        _consolidatedCompositionControlViewModel.OnCompositionValueTypeChanged -= OnConsolidatedCompositionValueTypeChanged;
    }

    /// <summary>
    /// Uses async void because it is an event handler signature; the awaited call runs after the
    /// raising code has already resumed.
    /// </summary>
    private async void OnConsolidatedCompositionValueTypeChanged(object? sender, Business.ProductionOrderSnapshotCompositionValueTypedChangedEventArgs e)
    {
        await CompositionControl.CompositionValueTypeChanged(e.CompositionValueTypeName);
    }

    private async void OnCompositionValueTypeChanged(object? sender, Business.ProductionOrderSnapshotCompositionValueTypedChangedEventArgs e)
    {
        await ConsolidatedCompositionControl.CompositionValueTypeChanged(e.CompositionValueTypeName);
    }

    /// <summary>
    /// Nothing happens with one snapshot context or fewer. With two or more, the shared clear
    /// function runs with a fresh argument object, and the tabs are reset only if it succeeds.
    /// </summary>
    private async Task ClearSnapshots()
    {
        if (_stateHelper.GetSnapshotContexts().Count > 1)
        {
            var result = await _stateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderClearSnapshots, new());

            if (result.Success)
            {
                await OnClearSnapshots();
            }
        }
    }
}
