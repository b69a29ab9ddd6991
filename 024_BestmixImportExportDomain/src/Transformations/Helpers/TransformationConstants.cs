/*
 * Holds the string constants used as XML element and attribute names, and the fixed values written
 * into those elements, when import and export documents are built or read. Most node names use
 * nameof, so each value equals its identifier and renaming a constant renames the XML name it
 * stands for. Nested static classes keep the header values apart for each message kind: Recipe,
 * Product, RecipePriceList and Food. All members are const, so other assemblies compile the
 * literal values into their own code and see a change only after they are rebuilt.
 */
namespace Bestmix.ImportExport.Domain.Transformations.Helpers
{
    public static class TransformationConstants
    {
        #region Elements and Attributes

        /// <summary>
        /// A string, not a number, so it is written into the document and compared as text; it has
        /// the same literal as PriceTypeValue but is a separate constant.
        /// </summary>
        public const string MaterialTypeValue = "0";

        /// <summary>
        /// These two names differ only in the case of one letter; XML names are case-sensitive, so
        /// each matches only the spelling it has.
        /// </summary>
        public const string PriceListCode = "PriceListCode";
        public const string PricelistCode = "PricelistCode";

        // Transaction Header values

        public const string ApplicationNameValueFood = "JALDATIA";

        /// <summary>
        /// Defined from ApplicationNameValueFood, so both always hold the same value and changing
        /// the food constant changes this one too.
        /// </summary>
        public const string ApplicationNameValue = ApplicationNameValueFood;
        public const string DatabaseNameValue = "DATABASE";

        /// <summary>
        /// Values for the DestinationName header element. Jaldatia repeats the literal of
        /// ApplicationNameValueFood but is defined on its own, so editing one does not change the
        /// other.
        /// </summary>
        public static class DestinationNameValue
        {
           public const string Xml = "XML";
           public const string Jaldatia = "JALDATIA";
        }

        /// <summary>
        /// Values for the MessageType header element, one per message kind. They are used exactly
        /// as written, including the space in Product and the underscores elsewhere.
        /// </summary>
        public static class MessageTypeValue
        {
          public const string Recipe = "JALDATIA_COMPOUND";
          public const string Product = "JALDATIA PRODUCT";
          public const string RecipePriceList = "MAT_PRICE";
          public const string Food = "REC_BOM";
        }

        /// <summary>
        /// Version strings for each message kind. As text, "1" and "1.0" are different values, so
        /// Recipe and Product do not match RecipePriceList and Food.
        /// </summary>
        public static class MessageVersionValue
        {
          public const string Recipe = "1";
          public const string Product = "1";
          public const string RecipePriceList = "1.0";
          public const string Food = "1.0";
        }

        // Recipe Prices PriceList
        public const string RecipePriceListTypeValue = "2";
        /// <summary>
        /// Price type written into price-list documents. The price-list type value on the line
        /// above, "2", is likewise kept as text.
        /// </summary>
        public const string PriceTypeValue = "0";

        // Nodes
        public const string PriceListHeader = nameof(PriceListHeader);
        /// <summary>
        /// As with the price-list code names, these two type names differ only in letter case and
        /// are distinct XML names.
        /// </summary>
        public const string PriceListType = nameof(PriceListType);
        public const string PricelistType = nameof(PricelistType);
        public const string PriceType = nameof(PriceType);
        public const string PriceLists = nameof(PriceLists);
        public const string PriceList = nameof(PriceList);
        public const string MaterialPriceList = nameof(MaterialPriceList);
        public const string MaterialPrice = nameof(MaterialPrice);
        public const string MaterialCode = nameof(MaterialCode);
        public const string MaterialPlantCode = nameof(MaterialPlantCode);
        public const string Price = nameof(Price);
        public const string UnitCode = nameof(UnitCode);

        /// <summary>
        /// Element names for the envelope and its header. The header values defined above are
        /// written into MessageType, MessageVersion, ApplicationName, DestinationName and
        /// DatabaseName.
        /// </summary>
        public const string Transaction = nameof(Transaction);
        public const string TransactionHeader = nameof(TransactionHeader);
        public const string MessageType = nameof(MessageType);
        public const string MessageVersion = nameof(MessageVersion);
        public const string MessageDate = nameof(MessageDate);
        public const string MessageCreatedBy = nameof(MessageCreatedBy);
        public const string ApplicationName = nameof(ApplicationName);
        public const string DestinationName = nameof(DestinationName);
        public const string DatabaseName = nameof(DatabaseName);

