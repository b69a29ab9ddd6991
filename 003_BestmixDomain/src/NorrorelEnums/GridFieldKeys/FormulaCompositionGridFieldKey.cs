/*
 * Defines the fixed set of column keys for the formula composition grid as static fields of a
 * sealed key class. Attributes on each field give it a default label and name, through
 * GridFieldSetting, the BestmixDomainType values Ration, Recipe or Product it is listed for. The
 * keys form three groups: current values, reference values, and previous-solution values, with a
 * diff column for most keys in the last two groups. GetByName and three per-domain helpers forward
 * to inherited generic methods with this class as the type argument, so callers get results typed
 * as this key. The nested FieldNames class turns several member names, plus a few literal strings,
 * into compile-time constants.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Attributes;

namespace Bestmix.Domain.NorrorelEnums.GridFieldKeys;

/// <summary>
/// Sealed, so the keys are exactly the static fields declared below. Each field's metadata sits in
/// attributes: DefaultTranslation holds the default label text, GridFieldSetting names a
/// BestmixDomainType member through nameof, and GridFieldConcentrate marks a subset of the columns.
/// </summary>
public sealed class FormulaCompositionGridFieldKey : BestmixGridFieldKey
{
    /// <summary>
    /// Code, Descr, ExtDescr, Site, Customer, Version and Status carry no GridFieldSetting, so they
    /// name no domain type. Most keys further down list between one and three.
    /// </summary>
    [DefaultTranslation("Code")]
    public static FormulaCompositionGridFieldKey Code;

    /// <summary>
    /// The member name and its label differ here: the name string is "Descr" while the label reads
    /// "Description". Text matched against the member name will not match the label, and the
    /// reverse holds too.
    /// </summary>
    [DefaultTranslation("Description")]
    public static FormulaCompositionGridFieldKey Descr;

    [DefaultTranslation("Extended description")]
    public static FormulaCompositionGridFieldKey ExtDescr;

    [DefaultTranslation("Site")]
    public static FormulaCompositionGridFieldKey Site;

    [DefaultTranslation("Customer")]
    public static FormulaCompositionGridFieldKey Customer;

    [DefaultTranslation("Version")]
    public static FormulaCompositionGridFieldKey Version;

    [DefaultTranslation("Status")]
    public static FormulaCompositionGridFieldKey Status;

    /// <summary>
    /// IsConcentrate names only Ration. It is one of ten keys marked GridFieldConcentrate, and
    /// every one of those ten lists Ration among its domain types.
    /// </summary>
    [GridFieldConcentrate]
    [DefaultTranslation("Concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey IsConcentrate;

    /// <summary>
    /// Lists all three domain types. Because nameof produces each string from the BestmixDomainType
    /// member, renaming that member without updating these attributes fails to compile rather than
    /// leaving a stale string.
    /// </summary>
    [DefaultTranslation("Floater")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey IsFloater;

    /// <summary>
    /// Lists Recipe and Ration but not Product.
    /// </summary>
    [DefaultTranslation("Extra constraint")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey ExtraConstraint;

    /// <summary>
    /// Availability has no GridFieldSetting, and neither do the eight keys from Use to StepValue
    /// that follow it. Those eight reappear as name constants in FieldNames.
    /// </summary>
    [DefaultTranslation("Availability")]
    public static FormulaCompositionGridFieldKey Availability;

    [DefaultTranslation("Use")]
    public static FormulaCompositionGridFieldKey Use;

    /// <summary>
    /// Min and Max are labelled "Minimum" and "Maximum", but FieldNames.Min and FieldNames.Max hold
    /// the member names "Min" and "Max".
    /// </summary>
    [DefaultTranslation("Minimum")]
    public static FormulaCompositionGridFieldKey Min;

    [DefaultTranslation("Maximum")]
    public static FormulaCompositionGridFieldKey Max;

    /// <summary>
    /// LowerLimit and UpperLimit, like Min, Max, ProductionMinimum, Capacity and StepValue, have a
    /// Visual-prefixed string in FieldNames. Use is the one FieldNames key without one.
    /// </summary>
    [DefaultTranslation("Lower limit")]
    public static FormulaCompositionGridFieldKey LowerLimit;

    [DefaultTranslation("Upper limit")]
    public static FormulaCompositionGridFieldKey UpperLimit;

    /// <summary>
    /// SwingMin and SwingMax list Recipe and Product. SwingReference, labelled "Reference value",
    /// lists Recipe alone and sits in the reference group.
    /// </summary>
    [DefaultTranslation("Swing min")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey SwingMin;

    [DefaultTranslation("Swing max")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey SwingMax;

    /// <summary>
    /// RootMin and RootMax list only Recipe, as LimitType does.
    /// </summary>
    [DefaultTranslation("Root min")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RootMin;

    [DefaultTranslation("Root max")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RootMax;

    /// <summary>
    /// The label does not repeat the member name for this key and the next two: ProductionMinimum
    /// shows as "Threshold", Capacity as "Max capacity" and StepValue as "Rounding factor".
    /// </summary>
    [DefaultTranslation("Threshold")]
    public static FormulaCompositionGridFieldKey ProductionMinimum;

    [DefaultTranslation("Max capacity")]
    public static FormulaCompositionGridFieldKey Capacity;

    [DefaultTranslation("Rounding factor")]
    public static FormulaCompositionGridFieldKey StepValue;

    /// <summary>
    /// Recipe is the only domain type listed.
    /// </summary>
    [DefaultTranslation("Limit type")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey LimitType;

    /// <summary>
    /// The absolute weight column is split by domain type. OnWeightUnitAbs, labelled "Weight",
    /// lists only Ration, while IngoingWeightUnitAbs, labelled "IW", lists Recipe and Product. The
    /// reference and previous-solution groups keep this split, but their IW keys list Recipe
    /// without Product.
    /// </summary>
    [DefaultTranslation("Weight")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey OnWeightUnitAbs;

    /// <summary>
    /// The label "IW" is kept as written. In the sub recipe keys further down, the same label part
    /// belongs to members spelled WeightSubRecipe and RefIwSubRecipe.
    /// </summary>
    [DefaultTranslation("IW")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey IngoingWeightUnitAbs;

    /// <summary>
    /// Measure lists Recipe and Product.
    /// </summary>
    [DefaultTranslation("Measure")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey Measure;

    /// <summary>
    /// OnWeightUnitDm and OnRef list Recipe and Ration. These are the same two types listed by the
    /// DM and ref variants of %/batch further down.
    /// </summary>
    [DefaultTranslation("DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey OnWeightUnitDm;

    [DefaultTranslation("On ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey OnRef;

    /// <summary>
    /// PercentBatch carries no GridFieldSetting. Its DM, ref, evaporated and sub recipe variants
    /// each list two or three domain types.
    /// </summary>
    [DefaultTranslation("%/batch")]
    public static FormulaCompositionGridFieldKey PercentBatch;

    /// <summary>
    /// QuantityUnit and Quantity list Recipe and Product, the same pair as Measure.
    /// </summary>
    [DefaultTranslation("Quantity unit")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey QuantityUnit;

    [DefaultTranslation("Quantity")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey Quantity;

    /// <summary>
    /// Product and the two DiffProduct keys are marked GridFieldConcentrate but list Recipe as well
    /// as Ration. The concentrate mark therefore does not limit a key to Ration.
    /// </summary>
    [GridFieldConcentrate]
    [DefaultTranslation("Product")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey Product;

    /// <summary>
    /// The product difference has two forms, labelled as a percentage and as an absolute value.
    /// Both carry the same attribute set as Product.
    /// </summary>
    [GridFieldConcentrate]
    [DefaultTranslation("Diff product (%)")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey DiffProductPercent;

    [GridFieldConcentrate]
    [DefaultTranslation("Diff product (abs)")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey DiffProductAbs;

    /// <summary>
    /// The DM and ref variants of %/batch list Recipe and Ration, unlike the evaporated variant
    /// below, which lists Recipe and Product.
    /// </summary>
    [DefaultTranslation("%/batch DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PercentBatchDm;

    [DefaultTranslation("%/batch ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PercentBatchRef;

    /// <summary>
    /// Lists the same two types as the Evaporate key further down: Recipe and Product.
    /// </summary>
    [DefaultTranslation("%/batch evaporated")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey PercentBatchEvaporated;

    /// <summary>
    /// WeightSubRecipe, labelled "IW in sub recipe", lists all three types, as
    /// PercentBatchSubRecipe does. The DM and ref sub recipe variants drop Product.
    /// </summary>
    [DefaultTranslation("IW in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey WeightSubRecipe;

    [DefaultTranslation("%/batch in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey PercentBatchSubRecipe;

    [DefaultTranslation("%/batch DM in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PercentBatchDmSubRecipe;

    [DefaultTranslation("%/batch ref in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PercentBatchRefSubRecipe;

    /// <summary>
    /// WeightConcentrate and PercentConcentrate list only Ration and carry GridFieldConcentrate.
    /// Their reference and reference-diff counterparts also list only Ration but carry no
    /// GridFieldConcentrate mark, while the previous-solution counterparts carry it.
    /// </summary>
    [GridFieldConcentrate]
    [DefaultTranslation("IW in concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey WeightConcentrate;

    [GridFieldConcentrate]
    [DefaultTranslation("%/batch concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PercentConcentrate;

    /// <summary>
    /// RoundedWeight, labelled "Rounded batch", lists all three types. RoundedWeightSubRecipe lists
    /// Recipe only.
    /// </summary>
    [DefaultTranslation("Rounded batch")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey RoundedWeight;

    [DefaultTranslation("Rounded batch in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RoundedWeightSubRecipe;

    /// <summary>
    /// ScrapPercent and DosingPlace list Recipe and Product.
    /// </summary>
    [DefaultTranslation("Scrap (%)")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey ScrapPercent;

    [DefaultTranslation("Dosing place")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey DosingPlace;

    /// <summary>
    /// The feeding rate keys list Recipe alone, here and in the reference, reference-diff,
    /// previous-solution and previous-solution-diff groups.
    /// </summary>
    [DefaultTranslation("Feeding rate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey FeedingRate;

    [DefaultTranslation("Feeding rate on DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey FeedingRateDM;

    /// <summary>
    /// Type and OnType carry no GridFieldSetting, like Price and Overlay further down.
    /// </summary>
    [DefaultTranslation("Type")]
    public static FormulaCompositionGridFieldKey Type;

    [DefaultTranslation("On type")]
    public static FormulaCompositionGridFieldKey OnType;

    /// <summary>
    /// The DM price keys list Recipe and Ration. Plain Price lists no domain type.
    /// </summary>
    [DefaultTranslation("Price on DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PriceDm;

    [DefaultTranslation("Price % DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PricePercentDm;

    [DefaultTranslation("Price")]
    public static FormulaCompositionGridFieldKey Price;

    /// <summary>
    /// CostPerUnit lists all three types. StdCostPerUnit lists Recipe only.
    /// </summary>
    [DefaultTranslation("Cost/unit")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey CostPerUnit;

    /// <summary>
    /// This is the only DefaultTranslation here given two strings: the short "Std. cost/unit" and a
    /// spelled-out "Standardized cost/unit".
    /// </summary>
    [DefaultTranslation("Std. cost/unit", "Standardized cost/unit")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey StdCostPerUnit;

    /// <summary>
    /// From, Till, LowerPrice and UpperPrice each list all three domain types.
    /// </summary>
    [DefaultTranslation("From")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey From;

    [DefaultTranslation("Till")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey Till;

    [DefaultTranslation("Lower price")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey LowerPrice;

    [DefaultTranslation("Upper price")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey UpperPrice;

    /// <summary>
    /// The member is labelled "New %/batch". Capitalised, New is an ordinary identifier, because C#
    /// keywords are case-sensitive.
    /// </summary>
    [DefaultTranslation("New %/batch")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey New;

    /// <summary>
    /// Sequence lists all three types. Overlay, labelled "OVL", lists none.
    /// </summary>
    [DefaultTranslation("Sequence")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey Sequence;

    [DefaultTranslation("OVL")]
    public static FormulaCompositionGridFieldKey Overlay;

    /// <summary>
    /// Evaporate lists Recipe and Product, matching PercentBatchEvaporated.
    /// </summary>
    [DefaultTranslation("Evaporate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey Evaporate;

    /// <summary>
    /// Mix and DMMaterial list Recipe and Ration.
    /// </summary>
    [DefaultTranslation("Mix")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey Mix;

    [DefaultTranslation("DM material")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey DMMaterial;

    /// <summary>
    /// The default translation is null, so this key carries no fixed label text of its own. It
    /// lists Recipe and Ration.
    /// </summary>
    [DefaultTranslation(null)]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey __DynamicColumn;

    /// <summary>
    /// OwnMaterial and Balance list only Ration.
    /// </summary>
    [DefaultTranslation("Own material")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey OwnMaterial;

    [DefaultTranslation("Balance")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey Balance;

    /// <summary>
    /// The attributes list Ration before Recipe, unlike most keys. The resulting set is still the
    /// same two types, Recipe and Ration.
    /// </summary>
    [DefaultTranslation("Print option")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey MaterialPrintOption;

    /// <summary>
    /// Remark lists all three types.
    /// </summary>
    [DefaultTranslation("Remark")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Product))]
    public static FormulaCompositionGridFieldKey Remark;

    // Reference data

    [DefaultTranslation("Reference weight")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefOnWeightUnitAbs;

    /// <summary>
    /// The reference IW key lists Recipe only, while RefOnWeightUnitAbs above lists Ration only.
    /// This is the same split as the current weight columns, without Product.
    /// </summary>
    [DefaultTranslation("Reference IW")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RefIngoingWeightUnitAbs;

    /// <summary>
    /// Reference DM and on-ref list Recipe and Ration, like their current-value counterparts.
    /// </summary>
    [DefaultTranslation("Reference DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefOnWeightUnitDm;

    [DefaultTranslation("Reference on ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefOnRef;

    /// <summary>
    /// The reference %/batch keys list Recipe and Ration. Even the sub recipe variant lists no
    /// Product, although PercentBatchSubRecipe does, and no key in the reference group lists
    /// Product.
    /// </summary>
    [DefaultTranslation("Reference %/batch")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentBatch;

    [DefaultTranslation("Reference %/batch DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentBatchDm;

    [DefaultTranslation("Reference %/batch ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentBatchRef;

    [DefaultTranslation("Reference %/batch in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentBatchSubRecipe;

    [DefaultTranslation("Reference %/batch DM in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentBatchDmSubRecipe;

    [DefaultTranslation("Reference %/batch ref in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentBatchRefSubRecipe;

    /// <summary>
    /// Named RefIwSubRecipe, whereas the current key is WeightSubRecipe and the previous-solution
    /// key is PrevSolWeightSubRecipe. Member names cannot be derived from one another just by
    /// changing the prefix.
    /// </summary>
    [DefaultTranslation("Reference IW in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefIwSubRecipe;

    [DefaultTranslation("Reference feeding rate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RefFeedingRate;

    [DefaultTranslation("Reference feeding rate on DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RefFeedingRateDM;

    /// <summary>
    /// RefIwConcentrate and RefPercentConcentrate list only Ration and carry no
    /// GridFieldConcentrate. Their member names also differ from PrevSolWeightInConcentrate and
    /// PrevSolPercentInConcentrate.
    /// </summary>
    [DefaultTranslation("Reference IW in concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefIwConcentrate;

    [DefaultTranslation("Reference %/batch concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefPercentConcentrate;

    /// <summary>
    /// SwingReference is the one reference key without a reference-diff counterpart below.
    /// </summary>
    [DefaultTranslation("Reference value")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey SwingReference;

    /// <summary>
    /// Each reference-diff key repeats a reference key, with "Diff" after "Ref", and lists the same
    /// domain types as it. For example, RefDiffOnWeightUnitAbs lists Ration, as RefOnWeightUnitAbs
    /// does.
    /// </summary>
    [DefaultTranslation("Reference diff weight")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffOnWeightUnitAbs;

    [DefaultTranslation("Reference diff IW")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RefDiffIngoingWeightUnitAbs;

    [DefaultTranslation("Reference diff DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffOnWeightUnitDm;

    [DefaultTranslation("Reference diff on ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffOnRef;

    [DefaultTranslation("Reference diff %/batch")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentBatch;

    [DefaultTranslation("Reference diff %/batch DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentBatchDm;

    [DefaultTranslation("Reference diff %/batch ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentBatchRef;

    [DefaultTranslation("Reference diff %/batch in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentBatchSubRecipe;

    [DefaultTranslation("Reference diff %/batch DM in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentBatchDmSubRecipe;

    [DefaultTranslation("Reference diff %/batch ref in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentBatchRefSubRecipe;

    [DefaultTranslation("Reference diff IW in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffIwSubRecipe;

    [DefaultTranslation("Reference diff feeding rate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RefDiffFeedingRate;

    [DefaultTranslation("Reference diff feeding rate on DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey RefDiffFeedingRateDM;

    /// <summary>
    /// Like their reference counterparts, these two diff concentrate keys list only Ration and
    /// carry no GridFieldConcentrate.
    /// </summary>
    [DefaultTranslation("Reference diff IW in concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffIwConcentrate;

    [DefaultTranslation("Reference diff %/batch concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey RefDiffPercentConcentrate;

    // Previous solution data

    [DefaultTranslation("Previous solution weight")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolOnWeightUnitAbs;

    /// <summary>
    /// The previous-solution keys list the same domain types as the matching reference keys: Ration
    /// for absolute weight, Recipe for IW and feeding rate, and Recipe and Ration for the rest.
    /// None of them lists Product.
    /// </summary>
    [DefaultTranslation("Previous solution IW")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey PrevSolIngoingWeightUnitAbs;

    [DefaultTranslation("Previous solution DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolOnWeightUnitDm;

    [DefaultTranslation("Previous solution on ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolOnRef;

    [DefaultTranslation("Previous solution %/batch")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentBatch;

    [DefaultTranslation("Previous solution %/batch DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentBatchDm;

    [DefaultTranslation("Previous solution %/batch ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentBatchRef;

    [DefaultTranslation("Previous solution %/batch in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentBatchSubRecipe;

    [DefaultTranslation("Previous solution %/batch DM in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentBatchDmSubRecipe;

    [DefaultTranslation("Previous solution %/batch ref in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentBatchRefSubRecipe;

    /// <summary>
    /// Named PrevSolWeightSubRecipe rather than following the RefIwSubRecipe pattern, though both
    /// carry an "IW in sub recipe" label.
    /// </summary>
    [DefaultTranslation("Previous solution IW in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolWeightSubRecipe;

    [DefaultTranslation("Previous solution feeding rate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey PrevSolFeedingRate;

    [DefaultTranslation("Previous solution feeding rate on DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey PrevSolFeedingRateDM;

    /// <summary>
    /// Unlike the reference concentrate keys, the previous-solution concentrate keys carry
    /// GridFieldConcentrate alongside Ration.
    /// </summary>
    [GridFieldConcentrate]
    [DefaultTranslation("Previous solution IW in concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolWeightInConcentrate;

    [GridFieldConcentrate]
    [DefaultTranslation("Previous solution %/batch concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolPercentInConcentrate;

    /// <summary>
    /// Each previous-solution-diff key repeats a previous-solution key with "Diff" after "PrevSol",
    /// keeping the same domain types. The two concentrate diff keys keep the GridFieldConcentrate
    /// mark.
    /// </summary>
    [DefaultTranslation("Previous solution diff weight")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffOnWeightUnitAbs;

    [DefaultTranslation("Previous solution diff IW")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey PrevSolDiffIngoingWeightUnitAbs;

    [DefaultTranslation("Previous solution diff DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffOnWeightUnitDm;

    [DefaultTranslation("Previous solution diff on ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffOnRef;

    [DefaultTranslation("Previous solution diff %/batch")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentBatch;

    [DefaultTranslation("Previous solution diff %/batch DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentBatchDm;

    [DefaultTranslation("Previous solution diff %/batch ref")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentBatchRef;

    [DefaultTranslation("Previous solution diff %/batch in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentBatchSubRecipe;

    [DefaultTranslation("Previous solution diff %/batch DM in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentBatchDmSubRecipe;

    [DefaultTranslation("Previous solution diff %/batch ref in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentBatchRefSubRecipe;

    [DefaultTranslation("Previous solution diff IW in sub recipe")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffWeightSubRecipe;

    [DefaultTranslation("Previous solution diff feeding rate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey PrevSolDiffFeedingRate;

    [DefaultTranslation("Previous solution diff feeding rate on DM")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe))]
    public static FormulaCompositionGridFieldKey PrevSolDiffFeedingRateDM;

    [GridFieldConcentrate]
    [DefaultTranslation("Previous solution diff IW in concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffWeightInConcentrate;

    [GridFieldConcentrate]
    [DefaultTranslation("Previous solution diff %/batch concentrate")]
    [GridFieldSetting(nameof(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration))]
    public static FormulaCompositionGridFieldKey PrevSolDiffPercentInConcentrate;

    /// <summary>
    /// Static calls bind at compile time, so this version runs when the call is written against
    /// this class. A call written against a base type reaches whatever that type declares instead.
    /// </summary>
    public static new FormulaCompositionGridFieldKey GetByName(string name)
    {
        // Only the type argument is added, which lets the result come back as this key without a
        // cast. The name string is forwarded unchanged, so matching rules and the outcome for an
        // unknown name follow the inherited method.
        return GetByName<FormulaCompositionGridFieldKey>(name);
    }

    /// <summary>
    /// Each of the three helpers fixes one BestmixDomainType value and forwards it with this class
    /// as the type argument. The GridFieldSetting attributes above are where a key names a domain
    /// type; for example, OwnMaterial and Balance name only Ration.
    /// </summary>
    public static new List<FormulaCompositionGridFieldKey> GetAllForRation()
    {
        return GetAllForDomainType<FormulaCompositionGridFieldKey>(Bestmix.Domain.DomainTypes.BestmixDomainType.Ration);
    }

    /// <summary>
    /// Keys that name Recipe alone include RootMin, RootMax, LimitType, StdCostPerUnit,
    /// RoundedWeightSubRecipe, SwingReference and the feeding rate keys.
    /// </summary>
    public static new List<FormulaCompositionGridFieldKey> GetAllForRecipe()
    {
        return GetAllForDomainType<FormulaCompositionGridFieldKey>(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe);
    }

    /// <summary>
    /// Keys that name Product also name Recipe, Ration or both. Examples are Measure, Quantity,
    /// ScrapPercent, DosingPlace and the all-three keys such as Remark.
    /// </summary>
    public static new List<FormulaCompositionGridFieldKey> GetAllForProduct()
    {
        return GetAllForDomainType<FormulaCompositionGridFieldKey>(Bestmix.Domain.DomainTypes.BestmixDomainType.Product);
    }

    /// <summary>
    /// Key names as constants (for switch cases), and the material constraint fields the edited columns map to.
    /// </summary>
    public static class FieldNames
    {
        /// <summary>
        /// Each nameof constant equals its member name, for example "Use" or "ProductionMinimum"
        /// rather than the label "Threshold". As const strings they can be used as case labels.
        /// Renaming a key field without updating the matching line here fails to compile.
        /// </summary>
        public const string Use = nameof(FormulaCompositionGridFieldKey.Use);
        public const string Min = nameof(FormulaCompositionGridFieldKey.Min);
        public const string Max = nameof(FormulaCompositionGridFieldKey.Max);
        public const string LowerLimit = nameof(FormulaCompositionGridFieldKey.LowerLimit);
        public const string UpperLimit = nameof(FormulaCompositionGridFieldKey.UpperLimit);
        /// <summary>
        /// Holds "ProductionMinimum". Its grid label is "Threshold", so a switch on label text
        /// would not hit this case.
        /// </summary>
        public const string ProductionMinimum = nameof(FormulaCompositionGridFieldKey.ProductionMinimum);
        public const string Capacity = nameof(FormulaCompositionGridFieldKey.Capacity);
        /// <summary>
        /// Holds "StepValue". Its label is "Rounding factor".
        /// </summary>
        public const string StepValue = nameof(FormulaCompositionGridFieldKey.StepValue);
        /// <summary>
        /// From here on the values are plain string literals with no key field of the same name in
        /// this class, so the compiler checks nothing about them. VisualMinimum and VisualMaximum
        /// spell out the words that Min and Max shorten.
        /// </summary>
        public const string VisualMinimum = "VisualMinimum";
        public const string VisualMaximum = "VisualMaximum";
        /// <summary>
        /// VisualLowerLimit and VisualUpperLimit add the Visual prefix to the LowerLimit and
        /// UpperLimit member names unchanged.
        /// </summary>
        public const string VisualLowerLimit = "VisualLowerLimit";
        public const string VisualUpperLimit = "VisualUpperLimit";
        /// <summary>
        /// VisualProductionMinimum follows the member name ProductionMinimum, not its "Threshold"
        /// label.
        /// </summary>
        public const string VisualProductionMinimum = "VisualProductionMinimum";
        /// <summary>
        /// VisualCapacity follows the member name Capacity, not its "Max capacity" label.
        /// </summary>
        public const string VisualCapacity = "VisualCapacity";
        /// <summary>
        /// VisualStepValue follows the member name StepValue rather than its "Rounding factor"
        /// label. No Visual constant exists for Use.
        /// </summary>
        public const string VisualStepValue = "VisualStepValue";
    }
}
