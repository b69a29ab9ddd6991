/*
 * Holds the operator and numeric value of a composition criterion, shared by product, recipe and
 * ration queries. The user edits VisualValue in display units, while Value is kept as VisualValue
 * divided by Factor. Factor and the unit text are chosen once in the base constructor from the
 * material filter option. The recipe and ration constructors also set up the usage operator
 * dropdown; the base constructor alone leaves it hidden and its operator list unset. Changing the
 * operator or the visible value clears all error flags, and Validate sets them again.
 */
using PropertyChanged;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.UserSettings;
using System.Collections.Generic;

#nullable disable

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

[AddINotifyPropertyChangedInterface]
public class FormulaCompositionValueTypeViewModel : 
    IProductCompositionSubViewModel, IRecipeCompositionSubViewModel, IRationCompositionSubViewModel
{
    private NumericFilterOperator _operator;
    private UsageFilterOperator _usageOperator;
    private bool _usageOperatorHasErrors;
    private bool _valueHasErrors;
    private bool _operatorHasErrors;

    public FormulaCompositionValueTypeViewModel(WorkingDataSet wds, IUserSettingsService userSettingsService,
        UnitConverterComposition unitConverterComposition, NorrorelEnum materialFilterOption,
        BestmixQueryDefinitionType queryType, RecipeCompositionMaterialType materialType) : 
        this(wds, userSettingsService, unitConverterComposition, materialFilterOption)
    {
        // Whether the dropdown is shown depends on both the query type and the material type, but
        // the default operator and the choices depend only on the query type.
        IsUsageDropdownVisible = UsageFilterOperator.IsDropdownVisible(queryType, materialType);
        UsageOperator = UsageFilterOperator.GetDefaultForType(queryType);
        UsageOperators = UsageFilterOperator.GetForType(queryType);
    }

    public FormulaCompositionValueTypeViewModel(WorkingDataSet wds, IUserSettingsService userSettingsService,
        UnitConverterComposition unitConverterComposition, NorrorelEnum materialFilterOption,
        BestmixQueryDefinitionType queryType, RationCompositionMaterialType materialType) : 
        this(wds, userSettingsService, unitConverterComposition, materialFilterOption)
    {
        IsUsageDropdownVisible = UsageFilterOperator.IsDropdownVisible(queryType, materialType);
        UsageOperator = UsageFilterOperator.GetDefaultForType(queryType);
        UsageOperators = UsageFilterOperator.GetForType(queryType);
    }

    public FormulaCompositionValueTypeViewModel(WorkingDataSet wds, IUserSettingsService userSettingsService,
        UnitConverterComposition unitConverterComposition, NorrorelEnum materialFilterOption)
    {
        Operators = NorrorelEnum.GetAll<NumericFilterOperator>();
        Operator = NumericFilterOperator.IsGreaterThan;

        // Percentage always shows "%". Any other option shows the unit system's composition unit,
        // or an empty string when the data set has no unit system.
        var unitDescription = materialFilterOption == FormulaCompositionValueType.Percentage
            ? "%" : wds.UnitSystem?.CompositionUnit.DescriptionOrNoDescription ?? string.Empty;
        UnitDescription = unitDescription;

        // For Percentage, a stored 0.25 is shown as 25. For WeightDM, if converting 1 base unit
        // gives 10, Factor is 1000. For any other option, Factor is that conversion result alone,
        // here 10.
        if (materialFilterOption.Name == FormulaCompositionValueType.Percentage.Name)
        {
            Factor = 100;
        }
        else if (materialFilterOption.Name == FormulaCompositionValueType.WeightDM.Name)
        {
            var f = unitConverterComposition.ConvertValueFromBaseToUnitSystem(1);
            Factor = f * 100;
        }
        else
        {
            var f = unitConverterComposition.ConvertValueFromBaseToUnitSystem(1);
            Factor = f;
        }

        // The decimals setting is stored as JSON text and parsed to an int. When the key is
        // absent, 4 decimals are used.
        var decimalsString = userSettingsService.Data.GetValueForKey(UserSettingKey
            .UserSettingsRecipe_CompositionDecimals.Name);
        var compositionDecimals = decimalsString == null
            ? 4 // Defaultln värde
            : decimalsString.FromJson<int>();

        CompositionDecimals = compositionDecimals;
    }

    public bool IsUsageDropdownVisible { get; set; }

    public IReadOnlyCollection<UsageFilterOperator> UsageOperators { get; }

    public UsageFilterOperator UsageOperator
    {
        get => _usageOperator;
        set
        {
            if (Equals(_usageOperator, value))
            {
                return;
            }

            _usageOperator = value;
        }
    }

    public IReadOnlyCollection<NumericFilterOperator> Operators { get; }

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
            // A new operator discards the old value, so VisualValue becomes null as well.
            Value = null;
            ClearErrors();
        }
    }

    public bool UsageOperatorHasErrors
    {
        get => _usageOperatorHasErrors;
        private set
        {
            if (_usageOperatorHasErrors == value)
            {
                return;
            }

            _usageOperatorHasErrors = value;
        }
    }

    public bool OperatorHasErrors
    {
        get => _operatorHasErrors;
        private set
        {
            if (_operatorHasErrors == value)
            {
                return;
            }

            _operatorHasErrors = value;
        }
    }

    public double? Value { get; set; }
    public double? Factor { get; set; }

    public double? VisualValue
    {
        // The result is null if either Value or Factor is null. For example, Value 0.05 with
        // Factor 100 is shown as 5.
        get => Value * Factor;
        set
        {
            // Because the comparison is with the computed display value, re-entering the shown
            // number changes nothing and keeps any error flags.
            if (VisualValue == value)
            {
                return;
            }

            // Entering 5 with Factor 100 stores 0.05. A null Factor stores null.
            Value = value / Factor;
            ClearErrors();
        }
    }

    public bool ValueHasErrors
    {
        get => _valueHasErrors;
        set
        {
            if (_valueHasErrors == value)
            {
                return;
            }

            _valueHasErrors = value;
        }
    }

    public string UnitDescription { get; }
    public int CompositionDecimals { get; }

    public bool HasErrors => UsageOperatorHasErrors || OperatorHasErrors || ValueHasErrors;

    public void Validate()
    {
        // The usage operator is checked only when its dropdown is shown. Otherwise its earlier
        // flag is kept.
        if (IsUsageDropdownVisible)
        {
            UsageOperatorHasErrors = UsageOperator is null;
        }
        OperatorHasErrors = Operator is null;
        // Only a missing value is an error. A value of zero passes.
        ValueHasErrors = !Value.HasValue;
    }

    /// <summary>
    /// Called when the operator or the visible value changes, so errors from an earlier Validate
    /// vanish as soon as the user edits.
    /// </summary>
    private void ClearErrors()
    {
        UsageOperatorHasErrors = false;
        OperatorHasErrors = false;
        ValueHasErrors = false;
    }
}
