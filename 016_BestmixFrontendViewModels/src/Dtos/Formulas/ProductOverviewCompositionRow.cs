/*
 * Represents one line of a product's composition, naming a material by an id and a type string. It
 * also carries the line's percentage, ingoing weight, descriptions, version and tree keys. The
 * type string decides how the id is resolved: it is compared with the Ingredient and Product
 * domain type names. Ingredient, Product, Material and Status are computed on every read from the
 * id and type through the inherited list-object lookup. Setters return early on unchanged values
 * and notify every computed property that reads the changed field. The image is the exception: it
 * is stored, and it changes only when RefreshImage is called.
 */
using System;
using System.Text.Json.Serialization;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using JetBrains.Annotations;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    public class ProductOverviewCompositionRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem
    {
        public ProductOverviewCompositionRow()
        {
        }

        /// <summary>
        /// Built from the material id, the type and the concentrate flag, so each of those three
        /// setters notifies DomainKey.
        /// </summary>
        public string DomainKey => CreateDomainKey(MaterialId, MaterialType, IsConcentrate);

        private int productId;

        public int ProductId
        {
            get => productId;
            set
            {
                if (productId == value) return;
                
                productId = value;
                // ProductId feeds no computed property here, so only its own change is raised.
                NotifyOfPropertyChange(nameof(ProductId));
            }
        }

        private int materialId;

        public int MaterialId
        {
            get => materialId;
            set
            {
                if (materialId == value) return;
                
                // Every computed property that reads MaterialId is notified; IsIngredient and
                // IsProduct are not, since they depend on the type only.
                materialId = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => Product);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => MaterialId);
            }
        }

        private string materialType;

        public string MaterialType
        {
            get => materialType;
            set
            {
                // Ordinal comparison: values differing only by case count as a change, which
                // matches the case-sensitive comparisons in IsIngredient and IsProduct.
                if (string.Equals(materialType, value, StringComparison.Ordinal)) return;
                
                materialType = value;
                // The type drives both the type tests and the lookups, so all derived members are
                // notified, including IsIngredient and IsProduct.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => Product);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => MaterialType);
            }
        }

        private bool isConcentrate;

        public bool IsConcentrate
        {
            get => isConcentrate;
            set
            {
                if (isConcentrate == value) return;
                
                isConcentrate = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => IsConcentrate);
            }
        }

        private int? ingredientId;

        /// <summary>
        /// IngredientId and SubProductId are only stored; Material is resolved from MaterialId and
        /// MaterialType, not from these.
        /// </summary>
        public int? IngredientId
        {
            get => ingredientId;
            set
            {
                if (ingredientId == value) return;
                
                ingredientId = value;
                NotifyOfPropertyChange(() => IngredientId);
            }
        }

        private int? subProductId;

        public int? SubProductId
        {
            get => subProductId;
            set
            {
                if (subProductId == value) return;
                
                subProductId = value;
                NotifyOfPropertyChange(() => SubProductId);
            }
        }

        private double? percentage;

        public double? Percentage
        {
            get => percentage;
            set
            {
                if (percentage == value) return;
                
                percentage = value;
                NotifyOfPropertyChange(() => Percentage);
            }
        }

        private double? ingoingWeight;

        public double? IngoingWeight
        {
            get => ingoingWeight;
            set
            {
                if (ingoingWeight == value) return;
                
                ingoingWeight = value;
                NotifyOfPropertyChange(() => IngoingWeight);
            }
        }

        private string materialDescription;

        public string MaterialDescription
        {
            get => materialDescription;
            set
            {
                if (string.Equals(materialDescription, value, StringComparison.Ordinal)) return;
                
                materialDescription = value;
                NotifyOfPropertyChange(() => MaterialDescription);
            }
        }

        /// <summary>
        /// Case-sensitive match on the domain type name; a null type makes both this and IsProduct
        /// false.
        /// </summary>
        public bool IsIngredient => MaterialType == BestmixDomainType.Ingredient.Name;

        [JsonIgnore]
        public ListIngredient Ingredient => IsIngredient ? GetListObject<ListIngredient>(MaterialId) : null;

        public bool IsProduct => MaterialType == BestmixDomainType.Product.Name;

        [JsonIgnore]
        public ListProduct Product => IsProduct ? GetListObject<ListProduct>(MaterialId) : null;

        /// <summary>
        /// These JsonIgnore attributes come from System.Text.Json, so they exclude the computed
        /// members only from that serializer.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialType, MaterialId);

        [JsonIgnore]
        public Domain.DomainObjectInterfaces.IMaterial Material => IsIngredient
            ? GetIngredientFromCache(MaterialId)
            : GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id) as Domain.DomainObjectInterfaces.IMaterial;

        private Domain.DomainObjectInterfaces.IMaterial GetIngredientFromCache(int id) =>
            GetListObject(BestmixDomainType.Ingredient.ListObjectType, id) as Domain.DomainObjectInterfaces.IMaterial;

        private NorrorelImage image;

        [JsonIgnore]
        public NorrorelImage Image
        {
            get => image;
            // Private setter: the image changes only through RefreshImage, and the row does not
            // call it when the material changes.
            private set
            {
                if (Equals(image, value)) return;
                
                image = value;
                NotifyOfPropertyChange(() => Image);
            }
        }
        
        /// <summary>
        /// Requires Material to resolve to an object implementing IHasImage: the direct cast throws
        /// otherwise, and a null material fails on the Image access.
        /// </summary>
        public void RefreshImage() => Image = ((IHasImage)Material).Image;
        
        private string customerDescription;

        public string CustomerDescription
        {
            get => customerDescription;
            set
            {
                if (string.Equals(customerDescription, value, StringComparison.Ordinal)) return;
                
                customerDescription = value;
                NotifyOfPropertyChange(() => CustomerDescription);
            }
        }

        private string siteDescription;

        public string SiteDescription
        {
            get => siteDescription;
            set
            {
                if (string.Equals(siteDescription, value, StringComparison.Ordinal)) return;
                
                siteDescription = value;
                NotifyOfPropertyChange(() => SiteDescription);
            }
        }

        private int? version;

        public int? Version
        {
            get => version;
            set
            {
                if (version == value) return;
                
                version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }

        [JsonIgnore]
        public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

        private string hierarchicalKey;
        /// <summary>
        /// Tree keys required by IHierarchicalTreeListViewItem; they are plain stored strings
        /// compared ordinally, not derived from the material.
        /// </summary>
        public string HierarchicalKey
        {
            get => hierarchicalKey;
            set
            {
                if (string.Equals(hierarchicalKey, value, StringComparison.Ordinal)) return;
                hierarchicalKey = value;
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }

        private string parentHierarchicalKey;
        public string ParentHierarchicalKey
        {
            get => parentHierarchicalKey;
            set
            {
                if (string.Equals(parentHierarchicalKey, value, StringComparison.Ordinal)) return;
                parentHierarchicalKey = value;
                NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
            }
        }
    }
}
