/*
 * Declares the keys for the values of a user's working dataset: site, customer, currency, units,
 * price lists, display and swing options. Each key carries a DataType tag (Text, NumericInt,
 * Numeric or Bool) and a UserSettingKey string. Every field is typed as the base
 * NorrorelWorkingDatasetKey, not as this class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixWorkingDatasetKey : NorrorelWorkingDatasetKey
    {
        /// <summary>
        /// The key string here is "WorkingDataset_InterfaceLanguageCode", not the field name. Every
        /// other key in this class is "WorkingDataset_" followed by its field name, so the key
        /// string can't be derived from the field name.
        /// </summary>
        [DataType("Text")]
        [UserSettingKey("WorkingDataset_InterfaceLanguageCode")]
        public static new NorrorelWorkingDatasetKey CurrentInterfaceLanguageCode;

        /// <summary>
        /// Fields marked new are separate static fields from any same-named field in a base type.
        /// Reading SiteId through NorrorelWorkingDatasetKey and through this class can therefore
        /// give different objects.
        /// </summary>
        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_SiteId")]
        public static new NorrorelWorkingDatasetKey SiteId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_CustomerId")]
        public static new NorrorelWorkingDatasetKey CustomerId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_UnitSystemId")]
        public static new NorrorelWorkingDatasetKey UnitSystemId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_NutrientSelectionTableId")]
        public static new NorrorelWorkingDatasetKey NutrientSelectionTableId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_CurrencyId")]
        public static new NorrorelWorkingDatasetKey CurrencyId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_CustomerCurrencyId")]
        public static new NorrorelWorkingDatasetKey CustomerCurrencyId;

        /// <summary>
        /// Declared without new, as are all keys from here down. Renaming a field changes neither
        /// its DataType nor its key string, which are set in the attributes.
        /// </summary>
        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_SiteCurrencyId")]
        public static NorrorelWorkingDatasetKey SiteCurrencyId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_PriceWeightUnitId")]
        public static new NorrorelWorkingDatasetKey PriceWeightUnitId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_CustomerPriceWeightUnitId")]
        public static new NorrorelWorkingDatasetKey CustomerPriceWeightUnitId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_SitePriceWeightUnitId")]
        public static new NorrorelWorkingDatasetKey SitePriceWeightUnitId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_DimensionId")]
        public static new NorrorelWorkingDatasetKey DimensionId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_ConsumptionWeightUnitId")]
        public static new NorrorelWorkingDatasetKey ConsumptionWeightUnitId;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_ForecastListId")]
        public static new NorrorelWorkingDatasetKey ForecastListId; 
        
        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_IngredientPricelistIdOverride")]
        public static NorrorelWorkingDatasetKey IngredientPricelistIdOverride;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_ConcentrateIngredientPricelistIdOverride")]
        public static NorrorelWorkingDatasetKey ConcentrateIngredientPricelistIdOverride;

        [DataType("Text")]
        [UserSettingKey("WorkingDataset_CompositionDisplayTypeName")]
        public static NorrorelWorkingDatasetKey CompositionDisplayTypeName;

        /// <summary>
        /// Numeric rather than NumericInt, so unlike the Id keys this value is not tagged as a
        /// whole number.
        /// </summary>
        [DataType("Numeric")]
        [UserSettingKey("WorkingDataset_BatchWeightOverride")]
        public static NorrorelWorkingDatasetKey BatchWeightOverride;

        [DataType("Text")]
        [UserSettingKey("WorkingDataset_CompositionDisplayTypeNameOverride")]
        public static NorrorelWorkingDatasetKey CompositionDisplayTypeNameOverride;

        [DataType("Bool")]
        [UserSettingKey("WorkingDataset_ApplyIntegerConstraintsDuringOptimization")]
        public static NorrorelWorkingDatasetKey ApplyIntegerConstraintsDuringOptimization;

        [DataType("Bool")]
        [UserSettingKey("WorkingDataset_BusyRefetchingCache")]
        public static NorrorelWorkingDatasetKey BusyRefetchingCache;

        /// <summary>
        /// The three swing keys go together: two text type names and an integer period.
        /// </summary>
        [DataType("Text")]
        [UserSettingKey("WorkingDataset_SwingTypeName")]
        public static NorrorelWorkingDatasetKey SwingTypeName;
        [DataType("Text")]
        [UserSettingKey("WorkingDataset_SwingBasedOnTypeName")]
        public static NorrorelWorkingDatasetKey SwingBasedOnTypeName;

        [DataType("NumericInt")]
        [UserSettingKey("WorkingDataset_SwingPeriod")]
        public static NorrorelWorkingDatasetKey SwingPeriod;
    }
}
