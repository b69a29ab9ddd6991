/*
 * Holds the compare choices that the controller's Open reads: the ingredient id, the overlay
 * option name, and the chosen customer and site. Each setter ignores a value equal to the current
 * one and otherwise raises a change notification for the property. The Ingredient list object is
 * derived from the id.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients.CompareIngredient
{
    public class CompareIngredientSelections : OverwritableObjectWithListObjects
    {
        private int? _ingredientId;
        private string _overlayOptionName;
        private ListCustomer _customer;
        private ListSite _site;

        /// <summary>
        /// Ingredient is derived from this id, so it is notified as changed too.
        /// </summary>
        public int? IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        /// <summary>
        /// Looked up from the list objects on each read, using the nullable id.
        /// </summary>
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public string OverlayOptionName
        {
            get => _overlayOptionName;
            set
            {
                if (_overlayOptionName == value)
                {
                    return;
                }

                _overlayOptionName = value;
                NotifyOfPropertyChange();
            }
        }

        public ListCustomer Customer
        {
            get => _customer;
            set
            {
                // The static Equals handles null on either side and uses any Equals override of
                // the list type.
                if (Equals(_customer, value))
                {
                    return;
                }

                _customer = value;
                NotifyOfPropertyChange();
            }
        }

        public ListSite Site
        {
            get => _site;
            set
            {
                if (Equals(_site, value))
                {
                    return;
                }

                _site = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
