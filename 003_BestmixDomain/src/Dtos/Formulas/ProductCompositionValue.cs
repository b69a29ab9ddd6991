/*
 * Describes one material in a product composition as a bindable row. It stores the material's type
 * name and id, a display amount, prices and price flags, and resolves the material itself through
 * GetListObject, inherited from OverwritableObjectWithListObjects. Code, descriptions and version
 * are read from whichever capability interfaces that material implements. Each setter returns
 * early on an unchanged value, then raises a change notification for itself and for every property
 * derived from it. All derived properties carry JsonIgnore.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Describes the material that is used in a product Composition
    /// Contains a visual amount that can be used when creating a formula
    /// </summary>
    public class ProductCompositionValue : OverwritableObjectWithListObjects
    {
        /// <summary>
        /// A new id points the lookup at a different material, so every property that reads
        /// Material or MaterialTypedId is notified. MaterialType, IsIngredient and IsProduct depend
        /// only on the type name and are left out.
        /// </summary>
        public int MaterialId
        {
            get => m_MaterialId;
            set
            {
                if (m_MaterialId == value) return;
                m_MaterialId = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        public string MaterialTypeName
        {
            get => m_MaterialTypeName;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and raises every notification below.
                if (string.Equals(m_MaterialTypeName, value, StringComparison.Ordinal)) return;
                m_MaterialTypeName = value;
                // The type name feeds MaterialType, MaterialTypedId, IsIngredient, IsProduct and
                // the material lookup, so all of them are refreshed.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Code));
                NotifyOfPropertyChange(nameof(Description));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
                NotifyOfPropertyChange(nameof(CustomerDescription));
                NotifyOfPropertyChange(nameof(SiteDescription));
                NotifyOfPropertyChange(nameof(Version));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IsProduct));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        public int? RecipeId
        {
            get => m_RecipeId;
            set
            {
                if (Equals(m_RecipeId, value)) return;
                m_RecipeId = value;
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        /// <summary>
        /// The lookup runs on every read. If it yields nothing, or an object that is not an
        /// IMaterial, the result is null, and Code, the descriptions and Version then all return
        /// null.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

        /// <summary>
        /// Each of these casts Material to one capability interface and returns null when the
        /// material lacks that interface.
        /// </summary>
        [JsonIgnore]
        public string Code => (Material as IHasCode)?.Code;

        [JsonIgnore]
        public string Description => (Material as IHasDescription)?.DescriptionText;

        [JsonIgnore]
        public string ExtendedDescription => (Material as IHasExtendedDescription)?.ExtendedDescriptionText;

        /// <summary>
        /// Both steps are null-conditional, so a material without a customer yields null rather
        /// than throwing.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

        [JsonIgnore]
        public string SiteDescription => (Material as IHasSite)?.Site?.DescriptionOrNoDescription;

        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.Version;

        public double? VisualAmountPercentage
        {
            get => m_VisualAmountPercentage;
            set
            {
                // Equals treats two nulls as equal, so clearing an amount that is already empty
                // raises no notifications.
                if (Equals(m_VisualAmountPercentage, value)) return;
                m_VisualAmountPercentage = value;
                // InComposition and Rejected are derived from the amount and refreshed with it.
                NotifyOfPropertyChange("InComposition");
                NotifyOfPropertyChange("Rejected");
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }

        /// <summary>
        /// Amounts whose absolute value is below this tolerance count as zero. For example,
        /// 0.0000005 makes InComposition false and Rejected true, while -0.5 counts as in the
        /// composition because of Math.Abs. A null amount is Rejected, and the two properties are
        /// always opposite.
        /// </summary>
        private const double _tol = 0.000001;

        /// <summary>
        /// The material has an amount in the product composition.
        /// </summary>
        [JsonIgnore]
        public bool InComposition => VisualAmountPercentage.HasValue && Math.Abs(VisualAmountPercentage.Value) >= _tol;

        /// <summary>
        /// The material has no amount in the product composition.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !VisualAmountPercentage.HasValue || Math.Abs(VisualAmountPercentage.Value) < _tol;

        /// <summary>
        /// This is a plain stored flag; nothing in this class derives it.
        /// </summary>
        public bool AvailableForSite
        {
            get => m_AvailableForSite;
            set
            {
                if (m_AvailableForSite == value) return;
                m_AvailableForSite = value;
                NotifyOfPropertyChange(nameof(AvailableForSite));
            }
        }

        /// <summary>
        /// The three price values are stored separately; nothing in this class computes one from
        /// another or keeps them in step.
        /// </summary>
        public double? VisualPrice
        {
            get => m_VisualPrice;
            set
            {
                if (Equals(m_VisualPrice, value)) return;
                m_VisualPrice = value;
                NotifyOfPropertyChange(nameof(VisualPrice));
            }
        }

        public double? VisualPriceOnDM
        {
            get => m_VisualPriceOnDM;
            set
            {
                if (Equals(m_VisualPriceOnDM, value)) return;
                m_VisualPriceOnDM = value;
                NotifyOfPropertyChange(nameof(VisualPriceOnDM));
            }
        }

        public double? VisualPriceOnPercentDM
        {
            get => m_VisualPriceOnPercentDM;
            set
            {
                if (Equals(m_VisualPriceOnPercentDM, value)) return;
                m_VisualPriceOnPercentDM = value;
                NotifyOfPropertyChange(nameof(VisualPriceOnPercentDM));
            }
        }

        /// <summary>
        /// Null means no site id is set for the price.
        /// </summary>
        public int? IngredientPriceSiteId
        {
            get => m_IngredientPriceSiteId;
            set
            {
                if (Equals(m_IngredientPriceSiteId, value)) return;
                m_IngredientPriceSiteId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceSiteId));
            }
        }

        /// <summary>
        /// Null means no customer id is set for the price.
        /// </summary>
        public int? IngredientPriceCustomerId
        {
            get => m_IngredientPriceCustomerId;
            set
            {
                if (Equals(m_IngredientPriceCustomerId, value)) return;
                m_IngredientPriceCustomerId = value;
                NotifyOfPropertyChange(nameof(IngredientPriceCustomerId));
            }
        }

        /// <summary>
        /// IsPriceOverlay and IsPriceDefault are independent; setting one does not change or notify
        /// the other.
        /// </summary>
        public bool IsPriceOverlay
        {
            get => m_IsPriceOverlay;
            set
            {
                if (m_IsPriceOverlay == value) return;
                m_IsPriceOverlay = value;
                NotifyOfPropertyChange(nameof(IsPriceOverlay));
            }
        }

        public bool IsPriceDefault
        {
            get => m_IsPriceDefault;
            set
            {
                if (m_IsPriceDefault == value) return;
                m_IsPriceDefault = value;
                NotifyOfPropertyChange(nameof(IsPriceDefault));
            }
        }

        /// <summary>
        /// The backing fields are written only by the matching setters above, which keeps each
        /// change paired with its notifications.
        /// </summary>
        private int m_MaterialId;
        private string m_MaterialTypeName;
        private int? m_RecipeId;
        private double? m_VisualAmountPercentage;
        private bool m_AvailableForSite;
        private double? m_VisualPrice;
        private double? m_VisualPriceOnDM;
        private double? m_VisualPriceOnPercentDM;
        private int? m_IngredientPriceSiteId;
        private int? m_IngredientPriceCustomerId;
        private bool m_IsPriceOverlay;
        private bool m_IsPriceDefault;
    }
}
