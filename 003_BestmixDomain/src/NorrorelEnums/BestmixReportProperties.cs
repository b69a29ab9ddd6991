/*
 * Declares one class whose members are all public const strings, each holding a short English
 * label such as "Working dataset" or "Value on dry matter (formatted)". Divider comments group the
 * labels by area: general data, nutrients, compositions, materials, comparisons, optimization
 * sheets, production orders, allergens and claims. Nothing is computed, there is no state and no
 * call order; only Location takes its text from an expression (nameof) instead of a literal. Most
 * names are built from a prefix, a basis and an optional Formatted or Unformatted suffix, and the
 * values repeat that pattern in words. Several different names share one value, so code that works
 * on the text rather than the member cannot tell those names apart.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// The class holds no instance state. Every member is a const, and C# consts are implicitly
    /// static, so callers read them as BestmixReportProperties.Name without creating an object. As
    /// compile-time constants, each value is copied into every assembly that references it when
    /// that assembly is compiled, so editing a value here reaches those callers only after they are
    /// rebuilt. For the same reason these members can serve as switch case labels, attribute
    /// arguments and default parameter values, which static readonly fields cannot.
    /// </summary>
    public class BestmixReportProperties
    {
        // ========== GENERAL ========== General
        public const string WorkingDataset = "Working dataset";
        public const string UserInfo = "User info";
        /// <summary>
        /// Remark and CompositionRemark, declared further down, both hold "Remark". Because the
        /// strings are identical, the two constants cannot both label cases in one switch (C#
        /// rejects duplicate case labels at compile time). A Dictionary keyed on these strings also
        /// throws on Add for the second one. The same applies to every pair of constants that share
        /// a value.
        /// </summary>
        public const string Remark = "Remark";
        /// <summary>
        /// Code, Description and ExtendedDescription have prefixed counterparts further down, such
        /// as MaterialCode ("Material code"), NutrientCode, ParameterCode, AllergenCode and
        /// ClaimCode. Those are separate strings, so an exact lookup for "Code" does not find
        /// "Material code". The generic and prefixed members are not interchangeable, and a caller
        /// has to pick the one whose text it needs.
        /// </summary>
        public const string Code = "Code";
        public const string Description = "Description";
        public const string ExtendedDescription = "Extended description";
        /// <summary>
        /// "Type" is also the first word of TypeBatch ("Type batch") and TypeOption ("Type
        /// (option)"), declared later. A StartsWith("Type") test therefore matches all three, while
        /// exact equality matches only this one.
        /// </summary>
        public const string Type = "Type";
        public const string CreatedOn = "Created on";
        public const string CreatedBy = "Created by";
        /// <summary>
        /// CreatedBySubstitution starts with the same text as CreatedBy. For example, "Created by
        /// substitution".StartsWith("Created by") is true, so prefix matching cannot separate the
        /// two and only a full comparison can.
        /// </summary>
        public const string CreatedBySubstitution = "Created by substitution";
        public const string ModifiedOn = "Modified on";
        public const string ModifiedBy = "Modified by";
        public const string TenantName = "Tenant name";
        public const string Site = "Site";
        public const string Coefficient = "Coefficient";
        public const string Unit = "Unit";
        public const string Nutrient = "Nutrient";
        public const string Customer = "Customer";
        public const string CoefficientSet = "Coefficient set";
        public const string Template = "Template";
        public const string AnimalType = "Animal type";
        public const string ProductGroup = "Product group";
        /// <summary>
        /// Price lists are numbered from the second one. The first carries no digit ("Price list"),
        /// followed by "Price list 2" and "Price list 3". The same pattern recurs in TotalPrice,
        /// MaterialPrice, MaterialPriceContribution and TotalPricePerPriceWeightUnit, so a value
        /// ending in " 2" or " 3" marks the second or third set. The unsuffixed value stands for
        /// the first.
        /// </summary>
        public const string PriceList = "Price list";
        public const string PriceList2 = "Price list 2";
        public const string PriceList3 = "Price list 3";
        public const string PriceListConcentrate = "Price list concentrate";
        /// <summary>
        /// The member name and the value put the words in different orders: ConcentrateRecipe holds
        /// "Recipe for concentrate". Searching the values for "Concentrate recipe" finds nothing.
        /// Go by the string shown here, not by the identifier.
        /// </summary>
        public const string ConcentrateRecipe = "Recipe for concentrate";
        public const string UnitSystem = "Unit system";
        public const string Currency = "Currency";
        /// <summary>
        /// PriceWeightUnit's text appears inside longer labels such as "Total price per price
        /// weight unit", but with a lower-case p. An ordinal Contains("Price weight unit") on that
        /// longer string returns false, so case-sensitive substring searches do not link these
        /// labels together.
        /// </summary>
        public const string PriceWeightUnit = "Price weight unit";
        public const string CompositionWeightUnit = "Composition weight unit";
        public const string CompositionVolumeUnit = "Composition volume unit";
        public const string AnalysisVolumeUnit = "Analysis volume unit";
        public const string DensityUnit = "Density unit";
        public const string Folder = "Folder";
        public const string Notation = "Notation";
        public const string UnitType = "Unit type";
        public const string UnitOnWeightBase = "Unit on weight base";
        public const string UnitOnVolumeBase = "Unit on volume base";
        public const string UnitAbsolute = "Unit absolute";
        /// <summary>
        /// UnitOption is the first of many labels whose name ends in Option and whose value ends in
        /// the parenthesised word " (option)": UnitOption becomes "Unit (option)". When a label
        /// also carries a formatted or unformatted suffix, the option part comes first, as in
        /// ValueOptionFormatted = "Value (option) (formatted)".
        /// </summary>
        public const string UnitOption = "Unit (option)";
        /// <summary>
        /// AnalysisBase ("Analysis base") and AnalysisBasis ("Analysis basis", declared under
        /// production parameters) differ only in their last letters. They are distinct strings, so
        /// the two members cannot stand in for each other.
        /// </summary>
        public const string AnalysisBase = "Analysis base";
        public const string Version = "Version";
        public const string VersionValue = "Version value";
        /// <summary>
        /// "Version" begins several other values, including "Version value" and "Version
        /// information". Other labels contain it later in the text, as in "Active version",
        /// "Material version", "Product version" and "Recipe version". An exact comparison is
        /// needed to pick out the bare label.
        /// </summary>
        public const string ActiveVersion = "Active version";
        /// <summary>
        /// "Valid from" and "Valid till" form a pair. They are separate from the bare From ("From")
        /// and Till ("Till") declared in the composition area, and from the "Feeding sheet
        /// from/till" and "Loading sheet from/till" labels. Only these two carry the "Valid "
        /// prefix.
        /// </summary>
        public const string ValidFrom = "Valid from";
        public const string ValidTill = "Valid till";
        public const string UniqueFormulaIdentifier = "Unique formula identifier";
        public const string CommunicationStatus = "Communication status";
        public const string Memo = "Memo";
        /// <summary>
        /// BatchWeight ("Batch weight") is distinct from LoadingSheetBatchWeight ("Loading sheet
        /// batch weight"). The shorter text appears inside the longer one only with a lower-case b,
        /// so an ordinal Contains("Batch weight") does not match the loading-sheet label.
        /// </summary>
        public const string BatchWeight = "Batch weight";

        // ======================================== WORKING DATASET GENERAL  ========================================
        // ========================================  NUTRIENTS  ========================================
        public const string ReferenceNutrient = "Reference nutrient";
        /// <summary>
        /// This block writes dry matter as "DM": ReferenceNutrientValueOnDMFormatted is "Reference
        /// nutrient value on DM (formatted)". The Value, Reference value and Target families spell
        /// it out instead, as in "Value on dry matter (formatted)". A text search for "dry matter"
        /// therefore misses the reference-nutrient labels. Here each Unformatted member is declared
        /// before its Formatted partner; declaration order has no effect on const values.
        /// </summary>
        public const string ReferenceNutrientNotation = "Reference nutrient notation";
        public const string ReferenceNutrientValueUnformatted = "Reference nutrient value (unformatted)";
        public const string ReferenceNutrientValueFormatted = "Reference nutrient value (formatted)";
        public const string ReferenceNutrientValueAbsoluteUnformatted = "Reference nutrient value absolute (unformatted)";
        public const string ReferenceNutrientValueAbsoluteFormatted = "Reference nutrient value absolute (formatted)";
        public const string ReferenceNutrientValueOnProductUnformatted = "Reference nutrient value on product (unformatted)";
        public const string ReferenceNutrientValueOnProductFormatted = "Reference nutrient value on product (formatted)";
        public const string ReferenceNutrientValueOnDMUnformatted = "Reference nutrient value on DM (unformatted)";
        public const string ReferenceNutrientValueOnDMFormatted = "Reference nutrient value on DM (formatted)";
        /// <summary>
        /// Unlike its neighbours, ReferenceNutrientPrice's value does not start with "Reference
        /// nutrient": it reads "Price per reference nutrient". Grouping labels by a "Reference
        /// nutrient" prefix leaves this one out.
        /// </summary>
        public const string ReferenceNutrientPrice = "Price per reference nutrient";

        //========================================  PARAMETERS  ========================================
        public const string TotalReferenceNutrientPrice = "Total price per reference nutrient";
        public const string BasisReferenceNutrientPrice = "Total basis price per reference nutrient";
        public const string ConcentrateReferenceNutrientPrice = "Total concentrate price per reference nutrient";
        /// <summary>
        /// "Total price" is a prefix of "Total price 2", "Total price 3", "Total price per
        /// reference nutrient" and "Total price per price weight unit" (plus its 2 and 3 forms). A
        /// StartsWith("Total price") test matches all of these. Only exact equality isolates
        /// TotalPrice.
        /// </summary>
        public const string TotalPrice = "Total price";
        public const string TotalPrice2 = "Total price 2";
        public const string TotalPrice3 = "Total price 3";
        public const string BasisPrice = "Total basis price";
        public const string ConcentratePrice = "Total concentrate price";
        public const string OverlayPrice = "Overlay price";
        /// <summary>
        /// The value uses shorter words than the name: "Optimize to min price/ref nutrient", with
        /// "min", "ref" and a slash. Text built from the name's words, such as "minimum price
        /// reference nutrient", will not equal it.
        /// </summary>
        public const string OptimizeToMinPriceRefNutrient = "Optimize to min price/ref nutrient";
        public const string AnimalGroup = "Animal group";
        /// <summary>
        /// nameof(Location) is evaluated at compile time to the identifier's own text, so this
        /// constant equals "Location". If the member is renamed, the value changes with it. That
        /// differs from every other member here, whose value is a literal that stays fixed when the
        /// identifier is renamed.
        /// </summary>
        public const string Location = nameof(Location);
        public const string ModelAnimalGroup = "Model animal group";
        /// <summary>
        /// The two lock labels differ only in "site" versus "customer". Other site/customer pairs
        /// follow the same scheme, such as "Material site"/"Material customer", "Product
        /// site"/"Product customer" and the overlay code and description labels.
        /// </summary>
        public const string LockSiteAnalysis = "Lock site analysis";
        public const string LockCustomerAnalysis = "Lock customer analysis";
        public const string CoefficientValues = "Coefficient values";

        // ---------- Analyses ----------
        public const string Analysis = "Analysis";

        // ------- Composition --------
        public const string Composition = "Composition";
        public const string ConsolidatedComposition = "Consolidated composition";

        // ---------- Parameters ----------
        public const string ParameterValues = "Parameter values";
        public const string Parameter = "Parameter";
        public const string ReportParameters = "Report parameters";
        public const string InputParameterValues = "Input parameter values";
        public const string ResultParameterValues = "Result parameter values";
        public const string ParameterOnTopValues = "Parameter on top values";
        public const string MainParameterValues = "Main parameter values";

        // ---------- Production parameters ----------
        public const string ProductionProperties = "Production parameters";
        public const string MaterialProductionProperties = "Material production parameters";
        public const string NutrientPropertyLabelAnalysis = "Nutrient property label analysis";
        /// <summary>
        /// AnalysisBasis/AnalysisConcentrate and CompositionBasis/CompositionConcentrate split data
        /// into a basis part and a concentrate part. The same split appears in the price and weight
        /// totals ("Total basis ...", "Total concentrate ..."). The "Expanded" composition labels
        /// add the word "expanded" at the end of the value.
        /// </summary>
        public const string AnalysisBasis = "Analysis basis";
        public const string AnalysisConcentrate = "Analysis concentrate";
        // ---------- Compositions ----------
        public const string CompositionBasis = "Composition basis";
        public const string CompositionConcentrate = "Composition concentrate";
        public const string CompositionExpanded = "Composition expanded";
        public const string CompositionBasisExpanded = "Composition basis expanded";
        public const string CompositionConcentrateExpanded = "Composition concentrate expanded";
        public const string CompositionDosingPlace = "Composition dosing place";
        /// <summary>
        /// Percent and word order vary among the dry-matter labels. DMMaterial and DMLot end with
        /// "%" ("DM material %", "DM lot %"), while DMLotValue reverses the order and capitalises
        /// Value: "Lot DM Value". Under case-sensitive comparison, "Lot DM value" would not match.
        /// </summary>
        public const string DMMaterial = "DM material %";
        public const string DMLot = "DM lot %";
        public const string DMLotValue = "Lot DM Value";
        public const string ExternalReference = "External reference";
        public const string ArticleType = "Article type";
        /// <summary>
        /// IsAvailable and Available (declared later) both hold "Is available". A value-keyed
        /// lookup cannot tell them apart, and they cannot both be case labels in one switch.
        /// </summary>
        public const string IsAvailable = "Is available";
        /// <summary>
        /// Threshold and ProductionMinimum (declared later) both hold "Threshold". Code that
        /// resolves a label back to a member by its text gets an ambiguous match for this string.
        /// </summary>
        public const string Threshold = "Threshold";
        /// <summary>
        /// The name says Capacity but the value is "Max capacity". Exact matching on "Capacity"
        /// fails.
        /// </summary>
        public const string Capacity = "Max capacity";
        /// <summary>
        /// Three members hold "Rounding factor": RoundingFactor, LoadingSheetRoundingFactor and
        /// StepValue. All three compare equal as strings, so any value-based mapping collapses them
        /// into one entry.
        /// </summary>
        public const string RoundingFactor = "Rounding factor";
        public const string Scale = "Scale";
        public const string DosingOrder = "Dosing order";
        /// <summary>
        /// "Bin" is distinct from StorageBin ("Storage bin"). The storage label contains "bin" only
        /// in lower case, so an ordinal Contains("Bin") matches this member and not StorageBin.
        /// </summary>
        public const string Bin = "Bin";
        public const string Sequence = "Sequence";
        /// <summary>
        /// SequenceValue ("Sequence value") and MaterialSequence ("Material sequence") both contain
        /// the bare "Sequence" text. The second has it only as lower-case "sequence", so a
        /// case-sensitive substring search for "Sequence" picks up SequenceValue but not
        /// MaterialSequence.
        /// </summary>
        public const string SequenceValue = "Sequence value";
        public const string DosingPlace = "Dosing place";

        /// <summary>
        /// Value and AllergenValue both hold "Value". "Value" is also a prefix of dozens of labels
        /// below, such as "Value (formatted)", "Value* absolute (formatted)" and "Value on type".
        /// Only exact equality selects the bare label.
        /// </summary>
        public const string Value = "Value";
        /// <summary>
        /// Each Formatted/Unformatted pair differs only in its ending: the name suffix Formatted
        /// becomes " (formatted)" and Unformatted becomes " (unformatted)", so
        /// ValueOnVolumeUnformatted is "Value on volume (unformatted)". Because "unformatted"
        /// contains "formatted", Contains("formatted") matches both halves of a pair.
        /// EndsWith("(formatted)") matches only the formatted one.
        /// </summary>
        public const string ValueFormatted = "Value (formatted)";
        public const string ValueUnformatted = "Value (unformatted)";

        /// <summary>
        /// The basis words in names map to value words as follows: Absolute to "absolute",
        /// OnDryMatter to "on dry matter", OnReferenceNutrient to "on reference nutrient", OnVolume
        /// to "on volume", OnProduct to "on product", OnEndProduct to "on end product", Option to "
        /// (option)" and InConcentrate to "in concentrate". The later families reuse exactly these
        /// phrases.
        /// </summary>
        public const string ValueAbsoluteFormatted = "Value absolute (formatted)";
        public const string ValueAbsoluteUnformatted = "Value absolute (unformatted)";

        public const string ValueOnDryMatterFormatted = "Value on dry matter (formatted)";
        public const string ValueOnDryMatterUnformatted = "Value on dry matter (unformatted)";

        /// <summary>
        /// Of the families in this area, only the plain Value family has an "on dry matter
        /// concentrate" pair. A loop that builds labels from a fixed list of bases would produce
        /// names that exist here and in no other family.
        /// </summary>
        public const string ValueOnDryMatterConcentrateFormatted = "Value on dry matter concentrate (formatted)";
        public const string ValueOnDryMatterConcentrateUnformatted = "Value on dry matter concentrate (unformatted)";

        /// <summary>
        /// "Value on reference nutrient" is distinct from the short OnRef label ("On ref") used in
        /// the composition area. The two spellings of "reference" are not interchangeable in value
        /// matching.
        /// </summary>
        public const string ValueOnReferenceNutrientFormatted = "Value on reference nutrient (formatted)";
        public const string ValueOnReferenceNutrientUnformatted = "Value on reference nutrient (unformatted)";

        public const string ValueOnVolumeFormatted = "Value on volume (formatted)";
        public const string ValueOnVolumeUnformatted = "Value on volume (unformatted)";

        public const string ValueOnProductFormatted = "Value on product (formatted)";
        public const string ValueOnProductUnformatted = "Value on product (unformatted)";

        /// <summary>
        /// The "ingoing on product" basis exists only for Value and TargetValue. Its text ends the
        /// same way as the plain product basis: "Value ingoing on product (formatted)" ends with
        /// "on product (formatted)". An EndsWith("on product (formatted)") test therefore matches
        /// both ValueOnProductFormatted and ValueIngoingOnProductFormatted.
        /// </summary>
        public const string ValueIngoingOnProductFormatted = "Value ingoing on product (formatted)";
        public const string ValueIngoingOnProductUnformatted = "Value ingoing on product (unformatted)";

        /// <summary>
        /// "on end product" does not contain "on product" as a substring, because "end" sits
        /// between the words. So Contains("on product") separates the two bases, although
        /// Contains("product") matches both.
        /// </summary>
        public const string ValueOnEndProductFormatted = "Value on end product (formatted)";
        public const string ValueOnEndProductUnformatted = "Value on end product (unformatted)";

        public const string ValueOptionFormatted = "Value (option) (formatted)";
        public const string ValueOptionUnformatted = "Value (option) (unformatted)";

        public const string ValueInConcentrateFormatted = "Value in concentrate (formatted)";
        public const string ValueInConcentrateUnformatted = "Value in concentrate (unformatted)";

        // ---------- Overlay values ----------
        public const string OverlayValueOnDryMatterFormatted = "Overlay value on dry matter (formatted)";
        public const string OverlayValueOnDryMatterUnformatted = "Overlay value on dry matter (unformatted)";

        public const string OverlayValueOnProductFormatted = "Overlay value on product (formatted)";
        public const string OverlayValueOnProductUnformatted = "Overlay value on product (unformatted)";

        public const string OverlayValueOptionFormatted = "Overlay value (option) (formatted)";
        public const string OverlayValueOptionUnformatted = "Overlay value (option) (unformatted)";

        /// <summary>
        /// The starred family puts a literal "*" straight after "Value", so
        /// ValueStarOnVolumeFormatted is "Value* on volume (formatted)". It has exactly eight basis
        /// pairs: absolute, dry matter, reference nutrient, volume, product, end product, option
        /// and concentrate. There is no bare "Value*" pair, and no ingoing or
        /// dry-matter-concentrate pair.
        /// </summary>
        public const string ValueStarAbsoluteFormatted = "Value* absolute (formatted)";
        public const string ValueStarAbsoluteUnformatted = "Value* absolute (unformatted)";

        public const string ValueStarOnDryMatterFormatted = "Value* on dry matter (formatted)";
        public const string ValueStarOnDryMatterUnformatted = "Value* on dry matter (unformatted)";

        public const string ValueStarOnReferenceNutrientFormatted = "Value* on reference nutrient (formatted)";
        public const string ValueStarOnReferenceNutrientUnformatted = "Value* on reference nutrient (unformatted)";

        public const string ValueStarOnVolumeFormatted = "Value* on volume (formatted)";
        public const string ValueStarOnVolumeUnformatted = "Value* on volume (unformatted)";

        public const string ValueStarOnProductFormatted = "Value* on product (formatted)";
        public const string ValueStarOnProductUnformatted = "Value* on product (unformatted)";

        public const string ValueStarOnEndProductFormatted = "Value* on end product (formatted)";
        public const string ValueStarOnEndProductUnformatted = "Value* on end product (unformatted)";

        public const string ValueStarOptionFormatted = "Value* (option) (formatted)";
        public const string ValueStarOptionUnformatted = "Value* (option) (unformatted)";

        public const string ValueStarInConcentrateFormatted = "Value* in concentrate (formatted)";
        public const string ValueStarInConcentrateUnformatted = "Value* in concentrate (unformatted)";

        // ---------- Reference values ---------- 
        public const string ReferenceValueFormatted = "Reference value (formatted)";
        public const string ReferenceValueUnformatted = "Reference value (unformatted)";

        public const string ReferenceValueAbsoluteFormatted = "Reference value absolute (formatted)";
        public const string ReferenceValueAbsoluteUnformatted = "Reference value absolute (unformatted)";

        public const string ReferenceValueOnDryMatterFormatted = "Reference value on dry matter (formatted)";
        public const string ReferenceValueOnDryMatterUnformatted = "Reference value on dry matter (unformatted)";

        public const string ReferenceValueOnReferenceNutrientFormatted = "Reference value on reference nutrient (formatted)";
        public const string ReferenceValueOnReferenceNutrientUnformatted = "Reference value on reference nutrient (unformatted)";

        public const string ReferenceValueOnVolumeFormatted = "Reference value on volume (formatted)";
        public const string ReferenceValueOnVolumeUnformatted = "Reference value on volume (unformatted)";

        public const string ReferenceValueOnProductFormatted = "Reference value on product (formatted)";
        public const string ReferenceValueOnProductUnformatted = "Reference value on product (unformatted)";

        public const string ReferenceValueOnEndProductFormatted = "Reference value on end product (formatted)";
        public const string ReferenceValueOnEndProductUnformatted = "Reference value on end product (unformatted)";

        public const string ReferenceValueOptionFormatted = "Reference value (option) (formatted)";
        public const string ReferenceValueOptionUnformatted = "Reference value (option) (unformatted)";

        public const string ReferenceValueInConcentrateFormatted = "Reference value in concentrate (formatted)";
        public const string ReferenceValueInConcentrateUnformatted = "Reference value in concentrate (unformatted)";

        /// <summary>
        /// The starred reference family places the star after "value", as in "Reference value* on
        /// product (formatted)". It has only the eight basis pairs and no bare pair. In a
        /// StartsWith("Reference value") test these labels match as well, since the star comes
        /// after the prefix.
        /// </summary>
        public const string ReferenceValueStarAbsoluteFormatted = "Reference value* absolute (formatted)";
        public const string ReferenceValueStarAbsoluteUnformatted = "Reference value* absolute (unformatted)";

        public const string ReferenceValueStarOnDryMatterFormatted = "Reference value* on dry matter (formatted)";
        public const string ReferenceValueStarOnDryMatterUnformatted = "Reference value* on dry matter (unformatted)";

        public const string ReferenceValueStarOnReferenceNutrientFormatted = "Reference value* on reference nutrient (formatted)";
        public const string ReferenceValueStarOnReferenceNutrientUnformatted = "Reference value* on reference nutrient (unformatted)";

        public const string ReferenceValueStarOnVolumeFormatted = "Reference value* on volume (formatted)";
        public const string ReferenceValueStarOnVolumeUnformatted = "Reference value* on volume (unformatted)";

        public const string ReferenceValueStarOnProductFormatted = "Reference value* on product (formatted)";
        public const string ReferenceValueStarOnProductUnformatted = "Reference value* on product (unformatted)";

        public const string ReferenceValueStarOnEndProductFormatted = "Reference value* on end product (formatted)";
        public const string ReferenceValueStarOnEndProductUnformatted = "Reference value* on end product (unformatted)";

        public const string ReferenceValueStarOptionFormatted = "Reference value* (option) (formatted)";
        public const string ReferenceValueStarOptionUnformatted = "Reference value* (option) (unformatted)";

        public const string ReferenceValueStarInConcentrateFormatted = "Reference value* in concentrate (formatted)";
        public const string ReferenceValueStarInConcentrateUnformatted = "Reference value* in concentrate (unformatted)";

        /// <summary>
        /// "Diff" in a name becomes lower-case "diff" in the value:
        /// ReferenceDiffValueOnVolumeFormatted is "Reference diff value on volume (formatted)".
        /// Like the unstarred reference family, this one has a bare pair plus eight basis pairs.
        /// </summary>
        public const string ReferenceDiffValueFormatted = "Reference diff value (formatted)";
        public const string ReferenceDiffValueUnformatted = "Reference diff value (unformatted)";

        public const string ReferenceDiffValueAbsoluteFormatted = "Reference diff value absolute (formatted)";
        public const string ReferenceDiffValueAbsoluteUnformatted = "Reference diff value absolute (unformatted)";

        public const string ReferenceDiffValueOnDryMatterFormatted = "Reference diff value on dry matter (formatted)";
        public const string ReferenceDiffValueOnDryMatterUnformatted = "Reference diff value on dry matter (unformatted)";

        public const string ReferenceDiffValueOnReferenceNutrientFormatted = "Reference diff value on reference nutrient (formatted)";
        public const string ReferenceDiffValueOnReferenceNutrientUnformatted = "Reference diff value on reference nutrient (unformatted)";

        public const string ReferenceDiffValueOnVolumeFormatted = "Reference diff value on volume (formatted)";
        public const string ReferenceDiffValueOnVolumeUnformatted = "Reference diff value on volume (unformatted)";

        public const string ReferenceDiffValueOnProductFormatted = "Reference diff value on product (formatted)";
        public const string ReferenceDiffValueOnProductUnformatted = "Reference diff value on product (unformatted)";

        public const string ReferenceDiffValueOnEndProductFormatted = "Reference diff value on end product (formatted)";
        public const string ReferenceDiffValueOnEndProductUnformatted = "Reference diff value on end product (unformatted)";

        public const string ReferenceDiffValueOptionFormatted = "Reference diff value (option) (formatted)";
        public const string ReferenceDiffValueOptionUnformatted = "Reference diff value (option) (unformatted)";

        public const string ReferenceDiffValueInConcentrateFormatted = "Reference diff value in concentrate (formatted)";
        public const string ReferenceDiffValueInConcentrateUnformatted = "Reference diff value in concentrate (unformatted)";

        /// <summary>
        /// The parts always combine in the order prefix, "diff", "value", star, basis, option,
        /// format. So ReferenceDiffValueStarOptionUnformatted reads "Reference diff value* (option)
        /// (unformatted)". This starred diff family again holds the eight basis pairs without a
        /// bare pair.
        /// </summary>
        public const string ReferenceDiffValueStarAbsoluteFormatted = "Reference diff value* absolute (formatted)";
        public const string ReferenceDiffValueStarAbsoluteUnformatted = "Reference diff value* absolute (unformatted)";

        public const string ReferenceDiffValueStarOnDryMatterFormatted = "Reference diff value* on dry matter (formatted)";
        public const string ReferenceDiffValueStarOnDryMatterUnformatted = "Reference diff value* on dry matter (unformatted)";

        public const string ReferenceDiffValueStarOnReferenceNutrientFormatted = "Reference diff value* on reference nutrient (formatted)";
        public const string ReferenceDiffValueStarOnReferenceNutrientUnformatted = "Reference diff value* on reference nutrient (unformatted)";

        public const string ReferenceDiffValueStarOnVolumeFormatted = "Reference diff value* on volume (formatted)";
        public const string ReferenceDiffValueStarOnVolumeUnformatted = "Reference diff value* on volume (unformatted)";

        public const string ReferenceDiffValueStarOnProductFormatted = "Reference diff value* on product (formatted)";
        public const string ReferenceDiffValueStarOnProductUnformatted = "Reference diff value* on product (unformatted)";

        public const string ReferenceDiffValueStarOnEndProductFormatted = "Reference diff value* on end product (formatted)";
        public const string ReferenceDiffValueStarOnEndProductUnformatted = "Reference diff value* on end product (unformatted)";

        public const string ReferenceDiffValueStarOptionFormatted = "Reference diff value* (option) (formatted)";
        public const string ReferenceDiffValueStarOptionUnformatted = "Reference diff value* (option) (unformatted)";

        public const string ReferenceDiffValueStarInConcentrateFormatted = "Reference diff value* in concentrate (formatted)";
        public const string ReferenceDiffValueStarInConcentrateUnformatted = "Reference diff value* in concentrate (unformatted)";

        // ---------- Previous solution values ---------- 
        public const string PreviousSolutionValueFormatted = "Previous solution value (formatted)";
        public const string PreviousSolutionValueUnformatted = "Previous solution value (unformatted)";

        public const string PreviousSolutionValueAbsoluteFormatted = "Previous solution value absolute (formatted)";
        public const string PreviousSolutionValueAbsoluteUnformatted = "Previous solution value absolute (unformatted)";

        public const string PreviousSolutionValueOnDryMatterFormatted = "Previous solution value on dry matter (formatted)";
        public const string PreviousSolutionValueOnDryMatterUnformatted = "Previous solution value on dry matter (unformatted)";

        public const string PreviousSolutionValueOnReferenceNutrientFormatted = "Previous solution value on reference nutrient (formatted)";
        public const string PreviousSolutionValueOnReferenceNutrientUnformatted = "Previous solution value on reference nutrient (unformatted)";

        public const string PreviousSolutionValueOnVolumeFormatted = "Previous solution value on volume (formatted)";
        public const string PreviousSolutionValueOnVolumeUnformatted = "Previous solution value on volume (unformatted)";

        public const string PreviousSolutionValueOnProductFormatted = "Previous solution value on product (formatted)";
        public const string PreviousSolutionValueOnProductUnformatted = "Previous solution value on product (unformatted)";

        public const string PreviousSolutionValueOnEndProductFormatted = "Previous solution value on end product (formatted)";
        public const string PreviousSolutionValueOnEndProductUnformatted = "Previous solution value on end product (unformatted)";

        public const string PreviousSolutionValueOptionFormatted = "Previous solution value (option) (formatted)";
        public const string PreviousSolutionValueOptionUnformatted = "Previous solution value (option) (unformatted)";

        public const string PreviousSolutionValueInConcentrateFormatted = "Previous solution value in concentrate (formatted)";
        public const string PreviousSolutionValueInConcentrateUnformatted = "Previous solution value in concentrate (unformatted)";

        /// <summary>
        /// The star again follows "value", as in "Previous solution value* absolute (formatted)".
        /// These labels begin with the same words as the unstarred previous-solution labels, so a
        /// prefix test on "Previous solution value" matches both families.
        /// </summary>
        public const string PreviousSolutionValueStarAbsoluteFormatted = "Previous solution value* absolute (formatted)";
        public const string PreviousSolutionValueStarAbsoluteUnformatted = "Previous solution value* absolute (unformatted)";

        public const string PreviousSolutionValueStarOnDryMatterFormatted = "Previous solution value* on dry matter (formatted)";
        public const string PreviousSolutionValueStarOnDryMatterUnformatted = "Previous solution value* on dry matter (unformatted)";

        public const string PreviousSolutionValueStarOnReferenceNutrientFormatted = "Previous solution value* on reference nutrient (formatted)";
        public const string PreviousSolutionValueStarOnReferenceNutrientUnformatted = "Previous solution value* on reference nutrient (unformatted)";

        public const string PreviousSolutionValueStarOnVolumeFormatted = "Previous solution value* on volume (formatted)";
        public const string PreviousSolutionValueStarOnVolumeUnformatted = "Previous solution value* on volume (unformatted)";

        public const string PreviousSolutionValueStarOnProductFormatted = "Previous solution value* on product (formatted)";
        public const string PreviousSolutionValueStarOnProductUnformatted = "Previous solution value* on product (unformatted)";

        public const string PreviousSolutionValueStarOnEndProductFormatted = "Previous solution value* on end product (formatted)";
        public const string PreviousSolutionValueStarOnEndProductUnformatted = "Previous solution value* on end product (unformatted)";

        public const string PreviousSolutionValueStarOptionFormatted = "Previous solution value* (option) (formatted)";
        public const string PreviousSolutionValueStarOptionUnformatted = "Previous solution value* (option) (unformatted)";

        public const string PreviousSolutionValueStarInConcentrateFormatted = "Previous solution value* in concentrate (formatted)";
        public const string PreviousSolutionValueStarInConcentrateUnformatted = "Previous solution value* in concentrate (unformatted)";

        /// <summary>
        /// The previous-solution diff labels read "Previous solution diff value ...", so they do
        /// not start with "Previous solution value". Prefix grouping keeps diff and non-diff labels
        /// apart, while a search for "solution" finds all of them.
        /// </summary>
        public const string PreviousSolutionDiffValueFormatted = "Previous solution diff value (formatted)";
        public const string PreviousSolutionDiffValueUnformatted = "Previous solution diff value (unformatted)";

        public const string PreviousSolutionDiffValueAbsoluteFormatted = "Previous solution diff value absolute (formatted)";
        public const string PreviousSolutionDiffValueAbsoluteUnformatted = "Previous solution diff value absolute (unformatted)";

        public const string PreviousSolutionDiffValueOnDryMatterFormatted = "Previous solution diff value on dry matter (formatted)";
        public const string PreviousSolutionDiffValueOnDryMatterUnformatted = "Previous solution diff value on dry matter (unformatted)";

        public const string PreviousSolutionDiffValueOnReferenceNutrientFormatted = "Previous solution diff value on reference nutrient (formatted)";
        public const string PreviousSolutionDiffValueOnReferenceNutrientUnformatted = "Previous solution diff value on reference nutrient (unformatted)";

        public const string PreviousSolutionDiffValueOnVolumeFormatted = "Previous solution diff value on volume (formatted)";
        public const string PreviousSolutionDiffValueOnVolumeUnformatted = "Previous solution diff value on volume (unformatted)";

        public const string PreviousSolutionDiffValueOnProductFormatted = "Previous solution diff value on product (formatted)";
        public const string PreviousSolutionDiffValueOnProductUnformatted = "Previous solution diff value on product (unformatted)";

        public const string PreviousSolutionDiffValueOnEndProductFormatted = "Previous solution diff value on end product (formatted)";
        public const string PreviousSolutionDiffValueOnEndProductUnformatted = "Previous solution diff value on end product (unformatted)";

        public const string PreviousSolutionDiffValueOptionFormatted = "Previous solution diff value (option) (formatted)";
        public const string PreviousSolutionDiffValueOptionUnformatted = "Previous solution diff value (option) (unformatted)";

        public const string PreviousSolutionDiffValueInConcentrateFormatted = "Previous solution diff value in concentrate (formatted)";
        public const string PreviousSolutionDiffValueInConcentrateUnformatted = "Previous solution diff value in concentrate (unformatted)";

        /// <summary>
        /// These labels are the longest combinations in the file, with every part present. For
        /// example, PreviousSolutionDiffValueStarOnReferenceNutrientUnformatted is "Previous
        /// solution diff value* on reference nutrient (unformatted)".
        /// </summary>
        public const string PreviousSolutionDiffValueStarAbsoluteFormatted = "Previous solution diff value* absolute (formatted)";
        public const string PreviousSolutionDiffValueStarAbsoluteUnformatted = "Previous solution diff value* absolute (unformatted)";

        public const string PreviousSolutionDiffValueStarOnDryMatterFormatted = "Previous solution diff value* on dry matter (formatted)";
        public const string PreviousSolutionDiffValueStarOnDryMatterUnformatted = "Previous solution diff value* on dry matter (unformatted)";

        public const string PreviousSolutionDiffValueStarOnReferenceNutrientFormatted = "Previous solution diff value* on reference nutrient (formatted)";
        public const string PreviousSolutionDiffValueStarOnReferenceNutrientUnformatted = "Previous solution diff value* on reference nutrient (unformatted)";

        public const string PreviousSolutionDiffValueStarOnVolumeFormatted = "Previous solution diff value* on volume (formatted)";
        public const string PreviousSolutionDiffValueStarOnVolumeUnformatted = "Previous solution diff value* on volume (unformatted)";

        public const string PreviousSolutionDiffValueStarOnProductFormatted = "Previous solution diff value* on product (formatted)";
        public const string PreviousSolutionDiffValueStarOnProductUnformatted = "Previous solution diff value* on product (unformatted)";

        public const string PreviousSolutionDiffValueStarOnEndProductFormatted = "Previous solution diff value* on end product (formatted)";
        public const string PreviousSolutionDiffValueStarOnEndProductUnformatted = "Previous solution diff value* on end product (unformatted)";

        public const string PreviousSolutionDiffValueStarOptionFormatted = "Previous solution diff value* (option) (formatted)";
        public const string PreviousSolutionDiffValueStarOptionUnformatted = "Previous solution diff value* (option) (unformatted)";

        public const string PreviousSolutionDiffValueStarInConcentrateFormatted = "Previous solution diff value* in concentrate (formatted)";
        public const string PreviousSolutionDiffValueStarInConcentrateUnformatted = "Previous solution diff value* in concentrate (unformatted)";

        // ---------- Target values ---------- 
        public const string TargetValue = "Target value";

        public const string TargetValueFormatted = "Target value (formatted)";
        public const string TargetValueUnformatted = "Target value (unformatted)";

        public const string TargetValueAbsoluteFormatted = "Target value absolute (formatted)";
        public const string TargetValueAbsoluteUnformatted = "Target value absolute (unformatted)";

        public const string TargetValueOnDryMatterFormatted = "Target value on dry matter (formatted)";
        public const string TargetValueOnDryMatterUnformatted = "Target value on dry matter (unformatted)";

        public const string TargetValueOnReferenceNutrientFormatted = "Target value on reference nutrient (formatted)";
        public const string TargetValueOnReferenceNutrientUnformatted = "Target value on reference nutrient (unformatted)";

        public const string TargetValueOnVolumeFormatted = "Target value on volume (formatted)";
        public const string TargetValueOnVolumeUnformatted = "Target value on volume (unformatted)";

        public const string TargetValueOnProductFormatted = "Target value on product (formatted)";
        public const string TargetValueOnProductUnformatted = "Target value on product (unformatted)";

        public const string TargetValueIngoingOnProductFormatted = "Target value ingoing on product (formatted)";
        public const string TargetValueIngoingOnProductUnformatted = "Target value ingoing on product (unformatted)";

        public const string TargetValueOnEndProductFormatted = "Target value on end product (formatted)";
        public const string TargetValueOnEndProductUnformatted = "Target value on end product (unformatted)";

        public const string TargetValueOptionFormatted = "Target value (option) (formatted)";
        public const string TargetValueOptionUnformatted = "Target value (option) (unformatted)";

        public const string TargetValueInConcentrateFormatted = "Target value in concentrate (formatted)";
        public const string TargetValueInConcentrateUnformatted = "Target value in concentrate (unformatted)";

        /// <summary>
        /// The minimum and maximum families have seven basis pairs: absolute, dry matter, reference
        /// nutrient, product, end product, option and concentrate. They have no volume pair. Their
        /// bare forms, MinimumValue and MaximumValue with their Formatted/Unformatted pairs, are
        /// declared much later in the optimization area.
        /// </summary>
        public const string MinimumValueAbsoluteFormatted = "Minimum value absolute (formatted)";
        public const string MinimumValueAbsoluteUnformatted = "Minimum value absolute (unformatted)";

        public const string MinimumValueOnDryMatterFormatted = "Minimum value on dry matter (formatted)";
        public const string MinimumValueOnDryMatterUnformatted = "Minimum value on dry matter (unformatted)";

        public const string MinimumValueOnReferenceNutrientFormatted = "Minimum value on reference nutrient (formatted)";
        public const string MinimumValueOnReferenceNutrientUnformatted = "Minimum value on reference nutrient (unformatted)";

        public const string MinimumValueOnProductFormatted = "Minimum value on product (formatted)";
        public const string MinimumValueOnProductUnformatted = "Minimum value on product (unformatted)";

        public const string MinimumValueOnEndProductFormatted = "Minimum value on end product (formatted)";
        public const string MinimumValueOnEndProductUnformatted = "Minimum value on end product (unformatted)";

        public const string MinimumValueOptionFormatted = "Minimum value (option) (formatted)";
        public const string MinimumValueOptionUnformatted = "Minimum value (option) (unformatted)";

        public const string MinimumValueInConcentrateFormatted = "Minimum value in concentrate (formatted)";
        public const string MinimumValueInConcentrateUnformatted = "Minimum value in concentrate (unformatted)";

        public const string MaximumValueAbsoluteFormatted = "Maximum value absolute (formatted)";
        public const string MaximumValueAbsoluteUnformatted = "Maximum value absolute (unformatted)";

        public const string MaximumValueOnDryMatterFormatted = "Maximum value on dry matter (formatted)";
        public const string MaximumValueOnDryMatterUnformatted = "Maximum value on dry matter (unformatted)";

        public const string MaximumValueOnReferenceNutrientFormatted = "Maximum value on reference nutrient (formatted)";
        public const string MaximumValueOnReferenceNutrientUnformatted = "Maximum value on reference nutrient (unformatted)";

        public const string MaximumValueOnProductFormatted = "Maximum value on product (formatted)";
        public const string MaximumValueOnProductUnformatted = "Maximum value on product (unformatted)";

        public const string MaximumValueOnEndProductFormatted = "Maximum value on end product (formatted)";
        public const string MaximumValueOnEndProductUnformatted = "Maximum value on end product (unformatted)";

        public const string MaximumValueOptionFormatted = "Maximum value (option) (formatted)";
        public const string MaximumValueOptionUnformatted = "Maximum value (option) (unformatted)";

        public const string MaximumValueInConcentrateFormatted = "Maximum value in concentrate (formatted)";
        public const string MaximumValueInConcentrateUnformatted = "Maximum value in concentrate (unformatted)";

        /// <summary>
        /// The guaranteed minimum and maximum families have six basis pairs: absolute, dry matter,
        /// reference nutrient, product, end product and option. They have no volume or concentrate
        /// pair. "Minimum guaranteed value" does not start with "Minimum value", so a
        /// StartsWith("Minimum value") test leaves these labels out.
        /// </summary>
        public const string MinimumGuaranteedValueAbsoluteFormatted = "Minimum guaranteed value absolute (formatted)";
        public const string MinimumGuaranteedValueAbsoluteUnformatted = "Minimum guaranteed value absolute (unformatted)";

        public const string MinimumGuaranteedValueOnDryMatterFormatted = "Minimum guaranteed value on dry matter (formatted)";
        public const string MinimumGuaranteedValueOnDryMatterUnformatted = "Minimum guaranteed value on dry matter (unformatted)";

        public const string MinimumGuaranteedValueOnReferenceNutrientFormatted = "Minimum guaranteed value on reference nutrient (formatted)";
        public const string MinimumGuaranteedValueOnReferenceNutrientUnformatted = "Minimum guaranteed value on reference nutrient (unformatted)";

        public const string MinimumGuaranteedValueOnProductFormatted = "Minimum guaranteed value on product (formatted)";
        public const string MinimumGuaranteedValueOnProductUnformatted = "Minimum guaranteed value on product (unformatted)";

        public const string MinimumGuaranteedValueOnEndProductFormatted = "Minimum guaranteed value on end product (formatted)";
        public const string MinimumGuaranteedValueOnEndProductUnformatted = "Minimum guaranteed value on end product (unformatted)";

        public const string MinimumGuaranteedValueOptionFormatted = "Minimum guaranteed value (option) (formatted)";
        public const string MinimumGuaranteedValueOptionUnformatted = "Minimum guaranteed value (option) (unformatted)";

        public const string MinimumGuaranteedValueFormatted = "Minimum guaranteed value (formatted)";

        public const string MaximumGuaranteedValueAbsoluteFormatted = "Maximum guaranteed value absolute (formatted)";
        public const string MaximumGuaranteedValueAbsoluteUnformatted = "Maximum guaranteed value absolute (unformatted)";

        public const string MaximumGuaranteedValueOnDryMatterFormatted = "Maximum guaranteed value on dry matter (formatted)";
        public const string MaximumGuaranteedValueOnDryMatterUnformatted = "Maximum guaranteed value on dry matter (unformatted)";

        public const string MaximumGuaranteedValueOnReferenceNutrientFormatted = "Maximum guaranteed value on reference nutrient (formatted)";
        public const string MaximumGuaranteedValueOnReferenceNutrientUnformatted = "Maximum guaranteed value on reference nutrient (unformatted)";

        public const string MaximumGuaranteedValueOnProductFormatted = "Maximum guaranteed value on product (formatted)";
        public const string MaximumGuaranteedValueOnProductUnformatted = "Maximum guaranteed value on product (unformatted)";

        public const string MaximumGuaranteedValueOnEndProductFormatted = "Maximum guaranteed value on end product (formatted)";
        public const string MaximumGuaranteedValueOnEndProductUnformatted = "Maximum guaranteed value on end product (unformatted)";

        public const string MaximumGuaranteedValueOptionFormatted = "Maximum guaranteed value (option) (formatted)";
        public const string MaximumGuaranteedValueOptionUnformatted = "Maximum guaranteed value (option) (unformatted)";

        public const string MaximumGuaranteedValueFormatted = "Maximum guaranteed value (formatted)";

        /// <summary>
        /// The calculated minimum and maximum labels exist only for the product and end product
        /// bases. Their values start with "Calculated", so neither the "Minimum value" nor the
        /// "Maximum value" prefix catches them.
        /// </summary>
        public const string CalculatedMinimumValueOnProductFormatted = "Calculated minimum value on product (formatted)";
        public const string CalculatedMinimumValueOnProductUnformatted = "Calculated minimum value on product (unformatted)";

        public const string CalculatedMinimumValueOnEndProductFormatted = "Calculated minimum value on end product (formatted)";
        public const string CalculatedMinimumValueOnEndProductUnformatted = "Calculated minimum value on end product (unformatted)";

        public const string CalculatedMaximumValueOnProductFormatted = "Calculated maximum value on product (formatted)";
        public const string CalculatedMaximumValueOnProductUnformatted = "Calculated maximum value on product (unformatted)";

        public const string CalculatedMaximumValueOnEndProductFormatted = "Calculated maximum value on end product (formatted)";
        public const string CalculatedMaximumValueOnEndProductUnformatted = "Calculated maximum value on end product (unformatted)";

        /// <summary>
        /// The lower and upper limit families follow the same seven bases as minimum and maximum,
        /// again without a volume pair. Their bare formatted/unformatted pairs ("Lower limit value
        /// (formatted)" and so on) are declared in the later optimization block.
        /// </summary>
        public const string LowerLimitValueAbsoluteFormatted = "Lower limit value absolute (formatted)";
        public const string LowerLimitValueAbsoluteUnformatted = "Lower limit value absolute (unformatted)";

        public const string LowerLimitValueOnDryMatterFormatted = "Lower limit value on dry matter (formatted)";
        public const string LowerLimitValueOnDryMatterUnformatted = "Lower limit value on dry matter (unformatted)";

        public const string LowerLimitValueOnReferenceNutrientFormatted = "Lower limit value on reference nutrient (formatted)";
        public const string LowerLimitValueOnReferenceNutrientUnformatted = "Lower limit value on reference nutrient (unformatted)";

        public const string LowerLimitValueOnProductFormatted = "Lower limit value on product (formatted)";
        public const string LowerLimitValueOnProductUnformatted = "Lower limit value on product (unformatted)";

        public const string LowerLimitValueOnEndProductFormatted = "Lower limit value on end product (formatted)";
        public const string LowerLimitValueOnEndProductUnformatted = "Lower limit value on end product (unformatted)";

        public const string LowerLimitValueOptionFormatted = "Lower limit value (option) (formatted)";
        public const string LowerLimitValueOptionUnformatted = "Lower limit value (option) (unformatted)";

        public const string LowerLimitValueInConcentrateFormatted = "Lower limit value in concentrate (formatted)";
        public const string LowerLimitValueInConcentrateUnformatted = "Lower limit value in concentrate (unformatted)";

        public const string UpperLimitValueAbsoluteFormatted = "Upper limit value absolute (formatted)";
        public const string UpperLimitValueAbsoluteUnformatted = "Upper limit value absolute (unformatted)";

        public const string UpperLimitValueOnDryMatterFormatted = "Upper limit value on dry matter (formatted)";
        public const string UpperLimitValueOnDryMatterUnformatted = "Upper limit value on dry matter (unformatted)";

        public const string UpperLimitValueOnReferenceNutrientFormatted = "Upper limit value on reference nutrient (formatted)";
        public const string UpperLimitValueOnReferenceNutrientUnformatted = "Upper limit value on reference nutrient (unformatted)";

        public const string UpperLimitValueOnProductFormatted = "Upper limit value on product (formatted)";
        public const string UpperLimitValueOnProductUnformatted = "Upper limit value on product (unformatted)";

        public const string UpperLimitValueOnEndProductFormatted = "Upper limit value on end product (formatted)";
        public const string UpperLimitValueOnEndProductUnformatted = "Upper limit value on end product (unformatted)";

        public const string UpperLimitValueOptionFormatted = "Upper limit value (option) (formatted)";
        public const string UpperLimitValueOptionUnformatted = "Upper limit value (option) (unformatted)";

        public const string UpperLimitValueInConcentrateFormatted = "Upper limit value in concentrate (formatted)";
        public const string UpperLimitValueInConcentrateUnformatted = "Upper limit value in concentrate (unformatted)";

        // ---------- Difference abs values ---------- 
        public const string DifferenceAbsValueAbsoluteFormatted = "Difference abs value absolute (formatted)";
        public const string DifferenceAbsValueAbsoluteUnformatted = "Difference abs value absolute (unformatted)";

        public const string DifferenceAbsValueOnDryMatterFormatted = "Difference abs value on dry matter (formatted)";
        public const string DifferenceAbsValueOnDryMatterUnformatted = "Difference abs value on dry matter (unformatted)";

        public const string DifferenceAbsValueOnReferenceNutrientFormatted = "Difference abs value on reference nutrient (formatted)";
        public const string DifferenceAbsValueOnReferenceNutrientUnformatted = "Difference abs value on reference nutrient (unformatted)";

        public const string DifferenceAbsValueOnVolumeFormatted = "Difference abs value on volume (formatted)";
        public const string DifferenceAbsValueOnVolumeUnformatted = "Difference abs value on volume (unformatted)";

        public const string DifferenceAbsValueOnProductFormatted = "Difference abs value on product (formatted)";
        public const string DifferenceAbsValueOnProductUnformatted = "Difference abs value on product (unformatted)";

        public const string DifferenceAbsValueOnEndProductFormatted = "Difference abs value on end product (formatted)";
        public const string DifferenceAbsValueOnEndProductUnformatted = "Difference abs value on end product (unformatted)";

        public const string DifferenceAbsValueOptionFormatted = "Difference abs value (option) (formatted)";
        public const string DifferenceAbsValueOptionUnformatted = "Difference abs value (option) (unformatted)";

        public const string DifferenceAbsValueInConcentrateFormatted = "Difference abs value in concentrate (formatted)";
        public const string DifferenceAbsValueInConcentrateUnformatted = "Difference abs value in concentrate (unformatted)";

        // ---------- Difference percentages ---------- 
        public const string DifferencePercentageAbsolute = "Difference % absolute";
        public const string DifferencePercentageOnProduct = "Difference % on product";
        public const string DifferencePercentageOnEndProduct = "Difference % on end product";
        public const string DifferencePercentageOnDryMatter = "Difference % on dry matter";
        public const string DifferencePercentageOnReferenceNutrient = "Difference % on reference nutrient";
        public const string DifferencePercentageOnVolume = "Difference % on volume";
        public const string DifferencePercentageOption = "Difference % (option)";
        public const string DifferencePercentageInConcentrate = "Difference % in concentrate";

        // ----------- Used (in recipe) ------------
        public const string UseInConcentrate = "Use in concentrate";
        public const string UseAbsolute = "Use absolute";
        public const string UseOnProduct = "Use on product";
        public const string UseOnDryMatter = "Use on dry matter";
        public const string UseOnReferenceNutrient = "Use on reference nutrient";
        public const string UseOption = "Use (option)";

        // ----------- Cost per unit ------------
        public const string CostPerUnitAbsolute = "Cost/unit absolute";
        public const string CostPerUnitOnProduct = "Cost/unit on product";
        public const string CostPerUnitOnEndProduct = "Cost/unit on end product";
        public const string CostPerUnitOnDryMatter = "Cost/unit on dry matter";
        public const string CostPerUnitOnReferenceNutrient = "Cost/unit on reference nutrient";
        public const string CostPerUnitOption = "Cost/unit (option)";
        /// <summary>
        /// The standard-cost labels insert "std." with a trailing full stop before the basis:
        /// "Cost/unit std. on product". "Cost/unit" is a prefix of both the plain and the standard
        /// labels, so a StartsWith("Cost/unit") test does not separate them, while
        /// StartsWith("Cost/unit std.") does.
        /// </summary>
        public const string CostPerUnitStdAbsolute = "Cost/unit std. absolute";
        public const string CostPerUnitStdOnProduct = "Cost/unit std. on product";
        public const string CostPerUnitStdOnEndProduct = "Cost/unit std. on end product";
        public const string CostPerUnitStdOnDryMatter = "Cost/unit std. on dry matter";
        public const string CostPerUnitStdOnReferenceNutrient = "Cost/unit std. on reference nutrient";
        public const string CostPerUnitStdOption = "Cost/unit std. (option)";

        // ----------- Price margin from ------------
        public const string FromAbsolute = "From absolute";
        public const string FromOnProduct = "From on product";
        public const string FromOnEndProduct = "From on end product";
        public const string FromOnDryMatter = "From on dry matter";
        public const string FromOnReferenceNutrient = "From on reference nutrient";
        public const string FromOption = "From (option)";

        // ----------- Price margin till ------------
        public const string TillAbsolute = "Till absolute";
        public const string TillOnProduct = "Till on product";
        public const string TillOnEndProduct = "Till on end product";
        public const string TillOnDryMatter = "Till on dry matter";
        public const string TillOnReferenceNutrient = "Till on reference nutrient";
        public const string TillOption = "Till (option)";

        // ----- Cost per unit in composition -----
        public const string CostPerUnitInConcentrate = "Cost/unit in concentrate";
        public const string FromInConcentrate = "From in concentrate";
        public const string TillInConcentrate = "Till in concentrate";

        // ========================================  INGREDIENTS / MATERIALS  ========================================

        public const string Material = "Material";
        public const string MaterialType = "Material type";
        public const string MaterialCode = "Material code";
        public const string MaterialDescription = "Material description";
        public const string MaterialExtendedDescription = "Material extended description";
        public const string MaterialCustomer = "Material customer";
        public const string MaterialSite = "Material site";
        public const string MaterialVersion = "Material version";
        public const string MaterialPrice = "Material price";
        public const string MaterialPrice2 = "Material price 2";
        public const string MaterialPrice3 = "Material price 3";
        /// <summary>
        /// The price contributions follow the same numbering as the material prices: the unnumbered
        /// one, then "2" and "3". Each contribution value starts with its price's text, as in
        /// "Material price 2" and "Material price contribution 2". A StartsWith("Material price")
        /// test matches all six.
        /// </summary>
        public const string MaterialPriceContribution = "Material price contribution";
        public const string MaterialPriceContribution2 = "Material price contribution 2";
        public const string MaterialPriceContribution3 = "Material price contribution 3";
        public const string MaterialFolder = "Material folder";
        public const string MaterialSequence = "Material sequence";
        public const string MaterialConsumption = "Material consumption";
        public const string TotalConsumption = "Total consumption";
        public const string MaterialArticle = "Material article";

        /// <summary>
        /// IngredientPriceOnPercentageDM writes the percentage as a symbol: "Ingredient price per %
        /// DM". It shares the leading words "Ingredient price" with IngredientPriceOnDM
        /// ("Ingredient price on DM").
        /// </summary>
        public const string IngredientPriceOnDM = "Ingredient price on DM";
        public const string IngredientPriceOnPercentageDM = "Ingredient price per % DM";

        // ----------- General ------------
        public const string Use = "Use";
        /// <summary>
        /// The name Abs maps to the value "Weight". That text equals LoadingSheetWeight, so the two
        /// compare equal. AbsIngoing's value "Ingoing weight (IW)" introduces the abbreviation IW,
        /// which later labels use alone ("Reference IW", "IW in sub recipe").
        /// </summary>
        public const string Abs = "Weight";
        public const string AbsIngoing = "Ingoing weight (IW)";
        public const string DM = "DM";
        public const string OnRef = "On ref";
        /// <summary>
        /// Amount labels come in a triple of percentage, batch and option amount. Percentage is the
        /// single character "%", Batch is "Batch" and AmountOption is "Amount (option)". The sub
        /// recipe, DM, ref and concentrate variants below keep this triple shape.
        /// </summary>
        public const string Percentage = "%";
        public const string Batch = "Batch";
        public const string AmountOption = "Amount (option)";

        /// <summary>
        /// "Subrecipe" in a name becomes the two words "sub recipe" in the value:
        /// PercentageInSubrecipe is "% in sub recipe". A search for "subrecipe" in the values finds
        /// nothing.
        /// </summary>
        public const string PercentageInSubrecipe = "% in sub recipe";
        public const string BatchInSubrecipe = "Batch in sub recipe";
        public const string AmountInSubrecipeOption = "Amount in sub recipe (option)";

        public const string PercentageDM = "% DM";
        public const string BatchDM = "Batch DM";
        public const string AmountDMOption = "Amount DM (option)";

        public const string Advantage = "Advantage";
        public const string RelativePrice = "Relative price";
        public const string StorageLoss = "Storage loss";

        public const string PercentageRef = "% ref";
        public const string BatchRef = "Batch ref";
        public const string AmountRefOption = "Amount ref (option)";

        /// <summary>
        /// Qualifiers stack in the order measure, DM or ref, then "in sub recipe", then the option
        /// suffix. For example, AmountDMInSubrecipeOption is "Amount DM in sub recipe (option)".
        /// </summary>
        public const string PercentageDMInSubrecipe = "% DM in sub recipe";
        public const string BatchDMInSubrecipe = "Batch DM in sub recipe";
        public const string AmountDMInSubrecipeOption = "Amount DM in sub recipe (option)";

        public const string PercentageRefInSubrecipe = "% ref in sub recipe";
        public const string BatchRefInSubrecipe = "Batch ref in sub recipe";
        public const string AmountRefInSubrecipeOption = "Amount ref in sub recipe (option)";

        // ----------- Constraints ------------
        public const string MinimumPercentage = "Minimum %";
        public const string MinimumBatch = "Minimum batch";
        public const string MinimumOption = "Minimum (option)";

        public const string MaximumPercentage = "Maximum %";
        public const string MaximumBatch = "Maximum batch";
        public const string MaximumOption = "Maximum (option)";

        public const string LowerLimitPercentage = "Lower limit %";
        public const string LowerLimitBatch = "Lower limit batch";
        public const string LowerLimitOption = "Lower limit (option)";

        public const string UpperLimitPercentage = "Upper limit %";
        public const string UpperLimitBatch = "Upper limit batch";
        public const string UpperLimitOption = "Upper limit (option)";

        /// <summary>
        /// The bare "Minimum" and "Maximum" differ from "Minimum value" and "Maximum value"
        /// declared later. "Minimum" is a prefix of "Minimum %", "Minimum batch", "Minimum value"
        /// and "Minimum guaranteed value ...", so prefix tests catch many labels.
        /// </summary>
        public const string Minimum = "Minimum";
        public const string Maximum = "Maximum";
        public const string LowerLimit = "Lower limit";
        public const string UpperLimit = "Upper limit";

        /// <summary>
        /// "Value on type" is a prefix of OnTypeBatch ("Value on type batch") and OnTypeOption
        /// ("Value on type (option)"), declared later. An exact comparison is needed to tell this
        /// label from those two.
        /// </summary>
        public const string ValueOnType = "Value on type";
        public const string Available = "Is available";
        /// <summary>
        /// The name IsConcentrate maps to the value "Concentrate". PercentageConcentrate and
        /// BatchConcentrate then give "% concentrate" and "Batch concentrate", so the concentrate
        /// triple has no "(option)" form.
        /// </summary>
        public const string IsConcentrate = "Concentrate";
        public const string PercentageConcentrate = "% concentrate";
        public const string BatchConcentrate = "Batch concentrate";

        /// <summary>
        /// The name says Weight but the value says "batch": RoundedWeight is "Rounded batch" and
        /// its sub recipe form is "Rounded batch in sub recipe".
        /// </summary>
        public const string RoundedWeight = "Rounded batch";
        public const string RoundedWeightInSubrecipe = "Rounded batch in sub recipe";

        /// <summary>
        /// These two values capitalise "Value" ("Material DM Value (formatted)"), unlike most
        /// labels here. Case-sensitive comparisons must keep that capital V. The unformatted member
        /// is declared before the formatted one, which does not affect the values.
        /// </summary>
        public const string MaterialDMValueUnformatted = "Material DM Value (unformatted)";
        public const string MaterialDMValueFormatted = "Material DM Value (formatted)";

        public const string MaterialEvaluation = "Material evaluation";
        public const string MaterialAnalysis = "Material analysis";
        public const string OwnMaterial = "Own material";

        public const string CostPerUnit = "Cost/unit";
        public const string CostPerUnitStd = "Cost/unit std.";
        public const string From = "From";
        public const string Till = "Till";
        public const string LowerPrice = "Lower price";
        public const string UpperPrice = "Upper price";
        public const string NewPercentage = "New %";
        /// <summary>
        /// CompositionRemark holds the same "Remark" text as the general Remark near the top. Both
        /// members resolve to one string, so they cannot both serve as case labels in one switch.
        /// </summary>
        public const string CompositionRemark = "Remark";

        // ========================================  ADDITION  ========================================

        public const string Material1 = "Material 1";
        public const string Material2 = "Material 2";
        public const string Material3 = "Material 3";
        public const string Material4 = "Material 4";
        public const string Material5 = "Material 5";
        public const string Material6 = "Material 6";
        public const string Material7 = "Material 7";
        public const string Material8 = "Material 8";
        public const string Material9 = "Material 9";
        public const string Material10 = "Material 10";

        public const string Quantity = "Quantity";
        public const string QuantityUnit = "Quantity unit";
        public const string Measure = "Measure ";
        /// <summary>
        /// The "in main" labels use the same triple as the amount labels: "% in main", "Batch in
        /// main" and "Amount in main (option)". MaterialScrapPercentage instead puts the percent
        /// sign in parentheses: "Scrap (%)".
        /// </summary>
        public const string PercentageInMain = "% in main";
        public const string BatchInMain = "Batch in main";
        public const string AmountOptionInMain = "Amount in main (option)";
        public const string MaterialScrapPercentage = "Scrap (%)";

        // ----------- Additions compare  ------------

        public const string ReferenceAbs = "Reference weight";
        public const string ReferenceAbsIngoing = "Reference IW";

        public const string ReferenceDiffAbs = "Reference diff weight";
        public const string ReferenceDiffAbsIngoing = "Reference diff IW";

        public const string ReferenceDM = "Reference DM";
        public const string ReferenceDiffDM = "Reference diff DM";
        public const string ReferenceOnRef = "Reference on ref";
        public const string ReferenceDiffOnRef = "Reference diff on ref";

        public const string ReferencePercentage = "Reference %";
        public const string ReferenceBatch = "Reference batch";
        public const string ReferenceAmountOption = "Reference amount (option)";

        public const string ReferenceDiffPercentage = "Reference diff %";
        public const string ReferenceDiffBatch = "Reference diff batch";
        public const string ReferenceDiffAmountOption = "Reference diff amount (option)";

        public const string ReferencePercentageInSubrecipe = "Reference % in sub recipe";
        public const string ReferenceBatchInSubrecipe = "Reference batch in sub recipe";
        public const string ReferenceAmountInSubrecipeOption = "Reference amount in sub recipe (option)";

        public const string ReferenceDiffPercentageInSubrecipe = "Reference diff % in sub recipe";
        public const string ReferenceDiffBatchInSubrecipe = "Reference diff batch in sub recipe";
        public const string ReferenceDiffAmountInSubrecipeOption = "Reference diff amount in sub recipe (option)";

        public const string ReferencePercentageDM = "Reference % DM";
        public const string ReferenceBatchDM = "Reference batch DM";
        public const string ReferenceAmountDMOption = "Reference amount DM (option)";

        public const string ReferenceDiffPercentageDM = "Reference diff % DM";
        public const string ReferenceDiffBatchDM = "Reference diff batch DM";
        public const string ReferenceDiffAmountDMOption = "Reference diff amount DM (option)";

        public const string ReferencePercentageRef = "Reference % ref";
        public const string ReferenceBatchRef = "Reference batch ref";
        public const string ReferenceAmountRefOption = "Reference amount ref (option)";

        public const string ReferenceDiffPercentageRef = "Reference diff % ref";
        public const string ReferenceDiffBatchRef = "Reference diff batch ref";
        public const string ReferenceDiffAmountRefOption = "Reference diff amount ref (option)";

        /// <summary>
        /// These combine every qualifier. ReferenceDiffAmountDMInSubrecipeOption is "Reference diff
        /// amount DM in sub recipe (option)": prefix, diff, the measure word, DM or ref, sub
        /// recipe, then the option suffix.
        /// </summary>
        public const string ReferencePercentageDMInSubrecipe = "Reference % DM in sub recipe";
        public const string ReferenceBatchDMInSubrecipe = "Reference batch DM in sub recipe";
        public const string ReferenceAmountDMInSubrecipeOption = "Reference amount DM in sub recipe (option)";

        public const string ReferenceDiffPercentageDMInSubrecipe = "Reference diff % DM in sub recipe";
        public const string ReferenceDiffBatchDMInSubrecipe = "Reference diff batch DM in sub recipe";
        public const string ReferenceDiffAmountDMInSubrecipeOption = "Reference diff amount DM in sub recipe (option)";

        public const string ReferencePercentageRefInSubrecipe = "Reference % ref in sub recipe";
        public const string ReferenceBatchRefInSubrecipe = "Reference batch ref in sub recipe";
        public const string ReferenceAmountRefInSubrecipeOption = "Reference amount ref in sub recipe (option)";

        public const string ReferenceDiffPercentageRefInSubrecipe = "Reference diff % ref in sub recipe";
        public const string ReferenceDiffBatchRefInSubrecipe = "Reference diff batch ref in sub recipe";
        public const string ReferenceDiffAmountRefInSubrecipeOption = "Reference diff amount ref in sub recipe (option)";

        /// <summary>
        /// The name says IngoingWeight and SubRecipe, while the value uses "IW" and "sub recipe":
        /// ReferenceIngoingWeightSubRecipe is "Reference IW in sub recipe".
        /// </summary>
        public const string ReferenceIngoingWeightSubRecipe = "Reference IW in sub recipe";
        public const string ReferenceDiffIngoingWeightSubRecipe = "Reference diff IW in sub recipe";

        public const string ReferenceIngoingWeightConcentrate = "Reference IW in concentrate";
        public const string ReferenceDiffIngoingWeightConcentrate = "Reference diff IW in concentrate";

        /// <summary>
        /// The reference concentrate percentage includes "in" ("Reference % in concentrate"). The
        /// previous-solution counterpart omits it ("Previous solution % concentrate"). Replacing
        /// one prefix with the other in a value therefore does not produce the other label.
        /// </summary>
        public const string ReferencePercentConcentrate = "Reference % in concentrate";
        public const string ReferenceDiffPercentConcentrate = "Reference diff % in concentrate";

        // ----------- Additions compare with previous solution ------------

        public const string PreviousSolutionAbs = "Previous solution weight";
        public const string PreviousSolutionAbsIngoing = "Previous solution IW";

        public const string PreviousSolutionDiffAbs = "Previous solution diff weight";
        public const string PreviousSolutionDiffAbsIngoing = "Previous solution diff IW";

        public const string PreviousSolutionDM = "Previous solution DM";
        public const string PreviousSolutionDiffDM = "Previous solution diff DM";
        public const string PreviousSolutionOnRef = "Previous solution on ref";
        public const string PreviousSolutionDiffOnRef = "Previous solution diff on ref";

        public const string PreviousSolutionPercentage = "Previous solution %";
        public const string PreviousSolutionBatch = "Previous solution batch";
        public const string PreviousSolutionAmountOption = "Previous solution amount (option)";

        public const string PreviousSolutionDiffPercentage = "Previous solution diff %";
        public const string PreviousSolutionDiffBatch = "Previous solution diff batch";
        public const string PreviousSolutionDiffAmountOption = "Previous solution diff amount (option)";

        public const string PreviousSolutionPercentageInSubrecipe = "Previous solution % in sub recipe";
        public const string PreviousSolutionBatchInSubrecipe = "Previous solution batch in sub recipe";
        public const string PreviousSolutionAmountInSubrecipeOption = "Previous solution amount in sub recipe (option)";

        public const string PreviousSolutionDiffPercentageInSubrecipe = "Previous solution diff % in sub recipe";
        public const string PreviousSolutionDiffBatchInSubrecipe = "Previous solution diff batch in sub recipe";
        public const string PreviousSolutionDiffAmountInSubrecipeOption = "Previous solution diff amount in sub recipe (option)";

        public const string PreviousSolutionPercentageDM = "Previous solution % DM";
        public const string PreviousSolutionBatchDM = "Previous solution batch DM";
        public const string PreviousSolutionAmountDMOption = "Previous solution amount DM (option)";

        public const string PreviousSolutionDiffPercentageDM = "Previous solution diff % DM";
        public const string PreviousSolutionDiffBatchDM = "Previous solution diff batch DM";
        public const string PreviousSolutionDiffAmountDMOption = "Previous solution diff amount DM (option)";

        public const string PreviousSolutionPercentageRef = "Previous solution % ref";
        public const string PreviousSolutionBatchRef = "Previous solution batch ref";
        public const string PreviousSolutionAmountRefOption = "Previous solution amount ref (option)";

        public const string PreviousSolutionDiffPercentageRef = "Previous solution diff % ref";
        public const string PreviousSolutionDiffBatchRef = "Previous solution diff batch ref";
        public const string PreviousSolutionDiffAmountRefOption = "Previous solution diff amount ref (option)";

        public const string PreviousSolutionPercentageDMInSubrecipe = "Previous solution % DM in sub recipe";
        public const string PreviousSolutionBatchDMInSubrecipe = "Previous solution batch DM in sub recipe";
        public const string PreviousSolutionAmountDMInSubrecipeOption = "Previous solution amount DM in sub recipe (option)";

        public const string PreviousSolutionDiffPercentageDMInSubrecipe = "Previous solution diff % DM in sub recipe";
        public const string PreviousSolutionDiffBatchDMInSubrecipe = "Previous solution diff batch DM in sub recipe";
        public const string PreviousSolutionDiffAmountDMInSubrecipeOption = "Previous solution diff amount DM in sub recipe (option)";

        public const string PreviousSolutionPercentageRefInSubrecipe = "Previous solution % ref in sub recipe";
        public const string PreviousSolutionBatchRefInSubrecipe = "Previous solution batch ref in sub recipe";
        public const string PreviousSolutionAmountRefInSubrecipeOption = "Previous solution amount ref in sub recipe (option)";

        public const string PreviousSolutionDiffPercentageRefInSubrecipe = "Previous solution diff % ref in sub recipe";
        public const string PreviousSolutionDiffBatchRefInSubrecipe = "Previous solution diff batch ref in sub recipe";
        public const string PreviousSolutionDiffAmountRefInSubrecipeOption = "Previous solution diff amount ref in sub recipe (option)";

        public const string PreviousSolutionWeightInSubRecipe = "Previous solution IW in sub recipe";
        public const string PreviousSolutionDiffWeightInSubRecipe = "Previous solution diff IW in sub recipe";

        public const string PreviousSolutionWeightInConcentrate = "Previous solution IW in concentrate";
        public const string PreviousSolutionDiffWeightInConcentrate = "Previous solution diff IW in concentrate";

        public const string PreviousSolutionPercentageConcentrate = "Previous solution % concentrate";
        public const string PreviousSolutionDiffPercentageConcentrate = "Previous solution diff % concentrate";

        /// <summary>
        /// Only the previous-solution comparison has a batch-concentrate pair ("Previous solution
        /// batch concentrate" and its diff form). The reference block has no such pair.
        /// </summary>
        public const string PreviousSolutionBatchConcentrate = "Previous solution batch concentrate";
        public const string PreviousSolutionDiffBatchConcentrate = "Previous solution diff batch concentrate";

        public const string TypeBatch = "Type batch";
        public const string TypeOption = "Type (option)";

        public const string OnTypeBatch = "Value on type batch";
        public const string OnTypeOption = "Value on type (option)";

        /// <summary>
        /// "Address" is a prefix of "Address 1" to "Address 4". An exact comparison distinguishes
        /// the bare label from the numbered ones.
        /// </summary>
        public const string Address = "Address";
        public const string Address1 = "Address 1";
        public const string Address2 = "Address 2";
        public const string Address3 = "Address 3";
        public const string Address4 = "Address 4";
        public const string City = "City";
        public const string State = "State";
        public const string Country = "Country";
        public const string ZipCode = "Zip code";
        public const string PhoneNumber = "Phone number";
        public const string MobilePhoneNumber = "Mobile phone number";
        public const string Email = "Email";
        public const string Website = "Website";
        /// <summary>
        /// The three representative labels share the prefix "Representative " and mirror the
        /// general Name, Email and PhoneNumber labels. Only the phone label's value differs in word
        /// order from its member name.
        /// </summary>
        public const string RepresentativeName = "Representative name";
        public const string RepresentativeEmail = "Representative email";
        public const string RepresentativePhoneNumber = "Representative phone number";
        public const string ContactInfo = "Contact info";
        public const string Responsible = "Responsible";
        public const string LoginName = "Login name";
        public const string Organisation = "Organisation";
        public const string RecognitionNumber = "Recognition number";
        public const string Name = "Name";


        // ===================== OPTIMIZATION ========================
        /* FeedingSheet in Allround */
        // Parameters
        public const string FeedingSheetResult = "Feeding sheet result";

        /// <summary>
        /// The feeding-sheet parameter values all begin with "Feeding sheet ". Each of from, till
        /// and step has a formatted and an unformatted value.
        /// </summary>
        public const string FeedingSheetParameter = "Feeding sheet parameter";
        public const string FeedingSheetFromFormatted = "Feeding sheet from (formatted)";
        public const string FeedingSheetFromUnformated = "Feeding sheet from (unformatted)";
        public const string FeedingSheetTillFormatted = "Feeding sheet till (formatted)";
        public const string FeedingSheetTillUnformated = "Feeding sheet till (unformatted)";
        public const string FeedingSheetStepFormatted = "Feeding sheet step (formatted)";
        public const string FeedingSheetStepUnformated = "Feeding sheet step (unformatted)";

        /// <summary>
        /// The feeding-sheet slots are numbered, with three materials and five nutrients. They are
        /// distinct from the general "Material 1" to "Material 10" and "Nutrient 1" to "Nutrient 5"
        /// labels because of the "Feeding sheet " prefix.
        /// </summary>
        public const string FeedingSheetMaterial1 = "Feeding sheet material 1";
        public const string FeedingSheetMaterial2 = "Feeding sheet material 2";
        public const string FeedingSheetMaterial3 = "Feeding sheet material 3";

        public const string FeedingSheetNutrient1 = "Feeding sheet nutrient 1";
        public const string FeedingSheetNutrient2 = "Feeding sheet nutrient 2";
        public const string FeedingSheetNutrient3 = "Feeding sheet nutrient 3";
        public const string FeedingSheetNutrient4 = "Feeding sheet nutrient 4";
        public const string FeedingSheetNutrient5 = "Feeding sheet nutrient 5";
        public const string FeedingSheetOptimization = "Feeding sheet optimization";
        public const string FeedingSheetTotalBalancedMinimum = "Feeding sheet total balanced minimum";
        public const string FeedingSheetTotalBalancedMaximum = "Feeding sheet total balanced maximum";
        public const string FeedingSheetTotalBalancedConstraintType = "Feeding sheet total balanced constraint type";

        // Result
        public const string FeedingSheetResultStepValueFormatted = "Step value (formatted)";
        public const string FeedingSheetResultStepValueUnformatted = "Step value (unformatted)";

        public const string FeedingSheetResultMaterial1Value = "Material 1 value";
        public const string FeedingSheetResultMaterial2Value = "Material 2 value";
        public const string FeedingSheetResultMaterial3Value = "Material 3 value";

        /// <summary>
        /// FeedingSheetResultTotalWeightBasis and TotalWeightBasis (declared later) both hold
        /// "Total weight basis", so they are one string for any value-based lookup.
        /// </summary>
        public const string FeedingSheetResultTotalWeightBasis = "Total weight basis";

        /* LoadingSheet in Allround */
        // Parameters
        public const string LoadingSheetAmountFed = "Loading sheet amount fed";
        public const string LoadingSheetCompositionBy = "Loading sheet composition by";
        public const string LoadingSheetBatchWeight = "Loading sheet batch weight";
        public const string LoadingSheetNumberOfAnimals = "Loading sheet number of animals";
        public const string LoadingSheetFrom = "Loading sheet from";
        public const string LoadingSheetTill = "Loading sheet till";
        public const string LoadingSheetStep = "Loading sheet step";
        public const string LoadingSheetRefusal = "Loading sheet refusal";
        public const string LoadingSheetPrintAmounts = "Loading sheet print amounts";
        public const string LoadingSheetPrintAccumulatedAmounts = "Loading sheet print accumulated amounts";
        public const string LoadingSheetPrintTotals = "Loading sheet print totals";

        // Result
        public const string LoadingSheetComposition = "Loading sheet composition";
        public const string LoadingSheetWeight = "Weight";
        public const string LoadingSheetFloater = "Floater";
        public const string LoadingSheetRoundingFactor = "Rounding factor";
        /// <summary>
        /// The three dry-matter result labels exist only in a formatted form ("DM value
        /// (formatted)", "DM range (formatted)", "DM step (formatted)"). No unformatted counterpart
        /// is declared.
        /// </summary>
        public const string LoadingSheetDryMatterValue = "DM value (formatted)";
        public const string LoadingSheetDryMatterRange = "DM range (formatted)";
        public const string LoadingSheetDryMatterStep = "DM step (formatted)";
        public const string LoadingSheetPrint = "Print";

        public const string Recipes = "Recipes";
        public const string Rations = "Rations";
        /// <summary>
        /// The nutrient and parameter labels follow the code, description and extended description
        /// pattern of the general block, each with its own prefix. They are therefore separate from
        /// the bare "Code" and "Description" labels.
        /// </summary>
        public const string NutrientCode = "Nutrient code";
        public const string NutrientDescription = "Nutrient description";
        public const string NutrientExtendedDescription = "Nutrient extended description";
        public const string ParameterCode = "Parameter code";
        public const string ParameterDescription = "Parameter description";
        public const string ParameterExtendedDescription = "Parameter extended description";
        public const string ParameterUnit = "Parameter unit";
        public const string AnalysisMethod = "Analysis method";

        public const string GeneralConstraints = "General constraints";
        public const string TotalWeight = "Total weight";
        public const string TotalWeightDM = "Total weight DM";
        public const string TotalBasisWeight = "Total basis weight";
        public const string TotalConcentrateWeight = "Total concentrate weight";
        /// <summary>
        /// The name Amount maps to "%" in these values: TotalAmount is "Total %", matching the
        /// Percentage = "%" rule in the composition area.
        /// </summary>
        public const string TotalAmount = "Total %";
        public const string TotalBasisAmount = "Total basis %";
        public const string TotalConcentrateAmount = "Total concentrate %";
        public const string TotalBatch = "Total batch";
        public const string TotalBasisBatch = "Total basis batch";
        public const string TotalConcentrateBatch = "Total concentrate batch";
        /// <summary>
        /// The per-price-weight-unit totals come as the unnumbered total with "2" and "3" forms,
        /// plus basis and concentrate forms. The numbers follow "unit", as in "Total price per
        /// price weight unit 2".
        /// </summary>
        public const string TotalPricePerPriceWeightUnit = "Total price per price weight unit";
        public const string TotalPricePerPriceWeightUnit2 = "Total price per price weight unit 2";
        public const string TotalPricePerPriceWeightUnit3 = "Total price per price weight unit 3";
        public const string TotalBasisPricePerPriceWeightUnit = "Total basis price per price weight unit";
        public const string TotalConcentratePricePerPriceWeightUnit = "Total concentrate price per price weight unit";
        public const string Density = "Density";
        public const string TotalVolume = "Total volume";

        /// <summary>
        /// The reference totals repeat the totals above with "Reference " in front: price, weight,
        /// "%", batch, per reference nutrient and per price weight unit, each in total, basis and
        /// concentrate forms. No numbered 2 or 3 forms exist here.
        /// </summary>
        public const string ReferenceValuesOnTop = "Reference values on top";
        public const string ReferencePricesOnTop = "Reference prices on top";
        public const string ReferenceTotalPrice = "Reference total price";
        public const string ReferenceTotalBasisPrice = "Reference total basis price";
        public const string ReferenceTotalConcentratePrice = "Reference total concentrate price";
        public const string ReferenceTotalWeight = "Reference total weight";
        public const string ReferenceTotalBasisWeight = "Reference total basis weight";
        public const string ReferenceTotalConcentrateWeight = "Reference total concentrate weight";
        public const string ReferenceTotalAmount = "Reference total %";
        public const string ReferenceTotalBasisAmount = "Reference total basis %";
        public const string ReferenceTotalConcentrateAmount = "Reference total concentrate %";
        public const string ReferenceTotalBatch = "Reference total batch";
        public const string ReferenceTotalBasisBatch = "Reference total basis batch";
        public const string ReferenceTotalConcentrateBatch = "Reference total concentrate batch";
        public const string ReferenceTotalPricePerReferenceNutrient = "Reference total price per reference nutrient";
        public const string ReferenceTotalBasisPricePerReferenceNutrient = "Reference total basis price per reference nutrient";
        public const string ReferenceTotalConcentratePricePerReferenceNutrient = "Reference total concentrate price per reference nutrient";
        public const string ReferenceTotalPricePerPriceWeightUnit = "Reference total price per price weight unit";
        public const string ReferenceTotalBasisPricePerPriceWeightUnit = "Reference total basis price per price weight unit";
        public const string ReferenceTotalConcentratePricePerPriceWeightUnit = "Reference total concentrate price per price weight unit";

        public const string Margin = "Margin";
        public const string MarginValue = "Margin value";
        public const string ProductionCost = "Production cost";
        public const string AddedCost = "Added cost";
        public const string AddedCostForConcentrate = "Added cost for concentrate";
        /// <summary>
        /// The inclusion and feeding rate labels each have a "on DM" form ("Inclusion rate on DM").
        /// The reference and previous-solution feeding rates further down use a shorter " DM"
        /// suffix with no "on".
        /// </summary>
        public const string InclusionRate = "Inclusion rate";
        public const string InclusionRateDM = "Inclusion rate on DM";
        public const string FeedingRate = "Feeding rate";
        public const string FeedingRateDM = "Feeding rate on DM";
        // Parametrics

        public const string Parametrics = "Parametrics";
        /// <summary>
        /// These member names start with a lower-case axis letter (xAxisParameter). C# identifiers
        /// are case-sensitive, so callers must write them exactly. The values use a capital letter
        /// and a hyphen, as in "X-axis parameter".
        /// </summary>
        public const string xAxisParameter = "X-axis parameter";
        public const string yAxisParameter = "Y-axis parameter";
        public const string zAxisParameter = "Z-axis parameter";
        public const string xAxisNutrient = "X-axis nutrient";
        public const string yAxisNutrient = "Y-axis nutrient";
        public const string zAxisNutrient = "Z-axis nutrient";
        public const string xAxisIngredient = "X-axis ingredient";
        public const string yAxisIngredient = "Y-axis ingredient";
        public const string zAxisIngredient = "Z-axis ingredient";
        public const string ResultParameter = "Result parameter";
        public const string xAxisResult = "X-axis result";
        public const string yAxisResult = "Y-axis result";
        public const string zAxisResult = "Z-axis result";
        public const string ResultValue = "Result value";
        public const string xAxisStepValue = "X-axis step value";
        public const string yAxisStepValue = "Y-axis step value";
        public const string zAxisStepValue = "Z-axis step value";

        /// <summary>
        /// ProductionMinimum holds "Threshold" and StepValue holds "Rounding factor", the same
        /// strings as Threshold and RoundingFactor. Their batch and option forms, by contrast,
        /// carry their own text ("Production minimum batch", "Step value (option)").
        /// </summary>
        public const string Level = "Level";
        public const string ProductionMinimum = "Threshold";
        public const string ProductionMinimumBatch = "Production minimum batch";
        public const string ProductionMinimumOption = "Production minimum (option)";
        public const string StepValue = "Rounding factor";
        public const string StepValueBatch = "Step value batch";
        public const string StepValueOption = "Step value (option)";
        public const string ConcentrateNutrientRatios = "Concentrate nutrient ratios";
        public const string CalculatedConcentrateNutrientRatios = "Calculated concentrate nutrient ratios";
        public const string Numerator = "Numerator";
        public const string Denominator = "Denominator";

        /// <summary>
        /// These are the bare, basis-free minimum and maximum values: a label without a suffix plus
        /// a formatted/unformatted pair. They are the counterparts to the basis-specific families
        /// declared earlier.
        /// </summary>
        public const string MinimumValue = "Minimum value";
        public const string MinimumValueFormatted = "Minimum value (formatted)";
        public const string MinimumValueUnformatted = "Minimum value (unformatted)";

        public const string MaximumValue = "Maximum value";
        public const string MaximumValueFormatted = "Maximum value (formatted)";
        public const string MaximumValueUnformatted = "Maximum value (unformatted)";

        public const string LowerLimitValueFormatted = "Lower limit value (formatted)";
        public const string LowerLimitValueUnformatted = "Lower limit value (unformatted)";

        public const string UpperLimitValueFormatted = "Upper limit value (formatted)";
        public const string UpperLimitValueUnformatted = "Upper limit value (unformatted)";

        /// <summary>
        /// ResultValue ("Result value", declared in the parametrics block) is a prefix of both
        /// "Result value (formatted)" and "Result value (unformatted)".
        /// </summary>
        public const string ResultValueFormatted = "Result value (formatted)";
        public const string ResultValueUnformatted = "Result value (unformatted)";

        public const string EvaporationPercentage = "Evaporation %";
        public const string EvaporationTillPercentage = "Evaporation till %";
        /// <summary>
        /// WeightInSubrecipe and WeightInConcentrate hold "IW in sub recipe" and "IW in
        /// concentrate". That is the same text the comparison blocks put after their "Reference" or
        /// "Previous solution" prefix.
        /// </summary>
        public const string WeightInSubrecipe = "IW in sub recipe";
        public const string WeightInConcentrate = "IW in concentrate";
        public const string TotalIngoingPercentage = "Total ingoing %";
        public const string TotalIngoingBatch = "Total ingoing batch";
        public const string IngredientHasSiteCustomerOverlays = "Ingredient has site/customer overlays";
        public const string InternalReference = "Internal reference";
        public const string NrOfBatches = "Number of batches";
        public const string PONumber = "PO number";
        public const string ProductCode = "Product code";
        public const string ProductDescription = "Product description";
        public const string ProductExtendedDescription = "Product extended description";
        public const string ProductCustomer = "Product customer";
        public const string ProductSite = "Product site";
        public const string ProductVersion = "Product version";
        public const string ProductEvaporationPercentage = "Product evaporation %";
        public const string ProductionDate = "Production date";
        public const string ProductionLine = "Production line";
        public const string BasalQuantity = "Basal quantity";
        public const string IngoingQuantity = "Ingoing quantity";
        public const string NetQuantity = "Net quantity";
        public const string ProductPrice = "Product price";
        public const string HistoricalProductPrice = "Historical product price";
        public const string Price = "Price";
        public const string PreviousPOPrice = "Previous PO price";
        /// <summary>
        /// The PO composition labels carry no PO prefix: POMaterialComposition is "Material
        /// composition" and POLotComposition is "Lot composition". POLots is likewise just "Lots".
        /// </summary>
        public const string POMaterialComposition = "Material composition";
        public const string POLotComposition = "Lot composition";

        /// <summary>
        /// The PO value pairs cover three bases: option, dry matter and product. The previous-PO
        /// labels repeat them with "Previous " in front, as in "Previous PO value on dry matter
        /// (formatted)".
        /// </summary>
        public const string POValueOptionFormatted = "PO value (option) (formatted)";
        public const string POValueOptionUnFormatted = "PO value (option) (unformatted)";
        public const string POValueDryMatterFormatted = "PO value on dry matter (formatted)";
        public const string POValueDryMatterUnFormatted = "PO value on dry matter (unformatted)";
        public const string POValueOnProductFormatted = "PO value on product (formatted)";
        public const string POValueOnProductUnFormatted = "PO value on product (unformatted)";
        public const string PreviousPOValueOptionFormatted = "Previous PO value (option) (formatted)";
        public const string PreviousPOValueOptionUnFormatted = "Previous PO value (option) (unformatted)";
        public const string PreviousPOValueDryMatterFormatted = "Previous PO value on dry matter (formatted)";
        public const string PreviousPOValueDryMatterUnFormatted = "Previous PO value on dry matter (unformatted)";
        public const string PreviousPOValueOnProductFormatted = "Previous PO value on product (formatted)";
        public const string PreviousPOValueOnProductUnFormatted = "Previous PO value on product (unformatted)";
        public const string ProductPercentage = "Product %";
        public const string ProductBatch = "Product batch";
        /// <summary>
        /// The product value pairs cover six bases: absolute, reference nutrient, volume, option,
        /// dry matter and product. They have no end-product or concentrate pair.
        /// </summary>
        public const string ProductValueAbsoluteFormatted = "Product value absolute (formatted)";
        public const string ProductValueAbsoluteUnFormatted = "Product value absolute (unformatted)";
        public const string ProductValueOnRefNutrientFormatted = "Product value on reference nutrient (formatted)";
        public const string ProductValueOnRefNutrientUnFormatted = "Product value on reference nutrient (unformatted)";
        public const string ProductValueOnVolumeFormatted = "Product value on volume (formatted)";
        public const string ProductValueOnVolumeUnFormatted = "Product value on volume (unformatted)";
        public const string ProductValueOptionFormatted = "Product value (option) (formatted)";
        public const string ProductValueOptionUnFormatted = "Product value (option) (unformatted)";
        public const string ProductValueDryMatterFormatted = "Product value on dry matter (formatted)";
        public const string ProductValueDryMatterUnFormatted = "Product value on dry matter (unformatted)";
        public const string ProductValueOnProductFormatted = "Product value on product (formatted)";
        public const string ProductValueOnProductUnFormatted = "Product value on product (unformatted)";
        public const string PercentagePreviousPO = "% previous PO";
        public const string PercentagePOProduct = "% product";
        /// <summary>
        /// AmountAbsolutePOProduct is "Ingoing weight", without the "(IW)" that AbsIngoing carries.
        /// The two are different strings even though one starts with the other.
        /// </summary>
        public const string AmountAbsolutePOProduct = "Ingoing weight";
        public const string MinimumQuantity = "Minimum quantity";
        public const string MaximumQuantity = "Maximum quantity";
        public const string UnlimitedQuantity = "Unlimited quantity";
        public const string AvailableQuantity = "Available quantity";
        public const string AllocatedQuantity = "Allocated quantity";
        public const string QuantityPerBatch = "Quantity per batch";
        public const string Allocated = "Allocated";
        public const string POLots = "Lots";
        /// <summary>
        /// POAllocatedLots and Allocated both hold "Allocated", so they resolve to the same string.
        /// </summary>
        public const string POAllocatedLots = "Allocated";
        public const string StorageBin = "Storage bin";
        public const string StorageLocation = "Storage location";
        public const string Packaging = "Packaging";
        public const string Status = "Status";
        public const string ShelfLifeDate = "Shelf life date";
        public const string IgnoreCompletePackaging = "Ignore complete packaging";
        public const string PackagingSize = "Packaging size";
        public const string LivestockStages = "Livestock stages";
        public const string LivestockStage = "Livestock stage";
        public const string Animals = "Animals";
        public const string Animal = "Animal";
        public const string Result = "Result";
        /// <summary>
        /// TotalWeightBasis shares "Total weight basis" with FeedingSheetResultTotalWeightBasis
        /// declared earlier.
        /// </summary>
        public const string TotalWeightBasis = "Total weight basis";
        public const string Nutrient1 = "Nutrient 1";
        public const string Nutrient2 = "Nutrient 2";
        public const string Nutrient3 = "Nutrient 3";
        public const string Nutrient4 = "Nutrient 4";
        public const string Nutrient5 = "Nutrient 5";
        /// <summary>
        /// The parameter slots run from "Parameter 1" to "Parameter 10". An ordinal
        /// StartsWith("Parameter 1") matches both "Parameter 1" and "Parameter 10", and
        /// StartsWith("Parameter") also catches "Parameter code", "Parameter description" and
        /// others.
        /// </summary>
        public const string Parameter1 = "Parameter 1";
        public const string Parameter2 = "Parameter 2";
        public const string Parameter3 = "Parameter 3";
        public const string Parameter4 = "Parameter 4";
        public const string Parameter5 = "Parameter 5";
        public const string Parameter6 = "Parameter 6";
        public const string Parameter7 = "Parameter 7";
        public const string Parameter8 = "Parameter 8";
        public const string Parameter9 = "Parameter 9";
        public const string Parameter10 = "Parameter 10";
        public const string ID = "ID";
        public const string VisibleID = "Visible ID";
        public const string BarnName = "Barn name";
        /// <summary>
        /// The evaporation amounts follow the percentage, batch and option triple: "% evaporated",
        /// "Batch evaporated" and "Amount evaporated (option)". Evaporate is a separate bare label.
        /// </summary>
        public const string PercentageEvaporated = "% evaporated";
        public const string BatchEvaporated = "Batch evaporated";
        public const string AmountEvaporatedOption = "Amount evaporated (option)";
        public const string Evaporate = "Evaporate";

        // ----------- Optimization feeding - comparing with reference composition -----------
        public const string ReferenceFeedingRate = "Reference feeding rate";
        public const string ReferenceFeedingRateDM = "Reference feeding rate DM";
        public const string ReferenceDiffFeedingRate = "Reference diff feeding rate";
        public const string ReferenceDiffFeedingRateDM = "Reference diff feeding rate DM";


        // ----------- Optimzation feeding - comparing with previous solution -----------
        public const string PreviousSolutionFeedingRate = "Previous solution feeding rate";
        public const string PreviousSolutionFeedingRateDM = "Previous solution feeding rate DM";
        public const string PreviousSolutionDiffFeedingRate = "Previous solution diff feeding rate";
        public const string PreviousSolutionDiffFeedingRateDM = "Previous solution diff feeding rate DM";
        //Animal Feed Economics

        public const string Article = "Article";
        public const string TableParameters = "Table parameters";
        public const string TableData = "Table data";
        public const string Index = "Index";
        public const string IndexValue = "Index value";
        /// <summary>
        /// ReferenceValue ("Reference value") is the common prefix of every Reference value and
        /// Reference value* label declared in the nutrient area. Exact equality is needed to select
        /// this bare label.
        /// </summary>
        public const string ReferenceValue = "Reference value";
        public const string MainLanguageCode = "Main language code";
        /// <summary>
        /// The value has spaces around its slash: "Sub recipes / sub products". It is distinct from
        /// SubProducts ("Sub products"), which it contains only in lower case.
        /// </summary>
        public const string SubRecipesProducts = "Sub recipes / sub products";

        public const string SubProducts = "Sub products";

        public const string MaterialAllergens = "Material allergens";
        public const string Allergen = "Allergen";
        public const string Allergens = "Allergens";
        public const string AllergenStatus = "Allergen status";
        public const string AllergenCode = "Allergen code";
        public const string AllergenDescription = "Allergen description";
        public const string AllergenExtendedDescription = "Allergen extended description";
        public const string CalculatedStatus = "Calculated status";
        public const string DeclarationStatus = "Declaration status";
        /// <summary>
        /// AllergenValue holds the same "Value" text as the general Value near the top.
        /// </summary>
        public const string AllergenValue = "Value";
        public const string AllergenMaxCCValue = "Max CC value";
        public const string AllergenParticulateValue = "Particulate value";
        public const string AllergenTotalCcValue = "Total CC value";
        /// <summary>
        /// The remark labels cover seven bases: option, absolute, concentrate, dry matter, product,
        /// reference nutrient and volume. RemarkOnDM and RemarkOnRefNutrient use abbreviations in
        /// their names, but the values spell the words out ("Remark on dry matter", "Remark on
        /// reference nutrient").
        /// </summary>
        public const string RemarkOption = "Remark (option)";
        public const string RemarkAbsolute = "Remark absolute";
        public const string RemarkInConcentrate = "Remark in concentrate";
        public const string RemarkOnDM = "Remark on dry matter";
        public const string RemarkOnProduct = "Remark on product";
        public const string RemarkOnRefNutrient = "Remark on reference nutrient";
        public const string RemarkOnVolume = "Remark on volume";

        /// <summary>
        /// The claim labels mirror the allergen ones: singular, plural, status, a "Material ..."
        /// form, and code, description and extended description. Each carries its own prefix, so
        /// none equals an allergen label.
        /// </summary>
        public const string Claim = "Claim";
        public const string Claims = "Claims";
        public const string ClaimStatus = "Claim status";
        public const string MaterialClaims = "Material claims";
        public const string ClaimCode = "Claim code";
        public const string ClaimDescription = "Claim description";
        public const string ClaimExtendedDescription = "Claim extended description";

        public const string VersionInformation = "Version information";
        public const string LabelDefinition = "Label definition";
        public const string ProductSpecificationDefinition = "Product specification definition";

        public const string RecipeVersion = "Recipe version";
        public const string RecipeVersionInformation = "Recipe version information";
        public const string ServingCode = "Serving code";
        public const string PortionCode = "Portion code";
        public const string PortionDescription = "Portion description";
        /// <summary>
        /// Portion weight and serving weight exist only in formatted form, as does "RI (%)
        /// (formatted)". That last value holds two parenthesised parts, so a parser that keeps only
        /// the last one sees only "(formatted)".
        /// </summary>
        public const string PortionWeightFormatted = "Portion weight (formatted)";
        public const string PortionUnit = "Portion unit";
        public const string WeightDilutorFormatted = "Weight dilutor (formatted)";
        public const string UnitDilutor = "Unit dilutor";
        public const string ServingWeightFormatted = "Serving weight (formatted)";
        public const string RiPercentageFormatted = "RI (%) (formatted)";
        public const string MaterialWeight = "Material weight";
        /// <summary>
        /// The overlay customer and site labels each pair a code with a description. They differ
        /// from the generic "Customer" and "Site" and from the material and product variants
        /// through their "Overlay " prefix.
        /// </summary>
        public const string OverlayCustomerCode = "Overlay customer code";
        public const string OverlayCustomerDescription = "Overlay customer description";
        public const string OverlaySiteCode = "Overlay site code";
        public const string OverlaySiteDescription = "Overlay site description";

        //Packaging Set

        public const string PackagingSetDescription = "Packaging set description";
        public const string PackagingSetProductWeight = "Packaging set product weight";
        public const string PackagingSetWeightUnitDescription = "Packaging set weight unit description";
    }
}
