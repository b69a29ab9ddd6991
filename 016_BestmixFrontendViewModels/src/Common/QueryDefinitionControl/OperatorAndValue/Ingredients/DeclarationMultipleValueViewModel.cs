/*
 * Holds the state of a multi-value declaration selection and raises PropertyChanged when it
 * changes: the chosen ids, whether everything is selected, and the label shown for it. The setters
 * are private, so instances get their state from the two static factories. CreateAllSelected uses
 * a fixed label. CreateSomeSelected builds the label from the number of ids, and for exactly one
 * id it looks that item up in the list object cache. ToString returns the label, so a control that
 * shows the object as a string shows that text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients
{
    public class DeclarationMultipleValueViewModel : INotifyPropertyChanged
    {
        // Properties => INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private List<int> _ids;
        public List<int> Ids
        {
            get => _ids;
            private set
            {
                // Equals on two lists compares references, so assigning a different list that
                // holds the same ids still counts as a change.
                if (Equals(_ids, value))
                    return;

                _ids = value;
                OnPropertyChanged();
            }
        }

        private string _displayText;
        public string DisplayText
        {
            get => _displayText;
            private set
            {
                if (string.Equals(_displayText, value))
                    return;

                _displayText = value;
                OnPropertyChanged();
            }
        }

        private bool _allSelected;
        public bool AllSelected
        {
            get => _allSelected;
            private set
            {
                if (_allSelected == value)
                    return;

                _allSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Parameterless so the object initializers in the factories can set the private setters
        /// after construction.
        /// </summary>
        public DeclarationMultipleValueViewModel()
        {
        }

        /// <summary>
        /// The ids are stored as given, and the label is the fixed all-selected text whatever their
        /// number.
        /// </summary>
        public static DeclarationMultipleValueViewModel CreateAllSelected(List<int> ids)
        {
            return new DeclarationMultipleValueViewModel
            {
                Ids = ids,
                AllSelected = true,
                DisplayText = (string)BestmixToken.UILabel_AllSelected
            };
        }

        public static DeclarationMultipleValueViewModel CreateSomeSelected(List<int> ids, IListObjectCache listObjectCache, IngredientDeclarationOption declarationOption)
        {
            var result = new DeclarationMultipleValueViewModel
            {
                Ids = ids,
                AllSelected = false
            };

            // There are three cases. Null or empty ids give the entity-selection prompt, which
            // names the declaration option in lower case. Exactly one id shows that item's display
            // value. Any other count uses the count label, so three ids give the number-of-items
            // label with 3. A null list always takes the first branch, so the `?? 0` fallback is
            // never what supplies the count.
            result.DisplayText = ids.IsNullOrEmpty() ? NorrorelTranslateToken.UILabel_EntitySelection.WithParamsToLower(declarationOption.TranslateToken).TokenTranslatedValue :
                ids.Count == 1 ? GetDisplayTextForSingle(listObjectCache, declarationOption, ids) : 
                NorrorelTranslateToken.UILabel_NumberOfItemsSelected.WithParams(ids?.Count ?? 0).TokenTranslatedValue;

            return result;
        }

        private static string GetDisplayTextForSingle(IListObjectCache listObjectCache, IngredientDeclarationOption declarationOption, List<int> ids)
        {
            // Single throws unless the list has exactly one element, which the Count == 1 check in
            // the caller ensures.
            var id = ids.Single();
            var listObject = GetListBasedOnDomainType(listObjectCache, declarationOption, id);
            // The cached object is cast to IHasDisplayValue, so an object that does not implement
            // it makes the cast throw.
            return ((IHasDisplayValue)listObject).DisplayValue;
        }

        /// <summary>
        /// Only origins and allergens map to a cached list type. Any other option throws
        /// ArgumentException, so CreateSomeSelected fails for such an option when exactly one id is
        /// given.
        /// </summary>
        private static IListObject GetListBasedOnDomainType(IListObjectCache listObjectCache, IngredientDeclarationOption declarationOption, int domainId)
        {
            if (IngredientDeclarationOption.DeclarationOrigins.Equals(declarationOption))
                return listObjectCache.Get<ListOrigin>(domainId);

            if (IngredientDeclarationOption.DeclarationAllergens.Equals(declarationOption))
                return listObjectCache.Get<ListAllergen>(domainId);

            throw new System.ArgumentException();
        }

        // Overrides
        public override string ToString()
        {
            return DisplayText;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
