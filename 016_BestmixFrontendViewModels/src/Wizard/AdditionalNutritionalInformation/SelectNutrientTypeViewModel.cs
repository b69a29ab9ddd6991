using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using JetBrains.Annotations;
using Norrorel.Framework.Frontend.Classes.Selection;
using ViewModelBase = Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase;
using Bestmix.Frontend.ViewModels.Charting;

namespace Bestmix.Frontend.ViewModels.Wizard.AdditionalNutritionalInformation;

/// <summary>
/// Represents a page view model for selecting a nutrient type within a nutritional information wizard.
/// Inherits functionality for managing and selecting one of the possible nutrient value types.
/// </summary>
public sealed class SelectNutrientTypeViewModel : WizardPageViewModelBase, IHasEnumSelectionValues<BestmixFormulaNutrientValueType>
{
    /// <summary>
    /// Provides the specific token used for displaying information related to the selection of nutrient types.
    /// This token is utilized to ensure the correct localization and representation of UI components
    /// associated with nutrient selection in the nutritional information wizard.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Field_Type;
    
    /// <summary>
    /// Read when building the page and written by UpdateState and the lookup callback, so the
    /// choice survives leaving the page.
    /// </summary>
    private SharedNutrientSettings SharedState { get; }

    public List<BestmixFormulaNutrientValueType> PossibleConstraintTypes { get; }
    
    private NorrorelFormContext<SelectNutrientTypeViewModel>? _selectNutrientTypeFormContext;

    /// <summary>
    /// Gets or sets the form context for selecting a nutrient type within a nutritional information wizard.
    /// </summary>
    public NorrorelFormContext<SelectNutrientTypeViewModel>? SelectNutrientTypeFormContext
    {
        get => _selectNutrientTypeFormContext;
        set => SetField(ref _selectNutrientTypeFormContext, value);
    }
    
    private string _selectedConstraintTypeName;

    /// <summary>
    /// Gets or sets the name of the selected nutrient constraint type.
    /// </summary>
    public string SelectedConstraintTypeName
    {
        get => _selectedConstraintTypeName;
        set
        {
            if (_selectedConstraintTypeName == value)
            {
                return;
            }

            _selectedConstraintTypeName = value;
            // EnumSelectionValues and SelectedConstraintType are both derived from the name, so
            // bindings on them must refresh along with the name itself.
            NotifyOfPropertyChange(() => SelectedConstraintType);
            NotifyOfPropertyChange(() => EnumSelectionValues);
            NotifyOfPropertyChange(() => SelectedConstraintTypeName);
        }
    }

    /// <summary>
    /// Gets the currently selected nutrient value type.
    /// </summary>
    /// <remarks>
    /// This property retrieves the selected value based on `SelectedConstraintTypeName`. If no constraint type
    /// is explicitly selected, it defaults to the `OnDM` nutrient value type.
    /// </remarks>
    public BestmixFormulaNutrientValueType SelectedConstraintType => BestmixFormulaNutrientValueType.GetByName(SelectedConstraintTypeName);

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectNutrientTypeViewModel"/> class.
    /// </summary>
    public SelectNutrientTypeViewModel(SharedNutrientSettings sharedState, List<BestmixFormulaNutrientValueType> possibleConstraintTypes)
    {
        SharedState = sharedState;
        // Reopening the wizard restores the earlier choice; with none stored the page starts on
        // OnDM, so a fresh page already holds a type.
        SelectedConstraintTypeName = sharedState.ConstraintType?.Name ?? BestmixFormulaNutrientValueType.OnDM.Name;
        PossibleConstraintTypes = possibleConstraintTypes;
        
        Header = BestmixToken.SelectType;
    }
    
    /// <inheritdoc />
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The form is built once on initialization, so PossibleConstraintTypes must be final by
        // then; later changes to the list are not shown.
        BuildNutrientTypeForm();
    }

    /// <summary>
    /// Constructs the nutrient type selection form within the view model. The form is initialized with
    /// a `NorrorelFormContext` and contains a field enum lookup for allowing the selection of a nutrient type.
    /// </summary>
    private void BuildNutrientTypeForm()
    {
        var ctx = new NorrorelFormContext<SelectNutrientTypeViewModel>();
        ctx.AddFieldEnumLookup(
            NorrorelTranslateToken.Field_Type,
            x => x.SelectedConstraintTypeName,
            PossibleConstraintTypes,
            async s =>
            {
                await Task.CompletedTask;
                    
                SelectedConstraintTypeName = s;
                // Marks the shared state as changed only when the user picks a type, not when the
                // default from the constructor is applied.
                SharedState.HasPendingChanges = true;
            }, Norrorel.Framework.Enums.DisplayWidth.Auto);
        ctx.Entity = this;
        
        SelectNutrientTypeFormContext = ctx;
    }

    /// <inheritdoc />
    public override async Task UpdateState()
    {
        await base.UpdateState();

        // Resolved again from the name so shared state holds the type object, not the string the
        // form binds to.
        SharedState.ConstraintType = BestmixFormulaNutrientValueType.GetByName(SelectedConstraintTypeName);
    }

    /// <inheritdoc />
    public override async Task<bool> EvaluatePage()
    {
        if (!await base.EvaluatePage())
        {
            return false;
        }

        // Cleared only after the base check passes, so errors raised by the base evaluation are
        // kept when it fails.
        Errors.Clear();

        // The name is bound to the form, so an empty or null value means nothing is chosen even
        // though the constructor sets a default.
        if (string.IsNullOrEmpty(SelectedConstraintTypeName))
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelect.WithParamsToLower(NorrorelTranslateToken.Field_Type));
            return false;
        }

        return true;
    }

    public List<SelectionValue<BestmixFormulaNutrientValueType>> EnumSelectionValues
    {
        get
        {
            // A new single-item list is built on every read, holding only the current type marked
            // as selected.
            return new List<SelectionValue<BestmixFormulaNutrientValueType>>
            {
                new(SelectedConstraintType) { IsSelected = true }
            };
        }
    }
}
