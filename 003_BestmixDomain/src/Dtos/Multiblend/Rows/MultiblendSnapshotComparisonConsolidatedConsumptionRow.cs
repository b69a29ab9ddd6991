/*
 * One comparison row of consolidated material consumption: a material's identity and display data
 * together with its list of snapshot values for one site and one dimension. Identity is made of
 * the four DomainKeyField properties, Id, MaterialTypeName, SiteId and DimensionId, which together
 * form DomainKey. Each of their setters notifies DomainKey and every property derived from it. The
 * material constructor copies descriptive text and type flags from the material once, so later
 * edits to the material do not reach the row. Every setter returns early on an equal value, so
 * change notifications fire only on real changes.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class MultiblendSnapshotComparisonConsolidatedConsumptionRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
    {
         
        /// <summary>
        /// Parameterless constructor used for JSON deserialization. Properties not marked
        /// JsonIgnore are then filled through their setters.
        /// </summary>
        [JsonConstructor]
        public MultiblendSnapshotComparisonConsolidatedConsumptionRow()
        {
            
        }

        /// <summary>
        /// Key fields are set before SetMaterial runs. SnapshotValues stores the caller's list
        /// reference, so the row and the caller share one list.
        /// </summary>
        public MultiblendSnapshotComparisonConsolidatedConsumptionRow(IMaterial material, List<RecipeMultiblendSnapshotValue> materialValues, int dimensionId, int siteId)
        {
            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            DimensionId = dimensionId;
            SiteId = siteId;
            SetMaterial(material);
            SnapshotValues = materialValues;
        }
        /// <summary>
        /// Recomputed on every read from the four key fields, in DomainKeyField order 1 to 4.
        /// Because nothing is cached, each key setter only has to raise a DomainKey notification.
        /// </summary>
        public string DomainKey
        {
            get
            {
                return CreateDomainKey(Id,
                    MaterialTypeName,
                    SiteId,
                    DimensionId);
            }
        }

        private int id;

        [ProtectedField]
        [DomainKeyField(1)]
        public int Id
        {
            get { return id; }
            set
            {
                // The equality guard keeps unchanged assignments, such as repeated deserialization
                // of the same value, from raising notifications.
                if (id == value)
                {
                    return;
                }
                id = value;
                // DomainKey and MaterialTypedId are both derived from Id, so bound views must be
                // told to re-read them.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Id");
            }
        }

        private string materialTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                // The comparison is ordinal and therefore case-sensitive: changing only the letter
                // case counts as a change and notifies.
                if (string.Equals(materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                materialTypeName = value;
                // MaterialType, Image and MaterialTypedId all derive from the type name, so each
                // is notified along with DomainKey.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            // Looked up by name on every read. Image guards this value with a null-conditional.
            get { return NorrorelDomainType.GetByName(MaterialTypeName); }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                return NorrorelTypedId.Create(MaterialTypeName, Id);
            }
        }

        private int siteId;

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public int SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId == value)
                {
                    return;
                }
                siteId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SiteId");
            }
        }

        private int dimensionId;

        [DomainKeyField(4)]
        [ProtectedField]
        public int DimensionId
        {
            get { return dimensionId; }
            set
            {
                if (dimensionId == value)
                {
                    return;
                }
                dimensionId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("DimensionId");
            }
        }

        /// <summary>
        /// Copies display data and type flags from the material into the row. Customer and
        /// MaterialDomainKey are filled only when the material implements the matching interface;
        /// otherwise they become null.
        /// </summary>
        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
            MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            // These flags come from the type name, not the runtime class. IsIngredient then gates
            // the ListIngredient casts below, so an ingredient type name needs a ListIngredient
            // instance or the explicit cast throws.
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            PriceBaseName = IsIngredient ? ((ListObjects.ListIngredient)material).PriceBaseName : null;
            MaterialDomainKey = (material as Norrorel.Framework.DomainObjects.Domainkeys.IHasDomainKey)?.DomainKey;
            // IsEnzyme is assigned only for ingredients. For any other material it keeps its
            // current value, which is false on a newly built row.
            if (IsIngredient)
            {
                var enzymeType = Bestmix.Domain.NorrorelEnums.EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListObjects.ListIngredient)material).EnzymeType);
                IsEnzyme = Bestmix.Domain.NorrorelEnums.EnzymeType.IsEnzyme(enzymeType);
            }
        }

        private string code;
        public string Code
        {
            get { return code; }
            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
                code = value;
                NotifyOfPropertyChange("Code");
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        private string extendedDescription;
        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                extendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        private string materialCustomer;
        public string MaterialCustomer
        {
            get { return materialCustomer; }
            set
            {
                if (string.Equals(materialCustomer, value, StringComparison.Ordinal))
                {
                    return;
                }
                materialCustomer = value;
                NotifyOfPropertyChange("MaterialCustomer");
            }
        }

        private bool isIngredient;
        public bool IsIngredient
        {
            get { return isIngredient; }
            set
            {
                if (isIngredient == value)
                {
                    return;
                }
                isIngredient = value;
                NotifyOfPropertyChange("IsIngredient");
            }
        }

        private bool isEnzyme;
        public bool IsEnzyme
        {
            get { return isEnzyme; }
            set
            {
                if (isEnzyme == value)
                {
                    return;
                }
                isEnzyme = value;
                // Image prefers the enzyme icon, so a change here must also refresh Image.
                NotifyOfPropertyChange("Image");
                NotifyOfPropertyChange("IsEnzyme");
            }
        }

        private bool isRecipeBase;
        public bool IsRecipeBase
        {
            get { return isRecipeBase; }
            set
            {
                if (isRecipeBase == value)
                {
                    return;
                }
                isRecipeBase = value;
                NotifyOfPropertyChange("IsRecipeBase");
            }
        }

        private bool isRecipe;
        public bool IsRecipe
        {
            get { return isRecipe; }
            set
            {
                if (isRecipe == value)
                {
                    return;
                }
                isRecipe = value;
                NotifyOfPropertyChange("IsRecipe");
            }
        }

        private bool isProduct;
        public bool IsProduct
        {
            get { return isProduct; }
            set
            {
                if (isProduct == value)
                {
                    return;
                }
                isProduct = value;
                NotifyOfPropertyChange("IsProduct");
            }
        }

        private string priceBaseName;
        public string PriceBaseName
        {
            get { return priceBaseName; }
            set
            {
                if (string.Equals(priceBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }
                priceBaseName = value;
                NotifyOfPropertyChange("PriceBaseName");
            }
        }

        private string materialDomainKey;
        public string MaterialDomainKey
        {
            get { return materialDomainKey; }
            set
            {
                if (string.Equals(materialDomainKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                materialDomainKey = value;
                NotifyOfPropertyChange("MaterialDomainKey");
            }
        }

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // The enzyme icon takes precedence. Otherwise the material type's image is used,
                // or null when MaterialType is null.
                if (IsEnzyme == true) return BestmixImage.Enzyme;
                return MaterialType?.Image;
            }
        }

        private List<RecipeMultiblendSnapshotValue> snapshotValues;
        public List<RecipeMultiblendSnapshotValue> SnapshotValues
        {
            get { return snapshotValues; }
            set
            {
                // Equals on lists compares references. A different list with the same content
                // still notifies, and in-place edits to the current list do not notify at all.
                if (Equals(snapshotValues, value))
                {
                    return;
                }
                snapshotValues = value;
                NotifyOfPropertyChange("SnapshotValues");
            }
        }

        private bool isTopRow;

        public bool IsTopRow
        {
            get { return isTopRow; }
            set
            {
                if (isTopRow == value)
                {
                    return;
                }
                isTopRow = value;
                // DataType is derived from IsTopRow, so it is notified together with it.
                NotifyOfPropertyChange("DataType");
                NotifyOfPropertyChange("IsTopRow");
            }
        }
        private List<string> customColors;

        public List<string> CustomColors
        {
            get { return customColors; }
            set {
                // This is a reference comparison, as for SnapshotValues: only assigning a
                // different list object notifies.
                if (Equals(customColors, value))
                {
                    return;
                }
                customColors = value;
                NotifyOfPropertyChange("CustomColors");
            }
        }

        private double? displaySequence;
        public double? DisplaySequence
        {
            get { return displaySequence; }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares values otherwise. Setting
                // null over null, or 2.0 over 2.0, raises no notification.
                if (Nullable.Equals(displaySequence, value))
                {
                    return;
                }
                displaySequence = value;
                NotifyOfPropertyChange("DisplaySequence");
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType
        {
            get
            {
                // Example: IsTopRow true gives Text; false gives Numeric.
                return IsTopRow == false ? NorrorelDataType.Numeric : NorrorelDataType.Text;
            }
        }
    }
}
