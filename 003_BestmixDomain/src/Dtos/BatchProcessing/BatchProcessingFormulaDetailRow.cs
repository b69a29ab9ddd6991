/*
 * Describes one formula row in a batch-processing grid, generic over the formula list type. Its
 * ids resolve to formula, site, animal type, template and price list objects, alongside uniqueness
 * and update-rights flags and evaporation settings. The constructor decides once whether the type
 * is ListRecipe, which selects the template list and enables the product-level rights checks.
 * GetStatusToken turns the flags into one status token by fixed priority, and StatusImage maps
 * that token to an OK or cancel image. Evaporation is stored as a method name, and the editability
 * of the percent and till values follows the chosen name.
 */
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{   
    public class BatchProcessingFormulaDetailRow<TListFormula> : BatchProcessingRowBase where TListFormula : class, IListFormula, new()
    {
        /// <summary>
        /// Set only in the constructor; true only when TListFormula is exactly ListRecipe, not a
        /// subclass, because it compares Type objects.
        /// </summary>
        private readonly bool _isRecipe;

        public BatchProcessingFormulaDetailRow() => _isRecipe = typeof(TListFormula) == typeof(ListRecipe);

        /// <summary>
        /// False for any non-recipe formula, since the as-cast yields null and null never equals
        /// AbsoluteRecipe.
        /// </summary>
        [JsonIgnore]
        private bool IsAbsoluteRecipe => (Formula as ListRecipe)?.DomainSubType == BestmixRecipeSubType.AbsoluteRecipe;
        [JsonIgnore]
        public readonly int NumberOfDecimals = 2;

        public int FormulaId
        {
            get { return m_FormulaId; }
            set
            {
                if (m_FormulaId == value) return;
                m_FormulaId = value;
                // Id, Formula, IsAbsoluteRecipe and FormulaNotAConcentrate are all computed from
                // FormulaId, so each is announced with it.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Formula));
                NotifyOfPropertyChange(nameof(IsAbsoluteRecipe));
                NotifyOfPropertyChange(nameof(FormulaNotAConcentrate));
                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }
        private int m_FormulaId;

        /// <summary>
        /// The row's id is the formula id as text, e.g. 42 gives "42".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{FormulaId}";

        [JsonIgnore]
        public TListFormula Formula => GetListObject<TListFormula>(FormulaId, true);

        public int SiteId
        {
            get { return m_SiteId; }
            set
            {
                if (m_SiteId == value) return;
                m_SiteId = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }
        private int m_SiteId;

        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId, true);

        public int AnimalTypeId
        {
            get { return m_AnimalTypeId; }
            set
            {
                if (m_AnimalTypeId == value) return;
                m_AnimalTypeId = value;
                NotifyOfPropertyChange(nameof(AnimalType));
                NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }
        private int m_AnimalTypeId;

        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

        /// <summary>
        /// Checked by GetStatusToken only for recipe rows whose NoProductsInRecipe is false.
        /// </summary>
        public bool NoUpdateRightsOnProduct
        {
            get { return m_NoUpdateRightsOnProduct; }
            set
            {
                if (m_NoUpdateRightsOnProduct == value) return;
                m_NoUpdateRightsOnProduct = value;
                NotifyOfPropertyChange(nameof(NoUpdateRightsOnProduct));
            }
        }
        private bool m_NoUpdateRightsOnProduct;

        public int TemplateId
        {
            get { return m_TemplateId; }
            set
            {
                if (m_TemplateId == value) return;
                m_TemplateId = value;
                NotifyOfPropertyChange(nameof(FormulaTemplate));
                NotifyOfPropertyChange(nameof(TemplateId));
            }
        }
        private int m_TemplateId;

        /// <summary>
        /// The same TemplateId is looked up in the recipe template list for recipe rows and in the
        /// ration template list otherwise; the cast gives both branches of the conditional a common
        /// type.
        /// </summary>
        [JsonIgnore]
        public IListFormulaTemplate FormulaTemplate => _isRecipe ? (IListFormulaTemplate) GetListObject<ListRecipeTemplate>(TemplateId, true) : GetListObject<ListRationTemplate>(TemplateId, true);

        public int? PriceListId
        {
            get { return m_PriceListId; }
            set
            {
                if (m_PriceListId == value) return;
                m_PriceListId = value;
                NotifyOfPropertyChange(nameof(PriceList));
                NotifyOfPropertyChange(nameof(PriceListId));
            }
        }
        private int? m_PriceListId;

        [JsonIgnore]
        public ListIngredientPricelist PriceList => GetListObject<ListIngredientPricelist>(PriceListId, true);

        public int? ConcentrateIngredientPricelistId
        {
            get { return m_ConcentrateIngredientPricelistId; }
            set
            {
                if (m_ConcentrateIngredientPricelistId == value) return;
                m_ConcentrateIngredientPricelistId = value;
                NotifyOfPropertyChange(nameof(ConcentrateIngredientPricelist));
                NotifyOfPropertyChange(nameof(ConcentrateIngredientPricelistId));
            }
        }
        private int? m_ConcentrateIngredientPricelistId;

        [JsonIgnore]
        public ListIngredientPricelist ConcentrateIngredientPricelist => GetListObject<ListIngredientPricelist>(ConcentrateIngredientPricelistId, true);

        /// <summary>
        /// Only the CanBeUpdated token shows OK; every other token, including NotUnique, shows
        /// Cancel.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage StatusImage => StatusToken == BestmixToken.UILabel_CanBeUpdated ? NorrorelImage.Ok : NorrorelImage.Cancel;
        /// <summary>
        /// Recomputed on every read; no flag setter announces StatusToken or StatusImage, so
        /// readers see new flags only when they read again.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusToken => GetStatusToken();

        /// <summary>
        /// Returns the first matching status in priority order: not unique, product master or label
        /// not unique, product-level rights (recipes with products only), general update rights,
        /// else CanBeUpdated. For example, NotUnique and NoUpdateRights both set yields NotUnique;
        /// a ration with NoUpdateRightsOnProduct set but NoUpdateRights clear yields CanBeUpdated.
        /// </summary>
        public NorrorelTranslateToken GetStatusToken()
        {
            if (m_NotUnique) return NorrorelTranslateToken.NotUnique;
            if (m_ProductMasterNotUnique || m_LabelNotUnique) return BestmixToken.UILabel_ProductMasterAndOrLabelNotUnique;
            // For rations, or recipes flagged as having no products, the product, product master
            // and label rights flags are ignored and only the general rights flag below applies.
            if (_isRecipe && !m_NoProductsInRecipe)
            {
                if (m_NoUpdateRightsOnProductMaster || m_NoUpdateRightsOnLabel || m_NoUpdateRightsOnProduct) return BestmixToken.UILabel_NoUpdateRightsOnProductAndOrLabel;
            }       
            if (m_NoUpdateRights) return BestmixToken.UILabel_NoUpdateRights;
            return BestmixToken.UILabel_CanBeUpdated;
        }

        /// <summary>
        /// Highest-priority flag in GetStatusToken; when set, no other flag affects the status.
        /// </summary>
        public bool NotUnique
        {
            get { return m_NotUnique; }
            set
            {
                if (m_NotUnique == value) return;
                m_NotUnique = value;
                NotifyOfPropertyChange(nameof(NotUnique));
            }
        }
        private bool m_NotUnique;

        /// <summary>
        /// Shares the second priority level with LabelNotUnique; either one gives the combined
        /// not-unique token.
        /// </summary>
        public bool ProductMasterNotUnique
        {
            get { return m_ProductMasterNotUnique; }
            set
            {
                if (m_ProductMasterNotUnique == value) return;
                m_ProductMasterNotUnique = value;
                NotifyOfPropertyChange(nameof(ProductMasterNotUnique));
            }
        }
        private bool m_ProductMasterNotUnique;

        public bool NoUpdateRightsOnProductMaster
        {
            get { return m_NoUpdateRightsOnProductMaster; }
            set
            {
                if (m_NoUpdateRightsOnProductMaster == value) return;
                m_NoUpdateRightsOnProductMaster = value;
                NotifyOfPropertyChange(nameof(NoUpdateRightsOnProductMaster));
            }
        }
        private bool m_NoUpdateRightsOnProductMaster;

        public bool NoUpdateRights
        {
            get { return m_NoUpdateRights; }
            set
            {
                if (m_NoUpdateRights == value) return;
                m_NoUpdateRights = value;
                NotifyOfPropertyChange(nameof(NoUpdateRights));
            }
        }
        private bool m_NoUpdateRights;

        /// <summary>
        /// Recomputed from the resolved formula on every read; FormulaId's setter announces it.
        /// </summary>
        [JsonIgnore]
        public bool FormulaNotAConcentrate => !Formula.FormulateAsConcentrate;

        public bool LabelNotUnique
        {
            get { return m_LabelNotUnique; }
            set
            {
                if (m_LabelNotUnique == value) return;
                m_LabelNotUnique = value;
                NotifyOfPropertyChange(nameof(LabelNotUnique));
            }
        }
        private bool m_LabelNotUnique;

        public bool NoUpdateRightsOnLabel
        {
            get { return m_NoUpdateRightsOnLabel; }
            set
            {
                if (m_NoUpdateRightsOnLabel == value) return;
                m_NoUpdateRightsOnLabel = value;
                NotifyOfPropertyChange(nameof(NoUpdateRightsOnLabel));
            }
        }
        private bool m_NoUpdateRightsOnLabel;

        /// <summary>
        /// When true, GetStatusToken skips the product, product master and label rights flags even
        /// for a recipe row.
        /// </summary>
        public bool NoProductsInRecipe
        {
            get { return m_NoProductsInRecipe; }
            set
            {
                if (m_NoProductsInRecipe == value) return;
                m_NoProductsInRecipe = value;
                NotifyOfPropertyChange(nameof(NoProductsInRecipe));
            }
        }
        private bool m_NoProductsInRecipe;

        /// <summary>
        /// Not serialized itself; EvaporationMethodName carries the choice, and this property
        /// resolves it by name on each read.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaEvaporationMethod EvaporationMethod
        {
            get { return BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName); }
            set
            {
                if (Equals(EvaporationMethod, value)) return;
                EvaporationMethodName = value?.Name;
                // Changing the method clears EvaporationTill and EvaporationPercent so a value
                // entered for the old method is not kept; assigning EvaporationMethodName directly
                // does not clear them.
                EvaporationTill = null;
                EvaporationPercent = null;
                NotifyOfPropertyChange(nameof(EvaporationMethod));
            }
        }

        public string EvaporationMethodName
        {
            get { return m_EvaporationMethodName; }
            set
            {
                if (m_EvaporationMethodName == value) return;
                m_EvaporationMethodName = value;
                // The method object and both read-only flags are derived from the name, so they
                // are announced too.
                NotifyOfPropertyChange(nameof(EvaporationMethod));
                NotifyOfPropertyChange(nameof(EvaporationPercentReadOnly));
                NotifyOfPropertyChange(nameof(EvaporationTillReadOnly));
                NotifyOfPropertyChange(nameof(EvaporationMethodName));
            }
        }
        private string m_EvaporationMethodName;
        
        public double? EvaporationPercent
        {
            get { return m_EvaporationPercent; }
            set
            {
                if (m_EvaporationPercent == value) return;
                m_EvaporationPercent = value;
                NotifyOfPropertyChange(nameof(EvaporationPercent));
            }
        }
        private double? m_EvaporationPercent;

        public double? EvaporationTill
        {
            get { return m_EvaporationTill; }
            set
            {
                if (m_EvaporationTill == value) return;
                m_EvaporationTill = value;
                NotifyOfPropertyChange(nameof(EvaporationTill));
            }
        }
        private double? m_EvaporationTill;

        /// <summary>
        /// Maps each stored name through GetByName on every read, keeping the stored list's order;
        /// only the names are serialized.
        /// </summary>
        [JsonIgnore]
        public List<BestmixFormulaEvaporationMethod> EvaporationMethods =>
            EvaporationMethodNames.Select(BestmixFormulaEvaporationMethod.GetByName).ToList();

        public List<string> EvaporationMethodNames
        {
            get { return m_EvaporationMethodNames; }
            set
            {
                // Reference comparison, as for any List<T>: only assigning a different list
                // notifies.
                if (Equals(m_EvaporationMethodNames, value)) return;
                m_EvaporationMethodNames = value;
                NotifyOfPropertyChange(nameof(EvaporationMethods));
                NotifyOfPropertyChange(nameof(EvaporationMethodNames));
            }
        }
        private List<string> m_EvaporationMethodNames;

        /// <summary>
        /// Percent is editable only while the selected name matches Evaporation; any other name
        /// makes it read-only.
        /// </summary>
        [JsonIgnore]
        public bool EvaporationPercentReadOnly => EvaporationMethodName != BestmixFormulaEvaporationMethod.Evaporation.Name;
        
        /// <summary>
        /// Till is editable only while the selected name matches EvaporationTill; any other name,
        /// including Evaporation, makes it read-only.
        /// </summary>
        [JsonIgnore]
        public bool EvaporationTillReadOnly => EvaporationMethodName != BestmixFormulaEvaporationMethod.EvaporationTill.Name;
    }
}
