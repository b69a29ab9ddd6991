/*
 * Holds one ration composition constraint that is being edited in a query definition: a constraint
 * type, a numeric comparison operator and a value, each with its own error flag. The stored Value
 * and the shown VisualValue differ by a factor that the chosen type decides. Switching the type
 * therefore rescales what the user sees without changing Value. Every edit through Type, Operator
 * or VisualValue clears all three error flags, and only Validate sets them again. The constructor
 * must fill the unit description and the type list before it assigns Type, because the type getter
 * searches that list and the factor lookup uses the converter.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;

public partial class RationCompositionConstraintViewModel : IRationCompositionSubViewModel, INotifyPropertyChanged
{
    /// <summary>
    /// Only the name of the selected type is kept. Type looks the name up again in
    /// FormulaMaterialConstraintTypeOperators, so a type whose name is not in that list reads back
    /// as null.
    /// </summary>
    private string _typeName;
    private NumericFilterOperator _operator;

    private readonly string _compositionUnitDescription;
    private readonly UnitConverterComposition _unitConverterComposition;

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<RationCompositionConstraintViewModel, TProperty>> property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name));
    }

    public RationCompositionConstraintViewModel(WorkingDataSet wds, IUserSettingsService userSettingsService, UnitConverterComposition unitConverterComposition)
    {
        _unitConverterComposition = unitConverterComposition;
        // This is null-safe on both the unit system and its composition unit, and falls back to an
        // empty description. It must be set before the next line, which passes it to the type
        // translation.
        _compositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        this.FormulaMaterialConstraintTypeOperators = this.GetTranslatedMaterialConstraintTypes();

        this.Type = BestmixFormulaMaterialConstraintType.Absolute;
        this.Operator = NumericFilterOperator.IsGreaterThan;

        // The setting is stored as JSON. When the key is absent, the view falls back to 4
        // decimals.
        var compositionDecimalsAsJson = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name);
        int compositionDecimals = compositionDecimalsAsJson is null ? 4 : compositionDecimalsAsJson.FromJson<int>();
        this.CompositionDecimals = compositionDecimals;
    }

    public IReadOnlyCollection<BestmixFormulaMaterialConstraintType> FormulaMaterialConstraintTypeOperators { get; }

    public BestmixFormulaMaterialConstraintType Type
    {
        get => this.FormulaMaterialConstraintTypeOperators.FirstOrDefault(x => x.Name == _typeName);
        set
        {
            // The comparison is against the resolved type, not the raw name, so setting the same
            // type again does nothing and the factor is not recomputed.
            if (Equals(this.Type, value)) return;

            _typeName = value?.Name;
            // Value is left unchanged while the factor changes, so VisualValue rescales. For
            // example, a Value of 0.25 shows as 25 under Amount, whose factor is 100.
            this.Factor = value == null ? (double?)null : this.GetFactor(value);

            this.ClearErrors();

            // UnitDescription depends on Type, so it is announced together with it.
            this.OnPropertyChanged(x => x.UnitDescription);
            this.OnPropertyChanged(x => x.Type);
        }
    }

    private bool _typeHasErrors;

    public bool TypeHasErrors
    {
        get => _typeHasErrors;
        set
        {
            if (_typeHasErrors == value) return;
            _typeHasErrors = value;
            this.OnPropertyChanged(x => x.HasErrors);
            this.OnPropertyChanged(x => x.TypeHasErrors);
        }
    }

    public IReadOnlyCollection<NumericFilterOperator> Operators => NorrorelEnum.GetAll<NumericFilterOperator>();

    public NumericFilterOperator Operator
    {
        get => _operator;
        set
        {
            if (Equals(_operator, value)) return;

            _operator = value;
            this.OnPropertyChanged(x => x.Operator);

            this.ClearErrors();
        }
    }

    private bool _operatorHasErrors;

    public bool OperatorHasErrors
    {
        get => _operatorHasErrors;
        set
        {
            if (_operatorHasErrors == value) return;
            _operatorHasErrors = value;
            this.OnPropertyChanged(x => x.HasErrors);
            this.OnPropertyChanged(x => x.OperatorHasErrors);
        }
    }

    private double? _value;

    public double? Value
    {
        get => _value;
        set
        {
            // Setting Value directly does not clear the error flags. Only edits through
            // VisualValue, Type and Operator do.
            if (_value == value) return;
            _value = value;

            this.OnPropertyChanged(x => x.VisualValue);
            this.OnPropertyChanged(x => x.Value);
        }
    }

    private double? _factor;

    public double? Factor
    {
        get => _factor;
        set
        {
            if (_factor == value) return;
            _factor = value;

            this.OnPropertyChanged(x => x.VisualValue);
            this.OnPropertyChanged(x => x.Factor);
        }
    }

    public double? VisualValue
    {
        // This uses lifted nullable arithmetic: if either Value or Factor is null, the shown value
        // is null.
        get => this.Value * this.Factor;
        set
        {
            if (Equals(this.VisualValue, value)) return;

            // Divides back to the stored scale. For example, typing 25 with a factor of 100 stores
            // 0.25. With a null Factor, the stored Value becomes null.
            this.Value = value / this.Factor;

            this.ClearErrors();

            this.OnPropertyChanged(x => x.VisualValue);
        }
    }

    private bool _valueHasErrors;

    public bool ValueHasErrors
    {
        get => _valueHasErrors;
        set
        {
            if (_valueHasErrors == value) return;
            _valueHasErrors = value;
            this.OnPropertyChanged(x => x.HasErrors);
            this.OnPropertyChanged(x => x.ValueHasErrors);
        }
    }

    public int CompositionDecimals { get; }

    /// <summary>
    /// Only the two Absolute variants carry the composition unit. The Amount variants and a null
    /// type show no unit.
    /// </summary>
    public string UnitDescription => this.Type?.Name switch
    {
        nameof(BestmixFormulaMaterialConstraintType.Absolute) => _compositionUnitDescription,
        nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM) => _compositionUnitDescription,
        _ => null
    };

    /// <summary>
    /// Computed from the three flags, which is why each flag setter raises HasErrors itself.
    /// </summary>
    public bool HasErrors => this.TypeHasErrors || this.OperatorHasErrors || this.ValueHasErrors;

    public void Validate()
    {
        // Fields are only reported as missing; the value's range and sign are not checked here.
        this.TypeHasErrors = this.Type is null;
        this.OperatorHasErrors = this.Operator is null;
        this.ValueHasErrors = this.Value is null;
    }

    private void ClearErrors()
    {
        this.TypeHasErrors = false;
        this.OperatorHasErrors = false;
        this.ValueHasErrors = false;
    }

    private List<BestmixFormulaMaterialConstraintType> GetTranslatedMaterialConstraintTypes()
    {
        return FormulaTranslatedEnumHelper.TranslateFormulaMaterialConstraintEnums(BestmixQueryDefinitionType.RationQueryDefinition.Name, _compositionUnitDescription);
    }

    private double GetFactor(BestmixFormulaMaterialConstraintType constraintType)
    {
        switch (constraintType.Name)
        {
            case nameof(BestmixFormulaMaterialConstraintType.Absolute):
            case nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM):
                // For the Absolute variants, the factor is 100 converted from the base unit into
                // the working data set's unit system.
                return _unitConverterComposition.ConvertValueFromBaseToUnitSystem(100).Value;

            case nameof(BestmixFormulaMaterialConstraintType.Amount):
            case nameof(BestmixFormulaMaterialConstraintType.AmountDM):
                return 100;

            default:
                // Any other type name throws. The Type setter stores the name before it calls this
                // method.
                throw new ArgumentOutOfRangeException();
        }
    }
}