        // Recipe Import
        public const string RecipeList = nameof(RecipeList);
        public const string RecipeHeader = nameof(RecipeHeader);

        // Product Import
        public const string ProductCommunications = nameof(ProductCommunications);
        public const string ProductHeader = nameof(ProductHeader);

        public const string Code = nameof(Code);
        public const string CompoundCode = nameof(CompoundCode);
        public const string DescriptionLong = nameof(DescriptionLong);
        public const string PlantCode = nameof(PlantCode);
        public const string CompanyCode = nameof(CompanyCode);
        public const string Version = nameof(Version);
        /// <summary>
        /// The casing follows the identifier, so this yields "RecipeRecordID", while
        /// MaterialRecordId further down yields "MaterialRecordId".
        /// </summary>
        public const string RecipeRecordID = nameof(RecipeRecordID);
        public const string JaldatiaArticleCode = nameof(JaldatiaArticleCode);
        public const string CentralArticleCode = nameof(CentralArticleCode);
        public const string AnimalTypeCode = nameof(AnimalTypeCode);
        public const string TotalWeight = nameof(TotalWeight);
        public const string TotalWeightAbsolute = nameof(TotalWeightAbsolute);
        public const string OptimisationBase = nameof(OptimisationBase);
        public const string Active = nameof(Active);
        public const string ProductPrice = nameof(ProductPrice);
        public const string PriceUnitCode = nameof(PriceUnitCode);

        public const string Descriptions = nameof(Descriptions);
        public const string Language = nameof(Language);
        public const string LangCode = nameof(LangCode);

        public const string BillOfMaterials = nameof(BillOfMaterials);

        public const string Material = nameof(Material);
        public const string MaterialOrder = nameof(MaterialOrder);
        public const string MaterialType = nameof(MaterialType);
        public const string MaterialDescriptionLong = nameof(MaterialDescriptionLong);
        public const string MaterialCompanyCode = nameof(MaterialCompanyCode);
        public const string MaterialRecordId = nameof(MaterialRecordId);
        public const string Quantity = nameof(Quantity);
        public const string QuantityUnitCode = nameof(QuantityUnitCode);
        public const string Weight = nameof(Weight);
        public const string IngoingAmount = nameof(IngoingAmount);

        public const string ProductCode = nameof(ProductCode);
        public const string ProductPlantCode = nameof(ProductPlantCode);
        public const string ProductCompanyCode = nameof(ProductCompanyCode);
        public const string ProductVersion = nameof(ProductVersion);

        public const string ProductAnalysis = nameof(ProductAnalysis);
        public const string RecipeAnalysis = nameof(RecipeAnalysis);

        public const string ProductExtraParameterList = nameof(ProductExtraParameterList);
        public const string ProductExtraParameter = nameof(ProductExtraParameter);

        public const string RecipeExtraParamList = nameof(RecipeExtraParamList);
        public const string RecipeExtraParam = nameof(RecipeExtraParam);

        public const string ExtraParamCode = nameof(ExtraParamCode);
        public const string ExtraParamValueList = nameof(ExtraParamValueList);
        public const string ExtraParamValue = nameof(ExtraParamValue);
        public const string Allergens = nameof(Allergens);
        public const string AllergenValue = nameof(AllergenValue);
        public const string ValueN = nameof(ValueN);
        public const string ValueT = nameof(ValueT);
        public const string Text = nameof(Text);
        public const string ValueCode = nameof(ValueCode);
        /// <summary>
        /// Unlike the nameof constants, this member's value is not its name: ValueType.Nutrient is
        /// "Product", while the Nutrient constant further down is "Nutrient". Inside this class the
        /// simple name ValueType refers to this nested class, not to System.ValueType.
        /// </summary>
        public static class ValueType
        {
            public const string Nutrient = "Product";
        }

        public const string Claims = nameof(Claims);
        public const string ClaimValue = nameof(ClaimValue);

