/*
 * Wraps an optional allergen together with the text shown for it. A selection control can then
 * show either the allergen's DisplayValue or, when no allergen is set, a translated
 * entity-selection label for the Allergen domain type.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Annotations;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class IngredientAllergenValue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ListAllergen Allergen
        {
            get => _allergen;
            set
            {
                if (Equals(_allergen, value))
                    return;

                _allergen = value;
                // Assigning Allergen directly leaves DisplayText as it was; only SetAllergen keeps
                // the two in step.
                OnPropertyChanged(nameof(Allergen));
            }
        }
        private ListAllergen _allergen;

        public string DisplayText
        {
            get => _displayText;
            private set
            {
                // Ordinal comparison treats texts that differ only in case as a change and raises
                // the event.
                if (string.Equals(_displayText, value, StringComparison.Ordinal))
                    return;

                _displayText = value;
                OnPropertyChanged(nameof(DisplayText));
            }
        }
        private string _displayText;

        public IngredientAllergenValue([CanBeNull] ListAllergen allergen) => SetAllergen(allergen);

        private void SetAllergen([CanBeNull] ListAllergen allergen)
        {
            Allergen = allergen;
            // With null, the text comes from the UILabel_EntitySelection token filled with the
            // Allergen domain type in lower case; otherwise it is the allergen's DisplayValue.
            DisplayText = allergen is null ? NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(BestmixDomainType.Allergen).TokenTranslatedValue : Allergen.DisplayValue;
        }

        /// <summary>
        /// Controls that render the object through ToString show the same text as DisplayText.
        /// </summary>
        public override string ToString() => DisplayText;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
