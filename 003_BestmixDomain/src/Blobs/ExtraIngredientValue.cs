/*
 * Holds one extra material entry in a blob: a material identified by Id and MaterialTypeName, an
 * optional value with a named value type, and optional links to an ingredient to replace and to a
 * nutrient. The members tagged JsonProperty and DatabaseField hold the stored state. Nearly every
 * other member is computed on each read by looking up list objects through GetListObject with the
 * stored ids, and none of them has a backing field. Each setter therefore raises change
 * notifications for every property derived from it, so bound views read them again. The material
 * type name decides whether the descriptive properties take their ingredient, product master or
 * product branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// ICanBeBlockedBySecurity is met by BlockedBySecurity, which reads the flag from the
    /// referenced material instead of storing it here.
    /// </summary>
    public class ExtraIngredientValue : BlobValue, ICanBeBlockedBySecurity
    {
        #region DomainKey
        
        /// <summary>
        /// The key joins the two DomainKeyField properties, Id (order 1) and MaterialTypeName
        /// (order 2), so the same numeric Id under two material types gives two distinct keys.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName);

        #endregion

        #region Id

        private int _id;

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int Id
        {
            get => _id;
            set
            {
                // An equal value returns early, so assigning the current value raises no
                // notifications.
                if (_id == value)
                {
                    return;
                }

                _id = value;

                // Necessary due to the concatenated Id
                NotifyOfPropertyChange(() => DomainKey);
                // Every lookup below is keyed by Id, so each one is raised again here; the Is*
                // flags and Image are left out because they read only MaterialTypeName.
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => IngredientDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => MaterialExtendedDescription);
                NotifyOfPropertyChange(() => MaterialCustomerDescription);
                NotifyOfPropertyChange(() => MaterialCode);
                NotifyOfPropertyChange(() => ProductMaster);
                NotifyOfPropertyChange(() => MaterialSiteDescription);
                NotifyOfPropertyChange(() => Product);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => BlockedBySecurity);
                NotifyOfPropertyChange(() => Id);
            }
        }

        #endregion

        #region MaterialTypeName

        private string _materialTypeName;

        [JsonProperty("MTN")]
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (_materialTypeName == value)
                {
                    return;
                }

                _materialTypeName = value;

                // Necessary due to the concatenated Id
                NotifyOfPropertyChange(() => DomainKey);

                // Unlike the Id setter, this one also raises the IsIngredient, IsProductMaster and
                // IsProduct flags and Image, since those depend only on the type name.
                NotifyOfPropertyChange(() => IsIngredient);

                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => IngredientDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => MaterialExtendedDescription);
                NotifyOfPropertyChange(() => MaterialCustomerDescription);
                NotifyOfPropertyChange(() => MaterialCode);
                NotifyOfPropertyChange(() => Image);

                NotifyOfPropertyChange(() => IsProductMaster);

                NotifyOfPropertyChange(() => ProductMaster);
                NotifyOfPropertyChange(() => MaterialSiteDescription);

                NotifyOfPropertyChange(() => IsProduct);

                NotifyOfPropertyChange(() => Product);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => BlockedBySecurity);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        /// <summary>
        /// The three flags come from DomainTypeHelper and drive every branch below; when neither
        /// IsIngredient nor IsProductMaster is true, the description and code properties take their
        /// Product branch.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsProductMaster => DomainTypeHelper.IsProductMaster(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        /// <summary>
        /// Each typed lookup returns null unless MaterialTypeName names its kind, so Ingredient is
        /// null for a product master even if a list object with the same Id exists.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => IsIngredient ? GetListObject<ListIngredient>(Id) : null;

        [JsonIgnore]
        public ListProductMaster ProductMaster => IsProductMaster ? GetListObject<ListProductMaster>(Id) : null;

        [JsonIgnore]
        public ListProduct Product => IsProduct ? GetListObject<ListProduct>(Id) : null;

        /// <summary>
        /// Looks the object up through the typed id rather than the three flags; the 'as' cast
        /// yields null when the object found does not implement IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id) as IMaterial;

        /// <summary>
        /// Null when Material is null, does not implement IHasStatus, or has no Status.
        /// </summary>
        [JsonIgnore]
        public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

        #endregion

        #region MaterialTypedId

        /// <summary>
        /// Built again on every read from the two key fields; Material and BlockedBySecurity both
        /// find their object through it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        #endregion

        #region Image
        
        /// <summary>
        /// Tests for an ingredient first, then for a product master; any other type name gets the
        /// product image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image =>
            IsIngredient ?
                BestmixImage.Ingredient :
                IsProductMaster ?
                    BestmixImage.ActiveProduct :
                    BestmixImage.Product;

        #endregion

        #region IngredientOverlayDescription

        /// <summary>
        /// Optional text that takes the place of the looked-up ingredient description without
        /// changing the ingredient itself.
        /// </summary>
        private string _ingredientOverlayDescription;

        public string IngredientOverlayDescription
        {
            get => _ingredientOverlayDescription;
            set
            {
                if (_ingredientOverlayDescription == value)
                {
                    return;
                }

                _ingredientOverlayDescription = value;

                // Both descriptions read the overlay, so both must be raised again here.
                NotifyOfPropertyChange(() => IngredientDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
            }
        }

        /// <summary>
        /// The overlay wins only when it has non-whitespace text. An overlay of "  " falls back to
        /// the ingredient's DescriptionText, which is null when the entry is not an ingredient.
        /// </summary>
        [JsonIgnore]
        public string IngredientDescription =>
            !string.IsNullOrWhiteSpace(IngredientOverlayDescription) ?
                IngredientOverlayDescription :
                Ingredient?.DescriptionText;

        /// <summary>
        /// Only the ingredient branch goes through IngredientDescription, so the overlay affects
        /// ingredients alone; product masters and products show their list object's
        /// DescriptionText.
        /// </summary>
        [JsonIgnore]
        public string MaterialDescription =>
            IsIngredient ?
                IngredientDescription :
                IsProductMaster ?
                    ProductMaster.DescriptionText :
                    Product.DescriptionText;

        [JsonIgnore]
        public string MaterialExtendedDescription =>
            IsIngredient ?
            Ingredient.ExtendedDescriptionText :
            IsProductMaster ?
                ProductMaster.ExtendedDescriptionText :
                Product.ExtendedDescriptionText;

        /// <summary>
        /// Reads the customer of the list object that matches the type, in the same ingredient,
        /// product master, product order as the other material properties.
        /// </summary>
        [JsonIgnore]
        public string MaterialCustomerDescription =>
            IsIngredient ?
            Ingredient.Customer.DescriptionText :
            IsProductMaster ?
                ProductMaster.Customer.DescriptionText :
                Product.Customer.DescriptionText;

        /// <summary>
        /// Has no ingredient branch: an ingredient takes the Product branch, where the ?. on
        /// Product yields null if Product is null.
        /// </summary>
        [JsonIgnore]
        public string MaterialSiteDescription => IsProductMaster ? ProductMaster?.Site.DescriptionText : Product?.Site.DescriptionText;

        [JsonIgnore]
        public string MaterialCode =>
            IsIngredient ?
            Ingredient.Code :
            IsProductMaster ?
                ProductMaster.Code :
                Product.Code;

        #endregion

        #region ValueTypeName

        /// <summary>
        /// The value type is kept as its name; ValueType and ValueTypeDto are both views over this
        /// string.
        /// </summary>
        private string _valueTypeName;

        /// <summary>
        /// Candidate types supplied from outside for selection; neither the field nor its property
        /// is marked JsonProperty or DatabaseField.
        /// </summary>
        private List<BestmixExtraIngredientValueType> _possibleValueTypes;

        [JsonProperty("T")]
        [DatabaseField]
        [FieldToken("Field_Type")]
        [EnumNameField(nameof(BestmixExtraIngredientValueType))]
        public string ValueTypeName
        {
            get => _valueTypeName;
            set
            {
                if (_valueTypeName == value)
                {
                    return;
                }

                _valueTypeName = value;

                // Every view over the type name is raised again, including IsPercentual and
                // IsBatch, which compare against it.
                NotifyOfPropertyChange(() => ValueType);
                NotifyOfPropertyChange(() => ValueTypeDto);
                NotifyOfPropertyChange(() => IsPercentual);
                NotifyOfPropertyChange(() => IsBatch);
                NotifyOfPropertyChange(() => ValueTypeName);
            }
        }

        [JsonIgnore]
        public BestmixExtraIngredientValueType ValueType
        {
            // Resolved by name on every read; the setter stores only the name, so assigning null
            // clears ValueTypeName.
            get => BestmixExtraIngredientValueType.GetByName(ValueTypeName);
            set
            {
                if (Equals(ValueType, value))
                {
                    return;
                }

                // Goes through the ValueTypeName setter, which itself raises ValueType,
                // ValueTypeDto, IsPercentual and IsBatch.
                ValueTypeName = value?.Name;
                NotifyOfPropertyChange(() => ValueType);
            }
        }

        [JsonIgnore]
        public BestmixExtraIngredientValueType ValueTypeDto
        {
            // Picks the entry of PossibleValueTypes whose Name matches ValueTypeName. It is null
            // when the list is unset or lacks that name, even when ValueType still resolves.
            get => PossibleValueTypes?.FirstOrDefault(x => x.Name == ValueTypeName);
            set
            {
                if (Equals(ValueTypeDto, value))
                {
                    return;
                }

                // Routes through ValueType, so the stored name changes rather than any list entry.
                ValueType = value;
                NotifyOfPropertyChange(() => ValueTypeDto);
            }
        }

        [JsonIgnore]
        public List<BestmixExtraIngredientValueType> PossibleValueTypes
        {
            get => _possibleValueTypes;
            set
            {
                // Equals on a List compares references, so a new list with the same contents still
                // replaces the old one and raises ValueTypeDto, which reads the list.
                if (Equals(_possibleValueTypes, value))
                {
                    return;
                }

                _possibleValueTypes = value;
                NotifyOfPropertyChange(() => ValueTypeDto);
                NotifyOfPropertyChange(() => PossibleValueTypes);
            }
        }

        #endregion

        #region Value

        /// <summary>
        /// The entry's stored numeric value; null means no value is set.
        /// </summary>
        private double? _value;

        [JsonProperty("V")]
        [DatabaseField]
        [FieldToken("Value")]
        public double? Value
        {
            get => _value;
            set
            {
                if (_value == value)
                {
                    return;
                }
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        #endregion

        #region VisualValue

        private double? _visualValue;

        /// <summary>
        /// Separate from Value and carries none of its JsonProperty, DatabaseField or FieldToken
        /// attributes; nothing in this class links the two.
        /// </summary>
        public double? VisualValue
        {
            get => _visualValue;
            set
            {
                if (_visualValue == value)
                {
                    return;
                }

                _visualValue = value;
                NotifyOfPropertyChange(() => VisualValue);
            }
        }

        #endregion

        #region IngredientToReplaceId

        /// <summary>
        /// Optional ingredient reference that shares the Field_Ingredient token with Id.
        /// </summary>
        private int? _ingredientToReplaceId;

        [JsonProperty("RepId")]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Ingredient")]
        public int? IngredientToReplaceId
        {
            get => _ingredientToReplaceId;
            set
            {
                if (_ingredientToReplaceId == value)
                {
                    return;
                }

                _ingredientToReplaceId = value;
                NotifyOfPropertyChange(() => IngredientToReplace);
                NotifyOfPropertyChange(() => IngredientToReplaceId);
            }
        }

        /// <summary>
        /// Unlike Ingredient, no type flag guards this lookup: the id is always looked up as a
        /// ListIngredient.
        /// </summary>
        [JsonIgnore]
        public ListIngredient IngredientToReplace => GetListObject<ListIngredient>(IngredientToReplaceId);

        #endregion

        #region NutrientId

        private int? _nutrientId;

        [JsonProperty("NutId")]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
        public int? NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;
                // Nutrient, both nutrient flags and the formatter read NutrientId, so they are
                // raised together.
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => IsNotNutrient);
                NotifyOfPropertyChange(() => IsNutrient);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        /// <summary>
        /// Chooses the unit system used to format the nutrient; it carries no JsonProperty or
        /// DatabaseField attribute.
        /// </summary>
        private int? _unitSystemId;

        public int? UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value)
                {
                    return;
                }

                _unitSystemId = value;
                NotifyOfPropertyChange(() => NutrientDisplayFormatter);
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter
        {
            get
            {
                // Needs both ids: UnitSystemId selects the unit system and NutrientId the
                // formatter inside it, which is why both setters raise this property. It is null
                // when the unit system lookup returns null.
                var unitSystem = GetListObject<ListUnitSystem>(UnitSystemId);
                return unitSystem?.GetFormatter(NutrientId);
            }
        }

        /// <summary>
        /// Compares name strings, so it follows ValueTypeName without resolving the type object;
        /// true for either Percentual or RelativePercentage.
        /// </summary>
        [JsonIgnore]
        public bool IsPercentual => ValueTypeName == BestmixExtraIngredientValueType.Percentual.Name || ValueTypeName == BestmixExtraIngredientValueType.RelativePercentage.Name;

        [JsonIgnore]
        public bool IsBatch => ValueTypeName == BestmixExtraIngredientValueType.Batch.Name;

        /// <summary>
        /// The entry counts as a nutrient entry exactly when NutrientId holds a value.
        /// </summary>
        [JsonIgnore]
        public bool IsNotNutrient => !NutrientId.HasValue;

        [JsonIgnore]
        public bool IsNutrient => !IsNotNutrient;

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // Reads the flag from the list object found through MaterialTypedId.
            get => ((ICanBeBlockedBySecurity)GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id)).BlockedBySecurity;
            set
            {
                // Assigning the current value does nothing; any other value throws
                // NotSupportedException, because the value comes from the material and cannot be
                // changed through this entry.
                if (this.BlockedBySecurity == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }
        
        #endregion

        #region Quantity

        /// <summary>
        /// The quantity fields are JsonIgnore and carry no DatabaseField, unlike Value; each raises
        /// only its own change notification.
        /// </summary>
        private int? _quantityUnitId;

        [JsonIgnore]
        public int? QuantityUnitId
        {
            get => _quantityUnitId;
            set
            {
                if (_quantityUnitId == value)
                {
                    return;
                }

                _quantityUnitId = value;
                NotifyOfPropertyChange(() => QuantityUnitId);
            }
        }

        private double? _visualQuantity;

        [JsonIgnore]
        public double? VisualQuantity
        {
            get => _visualQuantity;
            set
            {
                if (_visualQuantity == value)
                {
                    return;
                }

                _visualQuantity = value;
                NotifyOfPropertyChange(() => VisualQuantity);
            }
        }

        #endregion
    }
}
