/*
 * Edits one filter condition on an ingredient allergen property whose value is an enum: a
 * foreign-key operator plus one enum member taken from the members that fit the property. The
 * constructor fills the choice list for the Present or CrossContamination property and preselects
 * IsIn and Yes. InitializeFilter then replaces the operator and value with those of a stored
 * filter. Setting Operator or EditValue raises change events for the property and for its name
 * form, and it updates the matching error flag. Each flag change also raises HasErrors, so
 * bindings see the combined error state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class IngredientAllergenOperatorAndEnumValueViewModel : IIngredientAllergenOperatorAndValueViewModel
    {
        // Properties => INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public IngredientAllergenOperatorAndEnumValueViewModel(IngredientAllergenValueProperty value)
        {
            Operator = ForeignKeyFilterOperator.IsIn;
            // The operator list holds every ForeignKeyFilterOperator member and is fixed after
            // construction.
            Operators = ForeignKeyFilterOperator.GetAll<ForeignKeyFilterOperator>().ToReadOnlyCollection();
            // The cases compare the member's Name with the identifier of the static field, so a
            // match needs those two strings to be equal.
            switch (value.Name)
            {
                case nameof(IngredientAllergenValueProperty.Present):
                    Values.AddRange(AllergenPresent.GetAll<AllergenPresent>());
                    EditValue = AllergenPresent.Yes;
                    break;

                case nameof(IngredientAllergenValueProperty.CrossContamination):
                    Values.AddRange(AllergenCrossContamination.GetAll<AllergenCrossContamination>());
                    EditValue = AllergenCrossContamination.Yes;
                    break;

                default:
                    // No other property has an enum value list, so constructing for it fails.
                    throw new System.NotSupportedException();
            }

            // Operator and EditValue are both set by now, so both error flags end false.
            Validate();
        }

        /// <summary>
        /// Does its work synchronously and returns a completed task, matching the asynchronous
        /// signature the numeric variant needs for the shared interface.
        /// </summary>
        public Task InitializeFilter(IngredientAllergenValueFilter filter)
        {
            NorrorelEnum enumValue;
            // The stored enum name is resolved against the enum for the filter's property. The
            // operator is restored from the filter's operator name.
            switch (filter.PropertyName)
            {
                case nameof(IngredientAllergenValueProperty.Present):
                    enumValue = NorrorelEnum.GetByName<AllergenPresent>(filter.EnumValue);
                    break;

                case nameof(IngredientAllergenValueProperty.CrossContamination):
                    enumValue = NorrorelEnum.GetByName<AllergenCrossContamination>(filter.EnumValue);
                    break;

                default:
                    // A filter for any other property cannot be restored.
                    throw new System.NotSupportedException();
            }
            // Both assignments go through the setters, so change events fire and the error flags
            // are refreshed.
            EditValue = enumValue;
            Operator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(filter.OperatorName);

            return Task.CompletedTask;
        }

        private ForeignKeyFilterOperator _operator;
        public ForeignKeyFilterOperator Operator
        {
            get => _operator;
            set
            {
                if (Equals(_operator, value))
                    return;

                _operator = value;
                // OperatorName is derived from Operator, so bindings to it are notified here as
                // well.
                OnPropertyChanged(nameof(OperatorName));
                OnPropertyChanged();
                // A null operator marks the operator as invalid, and HasErrors is raised through
                // the flag's setter.
                OperatorHasErrors = value == null;
            }
        }

        public string OperatorName
        {
            get => Operator?.Name;
        }

        /// <summary>
        /// The filter value is the enum member's name string, not the member itself.
        /// </summary>
        public object OperatorValue
        {
            get => EditValue?.Name;
        }

        public ReadOnlyCollection<ForeignKeyFilterOperator> Operators { get; }

        private NorrorelEnum _editValue;
        public NorrorelEnum EditValue
        {
            get => _editValue;
            set
            {
                if (Equals(_editValue, value))
                    return;

                _editValue = value;
                OnPropertyChanged(nameof(OperatorValue));
                OnPropertyChanged();
                ValueHasErrors = value == null;
            }
        }
        
        /// <summary>
        /// Created at declaration because the constructor adds to it before any setter could assign
        /// it.
        /// </summary>
        private NorrorelObservableCollection<NorrorelEnum> _values = new NorrorelObservableCollection<NorrorelEnum>();
        public NorrorelObservableCollection<NorrorelEnum> Values
        {
            get => _values;
            private set
            {
                if (Equals(_values, value))
                    return;

                _values = value;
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
                // HasErrors is computed from both flags, so its change is raised whenever either
                // flag changes.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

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

        public bool HasErrors
        {
            get => OperatorHasErrors || ValueHasErrors;
        }

        /// <summary>
        /// Recomputes both flags from the current values; a null operator or value sets its flag.
        /// </summary>
        public void Validate()
        {
            OperatorHasErrors = Operator == null;
            ValueHasErrors = EditValue == null;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
