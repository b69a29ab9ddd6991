/*
 * Represents one row of a declaration composition tree. The row holds a material reference (type
 * name plus id), its parent tree item, and the per-row declaration settings: declare-as,
 * percentage calculation, declaration ingredient, overwritten values and declaration method.
 * Persisted fields carry DatabaseField and short JSON keys. Display and state properties are
 * recomputed on every read from those fields and from list-object lookups. Each setter returns
 * early when the value is unchanged, otherwise it re-notifies every derived property that reads
 * the field, so bound columns refresh together. Declaration values come from the overwritten list
 * when one is set and from the ingredient values otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;


namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// One row of the composition tree view; the IHierarchicalTreeListViewItem keys are copied from
    /// another tree item in the full constructor.
    /// </summary>
    public class RecipeDeclarationCompositionValue : OverwritableObjectWithListObjects,
        IHierarchicalTreeListViewItem,
        IHasDomainKey, IHasSetMaterial, IHasDeclarationValues
    {
        private int _id;

        [DatabaseField]
        [RequiredField]
        [JsonProperty("Id")]
        public int Id
        {
            get => _id;
            // The material lookup, the domain key, the typed id and the customer, site, version
            // and status columns all read Id, so all of them are re-notified on change.
            set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _materialTypeName;

        [DatabaseField]
        [RequiredField]
        [JsonProperty("MTN")]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // The comparison ignores case, so assigning "recipe" over "Recipe" is treated as
                // no change and keeps the old casing stored.
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(IsRecipeBaseRow));
                NotifyOfPropertyChange(nameof(IsDeclareAsReadonly));
                NotifyOfPropertyChange(nameof(CanSelectDeclarationIngredient));
                NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Resolved by name on each read, so it always follows the current MaterialTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// The `as` cast yields null when the looked-up list object is missing or does not
        /// implement IMaterial; the dependent columns below rely on that null.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        [JsonIgnore] public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Id is assigned before the type name, and each setter notifies on its own, so observers
        /// briefly see the new id paired with the old type name.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }


        private HierarchicalCompositionItem _parent;

        [DatabaseField]
        [RequiredField]
        [JsonProperty("P")]
        public HierarchicalCompositionItem Parent
        {
            get => _parent;
            set
            {
                // Equals(object, object) uses the parent type's own equality, so assigning an
                // equal but distinct parent raises nothing.
                if (Equals(_parent, value))
                {
                    return;
                }
                _parent = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Parent));
            }
        }

        [JsonIgnore]
        public string DomainKey
        {
            // The key is built from "type:id", for example "Recipe:42". When a parent is set, the
            // parent's HierarchicalId is passed as well, so the same material under two parents
            // gets two different keys.
            get
            {
                if (Parent != null)
                {
                    return CreateDomainKey($"{MaterialTypeName}:{Id}", Parent.HierarchicalId);
                }
                return CreateDomainKey($"{MaterialTypeName}:{Id}");
            }
        }

        private string _declareAsName;

        [DatabaseField]
        [JsonProperty("DA")]
        [EnumNameField(nameof(DeclareAs))]
        public string DeclareAsName
        {
            get => _declareAsName;
            set
            {
                if (string.Equals(_declareAsName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // DeclareAs, the read-only flags, ingredient selection and the display text all
                // depend on this name, hence the wide notification list.
                _declareAsName = value;
                NotifyOfPropertyChange(nameof(DeclareAs));
                NotifyOfPropertyChange(nameof(HasData));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(IsDeclareAsReadonly));
                NotifyOfPropertyChange(nameof(IsCalculationOfPercentageReadonly));
                NotifyOfPropertyChange(nameof(CanSelectDeclarationIngredient));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
                NotifyOfPropertyChange(nameof(DeclareAsName));
            }
        }


        /// <summary>
        /// Typed view over DeclareAsName, looked up by name on each read.
        /// </summary>
        [JsonIgnore]
        public RecipeDeclarationDeclareAs DeclareAs
        {
            get
            {
                return RecipeDeclarationDeclareAs.GetByName(DeclareAsName);
            }
            set
            {
                // The equality check is on the resolved value, so setting a different name that
                // resolves to the same entry is skipped.
                if (Equals(DeclareAs, value))
                {
                    return;
                }
                // The current name is saved before it is overwritten, so the previous choice stays
                // readable. Setting DeclareAsName directly bypasses this and leaves
                // OldDeclareAsName unchanged.
                OldDeclareAsName = DeclareAsName;
                // Assigning null clears the stored name.
                DeclareAsName = value != null ? value.Name : null;
                NotifyOfPropertyChange(nameof(DeclareAs));
            }
        }

        /// <summary>
        /// Holds the declare-as name from before the last change made through DeclareAs; it carries
        /// JsonIgnore and no DatabaseField attribute.
        /// </summary>
        private string _oldDeclareAsName;

        [JsonIgnore]
        public string OldDeclareAsName
        {
            get => _oldDeclareAsName;
            set
            {
                if (string.Equals(_oldDeclareAsName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _oldDeclareAsName = value;
                NotifyOfPropertyChange(nameof(OldDeclareAsName));
            }
        }

        private string _calculationOfPercentageName;

        [DatabaseField]
        [JsonProperty("CP")]
        [EnumNameField(nameof(CalculationOfPercentage))]
        public string CalculationOfPercentageName
        {
            get => _calculationOfPercentageName;
            set
            {
                if (string.Equals(_calculationOfPercentageName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _calculationOfPercentageName = value;
                NotifyOfPropertyChange(nameof(CalculationOfPercentage));
                NotifyOfPropertyChange(nameof(HasData));
                NotifyOfPropertyChange(nameof(CalculationOfPercentageName));
            }
        }

        /// <summary>
        /// Typed view over CalculationOfPercentageName. Unlike DeclareAs, it keeps no record of the
        /// previous value.
        /// </summary>
        [JsonIgnore]
        public RecipeDeclarationCalculationOfPercentage CalculationOfPercentage
        {
            get
            {
                return RecipeDeclarationCalculationOfPercentage.GetByName(CalculationOfPercentageName);
            }
            set
            {
                if (Equals(CalculationOfPercentage, value))
                {
                    return;
                }
                CalculationOfPercentageName = value != null ? value.Name : null;
                NotifyOfPropertyChange(nameof(CalculationOfPercentage));
            }
        }

        /// <summary>
        /// Optional id of the declaration ingredient chosen for this row; any value counts as a
        /// declaration change.
        /// </summary>
        private int? _declarationIngredientId;

        [DatabaseField]
        [JsonProperty("DIId")]
        public int? DeclarationIngredientId
        {
            get => _declarationIngredientId;
            set
            {
                if (Nullable.Equals(_declarationIngredientId, value))
                {
                    return;
                }
                _declarationIngredientId = value;
                NotifyOfPropertyChange(nameof(DeclarationIngredient));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
                NotifyOfPropertyChange(nameof(HasData));
                NotifyOfPropertyChange(nameof(HasDeclarationChanges));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryImage));
                NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
                NotifyOfPropertyChange(nameof(DeclarationIngredientId));
            }
        }

        [JsonIgnore]
        public ListDeclarationIngredient DeclarationIngredient => GetListObject<ListDeclarationIngredient>(DeclarationIngredientId, true);

        /// <summary>
        /// When non-null, this list replaces IngredientDeclarationValues as the row's declaration
        /// values.
        /// </summary>
        private List<IngredientDeclarationValue> _overwrittenDeclarationValues;

        [DatabaseField]
        [JsonProperty("DV")]
        public List<IngredientDeclarationValue> OverwrittenDeclarationValues
        {
            get => _overwrittenDeclarationValues;
            set
            {
                // List equality here is by reference. Only assigning a different list instance
                // raises notifications; adding or removing items in place does not.
                if (Equals(_overwrittenDeclarationValues, value))
                {
                    return;
                }
                _overwrittenDeclarationValues = value;
                NotifyOfPropertyChange(nameof(HasData));
                NotifyOfPropertyChange(nameof(HasDeclarationChanges));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryImage));
                NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
                NotifyOfPropertyChange(nameof(DeclarationValues));
                NotifyOfPropertyChange(nameof(IsDeclareAsReadonly));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
                NotifyOfPropertyChange(nameof(OverwrittenDeclarationValues));
            }
        }

        [JsonIgnore]
        public bool HasData
        {
            get
            {
                // Any of these four fields counts as data. An empty overwritten list does not
                // count here, although HasDeclarationChanges treats it as a change. The two names
                // are checked against null only. When none of the four is set, the row has data
                // only if a declaration method is chosen.
                if (!DeclarationIngredientId.HasValue && !OverwrittenDeclarationValues.IsNotNullOrEmpty() && CalculationOfPercentageName == null && DeclareAsName == null)
                {
                    return DeclarationMethodId.HasValue;
                }
                return true;
            }
        }

        /// <summary>
        /// Constant: a row never reports mixed declarations.
        /// </summary>
        [JsonIgnore] public bool MixedDeclarations => false;

        [JsonIgnore]
        public bool HasChanges
        {
            get
            {
                // Unlike HasData, CalculationOfPercentageName is not considered here. A row whose
                // only setting is a percentage calculation reports no changes unless a declaration
                // method is set.
                if (!DeclareAsName.IsNotNullOrEmpty() && !HasDeclarationChanges)
                {
                    return DeclarationMethodId.HasValue;
                }
                return true;
            }
        }

        /// <summary>
        /// True for an empty but non-null overwritten list as well.
        /// </summary>
        [JsonIgnore]
        public bool HasDeclarationChanges => DeclarationIngredientId.HasValue || OverwrittenDeclarationValues != null;

        [JsonIgnore]
        public bool IsDeclareAsReadonly
        {
            // A chosen declare-as or a recipe/product base row keeps the field editable. Otherwise
            // it is read-only when there are no values, or when the values offer no real choice.
            // For example, categories [5, 5] give read-only, while [5, 7] or [none, 5] give
            // editable.
            get
            {
                if (DeclareAsName.IsNotNullOrEmpty())
                {
                    return false;
                }
                if (IsRecipeBaseRow)
                {
                    return false;
                }
                // DeclarationValues is recomputed on every access, so each check below sees the
                // current overwritten or ingredient list.
                if (DeclarationValues == null)
                {
                    return true;
                }
                // A single value without a default category leaves nothing to declare as.
                if (DeclarationValues.Count == 1 && !DeclarationValues[0].DefaultCategoryId.HasValue)
                {
                    return true;
                }
                // On an empty list, All returns true without evaluating the lambda, so an empty
                // list also ends up read-only and index 0 is never read.
                if (DeclarationValues.All(x => x.DefaultCategoryId.HasValue && x.DefaultCategoryId == DeclarationValues[0].DefaultCategoryId))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Uses C# string ==, which is ordinal and case-sensitive. The calculation is editable only
        /// when DeclareAsName exactly matches the Product entry's name.
        /// </summary>
        [JsonIgnore] public bool IsCalculationOfPercentageReadonly => DeclareAsName != RecipeDeclarationDeclareAs.Product.Name;

        [JsonIgnore]
        public bool IsRecipeBaseRow => MaterialTypeName == BestmixDomainType.Recipe.Name || MaterialTypeName == BestmixDomainType.Product.Name;

        /// <summary>
        /// Base rows can always pick a declaration ingredient; other rows can only after a
        /// declare-as is chosen.
        /// </summary>
        [JsonIgnore] public bool CanSelectDeclarationIngredient => IsRecipeBaseRow || DeclareAsName.IsNotNullOrEmpty();

        [JsonIgnore]
        public NorrorelImage DeclarationIngredientOrCategoryImage
        {
            get
            {
                // Shows the plain edit icon until an ingredient or an overwritten list is set,
                // then the edited marker.
                if (!HasDeclarationChanges)
                {
                    return NorrorelImage.Edit;
                }
                return BestmixImage.Edited;
            }
        }

        /// <summary>
        /// These columns read the resolved Material. They are null when the material is missing or
        /// does not implement the matching interface.
        /// </summary>
        [JsonIgnore] public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        [JsonIgnore] public ListSite Site => (Material as IHasSite)?.Site;

        /// <summary>
        /// Uses the material's DisplayVersion, not any other version field.
        /// </summary>
        [JsonIgnore] public int? Version => (Material as IHasVersion)?.DisplayVersion;

        [JsonIgnore] public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

        [JsonIgnore]
        public string DeclarationIngredientOrCategoryDisplayValue
            => DomainDeclarationHelper.GetDeclarationIngredientOrCategoryDisplayValue(DeclareAsName, DeclarationIngredientId, DeclarationIngredient, MaterialTypeName,
                GetDeclarationValues);

        /// <summary>
        /// View-only state for the tree; it carries JsonIgnore and no DatabaseField attribute.
        /// </summary>
        private bool _isHidden;

        [JsonIgnore]
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                if (_isHidden == value)
                {
                    return;
                }
                _isHidden = value;
                NotifyOfPropertyChange(nameof(IsHidden));
            }
        }

        /// <summary>
        /// Row icon supplied by the full constructor; it is not serialized.
        /// </summary>
        private NorrorelImage _image;

        [JsonIgnore]
        public NorrorelImage Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }
                _image = value;
                NotifyOfPropertyChange(nameof(Image));
            }
        }

        /// <summary>
        /// Leaves every field at its default; the properties are expected to be assigned
        /// afterwards.
        /// </summary>
        public RecipeDeclarationCompositionValue()
        {
            
        }

        /// <summary>
        /// hierarchicalItem and compositionValue are dereferenced unconditionally, so both must be
        /// non-null. Each property is set through its setter, so notifications fire during
        /// construction too.
        /// </summary>
        public RecipeDeclarationCompositionValue(int originalMaterialId, string materialTypeName, IHierarchicalTreeListViewItem hierarchicalItem,
            CompositionValue compositionValue, NorrorelImage image, HierarchicalCompositionItem parent)
        {
            Id = originalMaterialId;
            MaterialTypeName = materialTypeName;
            // Only the tree keys are copied; the row keeps no reference to hierarchicalItem
            // itself.
            HierarchicalKey = hierarchicalItem.HierarchicalKey;
            ParentHierarchicalKey = hierarchicalItem.ParentHierarchicalKey;
            CompositionValue = compositionValue;
            Image = image;
            Parent = parent;
            // The description is copied once. Later changes to compositionValue's description are
            // not reflected here.
            MaterialDescription = compositionValue.MaterialDescription;
        }


        /// <summary>
        /// Source composition entry for this row; it is kept only in memory and not serialized.
        /// </summary>
        private CompositionValue _compositionValue;

        [JsonIgnore]
        public CompositionValue CompositionValue
        {
            get => _compositionValue;
            set
            {
                if (Equals(_compositionValue, value))
                {
                    return;
                }
                _compositionValue = value;
                NotifyOfPropertyChange(nameof(CompositionValue));
            }
        }

        private string _materialDescription;

        public string MaterialDescription
        {
            get => _materialDescription;
            set
            {
                if (string.Equals(_materialDescription, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _materialDescription = value;
                NotifyOfPropertyChange(nameof(MaterialDescription));
            }
        }


        /// <summary>
        /// Key of this row in the tree, taken from the item passed to the constructor; not
        /// serialized.
        /// </summary>
        private string _hierarchicalKey;

        [JsonIgnore]
        public string HierarchicalKey
        {
            get => _hierarchicalKey;
            set
            {
                if (string.Equals(_hierarchicalKey, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _hierarchicalKey = value;
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }

        /// <summary>
        /// Tree key of the parent row; not serialized.
        /// </summary>
        private string _parentHierarchicalKey;

        [JsonIgnore]
        public string ParentHierarchicalKey
        {
            get => _parentHierarchicalKey;
            set
            {
                if (string.Equals(_parentHierarchicalKey, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                _parentHierarchicalKey = value;
                NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
            }
        }

        /// <summary>
        /// Default declaration values, used whenever OverwrittenDeclarationValues is null. They are
        /// re-notified through DeclarationValues, the read-only flag and the display text.
        /// </summary>
        private List<IngredientDeclarationValue> _ingredientDeclarationValues;

        public List<IngredientDeclarationValue> IngredientDeclarationValues
        {
            get => _ingredientDeclarationValues;
            set
            {
                if (Equals(_ingredientDeclarationValues, value))
                {
                    return;
                }
                _ingredientDeclarationValues = value;
                NotifyOfPropertyChange(nameof(DeclarationValues));
                NotifyOfPropertyChange(nameof(IsDeclareAsReadonly));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
                NotifyOfPropertyChange(nameof(IngredientDeclarationValues));
            }
        }

        [JsonIgnore]
        public List<IngredientDeclarationValue> DeclarationValues => OverwrittenDeclarationValues ?? IngredientDeclarationValues;

        /// <summary>
        /// Optional declaration method. It feeds HasData and HasChanges when nothing else is set,
        /// and it drives the value filter in GetDeclarationValues.
        /// </summary>
        private int? _declarationMethodId;

        [DatabaseField]
        [JsonProperty("DMID")]
        public int? DeclarationMethodId
        {
            get => _declarationMethodId;
            set
            {
                if (Nullable.Equals(_declarationMethodId, value))
                {
                    return;
                }
                _declarationMethodId = value;
                NotifyOfPropertyChange(nameof(HasData));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
                NotifyOfPropertyChange(nameof(DeclarationMethod));
                NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
                NotifyOfPropertyChange(nameof(DeclarationMethodId));
            }
        }

        [JsonIgnore]
        public ListDeclarationMethod DeclarationMethod => GetListObject<ListDeclarationMethod>(DeclarationMethodId, true);

        [JsonIgnore]
        public string DeclarationMethodDescription
        {
            get
            {
                // A method description appears only on ingredient rows that have no ingredient or
                // overwritten values; every other row shows an empty string.
                if (!IsRecipeBaseRow && !HasDeclarationChanges)
                {
                    if (DeclarationMethodId.HasValue)
                    {
                        // Shows the chosen method's description, or the translated default-method
                        // text when none is chosen.
                        return DeclarationMethod.DescriptionOrNoDescription;
                    }
                    return BestmixToken.Field_DefaultDeclarationMethod.TokenTranslatedValue;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Narrows the current declaration values to those whose DeclarationMethodId equals this
        /// row's. The result is a new list, or null when there is no source list. This is the
        /// delegate handed to the display-value helper.
        /// </summary>
        private List<IngredientDeclarationValue> GetDeclarationValues()
        {
            List<IngredientDeclarationValue> declarationValues = DeclarationValues;
            if (declarationValues == null)
            {
                return null;
            }
            return declarationValues.Where(x => x.DeclarationMethodId == DeclarationMethodId).ToList();
        }
    }
}
