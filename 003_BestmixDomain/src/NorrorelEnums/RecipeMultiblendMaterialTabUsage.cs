/*
 * Lists the tabs a material can be assigned to in a multiblend recipe, plus a NotShown value.
 * Named predicates test an instance against a chosen value. Each predicate compares the Name
 * strings, not the object references, so any instance carrying a matching name passes. The class
 * does not implement IHasTranslateToken.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {
    public class RecipeMultiblendMaterialTabUsage : NorrorelEnum {

        [DefaultTranslation("Consumption")]
        public static RecipeMultiblendMaterialTabUsage Consumption;

        [DefaultTranslation("Market")]
        public static RecipeMultiblendMaterialTabUsage Market;

        [DefaultTranslation("Stock")]
        public static RecipeMultiblendMaterialTabUsage Stock;

        [DefaultTranslation("Contract stock")]
        public static RecipeMultiblendMaterialTabUsage ContractStock;

        [DefaultTranslation("Contract")]
        public static RecipeMultiblendMaterialTabUsage Contract;

        [DefaultTranslation("Bin allocation")]
        public static RecipeMultiblendMaterialTabUsage BinAllocation;

        [DefaultTranslation("Overview")]
        public static RecipeMultiblendMaterialTabUsage Overview;

        [DefaultTranslation("Position monitor")]
        public static RecipeMultiblendMaterialTabUsage PositionMonitor;

        /// <summary>
        /// Its caption is the raw text "NotShown"; IsVisible treats this value as the only hidden
        /// one.
        /// </summary>
        [DefaultTranslation("NotShown")]
        public static RecipeMultiblendMaterialTabUsage NotShown;

        /// <summary>
        /// Compares names rather than references, so Consumption.IsConsumption() is true and
        /// Market.IsConsumption() is false.
        /// </summary>
        public bool IsConsumption() {
            return Name == RecipeMultiblendMaterialTabUsage.Consumption.Name;
        }

        public bool IsMarket() {
            return Name == RecipeMultiblendMaterialTabUsage.Market.Name;
        }

        public bool IsStock() {
            return Name == RecipeMultiblendMaterialTabUsage.Stock.Name;
        }

        public bool IsBinAllocation() {
            return Name == RecipeMultiblendMaterialTabUsage.BinAllocation.Name;
        }

        public bool IsOverview() {
            return Name == RecipeMultiblendMaterialTabUsage.Overview.Name;
        }

        public bool IsPositionMonitor() {
            return Name == RecipeMultiblendMaterialTabUsage.PositionMonitor.Name;
        }

        /// <summary>
        /// True for every value except NotShown: Stock.IsVisible() is true and NotShown.IsVisible()
        /// is false.
        /// </summary>
        public bool IsVisible() {
            return Name != RecipeMultiblendMaterialTabUsage.NotShown.Name;
        }

        /// <summary>
        /// Declared new so the lookup returns this class instead of the base type.
        /// </summary>
        public new static RecipeMultiblendMaterialTabUsage GetByName(string name) {
            return NorrorelEnum.GetByName<RecipeMultiblendMaterialTabUsage>(name);
        }

        public new static List<RecipeMultiblendMaterialTabUsage> GetAll() {
            return NorrorelEnum.GetAll<RecipeMultiblendMaterialTabUsage>();
        }
    }
}
