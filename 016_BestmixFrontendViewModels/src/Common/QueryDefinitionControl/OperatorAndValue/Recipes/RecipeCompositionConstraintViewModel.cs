/*
 * Holds one composition constraint of a recipe query definition: a constraint type, a numeric
 * operator and a value, each with its own error flag. Value is stored unscaled, and VisualValue
 * shows it multiplied by a Factor that depends on the type, so edits made through VisualValue are
 * divided back by that Factor. Changing Type, Operator or VisualValue clears every error flag,
 * while Validate sets them from missing fields. The constructor order matters: the unit
 * description must exist before the translated type list is built, and that list must exist before
 * Type is set, because Type is looked up in it by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

[AddINotifyPropertyChangedInterface]
public class RecipeCompositionConstraintViewModel : IRecipeCompositionSubViewModel, INotifyPropertyChanged
{
    private string? _typeName;
    private NumericFilterOperator _operator;

    private readonly string _compositionUnitDescription;
    private readonly UnitConverterComposition _unitConverterComposition;

    public RecipeCompositionConstraintViewModel(
        WorkingDataSet wds,
        IUserSettingsService userSettingsService, 
        UnitConverterComposition unitConverterComposition)
    {
        _unitConverterComposition = unitConverterComposition;
        _compositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? "";
        FormulaMaterialConstraintTypeOperators = GetTranslatedMaterialConstraintTypes();
        // Setting Type here also computes the initial Factor, because _typeName is still null and
        // the getter therefore differs from Absolute.
        Type = BestmixFormulaMaterialConstraintType.Absolute;
        Operator = NumericFilterOperator.IsGreaterThan;
        // The user setting is stored as JSON; a missing key falls back to 4 decimals.
        CompositionDecimals = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyCollection<BestmixFormulaMaterialConstraintType> FormulaMaterialConstraintTypeOperators { get; }

    public BestmixFormulaMaterialConstraintType Type
    {
        // Type is found by name in the translated list, so it always returns the translated
        // instance; a name missing from the list gives null.
        get => FormulaMaterialConstraintTypeOperators
            .FirstOrDefault(x => x.Name == _typeName);
        set
        {
            if (Equals(Type, value))
            {
                return;
            }

            _typeName = value?.Name;
            // GetFactor throws for any type other than the four absolute and amount kinds; a null
            // value gives no factor.
            Factor = value == null ? (double?)null : GetFactor(value);
            ClearErrors();
            OnPropertyChanged(nameof(UnitDescription));
            OnPropertyChanged(nameof(Type));
        }
    }

    public bool TypeHasErrors
    {
        get;
        set
        {
            if(field == value)
                return;
            
            field = value;
            // HasErrors is computed from the three flags, so each flag's setter raises its change.
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(TypeHasErrors));
        }
    }

    public IReadOnlyCollection<NumericFilterOperator> Operators => NorrorelEnum.GetAll<NumericFilterOperator>();

    public NumericFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value))
            {
                return;
            }

            _operator = value;
            OnPropertyChanged(nameof(Operator));
            ClearErrors();
        }
    }

    public bool OperatorHasErrors
    {
        get;
        set
        {
            if(field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(OperatorHasErrors));
        }
    }

    public double? Value
    {
        get;
        set
        {
            if(Nullable.Equals(field, value))
                return;
            
            field = value;
            OnPropertyChanged(nameof(VisualValue));
            OnPropertyChanged(nameof(Value));
        }
    }

    public double? Factor
    {
        get;
        set
        {
            if(Nullable.Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(nameof(VisualValue));
            OnPropertyChanged(nameof(Factor));
        }
    }
    
    public double? VisualValue
    {
        // For example, with an Amount type the factor is 100, so a stored Value of 0.25 shows as
        // 25; if either operand is null, the result is null.
        get => Value * Factor;
        set
        {
            if(Nullable.Equals(VisualValue, value))
                return;

            // Entering 25 for an Amount type stores 0.25; with no Factor, Value becomes null.
            Value = value / Factor;
            ClearErrors();
            OnPropertyChanged(nameof(VisualValue));
        }
    }

    public bool ValueHasErrors
    {
        get;
        set
        {
            if(field == value)
                return;

            field = value;
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(ValueHasErrors));
        }
    }

    public int CompositionDecimals { get; }

    /// <summary>
    /// Only the absolute kinds show the composition unit; the amount kinds show no unit.
    /// </summary>
    public string? UnitDescription =>
        Type?.Name switch
        {
            nameof(BestmixFormulaMaterialConstraintType.Absolute) => _compositionUnitDescription,
            nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM) => _compositionUnitDescription,
            _ => null
        };

    public bool HasErrors => TypeHasErrors || OperatorHasErrors || ValueHasErrors;

    public void Validate()
    {
        // Validate only sets flags; callers read HasErrors afterwards.
        TypeHasErrors = Type == null;
        OperatorHasErrors = Operator == null;
        ValueHasErrors = !Value.HasValue;
    }

    private void ClearErrors()
    {
        TypeHasErrors = false;
        OperatorHasErrors = false;
        ValueHasErrors = false;
    }

    private List<BestmixFormulaMaterialConstraintType> GetTranslatedMaterialConstraintTypes()
    {
        // The unit description is passed so that the translated type labels can include the unit.
        return FormulaTranslatedEnumHelper.TranslateFormulaMaterialConstraintEnums
            (BestmixQueryDefinitionType.RecipeQueryDefinition.Name, _compositionUnitDescription);
    }

    private double GetFactor(BestmixFormulaMaterialConstraintType constraintType)
    {
        return constraintType.Name switch
        {
            nameof(BestmixFormulaMaterialConstraintType.Absolute) or
                nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM) =>
                _unitConverterComposition.ConvertValueFromBaseToUnitSystem(100).Value,
            nameof(BestmixFormulaMaterialConstraintType.Amount) or
                nameof(BestmixFormulaMaterialConstraintType.AmountDM) => 100,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
