/*
 * Groups the ingredient-list settings for one combination of label definition, declaration set and
 * optional alternative set; together these three form its domain key. Each id setter announces the
 * key, the looked-up list object and itself, since the key and the lookups are computed from the
 * ids. Collection holds the per-layout-component details. Two id-keyed dictionaries of declaration
 * ingredients and categories can be attached alongside. ListIngredientsSettings finds an instance
 * by rebuilding this key from the three ids.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs.Labels
{
    public class ListIngredientsSettingValue : BlobValue
    {
        public ListIngredientsSettingValue()
        {
            // Starts with an empty list so a new value can be filled without a null check. The
            // setter can still replace it with null.
            Collection = new List<LabelingComponentSettingsIngredientDetailsValue>();
        }

        [JsonIgnore]
        public override string DomainKey
        {
            // Built from all three ids in DomainKeyField order 1 to 3. Changing any one of them
            // changes the key under which the owning collection finds this value.
            get { return OverwritableObject.CreateDomainKey(LabelDefinitionId, DeclarationSetId, AlternativeSetId); }
        }

        [DomainKeyField(1), DatabaseField, JsonProperty()]
        public int LabelDefinitionId
        {
            get { return _labelDefinitionId; }
            set
            {
                if (_labelDefinitionId == value)
                    return;
                _labelDefinitionId = value;
                // DomainKey and LabelDefinition are both computed from this id, so they are
                // announced before the id itself.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("LabelDefinition");
                NotifyOfPropertyChange("LabelDefinitionId");
            }
        }
        private int _labelDefinitionId;

        [JsonIgnore]
        public ListLabelDefinition LabelDefinition
        {
            get { return GetListObject<ListLabelDefinition>(LabelDefinitionId, true); }
        }


        [DomainKeyField(2), DatabaseField, JsonProperty()]
        public int DeclarationSetId
        {
            get { return _declarationSetId; }
            set
            {
                if (_declarationSetId == value)
                    return;
                _declarationSetId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DeclarationSet");
                NotifyOfPropertyChange("DeclarationSetId");
            }
        }
        private int _declarationSetId;

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            get { return GetListObject<ListDeclarationSet>(DeclarationSetId, true); }
        }


        [DomainKeyField(3), DatabaseField, JsonProperty()]
        public int? AlternativeSetId
        {
            get { return _alternativeSetId; }
            set
            {
                // Nullable comparison: null equals only null, so switching between null and a set
                // id counts as a change and notifies.
                if (_alternativeSetId == value)
                    return;
                _alternativeSetId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("AlternativeSet");
                NotifyOfPropertyChange("AlternativeSetId");
            }
        }
        private int? _alternativeSetId;

        [JsonIgnore]
        public ListAlternativeSet AlternativeSet
        {
            get { return GetListObject<ListAlternativeSet>(AlternativeSetId, true); }
        }


        [DatabaseField, JsonProperty()]
        public List<LabelingComponentSettingsIngredientDetailsValue> Collection
        {
            get { return _collection; }
            set
            {
                // List does not override Equals, so only reassigning the same instance is ignored.
                // Contents are not compared, and edits made inside the list raise no notice here.
                if (Equals(_collection, value))
                    return;
                _collection = value;
                NotifyOfPropertyChange("Collection");
            }
        }
        private List<LabelingComponentSettingsIngredientDetailsValue> _collection;

        /// <summary>
        /// Unlike the keyed fields and Collection, this dictionary and DeclarationCategoriesById
        /// carry no DatabaseField or JsonProperty attribute. A caller sets them as id-to-object
        /// maps.
        /// </summary>
        public Dictionary<int, DeclarationIngredient> DeclarationIngredientsById
        {
            get { return _declarationIngredientsById; }
            set
            {
                // Reference comparison, as with Collection: a new dictionary holding the same
                // entries still replaces the old one and notifies.
                if (Equals(_declarationIngredientsById, value))
                    return;
                _declarationIngredientsById = value;
                NotifyOfPropertyChange("DeclarationIngredientsById");
            }
        }
        private Dictionary<int, DeclarationIngredient> _declarationIngredientsById;

        public Dictionary<int, DeclarationCategory> DeclarationCategoriesById
        {
            get { return _declarationCategoriesById; }
            set
            {
                if (Equals(_declarationCategoriesById, value))
                    return;
                _declarationCategoriesById = value;
                NotifyOfPropertyChange("DeclarationCategoriesById");
            }
        }
        private Dictionary<int, DeclarationCategory> _declarationCategoriesById;
    }
}
