/*
 * Holds an operator and a free-text value for a string filter row. The constructor gathers the
 * text operators and, for the two framework push-pull query definition types, adds one matching
 * framework operator. It keeps that list in its first order beside an observable copy that the UI
 * sees. ApplyAllowedOperators lets a helper change the visible list and then moves Operator onto
 * an operator that is still listed. Framework operators need no text, so the value input is hidden
 * for them and is not required by Validate.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.SyncConfiguration;

using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared
{
    [AddINotifyPropertyChangedInterface]
    public class StringOperatorAndValueViewModel : IOperatorAndValueViewModel, ISyncConfigurationFilterOperatorAndValueViewModel
    {        
        private readonly List<NorrorelEnum> _operatorsInOriginalOrder;
        private readonly ObservableCollection<NorrorelEnum> _operators;

        private NorrorelEnum _operator;
        private string _value;

        [AlsoNotifyFor(nameof(HasErrors))]
        public bool OperatorHasErrors { get; private set; }

        [AlsoNotifyFor(nameof(HasErrors))]
        public bool ValueHasErrors { get; private set; }

        public StringOperatorAndValueViewModel(int maxLength = default, bool doTrim = default, BestmixQueryDefinitionType queryDefinitionType = default)
        {
            var operators = new List<NorrorelEnum>();
            StringFilterOperator.GetTextOperators().ForEach(operators.Add);
            // Types are compared by Name; a null or any other type adds no framework operator.
            if (queryDefinitionType?.Name == BestmixQueryDefinitionType.FormulaPushPullFrameworkQueryDefinition.Name)
            {
                operators.Add(EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe);
            }
            else if (queryDefinitionType?.Name == BestmixQueryDefinitionType.IngredientPushPullFrameworkQueryDefinition.Name)
            {
                operators.Add(EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient);
            }

            // The unchanged list is handed to the helper together with the visible collection each
            // time allowed operators are applied.
            _operatorsInOriginalOrder = operators;
            _operators = new ObservableCollection<NorrorelEnum>(operators);
            // The read-only wrapper shows the same _operators instance, so changes the helper
            // makes to it appear in Operators.
            Operators = new ReadOnlyObservableCollection<NorrorelEnum>(_operators);

            // Set through the property, so the error flag is cleared here as well.
            Operator = StringFilterOperator.Contains;
            MaxLength = maxLength;
            DoTrim = doTrim;
        }

        public ReadOnlyObservableCollection<NorrorelEnum> Operators { get; }

        [AlsoNotifyFor(nameof(IsValueVisible))]
        public NorrorelEnum Operator
        {
            get => _operator;
            set
            {
                if (Equals(_operator, value)) { return; }
                _operator = value;

                OperatorHasErrors = false;
            }
        }

        /// <summary>
        /// Compared by reference against the two framework operator instances.
        /// </summary>
        public bool IsValueVisible => Operator != EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe
            && Operator != EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient;

        public string Value
        {
            get => _value;
            set
            {
                // The incoming untrimmed text is compared with the stored, possibly trimmed text.
                // With DoTrim on and "abc" stored, setting " abc " is not equal, so it is trimmed
                // back to "abc" and the error flag is cleared.
                if (string.Equals(_value, value, System.StringComparison.Ordinal)) { return; }
                _value = DoTrim ? value?.Trim() : value;
                ValueHasErrors = false;
            }
        }

        public bool HasErrors => OperatorHasErrors || ValueHasErrors;

        public int MaxLength { get; }
        public bool DoTrim { get; }

        /// <summary>
        /// Can be called more than once; each call starts from the same first-order list.
        /// </summary>
        public void ApplyAllowedOperators(IReadOnlyCollection<string> allowedOperatorNames)
        {
            var helper = new OperatorAndValueViewModelHelper(_operators, _operatorsInOriginalOrder);
            helper.ApplyAllowedOperators(allowedOperatorNames);

            // If nothing is allowed, FirstOrDefault gives null, so the next Validate marks the
            // operator as an error.
            if (Operator == null || _operators.Contains(Operator) == false)
            {
                Operator = _operators.FirstOrDefault();
            }
        }

        public void Validate()
        {
            OperatorHasErrors = Operator == null;
            // Text is required for every operator other than the two framework ones. A null
            // operator also counts here, so it flags both the operator and an empty value.
            ValueHasErrors = Operator != EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe && Operator != EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient && Value.IsNullOrEmpty();
        }
    }
}
