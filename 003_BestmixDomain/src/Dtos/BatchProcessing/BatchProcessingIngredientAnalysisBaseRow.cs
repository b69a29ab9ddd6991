/*
 * Describes one analysis cell for an ingredient and nutrient at a site or customer in a batch
 * edit, with separate display values on product and on dry matter. The four ids form the composite
 * Id. The ingredient, nutrient, site, customer, unit system formatter and analysis base are
 * resolved on read from the stored ids and name and excluded from JSON. Each setter ignores
 * unchanged values and re-announces every derived property it feeds, so bound views refresh Id,
 * IsReadonly, OverlayEntityId and the formatter even though those have no setters.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Bestmix.Domain.NorrorelEnums;
    using Blobs;
    using ListObjects;
    using Newtonsoft.Json;

    public class BatchProcessingIngredientAnalysisBaseRow : BatchProcessingRowBase
    {
        #region declaration

        private int mIngredientId;
        private int mNutrientId;
        private AnalysisDisplayValue mDisplayValueOnProduct;
        private AnalysisDisplayValue mDisplayValueOnDryMatter;
        private bool mHasUpdateRights;
        private int mUnitSystemId;

        private string mAnalysisBaseName;

        private int mSiteId;

        private int mCustomerId;

        #endregion declaration

        #region constructor/destructor

        /// <summary>
        /// Both display values are created up front with opposite IsOnDryMatterValue flags, so a
        /// fresh row never has a null display value and each side already carries its basis.
        /// </summary>
        public BatchProcessingIngredientAnalysisBaseRow()
        {
            DisplayValueOnProduct =
                new AnalysisDisplayValue
                {
                    IsOnDryMatterValue = false
                };

            DisplayValueOnDryMatter =
                new AnalysisDisplayValue
                {
                    IsOnDryMatterValue = true
                };
        }

        #endregion constructor/destructor

        #region properties

        public int IngredientId
        {
            get => mIngredientId;
            set
            {
                if (mIngredientId == value)
                {
                    return;
                }

                mIngredientId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange();
            }
        }

        public int NutrientId
        {
            get => mNutrientId;
            set
            {
                if (mNutrientId == value)
                {
                    return;
                }

                mNutrientId = value;

                // NutrientId feeds Id, Nutrient, IsReadonly and NutrientDisplayFormatter, so all
                // four are announced before the property itself.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(IsReadonly));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Joins the four ids with '|'. For example, ingredient 12, nutrient 34, site -1 and
        /// customer 7 give "12|34|-1|7".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}|{NutrientId}|{SiteId}|{CustomerId}";

        public AnalysisDisplayValue DisplayValueOnProduct
        {
            get => mDisplayValueOnProduct;
            set
            {
                if (Equals(mDisplayValueOnProduct, value))
                {
                    return;
                }

                mDisplayValueOnProduct = value;

                NotifyOfPropertyChange();
            }
        }

        public AnalysisDisplayValue DisplayValueOnDryMatter
        {
            get => mDisplayValueOnDryMatter;
            set
            {
                if (Equals(mDisplayValueOnDryMatter, value))
                {
                    return;
                }

                mDisplayValueOnDryMatter = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);
        
        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        [JsonIgnore]
        public bool IsReadonly
        {
            // Checks in order: a sum nutrient is always read-only, then a ratio nutrient without
            // an expression is read-only, and only otherwise do update rights decide. Example: a
            // ratio nutrient with an expression gives true when HasUpdateRights is false and false
            // when it is true.
            get
            {
                if (Nutrient.IsSum)
                {
                    return true;
                }

                if (Nutrient.IsRatio && !Nutrient.HasExpression)
                {
                    return true;
                }

                return !HasUpdateRights;
            }
        }

        public bool HasUpdateRights
        {
            get => mHasUpdateRights;
            set
            {
                if (mHasUpdateRights == value)
                {
                    return;
                }

                mHasUpdateRights = value;

                // IsReadonly falls back on HasUpdateRights, so it must be re-announced when the
                // rights change.
                NotifyOfPropertyChange(nameof(IsReadonly));
                NotifyOfPropertyChange();
            }
        }

        public int UnitSystemId
        {
            get => mUnitSystemId;
            set
            {
                if (mUnitSystemId == value)
                {
                    return;
                }

                mUnitSystemId = value;

                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Asks the unit system picked by UnitSystemId for the formatter of this nutrient, so the
        /// result changes with either id, and both setters announce it.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

        [EnumNameField("AnalysisBase")]
        public string AnalysisBaseName
        {
            get => mAnalysisBaseName;
            set
            {
                if (string.Equals(mAnalysisBaseName, value))
                {
                    return;
                }

                mAnalysisBaseName = value;

                NotifyOfPropertyChange(nameof(AnalysisBase));
                NotifyOfPropertyChange();
            }
        }

        public int SiteId
        {
            get => mSiteId;
            set
            {
                if (mSiteId == value)
                {
                    return;
                }

                mSiteId = value;

                // SiteId is part of Id and decides OverlayEntityId, so both are refreshed along
                // with Site.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(OverlayEntityId));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId);

        public int CustomerId
        {
            get => mCustomerId;
            set
            {
                if (mCustomerId == value)
                {
                    return;
                }

                mCustomerId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(OverlayEntityId));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Uses the customer when the site id is -1, otherwise the site. Example: SiteId -1 with
        /// CustomerId 7 gives 7, while SiteId 3 gives 3 whatever the customer.
        /// </summary>
        [JsonIgnore]
        public int OverlayEntityId => SiteId == -1 ? CustomerId : SiteId;

        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId);

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        #endregion properties
    }
}
