/*
 * Holds a price value for one ingredient pricelist together with a read-only flag, and resolves
 * the pricelist from its id through GetListObject on each read. Setters skip unchanged values and
 * notify for their own name, and the id setter also notifies for the resolved IngredientPricelist.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class IngredientPricelistPriceVisualValue: OverwritableObjectWithListObjects, IMetaModelObject
    {
        private PriceVisualValue _visualValue;
        private bool _isReadonly;
        private int _ingredientPricelistId;

        public IngredientPricelistPriceVisualValue()
        {
            // Starts with a fresh PriceVisualValue so VisualValue is not null on a new instance.
            VisualValue = new PriceVisualValue();
        }

        public PriceVisualValue VisualValue
        {
            get { return _visualValue; }
            set
            {
                // object.Equals defers to whatever equality PriceVisualValue defines, and changing
                // members of the held instance raises nothing here.
                if (Equals(_visualValue, value))
                    return;

                _visualValue = value;
                NotifyOfPropertyChange("VisualValue");
            }
        }

        public bool IsReadonly
        {
            get { return _isReadonly; }
            set
            {
                if (_isReadonly == value)
                    return;

                _isReadonly = value;
                NotifyOfPropertyChange("IsReadonly");
            }
        }

        public int IngredientPricelistId
        {
            get { return _ingredientPricelistId; }
            set
            {
                if (_ingredientPricelistId == value)
                    return;

                _ingredientPricelistId = value;
                // The resolved pricelist depends on this id, so bindings to it are told to read it
                // again.
                NotifyOfPropertyChange("IngredientPricelist");
                NotifyOfPropertyChange("IngredientPricelistId");
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);
    }
}
