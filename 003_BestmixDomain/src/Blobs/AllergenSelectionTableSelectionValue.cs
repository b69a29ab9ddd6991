/*
 * Selection of one allergen selection table, stored as a blob value with a default flag. The table
 * id is the only key part, and it also serves as EntityId, so the owning collection can match
 * references by that id. The table list object and the display text are resolved from the id, and
 * setting the id raises notifications for every property computed from it.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class AllergenSelectionTableSelectionValue : BlobValue
    {

        /// <summary>
        /// One-part key: two selections of the same table produce the same key.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.AllergenSelectionTableId);

        private int _allergenSelectionTableId;
        [ProtectedField]
        [DatabaseField]
        [DomainKeyField(1)]
        [RequiredField] 
        [FieldToken("Field_AllergenSelectionTable")] 
        [JsonProperty("Id")] 
        public int AllergenSelectionTableId
        {
            get => _allergenSelectionTableId;
            set
            {
                // Returns early on an unchanged id, so none of the four notifications below fires
                // for a repeated assignment.
                if (_allergenSelectionTableId == value) return;
                _allergenSelectionTableId = value;

                // DomainKey, AllergenSelectionTable and EntityId all read this id, so each one is
                // notified when it changes.
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.DomainKey));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.AllergenSelectionTable));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.EntityId));
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.AllergenSelectionTableId));
            }
        }

        [JsonIgnore]
        public ListAllergenSelectionTable AllergenSelectionTable => 
            base.GetListObject<ListAllergenSelectionTable>(this.AllergenSelectionTableId, true);

        /// <summary>
        /// Alias of the table id; the collection's RemoveCustomBlobReference finds values through
        /// this property.
        /// </summary>
        [JsonIgnore]
        public int EntityId => this.AllergenSelectionTableId;

        /// <summary>
        /// Decides the delete rule for this table's reference: default selections cascade, while
        /// the rest are set to null and can be removed.
        /// </summary>
        private bool _isDefault;
        [DatabaseField]
        [FieldToken("Field_Default")] 
        [JsonProperty("Def")]
        public bool IsDefault
        {
            get => _isDefault;

            set
            {
                if (_isDefault == value) return;
                _isDefault = value;
                this.NotifyOfPropertyChange(CoreExtensions.GetPropertyName(() => this.IsDefault));
            }
        }

        /// <summary>
        /// Uses the resolved table's DisplayValue, so the text follows the table list object rather
        /// than the stored id.
        /// </summary>
        public override string ToString()
        {
            return this.AllergenSelectionTable.DisplayValue;
        }

    }
}
