using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Charting;
using JetBrains.Annotations;
using ViewModelBase = Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

/// <summary>
/// Represents a view model for parameter graph type selection, providing options for graph customization, including the
/// graph type, value display settings, and color settings. Handles changes to the user's preferences and manages state transitions
/// between lower-level settings and this view model.
/// </summary>
[UseViewFrom(typeof(SelectGraphTypeViewModel))]
public sealed class SelectParameterGraphTypeViewModel : SelectGraphTypeViewModel, IWizardFinisher, IHasColorSettings
{
    private List<ParameterChartColorSetting> _colorSettings;

    /// <summary>
    /// Represents the collection of color settings applied specifically to each parameter's chart representation.
    /// This property defines the colors associated with the parameters to enhance chart visualization and customization.
    /// </summary>
    public List<ParameterChartColorSetting> ColorSettings
    {
        get => _colorSettings;
        set => SetField(ref _colorSettings, value);
    }
    
    private bool _showValuesOnGraph;

    /// <summary>
    /// Gets or sets a value indicating whether values should be displayed on the graph.
    /// This property determines if the numeric values associated with
    /// data points should be visible on a graph's display.
    /// </summary>
    public bool ShowValuesOnGraph
    {
        get => _showValuesOnGraph;
        set => SetField(ref _showValuesOnGraph, value);
    }

    private BestmixChartScaleType _selectedArgumentScaleType;

    /// <summary>
    /// Gets or sets the selected scaling type for chart arguments.
    /// The scale type determines how values on the x-axis are displayed and interpreted in the chart.
    /// </summary>
    public BestmixChartScaleType SelectedArgumentScaleType
    {
        get => _selectedArgumentScaleType;
        set => SetField(ref _selectedArgumentScaleType, value);
    }

    private Parameter _tableParameter;

    private Parameter TableParameter
    {
        get => _tableParameter;
        set => SetField(ref _tableParameter, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectParameterGraphTypeViewModel"/> class.
    /// </summary>
    public SelectParameterGraphTypeViewModel(
        SharedParameterSettings sharedState,
        BestmixChartType defaultChartType,
        BestmixChartScaleType defaultArgumentScaleType,
        List<BestmixChartType> possibleChartTypes)
        : base(sharedState, defaultChartType, possibleChartTypes)
    {
        // Copied so that edits on this page stay out of shared state until UpdateState writes them
        // back.
        ColorSettings = new List<ParameterChartColorSetting>(sharedState.NutritionalInfoColorSettings);
        ShowValuesOnGraph = sharedState.ShowValuesOnGraph;
        SelectedArgumentScaleType = defaultArgumentScaleType;
    }

    /// <summary>
    /// Invoked when the view model is activated.
    /// This method retrieves and initialize the table parameter based on the
    /// selected parameter in the shared state. It ensures that the expected parameters
    /// are present, updates the color settings accordingly, and prepares additional form
    /// context options related to nutritional information.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();

        // The constructor takes SharedParameterSettings, so this cast matches the type the base
        // was given.
        var sharedState = (SharedParameterSettings)SharedState;

        // Fetched again only when the chosen parameter changes, so returning to the page keeps the
        // loaded table and skips an API call.
        if (TableParameter == null ||
            TableParameter.Id != sharedState.SelectedParameterId)
        {
            TableParameter = await ApiClient.Get<Parameter>(sharedState.SelectedParameterId);
        }
            
        // Must follow loading TableParameter, because the sync walks its printable parameters.
        UpdateColorSettingsToBeInSyncWithParameters(sharedState);

        // Rebuilt on each activation so the colour fields match the current parameter's table.
        CustomOptionsFormContext = CreateCustomOptionsFormContext();
    }

    /// <summary>
    /// Updates the color settings to ensure they are synchronized with the selected parameters.
    /// </summary>
    /// <param name="sharedState">The shared parameter settings containing the nutritional information color preferences.</param>
    private void UpdateColorSettingsToBeInSyncWithParameters(SharedParameterSettings sharedState)
    {
        // Built only from parameters that can be drawn, so colours for parameters no longer
        // printable are dropped.
        var colorSettings = new ParameterChartColorSettingCollection();
        foreach (var parameter in TableParameter.TableData.ParametersThatArePrintableOnAGraph)
        {
            // A throwaway setting is created only to get the domain key used for matching.
            var domainKey = new ParameterChartColorSetting { ParameterId = parameter.Id }.DomainKey;
            var existingColor = ColorSettings.FirstOrDefault(c => c.DomainKey == domainKey);

            // 1. Use the color what the user have chosen in this dialog
            if (existingColor != null)
            {
                // Clones keep the new list independent of the objects the previous list or shared
                // state still hold.
                colorSettings.Add(existingColor.Clone());
                continue;
            }

            // 2. Use the color from settings (the one that the user have defined previous
            var colorSetting = sharedState.NutritionalInfoColorSettings.GetByDomainKey(domainKey);
            if (colorSetting != null)
            {
                colorSettings.Add(colorSetting.Clone());
                continue;
            }

            // 3. Create a new one
            colorSettings.Add(new ParameterChartColorSetting { ParameterId = parameter.Id });
        }

        // Assigning a new list raises the change notification so bindings see the synced colours.
        ColorSettings = new List<ParameterChartColorSetting>(colorSettings);
    }

    /// <inheritdoc />
    public override async Task UpdateState()
    {
        await base.UpdateState();

        ((SharedParameterSettings)SharedState).NutritionalInfoColorSettings = new ParameterChartColorSettingCollection(ColorSettings);
        ((SharedParameterSettings)SharedState).ShowValuesOnGraph = ShowValuesOnGraph;
            
        // Shared state keeps its previous scale type when none is selected.
        if (SelectedArgumentScaleType != null)
        {
            ((SharedParameterSettings)SharedState).ArgumentScaleType = SelectedArgumentScaleType;
        }
    }

    /// <inheritdoc />
    protected override INorrorelFormContext CreateCustomOptionsFormContext()
    {
        var ctx = new NorrorelFormContext<SelectParameterGraphTypeViewModel> { Entity = this };
            
        //--------------------------------------------------
        // Graph values
        ctx.AddFieldCheckBox(
            BestmixToken.UiLabel_ShowGraphValues,
            x => x.ShowValuesOnGraph);
            
        //--------------------------------------------------
        // Scale Type
        ctx.AddFieldEnumLookup(
            BestmixToken.UiLabel_IndexScaleType,
            x => x.SelectedArgumentScaleType.Name,
            BestmixChartScaleType.GetAll(),
            s =>
            {
                SelectedArgumentScaleType = BestmixChartScaleType.GetByName(s);
                return Task.CompletedTask;
            }, Norrorel.Framework.Enums.DisplayWidth.Auto);
            
        //--------------------------------------------------
        // Color settings
        ctx.AddFieldLabel(BestmixToken.UiLabel_ColorSettings);
        // The colour fields bind to ColorSettings as it is now, which is why the form is rebuilt
        // after every resync.
        ctx.AddChartColorSettings(ColorSettings, TableParameter.TableData, false);
            
        return ctx;
    }

    /// <summary>
    /// Finishing writes page state first, so the last edits reach shared state before the wizard
    /// completes.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        await UpdateState();
        return true;
    }

    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Add;

    public bool FinishFast => false;
}
