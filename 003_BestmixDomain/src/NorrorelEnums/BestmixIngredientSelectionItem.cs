using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Named option set of ingredient data sections; DisplaySequence fixes the list order, and each
    /// header entry such as Analysis or Prices is followed by its General, Site and Customer
    /// entries. The fields are public static and assigned by the NorrorelEnum base, so a new entry
    /// needs only a field and its attributes. Keep the sequence numbers unique and contiguous, or
    /// inserted items will sort ambiguously.
    /// </summary>
    public class BestmixIngredientSelectionItem : NorrorelEnum, IHasDisplaySequence, IHasTranslateToken
    {
        /// <summary>
        /// All items
        /// </summary>
        [DisplaySequence(1)]
        [DefaultTranslation("All items")]
        public static BestmixIngredientSelectionItem AllItems;
        
        /// <summary>
        /// General
        /// </summary>
        [DisplaySequence(2)]
        [DefaultTranslation("General")]
        public static BestmixIngredientSelectionItem General;

        /// <summary>
        /// General data
        /// </summary>
        [DisplaySequence(3)]
        [DefaultTranslation("General data")]
        public static BestmixIngredientSelectionItem GeneralData;

        /// <summary>
        /// Descriptions
        /// </summary>
        [DisplaySequence(4)]
        [DefaultTranslation("Descriptions")]
        public static BestmixIngredientSelectionItem Descriptions;
        
        /// <summary>
        /// Memo
        /// </summary>
        [DisplaySequence(5)]
        [DefaultTranslation("Memo")]
        public static BestmixIngredientSelectionItem Memo;

        /// <summary>
        /// Parameters
        /// </summary>
        [DisplaySequence(6)]
        [DefaultTranslation("Parameters")]
        public static BestmixIngredientSelectionItem Parameters;

        /// <summary>
        /// Analysis
        /// </summary>
        [DisplaySequence(7)]
        [DefaultTranslation("Analysis")]
        public static BestmixIngredientSelectionItem Analysis;
        
        /// <summary>
        /// General analysis
        /// </summary>
        [DisplaySequence(8)]
        [DefaultTranslation("General analysis")]
        public static BestmixIngredientSelectionItem BaseAnalysis;

        /// <summary>
        /// Site analysis
        /// </summary>
        [DisplaySequence(9)]
        [DefaultTranslation("Site analysis")]
        public static BestmixIngredientSelectionItem SiteAnalysis;

        /// <summary>
        /// Customer analysis
        /// </summary>
        [DisplaySequence(10)]
        [DefaultTranslation("Customer analysis")]
        public static BestmixIngredientSelectionItem CustomerAnalysis;
        
        /// <summary>
        /// Prices
        /// </summary>
        [DisplaySequence(11)]
        [DefaultTranslation("Prices")]
        public static BestmixIngredientSelectionItem Prices;
        
        /// <summary>
        /// General prices
        /// </summary>
        [DisplaySequence(12)]
        [DefaultTranslation("General prices")]
        public static BestmixIngredientSelectionItem BasePrices;

        /// <summary>
        /// Site prices
        /// </summary>
        [DisplaySequence(13)]
        [DefaultTranslation("Site prices")]
        public static BestmixIngredientSelectionItem SitePrices;

        /// <summary>
        /// Customer prices
        /// </summary>
        [DisplaySequence(14)]
        [DefaultTranslation("Customer prices")]
        public static BestmixIngredientSelectionItem CustomerPrices;
        
        /// <summary>
        /// Production parameters
        /// </summary>
        [DisplaySequence(15)]
        [DefaultTranslation("Production parameters")]
        public static BestmixIngredientSelectionItem ProductionParameters;
        
        /// <summary>
        /// Enzyme info
        /// </summary>
        [DisplaySequence(16)]
        [DefaultTranslation("Enzyme info")]
        public static BestmixIngredientSelectionItem EnzymeInfo;

        /// <summary>
        /// Stock
        /// </summary>
        [DisplaySequence(17)]
        [DefaultTranslation("Stock")]
        public static BestmixIngredientSelectionItem Stock;
        
        /// <summary>
        /// External constraints
        /// </summary>
        [DisplaySequence(18)]
        [DefaultTranslation("External constraints")]
        public static BestmixIngredientSelectionItem ExternalConstraints;

        /// <summary>
        /// Combination
        /// </summary>
        [DisplaySequence(19)]
        [DefaultTranslation("Combination")]
        public static BestmixIngredientSelectionItem Combination;
        
        /// <summary>
        /// Ratio
        /// </summary>
        [DisplaySequence(20)]
        [DefaultTranslation("Ratio")]
        public static BestmixIngredientSelectionItem Ratio;

        /// <summary>
        /// Sum
        /// </summary>
        [DisplaySequence(21)]
        [DefaultTranslation("Sum")]
        public static BestmixIngredientSelectionItem Sum;
        
        /// <summary>
        /// Selections
        /// </summary>
        [DisplaySequence(22)]
        [DefaultTranslation("Selections")]
        public static BestmixIngredientSelectionItem Selections;

        /// <summary>
        /// GHS
        /// </summary>
        [DisplaySequence(23)]
        [DefaultTranslation("GHS")]
        public static BestmixIngredientSelectionItem Ghs;
        
        /// <summary>
        /// Allergens
        /// </summary>
        [DisplaySequence(24)]
        [DefaultTranslation("Allergens")]
        public static BestmixIngredientSelectionItem Allergens;

        /// <summary>
        /// Claims
        /// </summary>
        [DisplaySequence(25)]
        [DefaultTranslation("Claims")]
        public static BestmixIngredientSelectionItem Claims;
        
        /// <summary>
        /// Declaration
        /// </summary>
        [DisplaySequence(26)]
        [DefaultTranslation("Declaration")]
        public static BestmixIngredientSelectionItem Declaration;

        /// <summary>
        /// Sources
        /// </summary>
        [DisplaySequence(27)]
        [DefaultTranslation("Sources")]
        public static BestmixIngredientSelectionItem Sources;
        
        /// <summary>
        /// Origins
        /// </summary>
        [DisplaySequence(28)]
        [DefaultTranslation("Origins")]
        public static BestmixIngredientSelectionItem Origins;

        /// <summary>
        /// Site origins
        /// </summary>
        [DisplaySequence(29)]
        [DefaultTranslation("Site origins")]
        public static BestmixIngredientSelectionItem SiteOrigins;

        /// <summary>
        /// Customer origins
        /// </summary>
        [DisplaySequence(30)]
        [DefaultTranslation("Customer origins")]
        public static BestmixIngredientSelectionItem CustomerOrigins;

        /// <summary>
        /// Measures
        /// </summary>
        [DisplaySequence(31)]
        [DefaultTranslation("Measures")]
        public static BestmixIngredientSelectionItem Measures;
        
        /// <summary>
        /// Links
        /// </summary>
        [DisplaySequence(32)]
        [DefaultTranslation("Links")]
        public static BestmixIngredientSelectionItem Links;

        /// <inheritdoc />
        public double? DisplaySequence { get; set; }

        /// <inheritdoc />
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper over the generic base lookup, hidden from IntelliSense so callers use the
        /// fields directly. The name is the field name, so renaming a field breaks stored names
        /// that are looked up here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixIngredientSelectionItem GetByName(string name)
        {
            // The result for an unknown or null name depends on the base GetByName and is not
            // handled here.
            return GetByName<BestmixIngredientSelectionItem>(name);
        }

        /// <summary>
        /// Returns every field of this class; any order by DisplaySequence is left to the caller or
        /// the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixIngredientSelectionItem> GetAll()
        {
            // The list comes from the base, so changing it here may affect other callers if the
            // base hands out a shared instance.
            return GetAll<BestmixIngredientSelectionItem>();
        }
    }
}
