/*
 * Models extra constraints as two collections of weighted material entries, one for numerator
 * terms and one for denominator terms. Each entry identifies a material by id, domain type name
 * and concentrate flag, carries a factor, and exposes type checks and the resolved list object
 * derived from those parts. Setters skip unchanged values and otherwise announce every derived
 * property that depends on them. The collection's Find builds a temporary entry and uses its
 * DomainKey, so lookups use the same three-part key as stored entries.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    public class ExtraConstraints : BlobObject
    {
        private ExtraConstraintValueCollection numeratorConstraint;
        private ExtraConstraintValueCollection denominatorConstraint;

        /// <summary>
        /// Both collections start empty rather than null, so callers can add entries without a null
        /// check. The assignments go through the setters, so they also raise change notices.
        /// </summary>
        public ExtraConstraints()
        {
            NumeratorConstraints = new ExtraConstraintValueCollection();
            DenominatorConstraints = new ExtraConstraintValueCollection();
        }

        [DatabaseField]
        [JsonProperty("Num")]
        public ExtraConstraintValueCollection NumeratorConstraints
        {
            get { return numeratorConstraint; }
            set
            {
                // Equals here is object equality: assigning the same instance does nothing, while
                // a different collection instance replaces the current one unless the collection
                // type defines its own equality.
                if (Equals(numeratorConstraint, value))
                    return;
                numeratorConstraint = value;
                NotifyOfPropertyChange( nameof(NumeratorConstraints));
            }
        }

        [DatabaseField]
        [JsonProperty("Denom")]
        public ExtraConstraintValueCollection DenominatorConstraints
        {
            get { return denominatorConstraint; }
            set
            {
                if (Equals(denominatorConstraint, value))
                    return;
                denominatorConstraint = value;
                NotifyOfPropertyChange( nameof(DenominatorConstraints));
            }
        }
    }


    public class ExtraConstraintValue : BlobValue, IHasIsRecipeBase, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasCloneFromId
    {
        private int id;
        private string materialTypeName;
        private bool isConcentrate;
        double factor;
        int? cloneFromId;

        /// <summary>
        /// Id is the first of three domain-key parts and, together with MaterialTypeName, selects
        /// the material. Changing it announces every property built from it.
        /// </summary>
        [RequiredField, ProtectedField, DatabaseField, DomainKeyField(1)]
        [JsonProperty("Id")]
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;
                id = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField, ProtectedField, DatabaseField, DomainKeyField(2)]
        [JsonProperty("MTN")]
        public string MaterialTypeName
        {
            // A null type name is replaced by the Ingredient type name on first read and stored
            // without a change notice. An entry created without a type therefore counts as an
            // ingredient in DomainKey and in the Is... checks.
            get { return materialTypeName ?? (materialTypeName = BestmixDomainType.Ingredient.Name); }
            set
            {
                // The comparison is ordinal, so names that differ only in case count as different
                // and trigger the notices below.
                if (string.Equals(materialTypeName, value, System.StringComparison.Ordinal))
                    return;
                materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(IsRecipe));
                NotifyOfPropertyChange(nameof(IsRecipeBase));
                NotifyOfPropertyChange(nameof(IsProduct));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IsProductMaster));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// The concentrate flag is the third key part, so the same material and type with
        /// IsConcentrate true and false give two distinct keys.
        /// </summary>
        [ProtectedField, DatabaseField, DomainKeyField(3)]
        [JsonProperty("C")]
        [FieldToken("Field_Concentrate")]
        public bool IsConcentrate
        {
            get { return isConcentrate; }
            set
            {
                if (isConcentrate == value)
                    return;
                isConcentrate = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        [JsonIgnore]
        public global::Norrorel.Framework.NorrorelEnums.NorrorelDomainType MaterialType => global::Norrorel.Framework.NorrorelEnums.NorrorelDomainType.GetByName(MaterialTypeName);
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsProductMaster => DomainTypeHelper.IsProductMaster(MaterialTypeName);

        /// <summary>
        /// Looks up the list object of the type's ListObjectType by Id on every read. It yields
        /// null when the lookup result is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType.ListObjectType, Id) as IMaterial;

        /// <summary>
        /// Null whenever the resolved material is not a ListIngredient.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => Material as ListIngredient;

        /// <summary>
        /// Sets Id before the type name. Each assignment raises its own notices, so a listener can
        /// see the new Id paired with the old type in between.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        public ExtraConstraintValue() { }

        /// <summary>
        /// Goes through SetMaterial and the IsConcentrate setter so the same change checks apply.
        /// The collection's Find also uses it to build lookup keys.
        /// </summary>
        public ExtraConstraintValue(string materialTypeName, int id, bool isConcentrate = false)
            : this()
        {
            SetMaterial(id, materialTypeName);
            IsConcentrate = isConcentrate;
        }

        [DatabaseField]
        [FieldToken("Field_Factor")]
        [JsonProperty("F")]
        public double Factor
        {
            get { return factor; }
            set
            {
                // The double comparison is exact, so even a tiny rounding difference counts as a
                // change and raises a notice.
                if( factor == value ) return;
                factor = value;
                NotifyOfPropertyChange(nameof(Factor));
            }
        }

        /// <summary>
        /// Unlike the other stored properties this has no DatabaseField attribute, only a JSON
        /// name, and it is not part of the domain key.
        /// </summary>
        [JsonProperty("CID")]
        public int? CloneFromId
        {
            get => cloneFromId;
            set
            {
                if (cloneFromId == value)
                {
                    return;
                }

                cloneFromId = value;
                NotifyOfPropertyChange(nameof(CloneFromId));
            }
        }
    }

    public class ExtraConstraintValueCollection : BlobValueCollection<ExtraConstraintValue>
    {
        /// <summary>
        /// Builds a temporary entry so the key comes from the same DomainKey code as stored
        /// entries. For example, Find(5, null) looks up id 5, the Ingredient type name and false,
        /// because the getter fills in the default type.
        /// </summary>
        public ExtraConstraintValue Find(int materialId, string domainTypeName, bool isConcentrate = false)
        {
            return GetByDomainKey(new ExtraConstraintValue(domainTypeName, materialId, isConcentrate).DomainKey);
        }
    }
}
