/*
 * Extends the chart-type page with a colour per selected nutrient property and a show-values flag,
 * and shows them through the base page's view. The constructor copies the shared colour settings
 * and flag. Each activation rebuilds the colour list from the properties ticked on the
 * SelectNutrientPropertyViewModel page and then builds an options form bound to that list. The
 * form's colour fields address entries by index, so the list must be rebuilt before the form.
 * UpdateState fills any missing colours from a palette, then writes the list and flag back to the
 * shared SharedNutrientSettings.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.FormulaTemplate;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AdditionalNutritionalInformation;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

[UseViewFromAttribute(typeof(SelectGraphTypeViewModel))]
public sealed class SelectNutrientGraphTypeViewModel : SelectGraphTypeViewModel
{
    private List<NutrientNutritionalInfoColorSetting> _colorSettings;
    public List<NutrientNutritionalInfoColorSetting> ColorSettings
    {
        get => _colorSettings;
        set
        {
            if(Equals(_colorSettings, value)) return;
            _colorSettings = value;
            OnPropertyChanged();
        }
    }

    private bool _showValuesOnGraph;
    public bool ShowValuesOnGraph
    {
        get => _showValuesOnGraph;
        set
        {
            if(_showValuesOnGraph == value) return;
            _showValuesOnGraph = value;
            OnPropertyChanged();
        }
    }

    private readonly bool _isForRationTemplate;

    public SelectNutrientGraphTypeViewModel(SharedNutrientSettings sharedState, BestmixChartType defaultChartType, List<BestmixChartType> possibleChartTypes, bool isForRationTemplate)
        : base(sharedState, defaultChartType, possibleChartTypes)
    {
        // A new list is created, but its entries are the same setting objects held in shared
        // state.
        ColorSettings = new List<NutrientNutritionalInfoColorSetting>(sharedState.NutritionalInfoColorSettings);
        ShowValuesOnGraph = sharedState.ShowValuesOnGraph;
        this._isForRationTemplate = isForRationTemplate;
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // The cast holds because the constructor only accepts SharedNutrientSettings.
        SharedNutrientSettings tmpSharedState = (SharedNutrientSettings)this.SharedState;

        NutrientNutritionalInfoColorSettingCollection defaultAssignments = new NutrientNutritionalInfoColorSettingCollection();

        // Names of the properties ticked on the property page, kept in a set for quick membership
        // checks below.
        HashSet<string> enabledSelection = new HashSet<string>(
            Wizard.GetPage<SelectNutrientPropertyViewModel>().EnumSelectionValues
                .Where(x => x.IsSelected)
                .Select(x => x.Value.Name)
        );

        List<BestmixNutrientConstraintProperty> availableProperties = BestmixNutrientConstraintProperty.GetAllForNutrientNutritionalInfo();
        // ProductValue is offered only when the products feature is enabled and the page is not
        // for a ration template.
        if(!Permissions.HasFeature(BestmixFeature.UseProducts) || this._isForRationTemplate)
        {
            availableProperties.RemoveAll(x => x == BestmixNutrientConstraintProperty.ProductValue);
        }

        foreach(var constraintProperty in availableProperties)
        {
            // The key comes from a temporary setting holding only the property name, so it is
            // derived the same way as the keys of stored settings.
            string key = new NutrientNutritionalInfoColorSetting { InformationPropertyName = constraintProperty.Name }.DomainKey;
            if(enabledSelection.Contains(constraintProperty.Name))
            {
                // Only ticked properties get an entry, in the order of availableProperties. A
                // colour already chosen on this page wins over the shared one; if neither exists
                // it stays null until EnsureAllNutrientSettingsColorsAssigned fills it.
                defaultAssignments.Add(new NutrientNutritionalInfoColorSetting
                {
                    InformationPropertyName = constraintProperty.Name,
                    ColorName = this.ColorSettings.FirstOrDefault(s => s.DomainKey == key)?.ColorName
                                ?? tmpSharedState.NutritionalInfoColorSettings.GetByDomainKey(key)?.ColorName
                });
            }
        }

        // Replacing the list drops colours for properties that are no longer ticked.
        this.ColorSettings = new List<NutrientNutritionalInfoColorSetting>(defaultAssignments);

        this.CustomOptionsFormContext = this.CreateCustomOptionsFormContext();
    }

    protected override INorrorelFormContext CreateCustomOptionsFormContext()
    {
        NorrorelFormContext<SelectNutrientGraphTypeViewModel> context = new NorrorelFormContext<SelectNutrientGraphTypeViewModel>();
        context.AddFieldCheckBox(BestmixToken.UiLabel_ShowGraphValues, x => x.ShowValuesOnGraph);

        context.AddFieldLabel(BestmixToken.UiLabel_ColorSettings);
        foreach(NutrientNutritionalInfoColorSetting setting in this.ColorSettings)
        {
            // The captured index makes the bound expression read ColorSettings[index] on the view
            // model, so edits land on that list entry.
            int colorSwatchIndex = this.ColorSettings.IndexOf(setting);
            context.AddFieldColorEdit(
                setting.InformationProperty.TranslateToken,
                (Expression<Func<SelectNutrientGraphTypeViewModel, object>>)(x => x.ColorSettings[colorSwatchIndex].Color),
                DisplayWidth.Fixed300).WithIndentation(25.0d);
        }

        // The field expressions resolve against this view model, so it must be the form's entity.
        context.Entity = this;

        return context;
    }

    public override async Task UpdateState()
    {
        await base.UpdateState();

        // Upon exiting the wizard but even if only leaving this page each color setting needs to be evaluated.
        // We need a color in each selected setting.
        this.EnsureAllNutrientSettingsColorsAssigned();

        ((SharedNutrientSettings)this.SharedState).NutritionalInfoColorSettings = new NutrientNutritionalInfoColorSettingCollection(this.ColorSettings);
        ((SharedNutrientSettings)this.SharedState).ShowValuesOnGraph = this.ShowValuesOnGraph;
    }

    private void EnsureAllNutrientSettingsColorsAssigned()
    {
        // Missing colours are assigned in place on the existing entries, in list order. With a
        // palette of 10 names, the 1st to 10th unassigned settings take names 0 to 9 and the 11th
        // wraps back to name 0.
        List<NutrientNutritionalInfoColorSetting> notYetAssigned = this.ColorSettings.Where(c => string.IsNullOrEmpty(c.ColorName)).ToList();
        // Nothing is assigned when every setting already has a colour, including an empty list.
        if(notYetAssigned.Count > 0)
        {
            List<string> colorNames = NorrorelColorPalette.OfficePalette.ColorNames;
            for(int i = 0; i < notYetAssigned.Count; i++)
            {
                notYetAssigned[i].ColorName = colorNames[i % colorNames.Count];
            }
        }
    }
}
