/*
 * Defines the fixed set of "information on top" properties for formula templates and decides which
 * of them each kind of template or project shows. Each value is a static field of the class's own
 * type, carrying a default display text and a display sequence. Per-template methods take the full
 * set from NorrorelEnum.GetAll and keep only the values a template type uses, upcasting them to
 * the base type. The readonly checks work on property name strings rather than instances. The
 * multiblend method builds its list by hand, so its order follows the code, not the display
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Each public static field is one value of this enum-like type; DefaultTranslation gives its
    /// default label and DisplaySequence its place when values are ordered for display. Every list
    /// method here returns List&lt;BestmixInformationOnTopProperty&gt;, so callers receive
    /// base-typed values.
    /// </summary>
    public class FormulaTemplateInformationOnTopProperty : BestmixInformationOnTopProperty
    {
        /// <summary>
        /// DisplaySequence runs upward from 1 to 63 through the fields in declaration order, so a
        /// new field needs a number that keeps its intended position among the others.
        /// </summary>
        [DefaultTranslation("Total weight"), DisplaySequence(1)]
        public static FormulaTemplateInformationOnTopProperty TotalWeight;
        [DefaultTranslation("Net weight"), DisplaySequence(2)]
        public static FormulaTemplateInformationOnTopProperty NetWeight;
        [DefaultTranslation("Total volume"), DisplaySequence(3)]
        public static FormulaTemplateInformationOnTopProperty TotalVolume;
        [DefaultTranslation("Total weight DM"), DisplaySequence(4)]
        public static FormulaTemplateInformationOnTopProperty TotalWeightDM;
        [DefaultTranslation("Total %/batch"), DisplaySequence(5)]
        public static FormulaTemplateInformationOnTopProperty TotalAmount;
        [DefaultTranslation("Dimension"), DisplaySequence(6)]
        public static FormulaTemplateInformationOnTopProperty Dimension;
        [DefaultTranslation("Price list"), DisplaySequence(7)]
        public static FormulaTemplateInformationOnTopProperty PriceList;
        [DefaultTranslation("Price list concentrate"), DisplaySequence(8)]
        public static FormulaTemplateInformationOnTopProperty PriceListConcentrate;
        [DefaultTranslation("Total price"), DisplaySequence(9)]
        public static FormulaTemplateInformationOnTopProperty TotalPrice;
        /// <summary>
        /// The fractional sequences 9.1 to 9.4 place the four cost values between TotalPrice (9)
        /// and the value at 10 without renumbering everything after them.
        /// </summary>
        [DefaultTranslation("Production cost"), DisplaySequence(9.1)]
        public static FormulaTemplateInformationOnTopProperty ProductionCost;
        [DefaultTranslation("Margin"), DisplaySequence(9.2)]
        public static FormulaTemplateInformationOnTopProperty Margin;
        [DefaultTranslation("Added cost"), DisplaySequence(9.3)]
        public static FormulaTemplateInformationOnTopProperty AddedCost;
        [DefaultTranslation("Added cost concentrate"), DisplaySequence(9.4)]
        public static FormulaTemplateInformationOnTopProperty AddedCostConcentrate;
        /// <summary>
        /// The field name and its label differ here: this one shows "Total price per ref nutrient",
        /// while TotalPricePerRefNutr below shows "Price per ref nutrient". Use the field names as
        /// they stand when filtering.
        /// </summary>
        [DefaultTranslation("Total price per ref nutrient"), DisplaySequence(10)]
        public static FormulaTemplateInformationOnTopProperty TotalPricePerRefNutrRelativeToTotalWeight ;  //rTotprice/Nutr
        [DefaultTranslation("Price per ref nutrient"), DisplaySequence(11)]
        public static FormulaTemplateInformationOnTopProperty TotalPricePerRefNutr;
        [DefaultTranslation("Optimization status"), DisplaySequence(12)]
        public static FormulaTemplateInformationOnTopProperty OptimizationStatus;
        [DefaultTranslation("Allow manual analysis input"), DisplaySequence(13)]
        public static FormulaTemplateInformationOnTopProperty AllowManualAnalysis;
        [DefaultTranslation("Ref nutrient"), DisplaySequence(14)]
        public static FormulaTemplateInformationOnTopProperty ReferenceNutrient;
        [DefaultTranslation("Ref nutrient (Absolute)"), DisplaySequence(15)]
        public static FormulaTemplateInformationOnTopProperty ReferenceNutrientAbsolute;
        [DefaultTranslation("Ref nutrient (On product)"), DisplaySequence(16)]
        public static FormulaTemplateInformationOnTopProperty ReferenceNutrientOnProduct;
        [DefaultTranslation("Ref nutrient (On DM)"), DisplaySequence(17)]
        public static FormulaTemplateInformationOnTopProperty ReferenceNutrientOnDryMatter;
        [DefaultTranslation("Ref nutrient (On Volume)"), DisplaySequence(18)]
        public static FormulaTemplateInformationOnTopProperty ReferenceNutrientOnVolume;
        [DefaultTranslation("Batch weight"), DisplaySequence(19)]
        public static FormulaTemplateInformationOnTopProperty BatchWeight;
        [DefaultTranslation("Net batch weight"), DisplaySequence(20)]
        public static FormulaTemplateInformationOnTopProperty NetBatchWeight;
        [DefaultTranslation("Material weight"), DisplaySequence(21)]
        public static FormulaTemplateInformationOnTopProperty MaterialWeight;
        [DefaultTranslation("Density"), DisplaySequence(22)]
        public static FormulaTemplateInformationOnTopProperty Density;
        /// <summary>
        /// TotalPriceOnProduct is labelled only "Price", so its label does not match its field
        /// name.
        /// </summary>
        [DefaultTranslation("Price"), DisplaySequence(23)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceOnProduct;
        [DefaultTranslation("MB price"), DisplaySequence(24)]
        public static FormulaTemplateInformationOnTopProperty MBPrice;
        [DefaultTranslation("Product price"), DisplaySequence(25)]
        public static FormulaTemplateInformationOnTopProperty ProductPrice;
        [DefaultTranslation("Historical product price"), DisplaySequence(26)]
        public static FormulaTemplateInformationOnTopProperty HistoricalProductPrice;
        [DefaultTranslation("Price overlay"), DisplaySequence(27)]
        public static FormulaTemplateInformationOnTopProperty OverlayPrice;
        [DefaultTranslation("Inclusion rate"), DisplaySequence(28)]
        public static FormulaTemplateInformationOnTopProperty InclusionRate;
        [DefaultTranslation("Inclusion rate on DM"), DisplaySequence(29)]
        public static FormulaTemplateInformationOnTopProperty InclusionRateDM;
        [DefaultTranslation("Feeding rate"), DisplaySequence(30)]
        public static FormulaTemplateInformationOnTopProperty FeedingRate;
        [DefaultTranslation("Feeding rate on DM"), DisplaySequence(31)]
        public static FormulaTemplateInformationOnTopProperty FeedingRateDM;
        [DefaultTranslation("Evaporation"), DisplaySequence(32)]
        public static FormulaTemplateInformationOnTopProperty Evaporation;
        [DefaultTranslation("Approval status"), DisplaySequence(33)]
        public static FormulaTemplateInformationOnTopProperty ApprovalStatus;
        [DefaultTranslation("Apply swing constraints"), DisplaySequence(34)]
        public static FormulaTemplateInformationOnTopProperty UseSwingConstraints;
        [DefaultTranslation("% concentrate on product"), DisplaySequence(35)]
        public static FormulaTemplateInformationOnTopProperty PercentageConcentrateOnProduct;
        [DefaultTranslation("% concentrate in DM"), DisplaySequence(36)]
        public static FormulaTemplateInformationOnTopProperty PercentageConcentrateInDm;
        [DefaultTranslation("Forecast list"), DisplaySequence(37)]
        public static FormulaTemplateInformationOnTopProperty ForecastList;
        [DefaultTranslation("Total forecast"), DisplaySequence(38)]
        public static FormulaTemplateInformationOnTopProperty TotalForecast;
        [DefaultTranslation("Total price singleblend"), DisplaySequence(39)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceSingleblend;
        [DefaultTranslation("Total price diff singleblend"), DisplaySequence(40)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceDifferenceSingleblend;
        [DefaultTranslation("Total price production"), DisplaySequence(41)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceProduction;
        [DefaultTranslation("Total price diff production"), DisplaySequence(42)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceDifferenceProduction;
        [DefaultTranslation("Average price"), DisplaySequence(43)]
        public static FormulaTemplateInformationOnTopProperty AveragePrice;
        [DefaultTranslation("Average price singleblend"), DisplaySequence(44)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceSingleblend;
        [DefaultTranslation("Average price diff singleblend"), DisplaySequence(45)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceDifferenceSingleblend;
        [DefaultTranslation("Average price production"), DisplaySequence(46)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceProduction;
        [DefaultTranslation("Average price diff production"), DisplaySequence(47)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceDifferenceProduction;
        /// <summary>
        /// The values from 48 to 58 are "(filter)" counterparts of the totals and averages at 38 to
        /// 47. GetMultiblendRecipeProjectTemplateSpecific adds each one only under the same flag
        /// that adds its unfiltered partner, except that TotalForecastFilter, TotalPriceFilter and
        /// AveragePriceFilter are always added.
        /// </summary>
        [DefaultTranslation("Total forecast (filter)"), DisplaySequence(48)]
        public static FormulaTemplateInformationOnTopProperty TotalForecastFilter;
        [DefaultTranslation("Total price (filter)"), DisplaySequence(49)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceFilter;
        [DefaultTranslation("Total price singleblend (filter)"), DisplaySequence(50)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceSingleblendFilter;
        [DefaultTranslation("Total price diff singleblend (filter)"), DisplaySequence(51)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceDifferenceSingleblendFilter;
        [DefaultTranslation("Total price production (filter)"), DisplaySequence(52)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceProductionFilter;
        [DefaultTranslation("Total price diff production (filter)"), DisplaySequence(53)]
        public static FormulaTemplateInformationOnTopProperty TotalPriceDifferenceProductionFilter;
        [DefaultTranslation("Average price (filter)"), DisplaySequence(54)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceFilter;
        [DefaultTranslation("Average price singleblend (filter)"), DisplaySequence(55)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceSingleblendFilter;
        [DefaultTranslation("Average price diff singleblend (filter)"), DisplaySequence(56)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceDifferenceSingleblendFilter;
        [DefaultTranslation("Average price production (filter)"), DisplaySequence(57)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceProductionFilter;
        [DefaultTranslation("Average price diff production (filter)"), DisplaySequence(58)]
        public static FormulaTemplateInformationOnTopProperty AveragePriceDifferenceProductionFilter;
        [DefaultTranslation("Production factor"), DisplaySequence(59)]
        public static FormulaTemplateInformationOnTopProperty ProductionFactor;
        [DefaultTranslation("Product version"), DisplaySequence(60)]
        public static FormulaTemplateInformationOnTopProperty ProductVersion;
        [DefaultTranslation("Product created on"), DisplaySequence(61)]
        public static FormulaTemplateInformationOnTopProperty ProductCreatedOn;
        [DefaultTranslation("Animal type"), DisplaySequence(62)]
        public static FormulaTemplateInformationOnTopProperty AnimalType;
        [DefaultTranslation("Forecast value"), DisplaySequence(63)]
        public static FormulaTemplateInformationOnTopProperty ForecastValue;

        /// <summary>
        /// Hides the base GetByName with new, so a call through this class resolves the name among
        /// FormulaTemplateInformationOnTopProperty values only, while the return type stays the
        /// base type.
        /// </summary>
        public static new BestmixInformationOnTopProperty GetByName(string name)
        {
            return NorrorelEnum.GetByName<FormulaTemplateInformationOnTopProperty>(name);
        }


        /// <summary>
        /// Chooses the allowed set by exact type equality, so a type derived from one of the three
        /// template types does not match and reaches the exception. Where keeps the order in which
        /// GetAll yields values, not the order the values appear in the predicate. ConvertAll is
        /// needed because a List of the subclass cannot be returned as a List of the base class.
        /// </summary>
        public static List<BestmixInformationOnTopProperty> GetFormulaTemplateSpecific<TTemplate>() where TTemplate:DomainObject
        {
            // Recipe templates are the only set with ForecastValue and the only one here with both
            // OptimizationStatus and AllowManualAnalysis; they have no TotalWeightDM or
            // concentrate values. This branch returns, so the plain if below works as an else-if.
            if(typeof(TTemplate) == typeof(RecipeTemplate))
                return NorrorelEnum.GetAll<FormulaTemplateInformationOnTopProperty>().Where(x => x == TotalWeight || x == NetWeight
                                                             || x == TotalAmount || x == PriceList || x == TotalPrice || x == TotalPricePerRefNutr || x == OptimizationStatus || x == AllowManualAnalysis
                                                             || x == ReferenceNutrient || x == ReferenceNutrientAbsolute || x == ReferenceNutrientOnDryMatter || x == ReferenceNutrientOnProduct
                                                             || x == BatchWeight || x == NetBatchWeight || x == MaterialWeight || x == TotalPriceOnProduct || x == MBPrice
                                                             || x == InclusionRate || x == InclusionRateDM || x == FeedingRate || x == FeedingRateDM || x == Evaporation
                                                             || x == OverlayPrice  || x == ProductPrice || x == UseSwingConstraints || x == ProductVersion
                                                             || x == ProductCreatedOn || x == AnimalType || x == HistoricalProductPrice
                                                             || x == TotalPricePerRefNutrRelativeToTotalWeight || x == Density || x == TotalVolume
                                                             || x == ReferenceNutrientOnVolume || x == ProductionCost || x == Margin || x == AddedCost
                                                             || x == ForecastValue).ToList().ConvertAll(x=>((BestmixInformationOnTopProperty)x));
            // Ration templates use TotalWeightDM and the concentrate percentages and
            // AddedCostConcentrate, but not NetWeight, AllowManualAnalysis, the weight breakdowns
            // beyond BatchWeight, or inclusion and feeding rates.
            if (typeof(TTemplate) == typeof(RationTemplate))
                return NorrorelEnum.GetAll<FormulaTemplateInformationOnTopProperty>().Where(x => x == TotalWeight || x == TotalWeightDM 
                                                             || x == TotalAmount || x == PriceList || x == TotalPrice || x == TotalPricePerRefNutr || x == OptimizationStatus
                                                             || x == ReferenceNutrient || x == ReferenceNutrientAbsolute || x == ReferenceNutrientOnDryMatter || x == ReferenceNutrientOnProduct
                                                             || x == BatchWeight || x == TotalPriceOnProduct                                                
                                                             || x == ProductPrice || x == Evaporation
                                                             || x == PercentageConcentrateOnProduct || x == PercentageConcentrateInDm || x == AnimalType
                                                             || x == TotalPricePerRefNutrRelativeToTotalWeight || x == ProductionCost || x == Margin || x == AddedCost || x == AddedCostConcentrate).ToList().ConvertAll(x => ((BestmixInformationOnTopProperty)x));
            else if (typeof(TTemplate) == typeof(ProductMasterTemplate))
                return NorrorelEnum.GetAll<FormulaTemplateInformationOnTopProperty>().Where(x => x == TotalWeight || x == NetWeight
                                                             || x == TotalAmount || x == PriceList || x == TotalPrice || x == TotalPricePerRefNutr || x == AllowManualAnalysis
                                                             || x == ReferenceNutrient || x == ReferenceNutrientAbsolute || x == ReferenceNutrientOnDryMatter || x == ReferenceNutrientOnProduct
                                                             || x == BatchWeight || x == NetBatchWeight || x == MaterialWeight || x == TotalPriceOnProduct 
                                                             || x == InclusionRate || x == InclusionRateDM || x == Evaporation || x == ApprovalStatus
                                                             || x == OverlayPrice || x == AnimalType
                                                             || x == TotalPricePerRefNutrRelativeToTotalWeight || x == Density || x == TotalVolume
                                                             || x == ReferenceNutrientOnVolume || x == ProductionCost || x == Margin || x == AddedCost).ToList().ConvertAll(x => ((BestmixInformationOnTopProperty)x));
            else
                throw new Exception("Unknown template type");
        }

        /// <summary>
        /// Recipe batch projects show just two values, PriceList and BatchWeight, in GetAll order.
        /// </summary>
        public static List<BestmixInformationOnTopProperty> GetRecipeBatchProjectTemplateSpecific()
        {
            return NorrorelEnum.GetAll<FormulaTemplateInformationOnTopProperty>().Where(x => x == PriceList || x == BatchWeight).ToList().ConvertAll(x => ((BestmixInformationOnTopProperty)x));
        }

        /// <summary>
        /// Ration projects get the recipe batch pair plus PriceListConcentrate.
        /// </summary>
        public static List<BestmixInformationOnTopProperty> GetRationProjectTemplateSpecific()
        {
            return NorrorelEnum.GetAll<FormulaTemplateInformationOnTopProperty>().Where(x => x == PriceList || x == BatchWeight || x==PriceListConcentrate).ToList().ConvertAll(x => ((BestmixInformationOnTopProperty)x));
        }

        /// <summary>
        /// Returns the four concentrate values that GetFormulaTemplateSpecific also includes for
        /// RationTemplate. It does this on its own here, so the two lists can be kept apart.
        /// </summary>
        public static List<BestmixInformationOnTopProperty> GetConcentrateSpecific()
        {
            return NorrorelEnum.GetAll<FormulaTemplateInformationOnTopProperty>().Where(x => x == PercentageConcentrateOnProduct || x == PercentageConcentrateInDm || x == ProductPrice || x==AddedCostConcentrate).ToList().ConvertAll(x => ((BestmixInformationOnTopProperty)x));
        }

        /// <summary>
        /// Matching is exact, case-sensitive string equality against each value's Name, so a name
        /// not in the list, including a label text instead of a name, returns false. For example,
        /// "Total price" as a label never matches TotalPrice.Name.
        /// </summary>
        public static bool IsPropertyReadonlyBasisConcentrate(string name)
        {
            return name == OptimizationStatus.Name || name == ReferenceNutrient.Name
                || name == BatchWeight.Name || name == PercentageConcentrateOnProduct.Name || name == PercentageConcentrateInDm.Name || name == TotalWeightDM.Name
                || name == ReferenceNutrientAbsolute.Name || name == ReferenceNutrientOnDryMatter.Name || name == ReferenceNutrientOnProduct.Name || name== ReferenceNutrientOnVolume.Name
                || name == Margin.Name || name == ProductionCost.Name || name == AddedCost.Name || name == AddedCostConcentrate.Name;
                
        }

        /// <summary>
        /// Only Evaporation and ProductPrice count as readonly for the total basis; any other name
        /// returns false.
        /// </summary>
        public static bool IsPropertyReadonlyTotalBasis(string name)
        {
            return name == Evaporation.Name || name == ProductPrice.Name;
        }


        /// <summary>
        /// Only PriceList counts as readonly for this case.
        /// </summary>
        public static bool IsPropertyReadonlyOnlyBasis(string name)
        {
            return name == PriceList.Name;
        }

        /// <summary>
        /// Builds the list in a fixed order of groups: Dimension, the base project values, then
        /// total prices, filtered total prices, averages and filtered averages, each followed by
        /// its singleblend and production variants as the flags allow, and ProductionFactor last.
        /// For example, isMultiblendBatch true with both features false gives 10 values, and
        /// isMultiblendBatch false with both features true gives 28.
        /// </summary>
        public static List<BestmixInformationOnTopProperty> GetMultiblendRecipeProjectTemplateSpecific(bool isMultiblendBatch, bool hasUseProductsFeature, bool hasDimensionFeature)
        {
            List<BestmixInformationOnTopProperty> lst = new List<BestmixInformationOnTopProperty>();
            // Dimension is added first, so when the feature is on it heads the list.
            if(hasDimensionFeature)
                lst.Add(Dimension);
            lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { PriceList, ForecastList, BatchWeight, OptimizationStatus, TotalForecast, TotalForecastFilter, TotalPrice });
            // Remove takes out the OptimizationStatus instance added just above, so for multiblend
            // batches the status never appears. The singleblend variants are added only for
            // non-multiblend batches, and that choice repeats for each later group.
            if (isMultiblendBatch)
                lst.Remove(OptimizationStatus);   //for multiblend project optimization status as a rule must be OK_MULTIBLEND
            else 
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { TotalPriceSingleblend, TotalPriceDifferenceSingleblend });

            // Production totals depend only on hasUseProductsFeature, apart from
            // isMultiblendBatch. With both flags set, the list gets production variants but no
            // singleblend variants.
            if (hasUseProductsFeature)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { TotalPriceProduction, TotalPriceDifferenceProduction});
            // TotalPriceFilter is added whatever the flags, after the unfiltered total price
            // group.
            lst.Add(TotalPriceFilter);
            if (!isMultiblendBatch)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { TotalPriceSingleblendFilter, TotalPriceDifferenceSingleblendFilter, });
            if (hasUseProductsFeature)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { TotalPriceProductionFilter, TotalPriceDifferenceProductionFilter,  });

            // AveragePrice starts the average group unconditionally, after all total price values,
            // including the filtered ones.
            lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { AveragePrice, });
            if (!isMultiblendBatch)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { AveragePriceSingleblend, AveragePriceDifferenceSingleblend, });
            if (hasUseProductsFeature)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { AveragePriceProduction, AveragePriceDifferenceProduction,  });
            // AveragePriceFilter is also unconditional and starts the filtered average group.
            lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { AveragePriceFilter, });
            if (!isMultiblendBatch)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { AveragePriceSingleblendFilter, AveragePriceDifferenceSingleblendFilter, });
            if (hasUseProductsFeature)
                lst.AddRange(new FormulaTemplateInformationOnTopProperty[] { AveragePriceProductionFilter, AveragePriceDifferenceProductionFilter,  });
            // ProductionFactor is always the last value, whatever the flags.
            lst.Add(ProductionFactor);

            return lst;
        }
    }
}
