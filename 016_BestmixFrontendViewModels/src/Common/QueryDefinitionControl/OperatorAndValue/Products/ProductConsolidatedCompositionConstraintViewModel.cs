/*
 * Holds one consolidated-composition constraint of a product query: a constraint type, a numeric
 * comparison operator and a value. The value is stored as Value and shown as VisualValue, and the
 * two are linked by a Factor that is recomputed whenever the type changes. Changing the type, the
 * operator or the displayed value clears every error flag, while Validate sets the flags from
 * whichever of the three parts is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using JetBrains.Annotations;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;

[AddINotifyPropertyChangedInterface]
public class ProductConsolidatedCompositionConstraintViewModel : IProductCompositionSubViewModel
{
    /// <summary>
    /// Only the name of the selected type is kept, and the Type getter looks that name up in the
    /// translated list, so Type returns null when the name is not in that list.
    /// </summary>
    private string _typeName;
    private NumericFilterOperator _operator;
    private readonly string _consolidatedCompositionUnitDescription;
    private readonly UnitConverterComposition _unitConverterComposition;

    #region ConstructorsDestructors

    public ProductConsolidatedCompositionConstraintViewModel([NotNull] WorkingDataSet wds,
        [NotNull] IUserSettingsService userSettingsService,
        UnitConverterComposition unitConverterComposition)
    {
        _unitConverterComposition = unitConverterComposition;
        _consolidatedCompositionUnitDescription = wds.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        // The list, and the converter assigned above it, must be ready before Type is set: the
        // Type getter and setter search this list, and GetFactor uses the converter for the
        // Absolute types.
        FormulaConsolidatedMaterialConstraintTypeOperators = this.GetTranslatedConsolidatedMaterialConstraintTypes();
        Type = BestmixFormulaConsolidatedMaterialConstraintType.Absolute;
        Operator = NumericFilterOperator.IsGreaterThan;
        
        // Falls back to 4 decimals when the user has no stored value for this setting; otherwise
        // the stored JSON is parsed as an int.
        var compositionDecimals = userSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        CompositionDecimals = compositionDecimals == null
            ? 4
            : compositionDecimals.FromJson<int>();
    }

    #endregion

    #region Properties

    public IReadOnlyCollection<BestmixFormulaConsolidatedMaterialConstraintType>
        FormulaConsolidatedMaterialConstraintTypeOperators { get; }

    public BestmixFormulaConsolidatedMaterialConstraintType Type
    {
        get => FormulaConsolidatedMaterialConstraintTypeOperators.FirstOrDefault(x => x.Name == _typeName);
        set
        {
            if (Equals(Type, value))
            {
                return;
            }

            _typeName = value?.Name;
            // Value itself is not rescaled, so switching type keeps the stored Value and changes
            // what VisualValue shows; a null type leaves both Factor and VisualValue null.
            Factor = value == null ? (double?)null : GetFactor(value);

            ClearErrors();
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
            {
                return;
            }

            _operator = value;
            ClearErrors();
        }
    }
    
    public bool OperatorHasErrors { get; set; }

    public double? Value { get; set; }
    
    public double? Factor { get; set; }

    public double? VisualValue
    {
        // Example: with AmountMain the factor is 100, so a stored Value of 0.25 shows as 25; if
        // either operand is null, the result is null.
        get => Value * Factor;
        set
        {
            if (VisualValue == value)
            {
                return;
            }

            // This reverses the getter, so entering 30 under AmountMain stores 0.3; while Factor
            // is null, the stored Value becomes null.
            Value = value / Factor;

            ClearErrors();
        }
    }
    
    public bool ValueHasErrors { get; set; }
    
    public int CompositionDecimals { get; }
    
    public string UnitDescription => Type?.Name switch
    {
        nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute) or nameof(BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM) => _consolidatedCompositionUnitDescription,
        _ => null
    };

    public bool HasErrors => TypeHasErrors || OperatorHasErrors || ValueHasErrors;

    #endregion

    /// <summary>
    /// The flags stay set until the Type, Operator or VisualValue setter calls ClearErrors; setting
    /// Value directly does not clear them.
    /// </summary>
    public void Validate()
    {
        TypeHasErrors = Type == null;
        OperatorHasErrors = Operator == null;
        ValueHasErrors = Value == null;
    }

    #region Helpers

    private void ClearErrors()
    {
        TypeHasErrors = false;
        OperatorHasErrors = false;
        ValueHasErrors = false;
    }

    private List<BestmixFormulaConsolidatedMaterialConstraintType> GetTranslatedConsolidatedMaterialConstraintTypes()
    {
        return
            FormulaTranslatedEnumHelper
                .TranslateFormulaConsolidatedMaterialConstraintEnumsBase(BestmixQueryDefinitionType.ProductQueryDefinition.Name);
    }
    
    /// <summary>
    /// The Absolute types take the composition converter's result for 100 base units, so their
    /// factor follows the unit system, while the amount types use a fixed 100. Any other type name
    /// throws.
    /// </summary>
    private double GetFactor(BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        switch (constraintType.Name)
        {
            case nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute):
            case nameof(BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM):
                return _unitConverterComposition.ConvertValueFromBaseToUnitSystem(100).Value; //Flipped from Backend. Since this is consolidated composition, it is actually based on the SubstanceUnit.

            case nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountMain):
            case nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain):
                return 100;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion
}
