/*
 * Edits one numeric filter condition on an ingredient allergen property: a numeric operator and a
 * value. The value is kept in base units in _baseValue and converted on every read and write of
 * Value, depending on the property. Percentages scale by 100, particulate values scale by a
 * constant factor, and Value and MaxCCValue go through the unit converter when the allergen's unit
 * is a weight unit. OperatorValue hands out the base value, while Value is what the user sees and
 * types. Changing the operator clears the value, and every error-flag change also raises
 * HasErrors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class IngredientAllergenOperatorAndNumericValueViewModel : IIngredientAllergenOperatorAndValueViewModel
    {
        // Properties => INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private UnitConverterWeightOrVolumeOrOther _allergenValueUnitConverter;
        private NumericFilterOperator _operator;
        private double? _baseValue;
        private readonly IngredientAllergenValueProperty _allergenValueProperty;
        private readonly ListAllergen _listAllergen;

        public IReadOnlyCollection<NumericFilterOperator> Operators { get; }
        public NumericFilterOperator Operator
        {
            get => _operator;
            set
            {
                if (Equals(_operator, value))
                    return;

                _operator = value;
                OnPropertyChanged(nameof(OperatorName));
                OnPropertyChanged();
                // Clears the entered value when the operator changes. If a value was present, the
                // Value setter then sets ValueHasErrors, because it marks a missing value as an
                // error.
                Value = default;
                OperatorHasErrors = value == null;
            }
        }

        public double? Value
        {
            get => ConvertToVisual(_baseValue);
            set
            {
                // The comparison uses the converted visible value, so typing the number already
                // shown changes nothing and raises nothing.
                if (Value == value)
                    return;

                // The input is stored in base units, and the error flag follows whether the user's
                // input is empty.
                _baseValue = ConvertToBase(value);
                ValueHasErrors = !value.HasValue;
                OnPropertyChanged();
            }
        }
        
        public int NumberOfDecimals { get; }

        private bool _valueHasErrors;
        public bool ValueHasErrors
        {
            get => _valueHasErrors;
            private set
            {
                if (_valueHasErrors == value)
                    return;

                _valueHasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        private bool _operatorHasErrors;
        public bool OperatorHasErrors
        {
            get => _operatorHasErrors;
            private set
            {
                if (_operatorHasErrors == value)
                    return;

                _operatorHasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public bool HasErrors
        {
            get => OperatorHasErrors || ValueHasErrors;
        }
        // Properties
        public string OperatorName
        {
            get => Operator?.Name;
        }
        public object OperatorValue
        {
            get => _baseValue;
        }

        // Constructor
        public IngredientAllergenOperatorAndNumericValueViewModel(IngredientAllergenValueProperty allergenValueProperty, ListAllergen listAllergen, UnitConverterWeightOrVolumeOrOther allergenValueUnitConverter)
        {
            _allergenValueUnitConverter = allergenValueUnitConverter;
            _allergenValueProperty = allergenValueProperty;
            _listAllergen = listAllergen;
            // Decimal places come from the recipe composition setting, parsed from JSON. If the
            // application services or the setting are missing, the value falls back to 4.
            NumberOfDecimals = ViewModelBase.ApplicationServices
                ?.UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
                ?.FromJson<int>() ?? 4;
            Operators = NumericFilterOperator.GetAll<NumericFilterOperator>();
            // Going through the setter runs Value = default, but no base value exists yet, so the
            // Value setter returns early and ValueHasErrors stays false until Validate runs.
            Operator = NumericFilterOperator.IsGreaterThan;
        }
        
        // Methods
        public async Task InitializeFilter(IngredientAllergenValueFilter filter)
        {
            // The constructor may receive a null converter, so one is built here from the shared
            // business services. It must exist before Operator is assigned, because the Operator
            // setter clears Value, and that runs the conversions.
            if (_allergenValueUnitConverter == null)
            {
                var allergenValueUnitConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(new BestmixSharedBusinessServices(ViewModelBase.ApplicationServices.SharedBusinessServices));
                _allergenValueUnitConverter = allergenValueUnitConverter;
            }

            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName);
            // Assigned after Operator, whose setter would otherwise clear it. The filter already
            // holds a base value, so the field is written directly, without conversion and without
            // a change event.
            _baseValue = filter.NumericValue;
        }

        public void Validate()
        {
            OperatorHasErrors = Operator == null;
            // Reads the converted value, so a null base value counts as missing.
            ValueHasErrors = !Value.HasValue;
        }

        // Methods => Convert
        private double? ConvertToVisual(double? baseValue)
        {
            // Picks the scaling by the property name. A property not listed here returns the base
            // value unchanged.
            switch (_allergenValueProperty.Name)
            {
                case nameof(IngredientAllergenValueProperty.Percentage):
                case nameof(IngredientAllergenValueProperty.ParticulatePercentage):
                    if (!baseValue.HasValue)
                        return default;

                    // A base fraction of 0.05 is shown as 5.
                    var visualPerc = baseValue.Value * 100;
                    return visualPerc;

                case nameof(IngredientAllergenValueProperty.ParticulateValue):
                    if (!baseValue.HasValue)
                        return default;

                    var visualPartVal = baseValue.Value * Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR;
                    return visualPartVal;

                case nameof(IngredientAllergenValueProperty.MaxCCValue):
                case nameof(IngredientAllergenValueProperty.Value):
                    if (!baseValue.HasValue)
                        return default;

                    // Only weight units are converted. Any other unit type breaks out of the
                    // switch and returns the base value as stored.
                    if (_listAllergen.Unit.UnitType == BestmixUnitType.WeightUnit)
                    {
                        var visualAllergenWhPerWu = _allergenValueUnitConverter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(baseValue, _listAllergen);
                        return visualAllergenWhPerWu;
                    }
                    break;
            }

            return baseValue;
        }
        private double? ConvertToBase(double? visualValue)
        {
            switch (_allergenValueProperty.Name)
            {
                case nameof(IngredientAllergenValueProperty.Percentage):
                case nameof(IngredientAllergenValueProperty.ParticulatePercentage):
                    if (!visualValue.HasValue)
                        return default;

                    // A typed 5 is stored as the fraction 0.05.
                    var basePerc = visualValue.Value / 100;
                    return basePerc;

                case nameof(IngredientAllergenValueProperty.ParticulateValue):
                    if (!visualValue.HasValue)
                        return default;

                    // Exact inverse of the multiplication in ConvertToVisual, so a value read back
                    // returns as typed.
                    var basePartVal = visualValue.Value / Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR;
                    return basePartVal;

                case nameof(IngredientAllergenValueProperty.MaxCCValue):
                case nameof(IngredientAllergenValueProperty.Value):
                    // Mirrors ConvertToVisual: only weight units go through the converter in the
                    // unit system to base direction.
                    if (_listAllergen.Unit.UnitType == BestmixUnitType.WeightUnit)
                    {
                        var baseAllergenWhPerWu = _allergenValueUnitConverter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(visualValue, _listAllergen);
                        return baseAllergenWhPerWu;
                    }
                    break;
            }

            // Other properties and non-weight units store the value exactly as typed.
            return visualValue;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