        public const string ProductEHS = nameof(ProductEHS);

        public const string ProductLabelPhrase = nameof(ProductLabelPhrase);
        public const string LabelPhraseType = nameof(LabelPhraseType);
        public const string LabelPhraseCode = nameof(LabelPhraseCode);

        public const string Balance = nameof(Balance);
        public const string Silo = nameof(Silo);

        public const string ChangedOn = nameof(ChangedOn);
        public const string ChangedBy = nameof(ChangedBy);

        // Recipe Import
        public const string EvaporationPerc = nameof(EvaporationPerc);
        /// <summary>
        /// An evaporation percentage, presumably relative to dry matter. It is a separate element
        /// from EvaporationPerc and from Evaporation below.
        /// </summary>
        public const string EvaporationTillDMPerc = nameof(EvaporationTillDMPerc);

        public const string Compounds = nameof(Compounds);
        public const string Compound = nameof(Compound);
        public const string CompoundHeader = nameof(CompoundHeader);
        public const string Description = nameof(Description);
        public const string BatchWeight = nameof(BatchWeight);
        public const string WeightUnitCode = nameof(WeightUnitCode);
        public const string ProductionCost = nameof(ProductionCost);
        public const string InclusionRate = nameof(InclusionRate);
        public const string InclusionRateOnDM = nameof(InclusionRateOnDM);
        public const string Evaporation = nameof(Evaporation);

        public const string CreatedBy = nameof(CreatedBy);
        public const string CreatedOn = nameof(CreatedOn);

        public const string ReferenceNutrientCode = nameof(ReferenceNutrientCode);
        public const string ReferenceNutrientValue = nameof(ReferenceNutrientValue);
        public const string ReferenceNutrientUnitCode = nameof(ReferenceNutrientUnitCode);
        public const string Memo = nameof(Memo);

        public const string DescriptionShort = nameof(DescriptionShort);

        /// <summary>
        /// Constraints section names. Minimum, Maximum, LowerLimit and UpperLimit below are four
        /// distinct element names, not aliases.
        /// </summary>
        public const string Constraints = nameof(Constraints);
        public const string Materials = nameof(Materials);
        public const string MaterialDescription = nameof(MaterialDescription);
        public const string CompoundPlantCode = nameof(CompoundPlantCode);
        public const string CompoundCompanyCode = nameof(CompoundCompanyCode);

        public const string Minimum = nameof(Minimum);
        public const string Maximum = nameof(Maximum);
        public const string LowerLimit = nameof(LowerLimit);
        public const string UpperLimit = nameof(UpperLimit);

        public const string Nutrients = nameof(Nutrients);
        public const string NutrientCode = nameof(NutrientCode);
        public const string NutrientDescription = nameof(NutrientDescription);
        public const string Target = nameof(Target);
        /// <summary>
        /// Inside TransformationConstants, the simple name Type finds this string constant rather
        /// than System.Type.
        /// </summary>
        public const string Type = nameof(Type);

        /// <summary>
        /// Constraint names are nested from the outer list inward: InternalMaterialConstraints
        /// holds InternalMaterialConstraint, which holds InternalConstraintMaterials and then
        /// InternalConstraintMaterial.
        /// </summary>
        public const string ExternalIngredientConstraints = nameof(ExternalIngredientConstraints);
        public const string Constraint = nameof(Constraint);
        public const string InternalMaterialConstraints = nameof(InternalMaterialConstraints);
        public const string InternalMaterialConstraint = nameof(InternalMaterialConstraint);
        public const string InternalConstraintMaterials = nameof(InternalConstraintMaterials);
        public const string InternalConstraintMaterial = nameof(InternalConstraintMaterial);
        public const string Factor = nameof(Factor);

        /// <summary>
        /// Results are grouped by period: Periods holds Period entries identified by PeriodCode,
        /// each with Nutrient and Value elements.
        /// </summary>
        public const string Results = nameof(Results);
        public const string Periods = nameof(Periods);
        public const string Period = nameof(Period);
        public const string PeriodCode = nameof(PeriodCode);
        public const string Nutrient = nameof(Nutrient);
        public const string Value = nameof(Value);

        #endregion
    }
}
