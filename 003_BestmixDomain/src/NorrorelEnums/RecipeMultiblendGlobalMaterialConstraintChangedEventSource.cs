/*
 * Lists the sources that a changed global material constraint in a multiblend recipe can come
 * from, as a NorrorelEnum with typed lookup wrappers. Most values pair a material area with a
 * view: consumption, market, stock and contract stock each come as Overview, PerSite and Transfer,
 * contract only as Overview and PerSite, plus a plain Overview and a bin allocation value, sixteen
 * in all. The areas match values of RecipeMultiblendMaterialTabUsage by name, though no code here
 * links the two types. Unlike most enums in this folder, this one does not implement
 * IHasTranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {

    public class RecipeMultiblendGlobalMaterialConstraintChangedEventSource : NorrorelEnum {
        /// <summary>
        /// The three consumption values are the pattern the market, stock and contract stock groups
        /// repeat: one each for Overview, PerSite and Transfer.
        /// </summary>
        [DefaultTranslation("Consumption Overview")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ConsumptionOverview;

        [DefaultTranslation("Consumption PerSite")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ConsumptionPerSite;

        [DefaultTranslation("Consumption Transfer")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ConsumptionTransfer;

        [DefaultTranslation("Market Overview")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource MarketOverview;

        [DefaultTranslation("Market PerSite")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource MarketPerSite;

        [DefaultTranslation("Market Transfer")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource MarketTransfer;

        [DefaultTranslation("Stock Overview")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource StockOverview;

        [DefaultTranslation("Stock PerSite")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource StockPerSite;

        [DefaultTranslation("Stock Transfer")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource StockTransfer;

        [DefaultTranslation("Contract stock Overview")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ContractStockOverview;

        [DefaultTranslation("Contract stock PerSite")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ContractStockPerSite;

        [DefaultTranslation("Contract stock Transfer")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ContractStockTransfer;

        /// <summary>
        /// The contract group has Overview and PerSite values but, unlike the four groups above, no
        /// Transfer value.
        /// </summary>
        [DefaultTranslation("Contract Overview")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ContractOverview;

        [DefaultTranslation("Contract PerSite")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource ContractPerSite;

        /// <summary>
        /// This value names no material area, unlike the values above.
        /// </summary>
        [DefaultTranslation("Overview")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource Overview;

        [DefaultTranslation("Bin Allocation")]
        public static RecipeMultiblendGlobalMaterialConstraintChangedEventSource BinAllocation;



        /// <summary>
        /// Hides the inherited lookup so the value comes back typed to this class.
        /// </summary>
        public new static RecipeMultiblendGlobalMaterialConstraintChangedEventSource GetByName(string name) {
            return NorrorelEnum.GetByName<RecipeMultiblendGlobalMaterialConstraintChangedEventSource>(name);
        }

        /// <summary>
        /// Hides the inherited GetAll so callers get a list already typed to this class.
        /// </summary>
        public new static List<RecipeMultiblendGlobalMaterialConstraintChangedEventSource> GetAll() {
            return NorrorelEnum.GetAll<RecipeMultiblendGlobalMaterialConstraintChangedEventSource>();
        }
    }
}
