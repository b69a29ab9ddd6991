/*
 * Keeps the ingredients assigned to an owning record as a blob list, where the collection adds
 * only constructors. Each entry stores only an IngredientId, builds its key from that id and looks
 * up the ingredient list object on first read. Changing the id raises notices for Ingredient,
 * DomainKey and IngredientId.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using Norrorel.Framework.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
    public class AssignedIngredientsCollection : BlobValueCollection<AssignedIngredientsIngredientValue>
    {
        public AssignedIngredientsCollection() : base()
        {
        }

        public AssignedIngredientsCollection(IEnumerable<AssignedIngredientsIngredientValue> assignedIngredients) : base(assignedIngredients)
        {
            
        }
    }

    /// <summary>
    /// One ingredient assigned to the owning record, keyed by IngredientId.
    /// </summary>
    public class AssignedIngredientsIngredientValue : BlobValue
    {
        #region Fields
        private int _ingredientId;
        /// <summary>
        /// Holds the resolved ingredient; null means it has not been looked up yet for the current
        /// id.
        /// </summary>
        private ListIngredient IngredientCache;
        #endregion


        #region Properties


        /// <summary>
        /// Key, required and protected, and stored under "IngredientId".
        /// </summary>
        [DatabaseField, ProtectedField, DomainKeyField(1), RequiredField,JsonProperty("IngredientId")]
        public int IngredientId
        {
            get { return _ingredientId; }
            set
            {
                if (_ingredientId == value)
                    return;

                _ingredientId = value;
                // Cleared so that the next read of Ingredient resolves the new id instead of
                // returning the old ingredient.
                IngredientCache = null;
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }
        [JsonIgnore]
        public ListIngredient Ingredient => IngredientCache ?? (IngredientCache = GetListObject<ListIngredient>(IngredientId));

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(IngredientId);

        #endregion
    }
}
