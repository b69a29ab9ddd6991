/*
 * Edits one consolidated-composition constraint of a recipe query, made of a constraint type, a
 * numeric comparison operator and a value. The value is stored in one scale and shown multiplied
 * by a factor that depends on the chosen type. The type setter recomputes that factor and the unit
 * label, while VisualValue converts between shown and stored numbers. Any edit to the type, the
 * operator or the shown value clears all error flags, and only Validate sets them again. The
 * number of decimals for display comes from user settings.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

public class RecipeConsolidatedCompositionConstraintViewModel : IRecipeCompositionSubViewModel, INotifyPropertyChanged
{
    private string? _typeName;
    private NumericFilterOperator _operator;
    /// <summary>
    /// This is the unit label of the working data set's composition unit. It is an empty string
    /// when the data set has no unit system or no composition unit.
    /// </summary>
    private readonly string _consolidatedCompositionUnitDescription;
    private readonly UnitConverterComposition _unitConverterComposition;

    public RecipeConsolidatedCompositionConstraintViewModel(WorkingDataSet wds, IUserSettingsService userSettingsService, UnitConverterComposition unitConverterComposition)
    {
        _unitConverterComposition = unitConverterComposition;
        _consolidatedCompositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // The list is built before Type is assigned, because the Type getter looks the stored name
        // up in this list. The converter field must also be set first, since setting Type calls
        // GetFactor.
        FormulaMaterialConsolidatedConstraintTypeOperators = GetTranslatedConsolidatedMaterialConstraintTypes();
        Type = BestmixFormulaConsolidatedMaterialConstraintType.Absolute;
        Operator = NumericFilterOperator.IsGreaterThan;

        // The setting is stored as JSON. When the key is missing, the display falls back to 4
        // decimals.
        var compositionDecimals = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        CompositionDecimals = compositionDecimals == null ? 4 : compositionDecimals.FromJson<int>();
    }

    public IReadOnlyCollection<BestmixFormulaConsolidatedMaterialConstraintType> FormulaMaterialConsolidatedConstraintTypeOperators { get; }

    public BestmixFormulaConsolidatedMaterialConstraintType Type
    {
        // Only the name is kept, so the getter returns the list entry with that name, or null if
        // none matches.
        get => FormulaMaterialConsolidatedConstraintTypeOperators.FirstOrDefault(t => t.Name == _typeName);
        set
        {
            if (Equals(Type, value))
                return;
            
            _typeName = value?.Name;
            // A null type leaves no factor, which makes VisualValue read as null and makes any
            // typed value store null.
            Factor = value == null ? (double?)null : GetFactor(value);
            
            ClearErrors();
            // UnitDescription is derived from Type, so it is announced together with the type
            // change.
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(UnitDescription)));
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Type)));
        }
    }
    
    public bool TypeHasErrors { get; set; }
    
    public IReadOnlyCollection<NumericFilterOperator> Operators => NorrorelEnum.GetAll<NumericFilterOperator>();
    
    public NumericFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value))
                return;

            _operator = value;
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Operator)));
            ClearErrors();
        }
    }
    public bool OperatorHasErrors { get; set; }

    public double? Value { get; set; }
    public double? Factor { get; set; }

    /// <summary>
    /// For AmountMain the factor is 100, so typing 25 stores Value 0.25, and reading gives back
    /// 0.25 × 100 = 25. If Factor is null, both directions yield null through lifted arithmetic.
    /// </summary>
    public double? VisualValue
    {
        set
        {
            if (VisualValue == value)
                return;

            Value = value / Factor;

            ClearErrors();
            RaisePropertyChanged(new PropertyChangedEventArgs(nameof(VisualValue)));
        }
        get => Value * Factor;
    }
    public bool ValueHasErrors { get; set; }


    public int CompositionDecimals { get; }

    /// <summary>
    /// Only the two absolute types carry the composition unit label. Amount types and a missing
    /// type give no label.
    /// </summary>
    public string? UnitDescription =>
        Type?.Name switch
        {
            nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute) => _consolidatedCompositionUnitDescription,
            nameof(BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM) => _consolidatedCompositionUnitDescription,
            _ => null
        };

    public bool HasErrors => TypeHasErrors || OperatorHasErrors || ValueHasErrors;

    public void Validate()
    {
        // Each missing part is flagged separately, and the flags stay set until the next edit
        // resets them through ClearErrors.
        TypeHasErrors = Type == null;
        OperatorHasErrors = Operator == null;
        ValueHasErrors = Value == null;
    }

    private void ClearErrors()
    {
        TypeHasErrors = false;
        OperatorHasErrors = false;
        ValueHasErrors = false;
    }

    private List<BestmixFormulaConsolidatedMaterialConstraintType> GetTranslatedConsolidatedMaterialConstraintTypes()
    {
        // The translation helper takes the recipe query definition type's name and returns the
        // constraint types offered in the dropdown.
        var slottedBaseEnums = BestmixQueryDefinitionType.RecipeQueryDefinition.Name;
        return FormulaTranslatedEnumHelper.TranslateFormulaConsolidatedMaterialConstraintEnumsBase(slottedBaseEnums);
    }
    
    private double GetFactor(BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        // Absolute types use 100 converted from the base composition unit into the data set's unit
        // system. Amount types use a plain 100. Any other type throws.
        return constraintType.Name switch
        {
            nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute) or 
                nameof(BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM) => _unitConverterComposition.ConvertValueFromBaseToUnitSystem(100)!.Value,
            nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountMain) or 
                nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain) => 100,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
    [System.Diagnostics.DebuggerNonUserCode]
    protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
        // The handler is copied into a local so a subscriber removed between the null check and
        // the call cannot lead to invoking null.
        PropertyChangedEventHandler propertyChanged = PropertyChanged;
        if (propertyChanged != null)
        {
            propertyChanged.Invoke(this, eventArgs);
        }
    }
}
