/*
 * Names every target a multiblend parametric change can point at, and turns grid column header
 * tokens into the Name of the matching target. Each Map method serves one scope. The global ones
 * know a price column plus Field_Min and Field_Max. The local ones know Field_Min, Field_Max,
 * Field_LowerLimit and Field_UpperLimit, and also accept the token names of the matching grid
 * field keys. Matching looks only at the token's Name string, and any header a method does not
 * know ends in NotImplementedException, so a new column needs its own branch before it can be
 * mapped.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Unlike the other enums in this folder, it declares no display texts and no TranslateToken
    /// property.
    /// </summary>
    public class BestmixMultiblendParametricsTarget : NorrorelEnum
    {
        /// <summary>
        /// Global targets are three prices, then a minimum and a maximum for each of five material
        /// scopes: market, stock, contract stock, consumption and consolidated. Only market, stock
        /// and contract stock have a price target of their own.
        /// </summary>
        public static BestmixMultiblendParametricsTarget GlobalMarketPrice;
        public static BestmixMultiblendParametricsTarget GlobalStockPrice;
        public static BestmixMultiblendParametricsTarget GlobalContractStockPrice;
        public static BestmixMultiblendParametricsTarget GlobalMarketMaterialMinimum;
        public static BestmixMultiblendParametricsTarget GlobalMarketMaterialMaximum;
        public static BestmixMultiblendParametricsTarget GlobalStockMaterialMinimum;
        public static BestmixMultiblendParametricsTarget GlobalStockMaterialMaximum;
        public static BestmixMultiblendParametricsTarget GlobalContractStockMaterialMinimum;
        public static BestmixMultiblendParametricsTarget GlobalContractStockMaterialMaximum;
        public static BestmixMultiblendParametricsTarget GlobalConsumptionMaterialMinimum;
        public static BestmixMultiblendParametricsTarget GlobalConsumptionMaterialMaximum;
        public static BestmixMultiblendParametricsTarget GlobalConsolidatedMaterialMinimum;
        public static BestmixMultiblendParametricsTarget GlobalConsolidatedMaterialMaximum;

        /// <summary>
        /// Local targets come in fours, minimum, maximum, lower limit and upper limit, for plain
        /// materials, consolidated materials and nutrients.
        /// </summary>
        public static BestmixMultiblendParametricsTarget LocalMaterialMinimum;
        public static BestmixMultiblendParametricsTarget LocalMaterialMaximum;
        public static BestmixMultiblendParametricsTarget LocalMaterialLowerLimit;
        public static BestmixMultiblendParametricsTarget LocalMaterialUpperLimit;

        public static BestmixMultiblendParametricsTarget LocalConsolidatedMaterialMinimum;
        public static BestmixMultiblendParametricsTarget LocalConsolidatedMaterialMaximum;
        public static BestmixMultiblendParametricsTarget LocalConsolidatedMaterialLowerLimit;
        public static BestmixMultiblendParametricsTarget LocalConsolidatedMaterialUpperLimit;

        public static BestmixMultiblendParametricsTarget LocalNutrientMinimum;
        public static BestmixMultiblendParametricsTarget LocalNutrientMaximum;
        public static BestmixMultiblendParametricsTarget LocalNutrientLowerLimit;
        public static BestmixMultiblendParametricsTarget LocalNutrientUpperLimit;

        #region Public Methods
        /// <summary>
        /// Hides the base lookup with a typed one; the strings returned by the MapTokenTo methods
        /// are Names of values of this type.
        /// </summary>
        public new static BestmixMultiblendParametricsTarget GetByName(string name)
        {
            return GetByName<BestmixMultiblendParametricsTarget>(name);
        }
        public new static List<BestmixMultiblendParametricsTarget> GetAll()
        {
            return GetAll<BestmixMultiblendParametricsTarget>();
        }
        #endregion

        /// <summary>
        /// Example: a token named "Field_Max" yields GlobalMarketMaterialMaximum.Name, while
        /// "Field_StockPrice" is unknown here and throws. String == is ordinal and case sensitive,
        /// and a null token throws NullReferenceException at .Name.
        /// </summary>
        public static string MapTokenToGlobalMarketTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_MarketPrice")
            {
                return GlobalMarketPrice.Name;
            }
            else if (columnHeaderToken.Name == "Field_Min")
            {
                return GlobalMarketMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max")
            {
                return GlobalMarketMaterialMaximum.Name;
            }
            else
            {
                // The message names this class and the unknown header; the same throw ends every
                // Map method.
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// Same shape as the market mapping, but the price column is "Field_StockPrice" and min and
        /// max go to the stock targets, so "Field_MarketPrice" throws here.
        /// </summary>
        public static string MapTokenToGlobalStockTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_StockPrice")
            {
                return GlobalStockPrice.Name;
            }
            else if (columnHeaderToken.Name == "Field_Min")
            {
                return GlobalStockMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max")
            {
                return GlobalStockMaterialMaximum.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// The price column is "Field_ContractStockPrice", and min and max go to the contract stock
        /// targets.
        /// </summary>
        public static string MapTokenToGlobalContractStockTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_ContractStockPrice")
            {
                return GlobalContractStockPrice.Name;
            }
            else if (columnHeaderToken.Name == "Field_Min")
            {
                return GlobalContractStockMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max")
            {
                return GlobalContractStockMaterialMaximum.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// This scope has no price target of its own: "Field_MarketPrice" maps to the shared
        /// GlobalMarketPrice, and only min and max go to the consumption targets.
        /// </summary>
        public static string MapTokenToGlobalConsumptionTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_MarketPrice")
            {
                return GlobalMarketPrice.Name;
            }
            else if (columnHeaderToken.Name == "Field_Min")
            {
                return GlobalConsumptionMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max")
            {
                return GlobalConsumptionMaterialMaximum.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// As with consumption, the price column maps to GlobalMarketPrice, and only min and max
        /// are specific to the consolidated scope.
        /// </summary>
        public static string MapTokenToGlobalConsolidatedTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_MarketPrice")
            {
                return GlobalMarketPrice.Name;
            }
            else if (columnHeaderToken.Name == "Field_Min")
            {
                return GlobalConsolidatedMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max")
            {
                return GlobalConsolidatedMaterialMaximum.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// Each branch accepts either the fixed "Field_*" name or the token name of the matching
        /// FormulaProjectCompositionGridFieldKey value, so composition grid headers map the same
        /// way as the generic ones. The key values are read on every call, and branches are tried
        /// in order, so the first match wins.
        /// </summary>
        public static string MapTokenToLocalConsolidatedTarget(NorrorelTranslateToken columnHeaderToken)
        {
            // Example: a header whose Name equals
            // FormulaProjectCompositionGridFieldKey.Min.TranslateToken.Name returns
            // LocalConsolidatedMaterialMinimum.Name, and so does "Field_Min".
            if (columnHeaderToken.Name == "Field_Min" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.Min.TranslateToken.Name)
            {
                return LocalConsolidatedMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.Max.TranslateToken.Name)
            {
                return LocalConsolidatedMaterialMaximum.Name;
            }
            else if (columnHeaderToken.Name == "Field_LowerLimit" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.LowerLimit.TranslateToken.Name)
            {
                return LocalConsolidatedMaterialLowerLimit.Name;
            }
            else if (columnHeaderToken.Name == "Field_UpperLimit" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.UpperLimit.TranslateToken.Name)
            {
                return LocalConsolidatedMaterialUpperLimit.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// Uses the same token tests as the consolidated mapping, keyed on the composition grid,
        /// but returns the plain local material targets. The caller's choice of method, not the
        /// token, decides between the two.
        /// </summary>
        public static string MapTokenToLocalMaterialTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_Min" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.Min.TranslateToken.Name)
            {
                return LocalMaterialMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.Max.TranslateToken.Name)
            {
                return LocalMaterialMaximum.Name;
            }
            else if (columnHeaderToken.Name == "Field_LowerLimit" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.LowerLimit.TranslateToken.Name)
            {
                return LocalMaterialLowerLimit.Name;
            }
            else if (columnHeaderToken.Name == "Field_UpperLimit" || columnHeaderToken.Name == FormulaProjectCompositionGridFieldKey.UpperLimit.TranslateToken.Name)
            {
                return LocalMaterialUpperLimit.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
        /// <summary>
        /// Nutrient headers are checked against FormulaProjectAnalysisGridFieldKey rather than the
        /// composition grid keys, so, besides the "Field_*" names, only the analysis key token
        /// names are accepted.
        /// </summary>
        public static string MapTokenToLocalNutrientTarget(NorrorelTranslateToken columnHeaderToken)
        {
            if (columnHeaderToken.Name == "Field_Min" || columnHeaderToken.Name == FormulaProjectAnalysisGridFieldKey.Min.TranslateToken.Name)
            {
                return LocalNutrientMinimum.Name;
            }
            else if (columnHeaderToken.Name == "Field_Max" || columnHeaderToken.Name == FormulaProjectAnalysisGridFieldKey.Max.TranslateToken.Name)
            {
                return LocalNutrientMaximum.Name;
            }
            else if (columnHeaderToken.Name == "Field_LowerLimit" || columnHeaderToken.Name == FormulaProjectAnalysisGridFieldKey.LowerLimit.TranslateToken.Name)
            {
                return LocalNutrientLowerLimit.Name;
            }
            else if (columnHeaderToken.Name == "Field_UpperLimit" || columnHeaderToken.Name == FormulaProjectAnalysisGridFieldKey.UpperLimit.TranslateToken.Name)
            {
                return LocalNutrientUpperLimit.Name;
            }
            else
            {
                throw new System.NotImplementedException($"{nameof(BestmixMultiblendParametricsTarget)} mapping for {columnHeaderToken.Name}");
            }
        }
    }
}
