/*
 * Lets the user pick which allergen property a filter tests, and supplies the matching
 * operator-and-value editor for that property. Setting Property records whether the property
 * choice is missing. It also swaps OperatorAndValueViewModel for an enum or a numeric editor,
 * built from the allergen and unit converter given to the constructor. InitializeFilter restores a
 * saved filter by selecting the property first and then passing the same filter to the editor that
 * choice produced. HasErrors combines the property error, a missing editor and the editor's own
 * errors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class IngredientAllergenPropertySubViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
    {
        private readonly UnitConverterWeightOrVolumeOrOther _allergenValueUnitConverter;
        /// <summary>
        /// Allergen whose properties are being filtered; it is handed only to numeric editors,
        /// together with the unit converter.
        /// </summary>
        private readonly ListAllergen _listAllergen;
        private IngredientAllergenValueProperty _property;

        public event PropertyChangedEventHandler PropertyChanged;

        public IReadOnlyCollection<IngredientAllergenValueProperty> Properties
        {
            get => _properties;
            private set
            {
                if (Equals(_properties, value))
                    return;

                _properties = value;
                OnPropertyChanged(nameof(Properties));
            }
        }
        private IReadOnlyCollection<IngredientAllergenValueProperty> _properties;

        public IIngredientAllergenOperatorAndValueViewModel OperatorAndValueViewModel
        {
            get => _operatorAndValueViewModel;
            private set
            {
                if (Equals(_operatorAndValueViewModel, value))
                    return;

                _operatorAndValueViewModel = value;
                // HasErrors reads the editor, so bindings on HasErrors are told to refresh as
                // well.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(OperatorAndValueViewModel));
            }
        }
        private IIngredientAllergenOperatorAndValueViewModel _operatorAndValueViewModel;

        public IngredientAllergenValueProperty Property
        {
            get => _property;
            set
            {
                if (Equals(_property, value))
                    return;

                _property = value;
                OnPropertyChanged(nameof(Property));
                // A null choice is an operator error, and any non-null choice clears it.
                OperatorHasErrors = value is null;

                if (value is not null)
                {
                    // Names are matched as text. Present and CrossContamination get an enum
                    // editor, and the five numeric names get a numeric editor. Any other name
                    // keeps the current editor, so switching from Value to an unlisted property
                    // leaves the numeric editor in place.
                    OperatorAndValueViewModel = (value.Name) switch
                    {
                        "Present" or nameof(IngredientAllergenValueProperty.CrossContamination) => new IngredientAllergenOperatorAndEnumValueViewModel(value),
                        nameof(IngredientAllergenValueProperty.Value) or nameof(IngredientAllergenValueProperty.ParticulatePercentage) or nameof(IngredientAllergenValueProperty.ParticulateValue) or nameof(IngredientAllergenValueProperty.MaxCCValue) or nameof(IngredientAllergenValueProperty.Percentage) => new IngredientAllergenOperatorAndNumericValueViewModel(value, _listAllergen, _allergenValueUnitConverter),
                        _ => OperatorAndValueViewModel
                    };
                }
                else OperatorAndValueViewModel = null;
            }
        }

        public bool OperatorHasErrors
        {
            get => _operatorHasErrors;
            private set
            {
                if (_operatorHasErrors == value)
                    return;

                _operatorHasErrors = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(OperatorHasErrors));
            }
        }
        private bool _operatorHasErrors;

        /// <summary>
        /// True when no property is chosen, when no editor exists, or when the editor reports
        /// errors. For example, Present with an error-free enum editor gives false.
        /// </summary>
        public bool HasErrors => OperatorHasErrors || OperatorAndValueViewModel is null || OperatorAndValueViewModel.HasErrors;

        public IngredientAllergenPropertySubViewModel(ListAllergen listAllergen, UnitConverterWeightOrVolumeOrOther allergenValueUnitConverter)
        {
            _listAllergen = listAllergen;
            _allergenValueUnitConverter = allergenValueUnitConverter;
            // Offers every value of the property enum as a choice.
            Properties = NorrorelEnum.GetAll<IngredientAllergenValueProperty>();
        }

        /// <inheritdoc />
        public async Task InitializeFilter(IngredientAllergenValueFilter filter)
        {
            // Setting Property builds the editor, and that must happen before the filter can be
            // passed on below.
            Property = NorrorelEnum.GetByName<IngredientAllergenValueProperty>(filter.PropertyName);

            if (OperatorAndValueViewModel is not null)
                await OperatorAndValueViewModel.InitializeFilter(filter);
        }

        public void Validate()
        {
            OperatorHasErrors = Property is null;
            // The editor validates only if one exists, and a missing editor is already counted by
            // HasErrors.
            OperatorAndValueViewModel?.Validate();
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
